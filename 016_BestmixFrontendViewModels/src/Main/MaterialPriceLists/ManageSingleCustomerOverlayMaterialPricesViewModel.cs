/*
 * Lets a user edit one customer's price overlay for a material price list, with ingredients,
 * recipes and products each in a grid. The grids show a General price column next to the selected
 * customer's column. OnInitialized runs the setup in a fixed order. It loads the customers the
 * user may read and picks one, builds the button bar, builds the customer lookup, resolves the
 * display currency, and then loads the rows and builds the three grids. Picking another customer
 * goes through SelectedCustomerChanged, which first settles pending edits and then reloads the
 * rows. Price edits, bulk replaces and resets always write to the selected customer's overlays.
 * Each write is followed by the shared helper's ApplyOverlayInheritance so inherited values stay
 * current.
 */
using System.Linq.Expressions;
using System.Reflection.Metadata;
using Bestmix.Domain.TranslateTokens;
using System.Collections;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Helpers;
using Bestmix.Frontend.ViewModels.Dtos.PriceOverlay;
using Bestmix.Frontend.ViewModels.Common.Replace;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.IngredientPricelistOverlays;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Dialog;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Enums.Dialog;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.ListObjects;
using Bestmix.Business.Helpers;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Permissions;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Main.Products.Helpers;
using NorrorelEnums = Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Main.MaterialPriceLists;

public class ManageSingleCustomerOverlayMaterialPricesViewModel : ManageCustomerOverlayMaterialPricesViewModelBase
    {
        /// <summary>
        /// Id used as the key for the General column in each row's OverlaysByCustomerId and in the
        /// customerIds passed to the grid builders. The customer lookup filters it out.
        /// </summary>
        private const int GeneralSettingsId = -1;

        /// <summary>
        /// Id that, like GeneralSettingsId, is never accepted as the default selected customer in
        /// LoadPossibleCustomers.
        /// </summary>
        private const int AllSettingsId = -2;

        /// <summary>
        /// Decimal places for every editable price column, given by the caller at construction.
        /// </summary>
        private readonly int _priceValuesDecimals;

        /// <summary>
        /// Backing field for the customer lookup form, set once by
        /// CreateAndSetCustomerSelectionFormContext.
        /// </summary>
        private INorrorelFormContext? _selectCustomerFormContextField;


        public INorrorelFormContext? SelectCustomerFormContext
        {
            get => _selectCustomerFormContextField;
            set
            {
                // Equal assignments return early, so no change notification is raised for them.
                if (Equals(_selectCustomerFormContextField, value)) return;
                _selectCustomerFormContextField = value;
                OnPropertyChanged(nameof(SelectCustomerFormContext));
            }
        }

        /// <summary>
        /// The customer whose overlay column is editable. Several members read its Id without a
        /// null check, so it must be set before rows are loaded.
        /// </summary>
        private ListCustomer? _selectedCustomerField;
        
        public ListCustomer? SelectedCustomer
        {
            get => _selectedCustomerField;
            set
            {
                // Because equal values return early, SelectedCustomerChanged sets null and then
                // the old value to force notifications when it restores a selection.
                if (Equals(_selectedCustomerField, value)) return;
                _selectedCustomerField = value;
                // CanSave and CanExecuteResetOverlays both depend on the selected customer, so
                // their notifications are raised here as well.
                OnPropertyChanged(nameof(CanSave));
                OnPropertyChanged(nameof(CanExecuteResetOverlays));
                OnPropertyChanged(nameof(SelectedCustomer));
            }
        }
        
        /// <summary>
        /// Customers the user may read, filled by LoadPossibleCustomers. It is the item source for
        /// the customer lookup and the pool from which the default selection is chosen.
        /// </summary>
        private List<ListCustomer> _cachedListCustomersField = [];

        public List<ListCustomer> CachedListCustomers
        {
            get => _cachedListCustomersField;
            set
            {
                if (Equals(_cachedListCustomersField, value)) return;
                _cachedListCustomersField = value;
                OnPropertyChanged(nameof(CachedListCustomers));
            }
        }
        
        /// <summary>
        /// Form holding the display currency lookup, built by CreateVisualCurrencyFormContext.
        /// </summary>
        private NorrorelFormContext2<ManageSingleCustomerOverlayMaterialPricesViewModel>? _visualCurrencyContextField;

        public NorrorelFormContext2<ManageSingleCustomerOverlayMaterialPricesViewModel>? VisualCurrencyContext
        {
            get => _visualCurrencyContextField;
            set
            {
                if (Equals(_visualCurrencyContextField, value)) return;
                _visualCurrencyContextField = value;
                OnPropertyChanged(nameof(VisualCurrencyContext));
            }
        }
        
        
        /// <summary>
        /// Title token, fixed in the constructor from the customer type token and the price list's
        /// code and description.
        /// </summary>
        public override NorrorelTranslateToken DisplayToken { get; }
        
        public override NorrorelImage Image => BestmixDomainType.MaterialPriceListCustomerOverlay.Image;

        /// <summary>
        /// Stores the decimals, creates the working data set from ClientContext, and gets or
        /// creates the window setting for this dialog, passing 1400 and 700. For a list with code
        /// "A1" and no description, the title's second parameter becomes "A1 - " followed by
        /// whatever DescriptionOrNoDescription returns.
        /// </summary>
        public ManageSingleCustomerOverlayMaterialPricesViewModel(MaterialPriceList entity, int priceValuesDecimals, AllProductsCache allProductsCache)
            : base(entity, allProductsCache)
        {
            _priceValuesDecimals = priceValuesDecimals;
            _workingDataSet = new WorkingDataSet(ClientContext);
            WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(NorrorelEnums.UserSettingKey.MaterialPriceListOverlay_SingleCustomer_Dialog, 1400, 700);
            
            DisplayToken = BestmixToken.UiLabel_MaterialPriceListOverlayTitle.WithParams(
                [BestmixDomainType.Customer.TranslateToken,
                Entity.Code + " - " + Entity.DescriptionOrNoDescription]);
        }

        /// <summary>
        /// The order matters. LoadPossibleCustomers fills CachedListCustomers and SelectedCustomer
        /// before the lookup is built from them. InitializeVisualCurrency sets VisualCurrency
        /// before LoadDataRows reads VisualCurrency.Id.
        /// </summary>
        public override async Task OnInitialized()
        {
            using (WaitCursor.CreateWaitCursor())
            {
                using (new BusyIndicator(this))
                {
                    await base.OnInitialized();
                    await LoadPossibleCustomers();
                    CreateButtonBar();
                    await CreateAndSetCustomerSelectionFormContext();
                    await InitializeVisualCurrency();
                    await LoadDataRows();
                }
            }
        }

        /// <summary>
        /// Clears all three grid contexts, asks the helper for this customer's rows in the display
        /// currency, and then rebuilds each grid with the General column followed by the selected
        /// customer's column.
        /// </summary>
        private async Task LoadDataRows()
        {
            using (new BusyIndicator(this, this))
            {
                // The grid contexts are cleared before the await, so no grid is left bound to rows
                // that are about to be replaced.
                IngredientGridContext = null;
                RecipeGridContext = null;
                ProductGridContext = null;
                var customerPriceData = await _overlayPricesHelper.LoadDataRowsForSingleCustomerPrices(
                    SelectedCustomer!.Id, Entity, VisualCurrency.Id,
                    CachedListIngredients, CachedListRecipes, CachedListProducts);

                IngredientRows = customerPriceData.IngredientRows;
                RecipeRows = customerPriceData.RecipeRows;
                ProductRows = customerPriceData.ProductRows;
                
                // Each list passed here sets the column order: General first, then the selected
                // customer. Every row's OverlaysByCustomerId must hold an entry for both ids.
                SetIngredientGridContext([GeneralSettingsId, SelectedCustomer.Id]);
                SetRecipeGridContext([GeneralSettingsId, SelectedCustomer.Id]);
                SetProductGridContext([GeneralSettingsId, SelectedCustomer.Id]);
            }
        }

        /// <summary>
        /// Builds the ingredient grid. Fixed label columns share one empty, fixed band, and each id
        /// in customerIds gets its own band with one price column.
        /// </summary>
        private void SetIngredientGridContext(List<int> customerIds)
        {
            var ingredientGridContext = new NorrorelGridContext<CustomerPriceOverlayMaterialRow<ListIngredient>>();

            ingredientGridContext.AllowCopyColumnTo = false;
            ingredientGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Material.Code);
            ingredientGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Material.DescriptionText);
            ingredientGridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Material.ExtendedDescriptionText).WithIsVisible(false);
            ingredientGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Material.Folder.DisplayValue);
            ingredientGridContext.AddFieldLabel(BestmixToken.Field_Unit, x => x.DisplayUnit);
            // Only the label fields exist at this point, so ForEach assigns the fixed band to them
            // alone. The price fields added later get their own bands.
            var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.Empty).WithIsFixed();
            ingredientGridContext.GridFields.ForEach(x => x.Band = emptyBand);
            ingredientGridContext.GridBands.Add(emptyBand);

            // One row is enough to read each customer's code and description for the band caption.
            // With no rows, no price columns are added at all.
            var anyRow = IngredientRows.FirstOrDefault();
            if (anyRow != null)
            {
                // Each lambda below captures its own customerId for its iteration, so every column
                // reads and writes only its own customer's overlay.
                foreach (var customerId in customerIds)
                {
                    // Key for the band's and column's stored layout. For list 12 and customer 5
                    // this is "12_5". The General column uses the Field_General token's string.
                    var rowDisplayTokenValue = customerId == GeneralSettingsId
                        ? (string)BestmixToken.Field_General
                        : $"{Entity.Id}_{customerId}";

                    var overlay = anyRow.OverlaysByCustomerId[customerId];

                    var caption = customerId == GeneralSettingsId
                        ? BestmixToken.Field_General.TokenTranslatedValue
                        : $"{overlay.Customer.Code} - {overlay.Customer.DescriptionOrNoDescription}";

                    var userSettingGroup = new NorrorelGridBand(NorrorelTranslateToken.FromText([caption]))
                        .WithHasDynamicUserSetting(rowDisplayTokenValue);
                    
                    ingredientGridContext.GridBands.Add(userSettingGroup);
                    
                    // The column is editable if at least one row's overlay for this customer is
                    // not readonly. WithDynamicIsReadonly then locks individual cells whose
                    // overlay is readonly.
                    var customerIdNotReadonly = IngredientRows.FirstOrDefault(x => !x.OverlaysByCustomerId[customerId].IsReadonly) != null;

                    var gridField = ingredientGridContext.AddFieldNumeric(BestmixToken.Field_Price,
                        x => x.OverlaysByCustomerId[customerId].VisualValue,
                        isEditable: customerIdNotReadonly, numberOfDecimals: _priceValuesDecimals)
                        .WithDynamicIsReadonly<CustomerPriceOverlayMaterialRow<ListIngredient>>(x => x.OverlaysByCustomerId[customerId].IsReadonly)
                        .WithDecorator<CustomerPriceOverlayMaterialRow<ListIngredient>>(x => _overlayPricesHelper.ValueDecorating(x.CurrentRow.OverlaysByCustomerId[customerId]),
                            x => x.OverlaysByCustomerId[customerId].InheritedFromCustomerId)
                        .WithIsSortable(false)
                        .WithHasDynamicUserSetting(rowDisplayTokenValue, BestmixToken.Field_Price);

                    // Bulk replace is offered only on customer columns, never on the General
                    // column.
                    if (customerId != GeneralSettingsId)
                    {
                        gridField.OnColumnReplaceValues = x => ReplacePriceValue<ListIngredient>(x, customerId, caption);
                    }

                    // Only the selected customer's column routes user edits to the helper's
                    // ValueEdited, so General values shown next to it cannot be edited here.
                    if (customerId == SelectedCustomer!.Id)
                    {
                        gridField.OnGridCellUserEdited = x => _overlayPricesHelper.ValueEdited<ListIngredient>(x, customerId);
                    }

                    gridField.Band = userSettingGroup;
                }
            }

            ingredientGridContext.ShowAutoFilterRow = true;
            // DynamicItems and DynamicFixedFilter are lambdas, so the grid reads the current
            // IngredientRows and filter each time. Reassigning the list, as ResetOverlays does, is
            // picked up without rebuilding the context.
            ingredientGridContext.DynamicItems = () => IngredientRows;
            ingredientGridContext.DynamicFixedFilter = () => IngredientPricesFilter;
            ingredientGridContext.UserSettings = UserSettingsService.Controls
                .GetOrCreateUserSetting(NorrorelEnums.UserSettingKey
                    .MaterialPriceListOverlay_SingleCustomer_IngredientPricesGrid);
            IngredientGridContext = ingredientGridContext;
        }

        /// <summary>
        /// Same layout as the ingredient grid. Version, version information and Default columns
        /// appear only when recipe versions are enabled, and Status only when statuses are enabled.
        /// </summary>
        private void SetRecipeGridContext(List<int> customerIds)
        {
            var recipeGridContext = new NorrorelGridContext<CustomerPriceOverlayMaterialRow<ListRecipe>>();

            recipeGridContext.AllowCopyColumnTo = false;
            recipeGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Material.Code);
            recipeGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Material.DescriptionText);
            recipeGridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Material.ExtendedDescriptionText).WithIsVisible(false);
            recipeGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Material.Folder.DisplayValue);
            recipeGridContext.AddFieldLabel(BestmixToken.Field_Site, x => x.Material.Site.DescriptionText);
            if (ApplicationSettings.UseRecipeVersions)
            {
                recipeGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Version, x => x.Material.Version);
                recipeGridContext.AddFieldLabel(NorrorelTranslateToken.Field_VersionInformation, x => x.Material.VersionInformation);
            }

            if (ApplicationSettings.UseStatuses)
                recipeGridContext.AddFieldLabel(BestmixToken.Field_Status, x => x.Material.Status.DescriptionOrNoDescription);
            if (ApplicationSettings.UseRecipeVersions)
                recipeGridContext.AddFieldCheckBox(BestmixToken.Field_Default, x => x.Material.ActiveVersion);
            recipeGridContext.AddFieldLabel(BestmixToken.Field_Unit, x => x.DisplayUnit);
            var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.Empty).WithIsFixed();
            recipeGridContext.GridFields.ForEach(x => x.Band = emptyBand);
            recipeGridContext.GridBands.Add(emptyBand);

            // With no recipe rows the grid keeps only the label columns, because captions come
            // from the first row's overlays.
            var anyRow = RecipeRows.FirstOrDefault();
            if (anyRow != null)
            {
                foreach (var customerId in customerIds)
                {
                    var rowDisplayTokenValue = customerId == GeneralSettingsId
                        ? (string)BestmixToken.Field_General
                        : $"{Entity.Id}_{customerId}";

                    var overlay = anyRow.OverlaysByCustomerId[customerId];

                    var caption = customerId == GeneralSettingsId
                        ? BestmixToken.Field_General.TokenTranslatedValue
                        : overlay.Customer.Code + " - " + overlay.Customer.DescriptionOrNoDescription;

                    var userSettingGroup = new NorrorelGridBand(NorrorelTranslateToken.FromText([caption]))
                        .WithHasDynamicUserSetting(rowDisplayTokenValue);

                    recipeGridContext.GridBands.Add(userSettingGroup);

                    // Editable when any recipe row has a non-readonly overlay for this customer.
                    // Per-cell readonly is still decided per row by WithDynamicIsReadonly.
                    var customerIdNotReadonly = RecipeRows.FirstOrDefault(x => !x.OverlaysByCustomerId[customerId].IsReadonly) != null;

                    var gridField = recipeGridContext.AddFieldNumeric(BestmixToken.Field_Price,
                        x => x.OverlaysByCustomerId[customerId].VisualValue,
                        isEditable: customerIdNotReadonly, numberOfDecimals: _priceValuesDecimals)
                        .WithDynamicIsReadonly<CustomerPriceOverlayMaterialRow<ListRecipe>>(x => x.OverlaysByCustomerId[customerId].IsReadonly)
                        .WithDecorator<CustomerPriceOverlayMaterialRow<ListRecipe>>(x => _overlayPricesHelper.ValueDecorating(x.CurrentRow.OverlaysByCustomerId[customerId]),
                            x => x.OverlaysByCustomerId[customerId].InheritedFromCustomerId)
                        .WithIsSortable(false)
                        .WithHasDynamicUserSetting(rowDisplayTokenValue, BestmixToken.Field_Price);
                    
                    if (customerId != GeneralSettingsId)
                    {
                        // The caption is passed on so the replace dialog title names the column's
                        // customer.
                        gridField.OnColumnReplaceValues = x => ReplacePriceValue<ListRecipe>(x, customerId, caption);
                    }

                    if (customerId == SelectedCustomer!.Id)
                    {
                        // Edits are forwarded together with the column's captured customerId.
                        gridField.OnGridCellUserEdited = x => _overlayPricesHelper.ValueEdited<ListRecipe>(x, customerId);
                    }

                    gridField.Band = userSettingGroup;
                }
            }

            recipeGridContext.ShowAutoFilterRow = true;
            // The grid re-reads RecipeRows through this lambda, so later reassignments show up.
            recipeGridContext.DynamicItems = () => RecipeRows;
            recipeGridContext.DynamicFixedFilter = () => RecipePricesFilter;
            recipeGridContext.UserSettings = UserSettingsService.Controls
                .GetOrCreateUserSetting(NorrorelEnums.UserSettingKey
                    .MaterialPriceListOverlay_SingleCustomer_RecipePricesGrid);
            RecipeGridContext = recipeGridContext;
        }

        /// <summary>
        /// Same layout again, except that version, version information and Active columns are
        /// always added for products. Only Status depends on a setting.
        /// </summary>
        private void SetProductGridContext(List<int> customerIds)
        {
            var productGridContext = new NorrorelGridContext<CustomerPriceOverlayMaterialRow<ListProduct>>();

            productGridContext.AllowCopyColumnTo = false;
            productGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Material.Code);
            productGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Material.DescriptionText);
            productGridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Material.ExtendedDescriptionText).WithIsVisible(false);
            productGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Material.Folder.DisplayValue);
            productGridContext.AddFieldLabel(BestmixToken.Field_Site, x => x.Material.Site.DescriptionText);
            productGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Version, x => x.Material.Version);
            productGridContext.AddFieldLabel(NorrorelTranslateToken.Field_VersionInformation, x => x.Material.VersionInformation);
            if (ApplicationSettings.UseStatuses)
                productGridContext.AddFieldLabel(BestmixToken.Field_Status, x => x.Material.Status.DescriptionOrNoDescription);
            productGridContext.AddFieldCheckBox(BestmixToken.Field_Active, x => x.Material.ActiveVersion);
            productGridContext.AddFieldLabel(BestmixToken.Field_Unit, x => x.DisplayUnit);
            var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.Empty).WithIsFixed();
            productGridContext.GridFields.ForEach(x => x.Band = emptyBand);
            productGridContext.GridBands.Add(emptyBand);

            // With no product rows the price bands are skipped, because captions come from the
            // first row.
            var anyRow = ProductRows.FirstOrDefault();
            if (anyRow != null)
            {
                foreach (var customerId in customerIds)
                {
                    var rowDisplayTokenValue = customerId == GeneralSettingsId
                        ? (string)BestmixToken.Field_General
                        : $"{Entity.Id}_{customerId}";

                    var overlay = anyRow.OverlaysByCustomerId[customerId];

                    var caption = customerId == GeneralSettingsId
                        ? BestmixToken.Field_General.TokenTranslatedValue
                        : overlay.Customer.Code + " - " + overlay.Customer.DescriptionOrNoDescription;

                    var userSettingGroup = new NorrorelGridBand(NorrorelTranslateToken.FromText([caption]))
                        .WithHasDynamicUserSetting(rowDisplayTokenValue);

                    productGridContext.GridBands.Add(userSettingGroup);

                    // True if any product row's overlay for this customer is editable.
                    var customerIdNotReadonly = ProductRows.FirstOrDefault(x => !x.OverlaysByCustomerId[customerId].IsReadonly) != null;

                    var gridField = productGridContext.AddFieldNumeric(BestmixToken.Field_Price,
                        x => x.OverlaysByCustomerId[customerId].VisualValue,
                        isEditable: customerIdNotReadonly, numberOfDecimals: _priceValuesDecimals)
                        .WithDynamicIsReadonly<CustomerPriceOverlayMaterialRow<ListProduct>>(x => x.OverlaysByCustomerId[customerId].IsReadonly)
                        .WithDecorator<CustomerPriceOverlayMaterialRow<ListProduct>>(x => _overlayPricesHelper.ValueDecorating(x.CurrentRow.OverlaysByCustomerId[customerId]),
                            x => x.OverlaysByCustomerId[customerId].InheritedFromCustomerId)
                        .WithIsSortable(false)
                        .WithHasDynamicUserSetting(rowDisplayTokenValue, BestmixToken.Field_Price);

                    if (customerId != GeneralSettingsId)
                    {
                        gridField.OnColumnReplaceValues = x => ReplacePriceValue<ListProduct>(x, customerId, caption);
                    }

                    if (customerId == SelectedCustomer!.Id)
                    {
                        gridField.OnGridCellUserEdited = x => _overlayPricesHelper.ValueEdited<ListProduct>(x, customerId);
                    }

                    gridField.Band = userSettingGroup;
                }
            }

            productGridContext.ShowAutoFilterRow = true;
            // The grid re-reads ProductRows, so the list reassigned in ResetOverlays is shown.
            productGridContext.DynamicItems = () => ProductRows;
            productGridContext.DynamicFixedFilter = () => ProductPricesFilter;
            productGridContext.UserSettings = UserSettingsService.Controls
                .GetOrCreateUserSetting(NorrorelEnums.UserSettingKey
                    .MaterialPriceListOverlay_SingleCustomer_ProductPricesGrid);
            ProductGridContext = productGridContext;
        }

        /// <summary>
        /// Opens a numeric replace dialog for the rows the grid passes in. When the dialog runs its
        /// callback, every row's selected-customer overlay is updated. If rows is null or empty,
        /// nothing is shown.
        /// </summary>
        private async Task ReplacePriceValue<TListObject>(IList rows, int customerId, string caption)
            where TListObject : class, IListObject
        {
            if (rows is {Count: > 0})
            {
                var dialog = new ReplaceNumericalDialogViewModel(
                    BestmixToken.UiLabel_ReplacePriceValue.WithParams([caption]),
                    ReplaceInputType.AllOnly, inputFields =>
                    {
                        // When the column belongs to the selected customer, each overlay applies
                        // the chosen option to its own current value.
                        if (customerId == SelectedCustomer!.Id)
                        {
                            var enumerable = rows.Cast<CustomerPriceOverlayMaterialRow<TListObject>>()
                                .Select(x => (row: x, value: x.OverlaysByCustomerId[customerId]))
                                .ToList();
                            foreach (var (row, value) in enumerable)
                            {
                                // After each overlay changes, inheritance is recomputed for the
                                // whole row, and a notification on OverlaysByCustomerId makes the
                                // grid redraw every price cell of that row.
                                value.ReplacePriceValue(inputFields.SelectedReplaceOptionName,
                                    inputFields.NumericDoubleInput,
                                    inputFields.NumericDoubleOldValue);
                                _overlayPricesHelper.ApplyOverlayInheritance(row.OverlaysByCustomerId);
                                row.NotifyOfPropertyChange(nameof(row.OverlaysByCustomerId));
                            }
                        }
                        else
                        {
                            // When the column's customer differs from the selected one, the result
                            // is still written to the selected customer's overlay. The column
                            // customer's visual value is the base, so the value is carried across
                            // into the editable overlay.
                            var enumerable = rows.Cast<CustomerPriceOverlayMaterialRow<TListObject>>()
                                .Select(x => (row: x, value: x.OverlaysByCustomerId[SelectedCustomer!.Id]))
                                .ToList();
                            foreach (var (row, value) in enumerable)
                            {
                                var oldValue = row.OverlaysByCustomerId[customerId].VisualValue;
                                value.ReplacePriceValue(oldValue, inputFields.SelectedReplaceOptionName,
                                    inputFields.NumericDoubleInput,
                                    inputFields.NumericDoubleOldValue);
                                _overlayPricesHelper.ApplyOverlayInheritance(row.OverlaysByCustomerId);
                                row.NotifyOfPropertyChange(nameof(row.OverlaysByCustomerId));
                            }
                        }

                        // The callback does all its work synchronously, so it returns an already
                        // completed task.
                        return Task.CompletedTask;
                    });


                await DialogProvider.ShowDialog(dialog);
            }
        }

        /// <summary>
        /// Customers are narrowed twice: first to those with read permission, then by the
        /// permission rules on the overlay's CustomerId property for read access.
        /// </summary>
        private async Task LoadPossibleCustomers()
        {
            var customers = (await ApiClient.GetListObjects<ListCustomer>())
                .Where(x => x.HasReadPermission)
                .ToList();

            customers = Permissions.FilterForGivenDomainTypeSecurityProperty(customers,
                BestmixDomainType.MaterialPriceListCustomerOverlay, nameof(MaterialPriceListCustomerOverlay.CustomerId),
                EntityPermission.Read);

            CachedListCustomers = customers;

            // Uses the working data set's customer when it is a real id found in the list.
            // Otherwise, for example for -1, -2 or an id no longer readable, falls back to the
            // first real customer. If the list has none, SelectedCustomer stays null.
            SelectedCustomer = (_workingDataSet.CustomerId is not (GeneralSettingsId or AllSettingsId)
                ? CachedListCustomers.FirstOrDefault(s => s.Id == _workingDataSet.CustomerId)
                : null)
                ?? CachedListCustomers.FirstOrDefault(x => x.Id is not (GeneralSettingsId or AllSettingsId));
        }

        /// <summary>
        /// Builds the customer lookup bound to SelectedCustomer, filled from CachedListCustomers,
        /// with the General id filtered out. SelectedCustomerChanged is its selection callback.
        /// </summary>
        private async Task CreateAndSetCustomerSelectionFormContext()
        {
            var formContext = await CommonFormContexts.CreateFormContextForLookupWithSelect<
                ManageSingleCustomerOverlayMaterialPricesViewModel, ListCustomer>(this,
                BestmixDomainType.Customer.TranslateToken, x => x.SelectedCustomer, false, false,
                SelectedCustomerChanged,
                new NorrorelFilter<ListCustomer>(x => x.Id, NorrorelFilterOperator.NotEquals, GeneralSettingsId),
                false, true, DisplayWidth._300, null, CachedListCustomers, false, false, true);
            
            formContext.ShowLabels = true;
            SelectCustomerFormContext = formContext;
        }
        
        /// <summary>
        /// Handles a new pick in the customer lookup. Pending edits are settled first, because
        /// reloading the rows replaces every overlay object.
        /// </summary>
        private async Task SelectedCustomerChanged(IEnumerable<ListCustomer> arg)
        {
            if (await HasPendingChanges())
            {
                var dialogResult =
                    DialogProvider.ShowMessageBox(this, NorrorelTranslateToken.MsgBox_SavePendingChanges_Default,
                        NorrorelTranslateToken.MsgBox_SavePendingChangesTitle, MsgBoxButton.YesNoCancel, MsgBoxImage.Error);

                // Yes saves before switching. No resets CurrentPersistedValue to
                // OriginalPersistedValue, which this loop does only for IngredientRows.
                if (dialogResult == true)
                {
                    await SaveChanges();
                }
                else if (dialogResult == false)
                {
                    foreach (var customerRow in IngredientRows)
                    {
                        foreach (var overlay in customerRow.OverlaysByCustomerId.Values)
                        {
                            overlay.CurrentPersistedValue = overlay.OriginalPersistedValue;
                        }
                    }
                }
                else
                {
                    // Cancel keeps the current customer. Setting null and then the old value
                    // raises change notifications that the equality check would otherwise
                    // suppress, so the lookup shows the old customer again. The method returns
                    // before any reload.
                    var temp = SelectedCustomer;
                    SelectedCustomer = null;
                    SelectedCustomer = temp;
                    return;
                }
            }


            // Takes the first picked customer, which is null for an empty pick. It then re-runs
            // the three filter queries and reloads rows and grids for that customer.
            SelectedCustomer = arg.FirstOrDefault();
            IngredientFilterControlViewModel.ExecuteQuery();
            RecipeFilterControlViewModel.ExecuteQuery();
            ProductFilterControlViewModel.ExecuteQuery();
            await LoadDataRows();
        }

        /// <summary>
        /// Loads all currency units and selects the one whose id matches the stored user setting.
        /// First throws if that id is not among them, so the setting must name an existing currency
        /// unit.
        /// </summary>
        private async Task InitializeVisualCurrency()
        {
            var visualCurrencies = await ApiClient.GetListObjects<ListUnit>(
                new ApiFilter { { "DomainSubTypeName", BestmixUnitType.CurrencyUnit.Name } });

            var visualCurrencyId = VisualCurrencyUserSetting;

            var visualCurrency = visualCurrencies.First(x => x.Id == visualCurrencyId);
            VisualCurrency = visualCurrency;

            CreateVisualCurrencyFormContext(visualCurrencies);
        }

        /// <summary>
        /// Builds a label-less lookup bound to VisualCurrency with the loaded currencies as
        /// choices. Clearing and null input are disabled, so a currency is always selected, and a
        /// change goes to OnVisualCurrencySelected.
        /// </summary>
        private void CreateVisualCurrencyFormContext(IEnumerable<ListUnit> currencies)
        {
            var visualCurrencyFormContext = new NorrorelFormContext2<ManageSingleCustomerOverlayMaterialPricesViewModel>(this);

            var listObjectGridContext = GridContextBuilder.CreateLookupEditContext(currencies);
            
            visualCurrencyFormContext.AddFieldLookupedit(NorrorelTranslateToken.Empty, x => x.VisualCurrency,
                    listObjectGridContext, DisplayWidth._150,
                    onFieldUserEdited: OnVisualCurrencySelected)
                .WithWatermarkToken(BestmixToken.Field_Currency).WithHideClear().WithAllowNullInput(false);

            visualCurrencyFormContext.ShowLabels = false;
            VisualCurrencyContext = visualCurrencyFormContext;
        }

        /// <summary>
        /// Both need a selected customer and update permission for that customer's overlay on this
        /// price list.
        /// </summary>
        public override bool CanSave => SelectedCustomer != null && _overlayPricesHelper.HasUpdatePermissionForCustomerOverlay(SelectedCustomer.Id, Entity.Id);
        public override bool CanExecuteResetOverlays => SelectedCustomer != null && _overlayPricesHelper.HasUpdatePermissionForCustomerOverlay(SelectedCustomer.Id, Entity.Id);

        /// <summary>
        /// After an OK confirmation, resets the selected customer's overlays in all three grids.
        /// Reassigning each list raises its property change, and the grids read the new list
        /// through their DynamicItems lambdas.
        /// </summary>
        protected override void ResetOverlays()
        {
            var dialogResult = DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_ResetMaterialOverlaysOfAllPriceOverlays, 
                BestmixToken.UILabel_ResetOverlays, MsgBoxButton.OKCancel, MsgBoxImage.Warning);
            if (dialogResult == true)
            {
                using (WaitCursor.CreateWaitCursor())
                {
                    IngredientRows = ResetOverlaysForMaterial(IngredientRows);
                    RecipeRows = ResetOverlaysForMaterial(RecipeRows);
                    ProductRows = ResetOverlaysForMaterial(ProductRows);
                }
            }
        }

        /// <summary>
        /// Returns a new list holding the same row objects. In each row, only overlays whose
        /// CustomerId equals the selected customer are cleared: ReplaceWith with a null value.
        /// Inheritance is then reapplied, so those cells can take inherited values again.
        /// </summary>
        private List<CustomerPriceOverlayMaterialRow<TListObject>> ResetOverlaysForMaterial<TListObject>(
            List<CustomerPriceOverlayMaterialRow<TListObject>> inputRows)
            where TListObject : class, IListObject
        {
            var rows = inputRows.ToList();
            foreach (var row in rows)
            {
                foreach (var value in
                         row.OverlaysByCustomerId.Values.Where(o => o.CustomerId == SelectedCustomer!.Id))
                {
                    value.ReplacePriceValue(NorrorelReplaceDialogOption.ReplaceWith.Name, null, null);
                }

                _overlayPricesHelper.ApplyOverlayInheritance(row.OverlaysByCustomerId);
            }

            return rows;
        }

        /// <summary>
        /// Returns an empty list when no customer is selected and a single id otherwise. Only the
        /// selected customer's overlay counts as this view's own.
        /// </summary>
        protected override List<int> GetSelectedCustomersIds()
        {
            return SelectedCustomer == null ? [] : [SelectedCustomer.Id];
        }
        
    }
