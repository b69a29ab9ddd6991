/*
 * Drives the edit screen for a Site: it builds the header form (currency, price weight unit, an
 * optional name system lookup and batch weight), a general form, an assigned-ingredients grid and
 * a supplier connector for contact info. OnInitialized picks the starting tab and builds the grid
 * and its add button. OnAfterEntityOpened then loads every site into _listSites, works out the
 * read-only flag and builds the general form from both. Adding ingredients, removing them and
 * setting the batch weight all go through ExecuteFunction calls on the current Entity rather than
 * through direct property edits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Bestmix.Business.Validators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common;

namespace Bestmix.Frontend.ViewModels.Management.SiteManagement;

public class SiteEditViewModel : EditViewModelBase<Site>, IHasTabIndexValidation
{
    
    private readonly ApplicationSettings _applicationSettings;
    /// <summary>
    /// Holds every site, filled in OnAfterEntityOpened. CreateGeneralFormContext reads it, so the
    /// general form can only be built after that load.
    /// </summary>
    private IList<ListSite> _listSites;
    
    public SiteEditViewModel()
    {
        // Built once per view model from ClientContext. Only IsAssignedIngredientsTabVisible reads
        // it, for the UseAssignedIngredients setting.
        _applicationSettings = new ApplicationSettings(ClientContext);
    }

    #region Overrides

    /// <summary>
    /// Starting tab rule: a new entity opens on General, and an existing one opens on Contact Info
    /// when that tab is permitted, otherwise on General. The assigned-ingredients tab is never the
    /// starting tab.
    /// </summary>
    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        // Default selected tab
        SelectedTabIndex = IsNewlyCreatedEntity
            ? TabIndexGeneral
            : IsContactInfoTabVisible
                ? TabIndexContactInfo
                : TabIndexGeneral;


        // Set Assigned Ingredient
        AssignedIngredientsButtons = new NorrorelMenuItemCollection
        {
            CreatePlusButton()
        };
        // The grid is built before any entity is opened; this works because its items are read
        // through a delegate on Entity at display time.
        AssignedIngredientsGridContext = CreateAssignedIngredientsContext();
    }

    public override async Task OnAfterEntityOpened()
    {
        await base.OnAfterEntityOpened();

        // Build supplier viewmodel
        if (IsContactInfoTabVisible && SupplierConnectorViewModel is null)
        {
            // Created at most once, and only when the contact info tab is permitted; otherwise it
            // stays null and the later ?. calls do nothing.
            SupplierConnectorViewModel = new SupplierConnectorViewModel<Site>();
        }

        // Fetched again on every open with no filter, so the list reflects all sites at that
        // moment.
        _listSites = await ApiClient.GetListObjects<ListSite>(null);
        // A site becomes read-only here if another site takes its production parameters from it.
        // Example: if site 8 has UseProductionParametersFromSiteId 5, site 5's lookup is locked.
        IsUseProductionParametersFromReadOnly = _listSites.Any(x => x.UseProductionParametersFromSiteId == Entity.Id);

        // Must run after the two steps above, because the form reads both _listSites and the
        // read-only flag.
        GeneralFormContext = CreateGeneralFormContext();
        SupplierConnectorViewModel?.UpdateEntity(Entity);

        Validator = new SiteValidator(this);
    }

    public override async Task OnAfterEntitySaved()
    {
        await base.OnAfterEntitySaved();
            
        // Passes the saved Entity to the connector so it matches what was stored; this is skipped
        // when no connector was created.
        SupplierConnectorViewModel?.UpdateEntity(Entity);
    }

    #endregion
        
    #region Tab visibility

    public bool IsContactInfoTabVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.Site_TabContactInfo);
    /// <summary>
    /// Both the navigate permission for name systems and the FilterOnSite feature are required.
    /// </summary>
    public bool IsNameSystemFieldVisible => Permissions.HasFunctionPermission(NorrorelFunctionPermission.GetNavigatePermission(BestmixDomainType.NameSystem))
                                            && Permissions.HasFeature(BestmixFeature.FilterOnSite);

    #endregion

    #region General tab
    
    public SupplierConnectorViewModel<Site> SupplierConnectorViewModel
    {
        get;
        set
        {
            if (Equals(field, value)) return;
            field = value;
            OnPropertyChanged();
        }
    }

    public NorrorelFormContext<Site> GeneralFormContext
    {
        get;
        set
        {
            if (Equals(field, value)) return;
            field = value;
            OnPropertyChanged();
        }
    }

    public async override Task CustomizeHeaderFormContext(NorrorelFormContext<Site> formContext)
    {
        // Runs first, so the header field order is currency, price weight unit, name system (when
        // shown), then batch weight.
        await AddCurrencyAndPriceeightUnitHeader(formContext);

        if (IsNameSystemFieldVisible)
        {
            // Name systems are only requested when the field will be shown.
            IList<ListNameSystem> nameSystems = await ApiClient.GetListObjects<ListNameSystem>();
            formContext.AddFieldForeignKeyLookup(
                this,
                this,
                BestmixDomainType.NameSystem.TranslateToken,
                x => x.NameSystem,
                nameSystems);
        }


        // Shows VisualBatchWeight, but user edits call SetBatchWeight, which hands the value to a
        // server function.
        var field = formContext.AddFieldNumeric(
            BestmixToken.Field_BatchWeight,
            x => x.VisualBatchWeight,
            displayWidth: Norrorel.Framework.Enums.DisplayWidth.W7,
            onFieldUserEdited: SetBatchWeight);

        var workingSet = new WorkingDataSet(ClientContext);
        // The postfix is the composition unit of the working data set's unit system, and the value
        // is shown with 2 decimals.
        var weightUnit = workingSet.UnitSystem?.CompositionUnit.DescriptionOrNoDescription;
        field.PostfixToken = NorrorelTranslateToken.FromText(weightUnit);
        field.NumberOfDecimals = 2;

    }

    private async Task AddCurrencyAndPriceeightUnitHeader(NorrorelFormContext<Site> formContext)
    {

        // Get units
        var currencyUnits = await ApiClient.GetListObjects<ListUnit>(
            ApiFilter.ForField(nameof(ListUnit.DomainSubTypeName),
                BestmixUnitType.CurrencyUnit.Name));

        var weightUnit = await ApiClient.GetListObjects<ListUnit>(
            ApiFilter.ForField(nameof(ListUnit.DomainSubTypeName),
                BestmixUnitType.WeightUnit.Name));

        // Each lookup gets an information dialog, titled with the field's tooltip token and
        // explaining the related user setting.
        formContext.AddFieldForeignKeyLookup(
                this,
                this,
                BestmixToken.Field_Currency,
                x => x.Currency,
                currencyUnits)
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(
                BestmixImage.Site,
                BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_Currency),
                BestmixToken.Field_CurrencyForUserSettings,
                this));

        formContext.AddFieldForeignKeyLookup(
                this,
                this,
                BestmixToken.Field_PriceWeightUnit,
                x => x.PriceWeightUnit,
                weightUnit)
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(
                BestmixImage.Site,
                BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_PriceWeightUnit),
                BestmixToken.Field_PriceWeightUnitForUserSettings,
                this));

    }

    private NorrorelFormContext<Site> CreateGeneralFormContext()
    {
        var formContext = new NorrorelFormContext<Site>();

        // A site is selectable only if it is not this site, is readable, does not itself take
        // parameters from another site, and has an id above 0. Example: editing site 5 with sites
        // 0, 5, 7 (no source) and 8 (source 7) leaves only site 7.
        var filter = new NorrorelFilter<ListSite>(x => x.Id, NorrorelFilterOperator.NotEqual, Entity.Id);
        filter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasReadPermission, NorrorelFilterOperator.Equal, true);
        filter.AddFilterField(NorrorelBooleanOperator.And, x => x.UseProductionParametersFromSite, NorrorelFilterOperator.IsNull, null);
        filter.AddFilterField(NorrorelBooleanOperator.And, x => x.Id, NorrorelFilterOperator.GreaterThan, 0);

        // The filter is applied here to the loaded list and also passed to the lookup, so both
        // offer the same choices.
        var selectableSites = (ICollection<ListSite>)filter.Apply((System.Collections.IList)_listSites);
        formContext.AddFieldForeignKeyLookup(
                this,
                this,
                BestmixToken.UILabel_UseProductionParametersFrom,
                x => x.UseProductionParametersFromSite,
                selectableSites,
                filter: filter)
            .WithIsReadOnly(IsUseProductionParametersFromReadOnly);

        // A delegate, so the form always reads the Entity that is current at binding time.
        formContext.DynamicEntity = () => Entity;

        return formContext;
    }

    /// <summary>
    /// Set only in OnAfterEntityOpened; the general form captures its value when the form is built.
    /// </summary>
    public bool IsUseProductionParametersFromReadOnly
    {
        get;
        private set
        {
            if (field == value) return;
            field = value;
            OnPropertyChanged();
        }
    }
    
    #endregion

    #region IHasTabIndexValidation
    
    /// <summary>
    /// Tab indices in display order: General 0, assigned ingredients 1, contact info 2.
    /// </summary>
    private const int TabIndexGeneral = 0;
    private const int TabAssignedIngredients = 1;
    private const int TabIndexContactInfo = 2;
    public int SelectedTabIndex
    {
        get;
        set
        {
            if (field == value) return;
            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Ten error flags indexed by tab index, which is room for more tabs than the three defined
    /// here.
    /// </summary>
    public bool[] TabErrors { get; } = new bool[10];

    public List<string> GetFieldsOnTab(int tabIndex)
    {
        // Only the General index maps to fields, taken from the header form's bound fields. Any
        // other index returns an empty list, so no field errors are assigned to those tabs.
        return tabIndex switch
        {
            TabIndexGeneral => TabValidator.GetBoundFields(HeaderFormContext),
            _ => []
        };
    }

    #endregion


    #region Assigned Ingredients
    

    /// <summary>
    /// Requires the tab permission, the FilterOnSite feature and the UseAssignedIngredients
    /// application setting.
    /// </summary>
    public bool IsAssignedIngredientsTabVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.Site_AssignedIngredients)
                                                      && Permissions.HasFeature(BestmixFeature.FilterOnSite)
                                                      && _applicationSettings.UseAssignedIngredients;

    public NorrorelMenuItemCollection AssignedIngredientsButtons
    {
        get;
        set
        {
            if (Equals(field, value)) return;
            field = value;
            OnPropertyChanged();
        }
    }

    public NorrorelGridContext<AssignedIngredientsIngredientValue> AssignedIngredientsGridContext
    {
        get;
        set
        {
            if (Equals(field, value)) return;
            field = value;
            // Raised as well because CanRemoveAssignedIngredients reads the grid context.
            OnPropertyChanged(nameof(CanRemoveAssignedIngredients));
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Needs read access and every selected IngredientId above -1. An empty selection passes All.
    /// Example: a selection with ids 12 and -1 gives false.
    /// </summary>
    public bool CanRemoveAssignedIngredients => HasAccessRead
        && AssignedIngredientsGridContext.SelectedItems.All(x => x.IngredientId > -1);



    private NorrorelMenuFlyoutButton CreatePlusButton()
    {

        NorrorelTranslateToken buttonImageToken = BestmixToken.UiLabel_AddIngredient;
        // A searchable flyout for picking ingredients, opened from the plus button.
        var addDialog = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListIngredient>();

        // The chosen entities' ids are sent in one AddAssignedIngredientsToSite call for the
        // current Entity.
        addDialog.EntitiesSelected += async (sender, args) =>
        {
            await ExecuteFunction(ApiFunction.AddAssignedIngredientsToSite, Entity,
                new FunctionArgument().WithIntList(args.Entities.Select(x => ((IHasId)x).Id)));
        };

        // The flyout lists only ingredients whose CustomerId equals -1.
        addDialog.Filter = new NorrorelFilter<ListIngredient>(x => x.CustomerId, NorrorelFilterOperator.Equal, -1);

        return NorrorelPlusButtonBuilder.Create(buttonImageToken, addDialog);
    }
    
    private NorrorelGridContext<AssignedIngredientsIngredientValue> CreateAssignedIngredientsContext()
    {
        var context = new NorrorelGridContext<AssignedIngredientsIngredientValue>();
        context.AddFieldLabel(NorrorelTranslateToken.Field_Code,
            x => x.Ingredient.Code);
        context.AddFieldLabel(NorrorelTranslateToken.Field_Description,
            x => x.Ingredient.DescriptionText);
        context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Ingredient.ExtendedDescriptionText)
            .WithIsVisible(false);
        context.ShowIndicator = false;
        // Rows come from Entity.AssignedIngredients each time the grid reads them.
        context.DynamicItems = () => Entity.AssignedIngredients;
        context.ContextMenuItems =
        [
            new NorrorelMenuButton(BestmixToken.Button_RemoveIngredient,
                NorrorelImage.Delete,
                CommandBuilder.CreateAsync(async o => await RemoveAssignedIngredients(AssignedIngredientsGridContext.SelectedItems), null, Key.Delete),
                () => CanRemoveAssignedIngredients)

        ];

        context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Site_AssignedIngridientsGrid);
        // Rows whose ingredient is not readable are hidden by a filter that the user cannot
        // change.
        context.FixedFilter = new NorrorelFilter<AssignedIngredientsIngredientValue>(x => x.Ingredient.HasReadPermission,
            NorrorelFilterOperator.Equal, true);
        return context;
    }

    private async Task RemoveAssignedIngredients(IEnumerable<AssignedIngredientsIngredientValue> ingredients)
    {

        // A null or empty selection returns without showing the prompt.
        if(ingredients is null || !ingredients.Any())
            return;

        // A Yes/No warning with No as the default; only a true result goes on to remove the rows.
        if (DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_RemoveSelectedIngredients, BestmixToken.MsgBox_RemoveSelectedIngredientsTitle,
                MsgBoxButton.YesNo, MsgBoxImage.Warning, defaultButton: MsgBoxResult.No) == true)
        {
            var arguments = new FunctionArgument().WithIntList(ingredients.Select(x=>x.IngredientId));
            // The grid shows as busy only while the server call runs, and the using block ends
            // that state even if the call throws.
            using (new BusyIndicator(this, AssignedIngredientsGridContext))
            {
                await ExecuteFunction(ApiFunction.RemoveAssignedIngredientsFromSite, Entity, arguments);
            }

            // Selection is cleared only after a confirmed removal, so stale selected rows don't
            // remain.
            AssignedIngredientsGridContext.ResetSelectedItem();
        }

    }
    #endregion

    #region Methods
    private async Task SetBatchWeight(double? arg)
    {
        // The value, which may be null, is sent to the SetBatchWeight server function for the
        // current Entity.
        await ExecuteFunction(ApiFunction.SetBatchWeight, Entity, new FunctionArgument().WithDouble(arg));
    }

    #endregion
}
