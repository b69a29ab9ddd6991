/*
 * Lets a user edit one customer's discounts per ingredient in a grid. OnInitialized builds the
 * plus button and grid context, awaits a unit converter, loads every ingredient paired with this
 * customer's overlay description, and only then builds rows from Entity.MaterialDiscounts. That
 * order matters because row building reads both the converter and the overlay list through
 * null-forgiving operators. Picking ingredients in the flyout adds a discount to the entity and a
 * row to the grid. Editing the discount cell writes a converted value back to the entity.
 * Confirmed removal deletes from both the entity and the grid.
 */
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings;
using Bestmix.Business.Calculation;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.Blobs.Customer;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Frontend;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.ApiFunctions;
using Norrorel.Framework.ListObjects;
using Ingredient = Bestmix.Domain.DomainObjects.Ingredient;

namespace Bestmix.Frontend.ViewModels.Main.Customers;

public class CustomerDiscountViewModel : EditViewModelPartBase<Customer>
{
    private readonly BestmixSharedBusinessServices _bxSharedBusinessServices;
    /// <summary>
    /// Assigned only in OnInitialized, so any conversion before initialization finishes
    /// dereferences null.
    /// </summary>
    private UnitConverter _unitConverter = null!;

    private WorkingDataSet Wds => _bxSharedBusinessServices?.WorkingDataSet!;

    /// <summary>
    /// Null until SetIngredientsWithOverlays completes. It is the source for the add flyout and for
    /// every overlay description lookup.
    /// </summary>
    private List<IngredientWithCustomerOverlay>? _ingredientsWithOverlays;
    
    private NorrorelMenuItemCollection? buttons;

    public NorrorelMenuItemCollection? Buttons
    {
        get => buttons;
        set
        {
            // Assigning the same instance again raises no PropertyChanged, so bound views are not
            // refreshed needlessly.
            if (Equals(buttons, value)) return;
            buttons = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Buttons)));
        }
    }

    private NorrorelGridContext<MaterialDiscountRow>? gridContext;

    public NorrorelGridContext<MaterialDiscountRow>? GridContext
    {
        get => gridContext;
        set
        {
            if (Equals(gridContext, value)) return;
            gridContext = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(GridContext)));
        }
    }
    
    private NorrorelObservableCollection<MaterialDiscountRow> materialDiscountRows = new();

    public NorrorelObservableCollection<MaterialDiscountRow> MaterialDiscountRows
    {
        get => materialDiscountRows;
        set
        {
            if (Equals(materialDiscountRows, value)) return;
            materialDiscountRows = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(MaterialDiscountRows)));
        }
    }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Customer_Discount;

        public CustomerDiscountViewModel()
        {
            // Wraps the base class's SharedBusinessServices; Wds reads its WorkingDataSet for
            // currency and price weight unit.
            _bxSharedBusinessServices = new BestmixSharedBusinessServices(SharedBusinessServices);
        }

        /// <summary>
        /// Laadt alle ingredienten met hun geknipte description (rekening houdend met een mogelijke ingredient overlay voor deze klant
        /// </summary>
        public override async Task OnInitialized()
        {
            Buttons = new NorrorelMenuItemCollection
            {
                CreatePlusButton()
            };

            GridContext = CreateGridContext();
            // Awaited before the rows are built, because GetVisualDiscount converts every discount
            // with this converter.
            _unitConverter = await UnitConverterFactory.BuildUnitConverter(_bxSharedBusinessServices);

            await SetIngredientsWithOverlays();
            CreateMaterialDiscountRows();
        }
        
        protected override Task OnAfterEntityRefresh()
        {
            // Before initialization the converter and overlay list are still unset, so building
            // rows here would fail on null.
            if (IsInitialized)
            {
                CreateMaterialDiscountRows();
            }
            
            return base.OnAfterEntityRefresh();
        }
        

        /// <summary>
        /// Overlays worden alle mee ingeladen in een dictionary. Alle ingredienten worden na inladen gekoppeld aan de overlay
        /// Op die manier wordt de select entity flyout gevuld met de juiste omschrijving (normaal of overlay)
        /// </summary>
        private async Task SetIngredientsWithOverlays()
        {
            var allIngredients = await ApiClient.GetListObjects<ListIngredient>();

            var funcArgument = new FunctionArgument();
            // The customer's id is the only argument, so the returned overlays are specific to
            // this customer.
            funcArgument.WithInt(Entity.Id);

            var result = await ExecuteFunction(ApiFunction.GetIngredientOverlayDescriptionsForCustomer, new Bestmix.Domain.DomainObjects.Ingredient(), funcArgument);
            // The result is a JSON map from ingredient id to overlay description; Json is assumed
            // to be present.
            var overlayDictionary = result.Result.Json!.FromJson<Dictionary<int, string>>();

            // Builds one entry per ingredient returned by the API, keyed by its id, with that id's
            // overlay description.
            _ingredientsWithOverlays = allIngredients
                .Select(x => new IngredientWithCustomerOverlay(x.Id, overlayDictionary.GetValueForKey(x.Id)))
                .ToList();
        }

        private string? GetIngredientOvlDescription(int ingredientId)
        {
            // Linear scan per call; SingleOrDefault throws if two entries share an id and yields
            // null for an unknown id.
            var ingredientOverlay = _ingredientsWithOverlays!
                .SingleOrDefault(x => x.Id == ingredientId);
            return ingredientOverlay?.IngredientOverlayDescription;
        }

        /// <summary>
        /// Rijen voor het grid weergeven van alle ingredienten
        /// </summary>
        private void CreateMaterialDiscountRows()
        {
            // Clearing first lets a refresh rebuild the rows without duplicating them.
            MaterialDiscountRows.Clear();
            foreach (var md in Entity.MaterialDiscounts)
            {
                var row = new MaterialDiscountRow(md.Ingredient, GetIngredientOvlDescription(md.IngredientId), Wds.Currency, Wds.PriceWeightUnit)
                {
                    VisualDiscount = GetVisualDiscount(md)
                };
                MaterialDiscountRows.Add(row);
            }

            // The early return separates the loop from the local function declared below it.
            return;
            // Waarde voor weergave omrekenen adhv eenheid/valuta
            double? GetVisualDiscount(MaterialDiscount materialDiscount)
            {
                // Omrekenfactor ingredient currency normaal naar valuta op wds
                var unitConversionValue = materialDiscount.CurrencyId;
                // A null Discount stays null through both multiplications, so the row shows no
                // value.
                var currencyConversionFactor = materialDiscount.Discount;
                // A discount stored without a currency, or already in the working currency, skips
                // currency conversion. Otherwise 1 unit of the stored currency is converted
                // through the base unit into the working currency. If that yields 1.1, a stored 5
                // becomes 5.5.
                if (unitConversionValue != null && unitConversionValue != Wds.CurrencyId)
                {
                    var discountVal = _unitConverter.ConvertValueFromUnitToBase(1, unitConversionValue);
                    discountVal = _unitConverter.ConvertValueFromBaseToUnit(discountVal!.Value, Wds.CurrencyId);
                    currencyConversionFactor *= discountVal!.Value;
                }
                // Omrekenfactor kilo's normaliseren naar de prijs-eenheid
                const double kiloConversionFactor = 1;
                // Converts the per-base-weight discount into a per-price-unit discount. If
                // ConvertValueFromBaseToUnit(1, unit) returns 0.01, the factor is 100, so 0.5 is
                // shown as 50.
                var kiloConversionFactorSiteUnit = kiloConversionFactor / _unitConverter.ConvertValueFromBaseToUnit(1, Wds.PriceWeightUnitId)!.Value;
                return currencyConversionFactor * kiloConversionFactorSiteUnit;
            }
        }
        
        private NorrorelMenuFlyoutButton CreatePlusButton()
        {
            // The flyout source is the cached overlay list wrapped in a completed task, so no
            // extra API call is made.
            var flyout = SelectModelsFromSearchableFlyoutViewModelBuilder
                .Create<IngredientWithCustomerOverlay>(async () =>
                    await Task.FromResult(_ingredientsWithOverlays!));
            flyout.Filter = GetIngredientFilter();
            flyout.ActOnAsyncNotification = true;
            flyout.EntitiesSelected += (_, args) =>
            {
                // Ids of ingredients that already have a discount, so selecting one again in the
                // flyout does not add a second entry.
                var externalCodes = Entity.MaterialDiscounts
                    .Select(x => x.IngredientId)
                    .ToHashSet();
                foreach (var id in args.Entities.Select(x => x.Id))
                {
                    if (externalCodes.Contains(id))
                        continue;
                    // The new discount carries only the ingredient id. Its row is appended
                    // directly with no VisualDiscount instead of rebuilding all rows.
                    var newMaterialDiscount = new MaterialDiscount(id);
                    Entity.MaterialDiscounts.Add(newMaterialDiscount);
                    MaterialDiscountRows.Add(new MaterialDiscountRow(
                        newMaterialDiscount.Ingredient,
                        GetIngredientOvlDescription(id),
                        Wds.Currency, 
                        Wds.PriceWeightUnit));
                }
            };

            return
                NorrorelPlusButtonBuilder.Create(BestmixToken.UiLabel_AddIngredient, flyout);
        }
        

        private NorrorelFilter<IngredientWithCustomerOverlay> GetIngredientFilter()
        {
            var filterClientIds = new NorrorelFilter<IngredientWithCustomerOverlay>();
            // Matches ingredients whose CustomerId is -1 or this customer's id.
            filterClientIds.AddFilterOrFields(x => x.CustomerId, [-1, Entity.Id]);

            var filterList = new List<INorrorelFilter>
            {
                filterClientIds,
                FilterHelper.GetIngredientSiteFilters<ListIngredient>()
            };
            // The customer filter and the site filters must both match.
            return new NorrorelFilter<IngredientWithCustomerOverlay>(NorrorelBooleanOperator.AND, filterList);
        }

        private NorrorelGridContext<MaterialDiscountRow> CreateGridContext()
        {
            var ctx = new NorrorelGridContext<MaterialDiscountRow>();
            var appSettings = new ApplicationSettings(ApplicationServices.ClientContext);

            // Reads the user's price decimals setting as JSON, falling back to 2 when the key or
            // value is missing.
            var priceValueDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name)?
                .FromJson<int>() ?? 2;

            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);
            ctx.AddFieldLabel(BestmixToken.Field_Customer, x => x.CustomerDescription);
            if (appSettings.UseStatuses)
            {
                ctx.AddFieldLabel(BestmixToken.Field_Status, x => x.StatusDescription).WithIsVisible(false);
            }
            ctx.AddFieldLabel(BestmixToken.Field_Unit, x => x.DisplayUnit);
            // The discount column is editable; edited cells go to SetDiscountValue in a batch.
            ctx.AddFieldNumeric(BestmixToken.Field_DiscountAmount, x => x.VisualDiscount!, true,
                priceValueDecimals, SetDiscountValue);
            
            // Update permission on the ingredient type decides the permission flag given to the
            // empty-states manager.
            var canRemove = Permissions.HasPermissionForGivenDomainType(BestmixDomainType.Ingredient, Norrorel.Framework.Enums.EntityPermission.Update);
            ctx.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesAndPermissionCheck(canRemove));

            // The Delete key or the context menu removes the grid's currently selected rows.
            var removeMaterialDiscount = CommandBuilder.CreateAsync(async _ => await RemoveMaterialDiscount(ctx.SelectedItems), null, Key.Delete, ModifierKeys.None, true);
            
            ctx.ContextMenuItems = new NorrorelMenuItemCollection(new NorrorelMenuButton(
            BestmixToken.Button_RemoveEntities.WithParamsToLower(BestmixDomainType.Ingredient.TranslateToken),
            NorrorelImage.Delete, removeMaterialDiscount, () => HasAccessUpdate, false)
            {
                AutomationTokenParams = [BestmixDomainType.Ingredient.TranslateToken]
            });

            // A lambda rather than the collection itself, so a collection later assigned through
            // MaterialDiscountRows is still picked up.
            ctx.DynamicItems = () => MaterialDiscountRows;

            return ctx;
        }

        private Task SetDiscountValue(List<RowCellValue> arg)
        {
            // Keys are row ids, matched against IngredientId; ToDictionary throws if one batch
            // holds the same row twice.
            var newDiscountValuesByIngredientId = arg
                .ToDictionary(x => ((MaterialDiscountRow)x.CurrentRow).Id, x => (double?)x.CellValue);
            
            // Bestaande materialdiscounts updaten
            foreach (var materialDiscount in Entity.MaterialDiscounts
                         .Where(x =>
                             newDiscountValuesByIngredientId.ContainsKey(x.IngredientId)))
            {
                var discount = (double?)newDiscountValuesByIngredientId[materialDiscount.IngredientId];

                // The stored currency becomes the working currency. The entered value is therefore
                // saved as is, with no currency conversion, and GetVisualDiscount skips currency
                // conversion when displaying it.
                materialDiscount.CurrencyId = Wds.CurrencyId;
                const double unitFactor = 1;
                // This is the inverse of the display conversion. If 1 price unit is 100 base
                // units, an entered 50 is stored as 0.5, and GetVisualDiscount shows 0.5 × 100 =
                // 50 again. A cleared cell stores null.
                var convFactor = _unitConverter.ConvertValueFromUnitToBase(1, Wds.PriceWeightUnitId);
                var conversion = unitFactor / convFactor;
                materialDiscount.Discount = discount * conversion;
            }

            return Task.CompletedTask;
        }
        
        private Task RemoveMaterialDiscount(ICollection<MaterialDiscountRow> rowsToRemove)
        {
            var ingredientName = BestmixDomainType.Ingredient.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization();
            var confirmation = DialogProvider.ShowMessageBox(this,
                BestmixToken.MsgBox_RemoveSelectedEntities.WithParams(ingredientName),
                BestmixToken.MsgBox_RemoveSelectedEntitiesTitle.WithParams(ingredientName),
                Norrorel.Framework.Frontend.Enums.MsgBoxButton.YesNoCancel, Norrorel.Framework.Frontend.Enums.MsgBoxImage.Question);

            // Only Yes returns true. No, Cancel or closing the box leaves the entity and grid
            // unchanged.
            if (confirmation == true)
            {
                // Removes from the entity by ingredient id, then drops the same rows from the grid
                // and clears the selection.
                Entity.MaterialDiscounts.RemoveAll(x => rowsToRemove.Any(r => r.Id == x.IngredientId));
                MaterialDiscountRows.RemoveRange(rowsToRemove);
                GridContext!.SelectedItem = null!;
            }

            return Task.CompletedTask;
        }
    }
