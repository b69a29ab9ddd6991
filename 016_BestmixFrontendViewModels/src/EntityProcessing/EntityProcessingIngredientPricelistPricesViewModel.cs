/*
 * Shows the prices one ingredient has in each ingredient pricelist as an editable list. It runs on
 * the EntityProcessingViewModel batch flow, with its calculate and execute calls set to the
 * ingredient pricelist price API functions. The constructor records the ingredient and whether it
 * belongs to a customer. OnInitialized runs the base initialization, then builds the selection
 * control from Entities. That control has its own grid of pricelist columns and an editable price
 * column. For a customer-specific ingredient it also filters the list down to system pricelists
 * and those of the ingredient's customer.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.EntityProcessing;

public
    class EntityProcessingIngredientPricelistPricesViewModel : EntityProcessingViewModel<BatchProcessingIngredientPricelistPricesBaseRow>
{
    private readonly Ingredient _ingredient;
    private readonly bool _customerSpecific;


    protected override NorrorelApiFunction CalculateBatchProcessingRows => ApiFunction.CalculateBatchProcessingIngredientPricelistPricesRows;
    protected override NorrorelApiFunction ExecuteBatchProcessing => ApiFunction.ExecuteBatchProcessingIngredientPricelistPrices;
    public override NorrorelImage Image => BestmixImage.IngredientPriceList;
    public override NorrorelTranslateToken DisplayToken { get; }

    public EntityProcessingIngredientPricelistPricesViewModel(Configuration entity, Ingredient ingredient, bool discardConfiguration = false)
        : base(entity, discardConfiguration)
    {
        _ingredient = ingredient;

        // A CustomerId of -1 marks an ingredient without a customer. Any other value makes
        // CreateSelectFromList add a customer filter.
        _customerSpecific = _ingredient.CustomerId != -1;

        DisplayToken = BestmixToken.UiLabel_IngredientBasePricesTitle.WithParams(_ingredient.DisplayValue);
    }

    /// <summary>
    /// Set in OnInitialized. The setter raises change notification so a view bound before
    /// initialization picks up the control.
    /// </summary>
    private SelectCustomFromListControlViewModel<ListIngredientPricelist, BatchProcessingIngredientPricelistPricesBaseRow> _selectFromListControlViewModel;
    public SelectCustomFromListControlViewModel<ListIngredientPricelist, BatchProcessingIngredientPricelistPricesBaseRow> SelectFromListControlViewModel
    {
        get => _selectFromListControlViewModel;
        private set { _selectFromListControlViewModel = value; NotifyOfPropertyChange(); }
    }

    public override async Task OnInitialized()
    {
        // Base initialization runs before the control is built, because the control takes Entities
        // as its items when it is created.
        await base.OnInitialized();

        SelectFromListControlViewModel = CreateSelectFromList();
    }

    /// <summary>
    /// No separate grid context is supplied here. The columns are defined on the grid that
    /// CreateSelectFromList builds for the selection control.
    /// </summary>
    protected override Task<INorrorelGridContext> CreateGridContext() => Task.FromResult<INorrorelGridContext>(null);

    private SelectCustomFromListControlViewModel<ListIngredientPricelist, BatchProcessingIngredientPricelistPricesBaseRow> CreateSelectFromList()
    {
        NorrorelGridContext<BatchProcessingIngredientPricelistPricesBaseRow> gridContext = new();

        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.IngredientPricelist.Code);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.IngredientPricelist.DescriptionText);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.IngredientPricelist.ExtendedDescriptionText).WithIsVisible(false);
        gridContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.IngredientPricelist.Customer.DescriptionOrNoDescription);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.IngredientPricelist.Folder.DisplayValue);
        gridContext.AddFieldLabel(BestmixToken.Field_Unit, x => x.DisplayUnit);

        // Price decimals come from the general user setting, read as JSON, and default to 2 when
        // the setting is absent. Each row's IsReadonly decides whether that row's price cell can
        // be edited.
        gridContext
            .AddFieldNumeric(BestmixToken.Field_Price, x => x.VisualValue.Value, true, UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name)?.FromJson<int>() ?? 2).WithDynamicIsReadonly<BatchProcessingIngredientPricelistPricesBaseRow>(x => x.IsReadonly);

        // Stays null for an ingredient without a customer, so every pricelist row in Entities is
        // listed.
        INorrorelFilter filter = null;

        if (_customerSpecific)
        {
            //Include pricelists for system and ingredient customer
            filter = new NorrorelFilter<BatchProcessingIngredientPricelistPricesBaseRow>(x => x.IngredientPricelist.CustomerId, [-1, _ingredient.CustomerId]);
        }

        SelectFromListContext<BatchProcessingIngredientPricelistPricesBaseRow> context = new()
        {
            CustomItems = Entities,
            CustomContext = gridContext,
            GridOptions = new SelectGridOptions().WithUserSettings(UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Ingredient_Edit_IngredientPricelistValuesGrid))
        };

        // Each row is tied to its list item through its IngredientPricelist.
        return new SelectCustomFromListControlViewModel<ListIngredientPricelist, BatchProcessingIngredientPricelistPricesBaseRow>(false, row => row.IngredientPricelist, context, filter: filter);
    }
}
