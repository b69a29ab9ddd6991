/*
 * Drives a dialog that edits the per-customer overlay prices of one ingredient pricelist (Entity)
 * for a single chosen customer. OnInitialized builds the state in a fixed order: it loads the
 * customers and chooses one, loads the ingredients and the folder navigation, reads the visual
 * currency and price view from user settings, and only then asks
 * IngredientPricelistCustomerOverlayPricesHelper for the rows and builds the grid. The grid has
 * one price column for the general id -1 and one for the selected customer, and only the selected
 * customer's column is editable. A folder filter and a price-view filter are combined into
 * PricesFilter and assigned as the grid's FixedFilter. Switching customers first settles pending
 * edits, switching currency rescales the loaded rows in place, and saving hands all rows to the
 * helper.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Dialog;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Enums.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ButtonBar;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.IngredientPricelistOverlays;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.Replace;
using Bestmix.Frontend.ViewModels.Dtos.PriceOverlay;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.IngredientPricelistOverlayPrices;
using System.Collections;
using System.Linq.Expressions;
using DomainTypes = Bestmix.Domain.DomainTypes;

namespace Bestmix.Frontend.ViewModels.Main.IngredientPricelists
{
    /// <summary>
    /// Expects SelectedCustomer and VisualCurrency to be set by OnInitialized before the grid,
    /// CanSave or CanExecuteFunction are used, because those read their Id directly.
    /// </summary>
    public class ManageSingleCustomerOverlayPricesViewModel : ViewModelBase, ICanSaveAndClose, IHasButtonBar, IHasButtonBarAutomationID, IHasWindowUserSetting
    {
        /// <summary>
        /// Built from ClientContext in the constructor; only its CustomerId is read here, to
        /// preselect a customer.
        /// </summary>
        private readonly WorkingDataSet _workingDataSet;
        /// <summary>
        /// Decimal places passed to each numeric price column when SetDataGridContext builds the
        /// grid.
        /// </summary>
        private readonly int _priceValuesDecimals;
        /// <summary>
        /// Does the loading, conversion, inheritance, cell decoration, edit handling, saving and
        /// permission checks for the rows this view model holds.
        /// </summary>
        private readonly IngredientPricelistCustomerOverlayPricesHelper _overlayPricesHelper;
        /// <summary>
        /// Customers the user may read, further narrowed by the overlay security property; also
        /// serves as the item list of the customer lookup.
        /// </summary>
        private List<ListCustomer> _cachedListCustomers = new();
        private NorrorelMenuItemCollection _buttons;
        private INorrorelFormContext _selectCustomerFormContext;
        private ListCustomer _selectedCustomer;
        private List<ListIngredient> _cachedListIngredients = new();
        private FolderNavigationViewModel<ListIngredient> _ingredientFolderNavigation;
        private NorrorelFormContext2<ManageSingleCustomerOverlayPricesViewModel> _visualCurrencyContext;
        private ListUnit _visualCurrency;
        private NorrorelMenuItemCollection _ingredientPricesButtons;
        private NorrorelFilterDropdownContext _ingredientPricesFilterDropdownContext;
        /// <summary>
        /// Name of the BestmixEntityViewFilter currently chosen, persisted in user settings and
        /// compared by ApplyFilterPriceView.
        /// </summary>
        private string _priceViewName;
        /// <summary>
        /// Key under which the chosen price view name is stored in the filter dropdown's
        /// SelectedFilterValues.
        /// </summary>
        private NorrorelEnum _priceViewToken;
        private NorrorelGridContext<CustomerPriceOverlayIngredientRow> _dataGridContext;
        private List<CustomerPriceOverlayIngredientRow> _rows = new();
        /// <summary>
        /// Restricts rows to the folder picked in the folder navigation; combined with the
        /// price-view filter in PricesFilter.
        /// </summary>
        private NorrorelFilter<CustomerPriceOverlayIngredientRow> _ingredientPricesFolderFilter;
        private NorrorelFilter<CustomerPriceOverlayIngredientRow> _ingredientPricesPriceViewFilter;
        public string ButtonBarAutomationID => AutomationIdHelper.GetAutomationIdForToolBar(this.DisplayToken);

        public NorrorelMenuItemCollection Buttons
        {
            get => _buttons;
            set
            {
                if (Equals(_buttons, value)) return;
                _buttons = value;
                this.OnPropertyChanged(() => Buttons);
            }
        }

        public INorrorelFormContext SelectCustomerFormContext
        {
            get => _selectCustomerFormContext;
            set
            {
                if (Equals(_selectCustomerFormContext, value)) return;
                _selectCustomerFormContext = value;
                this.OnPropertyChanged(() => SelectCustomerFormContext);
            }
        }

        public ListCustomer SelectedCustomer
        {
            get => _selectedCustomer;
            set
            {
                if (Equals(_selectedCustomer, value)) return;
                _selectedCustomer = value;
                // CanSave and CanExecuteFunction are computed from SelectedCustomer.Id, so their
                // bindings, including the reset button's command, must be told to re-evaluate too.
                this.OnPropertyChanged(() => CanSave);
                this.OnPropertyChanged(() => CanExecuteFunction);
                this.OnPropertyChanged(() => SelectedCustomer);
            }
        }

        public List<ListCustomer> CachedListCustomers
        {
            get => _cachedListCustomers;
            set
            {
                if (Equals(_cachedListCustomers, value)) return;
                _cachedListCustomers = value;
                this.OnPropertyChanged(() => CachedListCustomers);
            }
        }

        public FolderNavigationViewModel<ListIngredient> IngredientFolderNavigation
        {
            get => _ingredientFolderNavigation;
            set
            {
                if (Equals(_ingredientFolderNavigation, value)) return;
                _ingredientFolderNavigation = value;
                this.OnPropertyChanged(() => IngredientFolderNavigation);
            }
        }

        public List<ListIngredient> CachedListIngredients
        {
            get => _cachedListIngredients;
            set
            {
                if (Equals(_cachedListIngredients, value)) return;
                _cachedListIngredients = value;
                this.OnPropertyChanged(() => CachedListIngredients);
            }
        }

        public NorrorelFormContext2<ManageSingleCustomerOverlayPricesViewModel> VisualCurrencyContext
        {
            get => _visualCurrencyContext;
            set
            {
                if (Equals(_visualCurrencyContext, value)) return;
                _visualCurrencyContext = value;
                this.OnPropertyChanged(() => VisualCurrencyContext);
            }
        }

        public ListUnit VisualCurrency
        {
            get => _visualCurrency;
            set
            {
                if (Equals(_visualCurrency, value)) return;
                _visualCurrency = value;
                this.OnPropertyChanged(() => VisualCurrency);
            }
        }

        public int VisualCurrencyUserSetting
        {
            // Read from the settings store on every access and parsed as JSON, so the setter's
            // plain ToString round-trips: id 12 is stored as "12" and read back as 12.
            get => UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredientPricelist_VisualCurrencyId.Name).FromJson<int>();
            set
            {
                // Skips writing the setting and raising a notification when the stored id already
                // equals the new one.
                if (VisualCurrencyUserSetting == value) return;
                UserSettingsService.Data.SetValueForKey(UserSettingKey.UserSettingsIngredientPricelist_VisualCurrencyId.Name, value.ToString());
                this.OnPropertyChanged(() => VisualCurrencyUserSetting);
            }
        }

        /// <summary>
        /// Evaluated when CreateButtonBar runs, so it fixes the reset button's visibility for the
        /// dialog's lifetime.
        /// </summary>
        private bool HasFunctionResetOverlays => Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientPricelist_PerCustomer_ResetOverlays);

        public NorrorelMenuItemCollection IngredientPricesButtons
        {
            get => _ingredientPricesButtons;
            set
            {
                if (Equals(_ingredientPricesButtons, value)) return;
                _ingredientPricesButtons = value;
                this.OnPropertyChanged(() => IngredientPricesButtons);
            }
        }

        public NorrorelFilterDropdownContext IngredientPricesFilterDropdownContext
        {
            get => _ingredientPricesFilterDropdownContext;
            private set
            {
                if (Equals(_ingredientPricesFilterDropdownContext, value)) return;
                _ingredientPricesFilterDropdownContext = value;
                this.OnPropertyChanged(() => IngredientPricesFilterDropdownContext);
            }
        }

        public string PriceViewName
        {
            get => _priceViewName;
            private set
            {
                if (String.Equals(_priceViewName, value, StringComparison.Ordinal)) return;
                _priceViewName = value;
                this.OnPropertyChanged(() => PriceViewName);
            }
        }

        public NorrorelEnum PriceViewToken
        {
            get => _priceViewToken;
            private set
            {
                if (Equals(_priceViewToken, value)) return;
                _priceViewToken = value;
                this.OnPropertyChanged(() => PriceViewToken);
            }
        }

        public NorrorelGridContext<CustomerPriceOverlayIngredientRow> DataGridContext
        {
            get => _dataGridContext;
            set
            {
                if (Equals(_dataGridContext, value)) return;
                _dataGridContext = value;
                this.OnPropertyChanged(() => DataGridContext);
            }
        }

        /// <summary>
        /// List of all available ingredients (including overlays info)
        /// </summary>
        public List<CustomerPriceOverlayIngredientRow> Rows
        {
            get => _rows;
            set
            {
                if (Equals(_rows, value)) return;
                _rows = value;
                this.OnPropertyChanged(() => Rows);
            }
        }

        private NorrorelFilter<CustomerPriceOverlayIngredientRow> IngredientPricesFolderFilter
        {
            get => _ingredientPricesFolderFilter;
            set
            {
                if (Equals(_ingredientPricesFolderFilter, value)) return;
                _ingredientPricesFolderFilter = value;
                // PricesFilter is built from both filters, so a change to either must announce
                // PricesFilter as well.
                this.OnPropertyChanged(() => PricesFilter);
                this.OnPropertyChanged(() => IngredientPricesFolderFilter);
            }
        }

        private NorrorelFilter<CustomerPriceOverlayIngredientRow> IngredientPricesPriceViewFilter
        {
            get => _ingredientPricesPriceViewFilter;
            set
            {
                if (Equals(_ingredientPricesPriceViewFilter, value)) return;
                _ingredientPricesPriceViewFilter = value;
                this.OnPropertyChanged(() => PricesFilter);
                this.OnPropertyChanged(() => IngredientPricesPriceViewFilter);
            }
        }

        /// <summary>
        /// A new And filter is created on each read, so the grid only sees a change when
        /// FixedFilter is reassigned, as IngredientFolderChanged and ApplyFilterPriceView do.
        /// </summary>
        public NorrorelFilter<CustomerPriceOverlayIngredientRow> PricesFilter => new(
            NorrorelBooleanOperator.And,
                    IngredientPricesFolderFilter,
                    IngredientPricesPriceViewFilter);

        /// <summary>
        /// Entity where overlays are created.
        /// </summary>
        public IngredientPricelist Entity { get; }

        public override NorrorelTranslateToken DisplayToken { get; }

        public override NorrorelImage Image => DomainTypes.BestmixDomainType.IngredientPricelistCustomerOverlay.Image;

        public WindowUserSetting WindowUserSetting { get; }

        /// <summary>
        /// Performs no loading; all remote data is fetched in OnInitialized. The title combines the
        /// customer type token with "Code - Description" of the pricelist.
        /// </summary>
        public ManageSingleCustomerOverlayPricesViewModel(IngredientPricelist entity, int priceValuesDecimals)
        {
            Entity = entity;
            _priceValuesDecimals = priceValuesDecimals;
            // Must exist before OnInitialized, because LoadPossibleCustomers reads its CustomerId.
            _workingDataSet = new WorkingDataSet(ClientContext);
            // Window size is persisted per dialog key, with 1400 by 700 used when no setting
            // exists yet.
            WindowUserSetting = this.UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.IngredientPricelistOverlay_Dialog, defaultwidth: 1400, defaultheight: 700);
            DisplayToken = BestmixToken.UiLabel_IngredientPricelistOverlayTitle.WithParams(BestmixDomainType.Customer.TranslateToken, Entity.Code + " - " + Entity.DescriptionOrNoDescription);
            _overlayPricesHelper = new IngredientPricelistCustomerOverlayPricesHelper(new BestmixSharedBusinessServices(SharedBusinessServices));
        }

        #region BestmixTypedViewModelBase

        /// <summary>
        /// Order matters: the customer lookup needs CachedListCustomers, LoadDataRows needs
        /// SelectedCustomer and VisualCurrency, and SetDataGridContext needs PriceViewName, which
        /// BuildIngredientPricesButtons sets.
        /// </summary>
        public override async Task OnInitialized()
        {
            using (WaitCursor.CreateWaitCursor())
            using (new BusyIndicator(this))
            {
                await base.OnInitialized();
                this.CreateButtonBar();
                await LoadPossibleCustomers();
                await CreateAndSetCustomerSelectionFormContext();
                var allIngredients = await this.ApiClient.GetListObjects<ListIngredient>();
                // Only ingredients with read permission reach the folder navigation.
                CachedListIngredients = allIngredients.Where(x => x.HasReadPermission).ToList();
                // The folder navigation calls IngredientFolderChanged whenever the user picks a
                // folder.
                IngredientFolderNavigation = new FolderNavigationViewModel<ListIngredient>(CachedListIngredients, IngredientFolderChanged);
                await InitializeVisualCurrency();
                BuildIngredientPricesButtons();
                await LoadDataRows();
            }
        }

        /// <summary>
        /// A null folder or one with HierarchicalId -1 filters on the whole list of folder ids
        /// passed in; any other folder filters on that folder's Id alone.
        /// </summary>
        private void IngredientFolderChanged(NorrorelTranslateToken token, IFolder folder, IEnumerable<int> allFoldersIds)
        {
            IngredientPricesFolderFilter = folder is null || folder.HierarchicalId == -1
                ? new NorrorelFilter<CustomerPriceOverlayIngredientRow>(x => x.Ingredient.FolderId, allFoldersIds)
                : new NorrorelFilter<CustomerPriceOverlayIngredientRow>(x => x.Ingredient.FolderId, folder.Id);

            // Before the grid exists only the filter is stored; SetDataGridContext later applies
            // it through ApplyFilterPriceView, which assigns PricesFilter including this folder
            // filter.
            if (DataGridContext is not null)
                DataGridContext.FixedFilter = PricesFilter;
        }

        #endregion

        #region Load and Create DataGrid

        private async Task LoadDataRows()
        {
            // Marks both the view model and the current grid busy while rows are replaced.
            using (new BusyIndicator(this, DataGridContext))
            {
                // Empties the visible rows before the awaited load, so rows of the previous
                // customer don't stay shown meanwhile.
                Rows = [];
                // Rows come back with overlay values already expressed in the visual currency.
                Rows = await _overlayPricesHelper.LoadDataRowsForSingleCustomerPrices(SelectedCustomer.Id, Entity, VisualCurrency.Id);
                // The grid is rebuilt on every load with two price columns: -1 for the general
                // prices and the selected customer's id.
                this.SetDataGridContext([-1, SelectedCustomer.Id]);
            }
        }

        /// <summary>
        /// Yields null when VisualCurrency is null, since the helper then receives a null currency
        /// id.
        /// </summary>
        private double? CalculateConversionFactor() => _overlayPricesHelper.CalculateConversionFactor(Entity, VisualCurrency?.Id);

        /// <summary>
        /// Builds a new grid on each call: ingredient fields in a fixed unnamed band, then one band
        /// with one price column for each id in customerIds, in list order.
        /// </summary>
        private void SetDataGridContext(List<int> customerIds)
        {
            var grid = new NorrorelGridContext<CustomerPriceOverlayIngredientRow>
            {
                AllowCopyColumnTo = false
            };

            grid.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Ingredient.Code);
            grid.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Ingredient.DescriptionText);
            grid.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Ingredient.ExtendedDescriptionText).WithIsVisible(false);
            grid.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Ingredient.Folder.DisplayValue);
            grid.AddFieldLabel(BestmixToken.Field_Unit, x => x.DisplayUnit);

            // Holds the descriptive ingredient columns as a fixed band with an empty caption.
            var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.Empty).WithIsFixed(true);
            // Runs before any price column exists, so only the five descriptive fields are moved
            // into this band; price columns get their own bands below.
            grid.GridFields.ForEach(x => x.Band = emptyBand);
            grid.GridBands.Add(emptyBand);

            // The price of the ingredient is the same for all customers therefore we display it only once.
            var firstRow = Rows.FirstOrDefault();
            // With no rows no price columns are created at all, since captions and keys are taken
            // from the first row.
            if (firstRow is not null)
            {
                foreach (var customerId in customerIds)
                {
                    // Layout settings are keyed per column: the general column uses the
                    // Field_General token, a customer column uses "pricelistId_customerId", e.g.
                    // pricelist 7 and customer 42 give "7_42".
                    var dynamicSettingKey = customerId == -1
                        ? (string)BestmixToken.Field_General
                        : $"{Entity.Id}_{customerId}";

                    // The dictionary indexer throws KeyNotFoundException if the first row lacks an
                    // entry for this id, so every id passed in must be present in each row.
                    var columnValue = firstRow.OverlaysByCustomerId[customerId];

                    var customerCaption = customerId == -1
                        ? BestmixToken.Field_General.TokenTranslatedValue
                        : columnValue.Customer.Code + " - " + columnValue.Customer.DescriptionOrNoDescription;

                    var customerBand = new NorrorelGridBand(NorrorelTranslateToken.FromText(customerCaption)).WithHasDynamicUserSetting(dynamicSettingKey);
                    grid.GridBands.Add(customerBand);

                    // The column accepts edits when at least one row's cell for this customer is
                    // writable; individual cells are then locked by the dynamic readonly rule
                    // below.
                    var isEditable = Rows.FirstOrDefault(x => !x.OverlaysByCustomerId[customerId].IsReadonly) is not null;

                    // The decorator colours each cell from its overlay value and also depends on
                    // InheritedFromCustomerId; sorting is turned off for price columns.
                    var customerColumn = grid.AddFieldNumeric(BestmixToken.Field_Price, x => x.OverlaysByCustomerId[customerId].VisualValue, isEditable, _priceValuesDecimals)
                        .WithDynamicIsReadonly<CustomerPriceOverlayIngredientRow>(x => x.OverlaysByCustomerId[customerId].IsReadonly)
                        .WithDecorator<CustomerPriceOverlayIngredientRow>(x => _overlayPricesHelper.ValueDecorating(x.CurrentRow.OverlaysByCustomerId[customerId]), x => x.OverlaysByCustomerId[customerId].InheritedFromCustomerId) // Color
                        .WithIsSortable(false)
                        .WithHasDynamicUserSetting(dynamicSettingKey, BestmixToken.Field_Price);

                    // No replace for general column.
                    if (customerId != -1)
                        customerColumn.OnColumnReplaceValues = x => ReplacePriceValue(x, customerId, customerCaption);

                    // Only allow edits for the selected customer
                    if (customerId == SelectedCustomer.Id)
                        customerColumn.OnGridCellUserEdited = x => _overlayPricesHelper.ValueEdited(x, customerId);

                    // Puts the price column under its customer band so each band shows one
                    // customer's prices.
                    customerColumn.Band = customerBand;
                }
            }

            grid.ShowAutoFilterRow = true;
            // The grid reads Rows when it needs items, so assigning a new list to Rows, as
            // ResetOverlays does, is picked up without rebuilding the grid.
            grid.DynamicItems = () => Rows;
            grid.UserSettings = this.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.IngredientPricelistOverlayEdit_PricesGrid_v2);
            DataGridContext = grid;
            // Must follow the DataGridContext assignment, because ApplyFilterPriceView does
            // nothing while the grid is null.
            ApplyFilterPriceView();
        }

        /// <summary>
        /// Replace price of all selected ingredients.
        /// </summary>
        private async Task ReplacePriceValue(IList rows, int customerId, string caption)
        {
            // A null or empty selection opens no dialog.
            if (rows != null && rows.Count > 0)
            {
                // The replace callback runs only when the user confirms the dialog; customerId is
                // the column the user chose the replace on.
                var dialogViewModel = new ReplaceNumericalDialogViewModel(
                    BestmixToken.UiLabel_ReplacePriceValue.WithParams(caption), ReplaceInputType.NumericDouble,replaceMethod: async replaceInput =>
                    {
                        // Replace the values of the selected customer's column.
                        if (customerId == SelectedCustomer.Id)
                        {
                            // The selection is copied with ToList so the loop works on a fixed set
                            // of row and cell pairs.
                            foreach ((CustomerPriceOverlayIngredientRow row, CustomerPriceOverlayValue cell) x in rows.Cast<CustomerPriceOverlayIngredientRow>().Select(x => (x, x.OverlaysByCustomerId[customerId])).ToList())
                            {
                                var ingredientRow = x.row;
                                // Applies the chosen option (for example replace with or adjust
                                // by) to the selected customer's own cell.
                                x.cell.ReplacePriceValue(replaceInput.SelectedReplaceOptionName, replaceInput.NumericDoubleInput, replaceInput.NumericDoubleOldValue);
                                // Recomputes inheritance across all customers of the row so
                                // dependent values follow the edit, then notifies so the grid
                                // repaints the row.
                                _overlayPricesHelper.ApplyOverlayInheritance(ingredientRow.OverlaysByCustomerId);
                                ingredientRow.NotifyOfPropertyChange(nameof(CustomerPriceOverlayIngredientRow.OverlaysByCustomerId));
                            }
                        }
                        // Replace the selected customer's values, starting from the values of the chosen column.
                        else
                        {
                            // The target cell is still the selected customer's; only the starting
                            // value comes from the chosen column.
                            foreach ((CustomerPriceOverlayIngredientRow row, CustomerPriceOverlayValue cell) x in rows.Cast<CustomerPriceOverlayIngredientRow>().Select(x => (x, x.OverlaysByCustomerId[SelectedCustomer.Id])).ToList())
                            {
                                var ingredientRow = x.row;
                                // Uses the chosen column's VisualValue as the base, so replacing
                                // from a column showing 10.0 writes a value derived from 10.0 into
                                // the selected customer's cell.
                                x.cell.ReplacePriceValue(ingredientRow.OverlaysByCustomerId[customerId].VisualValue, replaceInput.SelectedReplaceOptionName, replaceInput.NumericDoubleInput, replaceInput.NumericDoubleOldValue);
                                _overlayPricesHelper.ApplyOverlayInheritance(ingredientRow.OverlaysByCustomerId);
                                ingredientRow.NotifyOfPropertyChange(nameof(CustomerPriceOverlayIngredientRow.OverlaysByCustomerId));
                            }
                        }
                    });
                // Opens the replace dialog; all edits happen inside the callback above.
                await this.DialogProvider.ShowDialog(dialogViewModel);
            }
        }

        #endregion

        #region SelectCustomer

        private async Task LoadPossibleCustomers()
        {
            // Two filters: the customer's own read permission, then read permission on the overlay
            // type through its CustomerId property.
            var allCustomers = (await this.ApiClient.GetListObjects<ListCustomer>()).Where(x => x.HasReadPermission).ToList();
            allCustomers = this.Permissions.FilterForGivenDomainTypeSecurityProperty(allCustomers, BestmixDomainType.IngredientPricelistCustomerOverlay, "CustomerId", EntityPermission.Read);
            this.CachedListCustomers = allCustomers;

            // A working customer id other than -1 or -2 is preselected when it is in the list;
            // otherwise, or when it is -1 or -2, the first customer with neither id is taken.
            if (_workingDataSet.CustomerId != -1 && _workingDataSet.CustomerId != -2)
            {
                // SelectedCustomer stays null when no eligible customer remains.
                this.SelectedCustomer = CachedListCustomers.FirstOrDefault(s => s.Id == _workingDataSet.CustomerId)
                    ?? CachedListCustomers.FirstOrDefault(x => x.Id != -1 && x.Id != -2);
            }
            else
            {
                // Don't allow to overlay general or mandatory datas
                this.SelectedCustomer = CachedListCustomers.FirstOrDefault(x => x.Id != -1 && x.Id != -2);
            }
        }

        private async Task CreateAndSetCustomerSelectionFormContext()
        {
            // Single-select lookup bound to SelectedCustomer that hides id -1, cannot be cleared
            // or set to null, and reports each pick to SelectedCustomerChanged.
            var formContext = await CommonFormContexts.CreateFormContextForLookupWithSelect<ManageSingleCustomerOverlayPricesViewModel, ListCustomer>(
                this, BestmixDomainType.Customer.TranslateToken, x => x.SelectedCustomer, multiSelectMode: false, clearOnSelect: false,
                onSelectItemChanged: SelectedCustomerChanged, filter: new NorrorelFilter<ListCustomer>(x => x.Id, NorrorelFilterOperator.NotEqual, -1),
                displayWidth: DisplayWidth._300, // Maximize the usable panel space.
                listItemsOverride: this.CachedListCustomers, hideClear: true, allowNullInput: false);
            // The labels are turned on after creation.
            formContext.ShowLabels = true;
            // Assigning the finished context raises its change notification once the labels are
            // already on.
            this.SelectCustomerFormContext = formContext;
        }

        /// <summary>
        /// Runs after the lookup reports a pick; it settles unsaved edits of the current customer
        /// before loading the new one.
        /// </summary>
        private async Task SelectedCustomerChanged(IEnumerable<ListCustomer> arg)
        {
            // Don't change anything if there are pending changes.
            if (await this.HasPendingChanges())
            {
                // The YesNoCancel box yields true for Yes, false for No and null for Cancel, which
                // select the three branches below.
                var result = this.DialogProvider.ShowMessageBox(this, NorrorelTranslateToken.MsgBox_SavePendingChanges_Default,
                    NorrorelTranslateToken.MsgBox_SavePendingChangesTitle, MsgBoxButton.YesNoCancel, MsgBoxImage.Question);

                if (result == true)
                {
                    // Saves all rows, including the previous customer's edits, before switching.
                    await this.SaveChanges();
                }
                else if (result == false)
                {
                    // Discard all pending changes and load new prices.
                    foreach (var customerOverlayPriceValue in Rows.SelectMany(row => row.OverlaysByCustomerId.Values))
                    {
                        // Rolling every cell back to its original value makes HasChanges false
                        // before the rows are reloaded.
                        customerOverlayPriceValue.CurrentPersistedValue = customerOverlayPriceValue.OriginalPersistedValue;
                    }
                }
                else
                {
                    // Reset the SelectedCustomer context to force UI update.
                    var customer = this.SelectedCustomer;
                    // Setting null and then the same customer raises two change notifications, so
                    // the lookup shows the previous customer again instead of the rejected pick.
                    this.SelectedCustomer = null;
                    this.SelectedCustomer = customer;
                    return;
                }
            }

            // Only one customer can be picked, so the first selected item is the new customer.
            this.SelectedCustomer = arg.FirstOrDefault();

            // Reloads rows and rebuilds the grid with the new customer's column.
            await LoadDataRows();
        }

        #endregion

        #region InitializeVisualCurrency

        private async Task InitializeVisualCurrency()
        {
            // Only units of the currency subtype are loaded.
            var currencies = await this.ApiClient.GetListObjects<ListUnit>(new ApiFilter
            {
                { nameof(ListUnit.DomainSubTypeName), BestmixUnitType.CurrencyUnit.Name }
            });

            var visualCurrencyId = this.VisualCurrencyUserSetting;
            // The stored setting must name one of these currencies; First throws
            // InvalidOperationException when none matches.
            ListUnit visualCurrency = currencies.First(x => x.Id == visualCurrencyId);

            this.VisualCurrency = visualCurrency;
            // The loaded currencies become the lookup's items.
            this.CreateVisualCurrencyFormContext(currencies);
        }

        private void CreateVisualCurrencyFormContext(IEnumerable<ListUnit> currencies)
        {
            var formContext = new NorrorelFormContext2<ManageSingleCustomerOverlayPricesViewModel>(this);
            var gridContext = this.GridContextBuilder.CreateLookupEditContext(currencies);
            // The lookup edits VisualCurrency, shows a currency watermark instead of a label,
            // cannot be cleared and rejects null; each user edit calls OnVisualCurrencySelected.
            formContext.AddFieldLookupedit(NorrorelTranslateToken.Empty, x => x.VisualCurrency, gridContext, DisplayWidth._150, isRequired: false, onFieldUserEdited: OnVisualCurrencySelected).WithWatermarkToken(BestmixToken.Field_Currency).WithHideClear().WithAllowNullInput(false);
            formContext.ShowLabels = false;
            this.VisualCurrencyContext = formContext;
        }

        /// <summary>
        /// Converts the loaded rows in place instead of reloading them; it finishes synchronously
        /// and returns a completed task.
        /// </summary>
        private Task OnVisualCurrencySelected(ListUnit currency)
        {
            // Picking the currency already shown does nothing.
            if (currency.Id == this.VisualCurrency?.Id)
                return Task.CompletedTask;

            using (this.WaitCursor.CreateWaitCursor())
            using (new BusyIndicator(this))
            {
                // VisualCurrency must be set first, because CalculateConversionFactor reads its
                // Id.
                this.VisualCurrency = currency;
                // Stores the choice so the next dialog opens in the same currency.
                this.VisualCurrencyUserSetting = currency.Id;

                // One factor serves all rows, since it depends only on the pricelist and the
                // visual currency.
                var conversionFactor = CalculateConversionFactor();

                foreach (CustomerPriceOverlayIngredientRow row in this.Rows)
                {
                    // Every row and every overlay cell get the new currency and factor, so
                    // displayed values change without a server call.
                    row.CurrencyId = this.VisualCurrency.Id;

                    foreach (CustomerPriceOverlayValue overlay in row.OverlaysByCustomerId.Values)
                    {
                        overlay.ConversionFactor = conversionFactor;
                    }
                }
            }

            return Task.CompletedTask;
        }

        #endregion

        #region Single Customer Overlays

        private void BuildIngredientPricesButtons()
        {
            var buttons = new NorrorelMenuItemCollection();

            var filterButton = CreateIngredientPricesFilterButton();
            // Raises FilterEdited once on the freshly built context, the same call
            // OnPriceViewFilterEdited makes after each change.
            filterButton.Filtercontext.FilterEdited();

            buttons.Add(filterButton);
            IngredientPricesButtons = buttons;
        }

        private NorrorelMenuFilterButton CreateIngredientPricesFilterButton()
        {
            // Falls back to the All view when no price view has been stored yet.
            this.PriceViewName = this.UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredientPricelist_PriceView.Name) ?? BestmixEntityViewFilter.All.Name;

            var filterContext = new NorrorelFilterDropdownContext();
            // Offers every price view as a check field, preselects the stored one and reports
            // changes to OnPriceViewFilterEdited.
            filterContext.AddEnumFilterCheckFieldsOr(BestmixEntityViewFilter.GetAll(), BestmixEntityViewFilter.GetByName(this.PriceViewName), BestmixToken.UiLabel_PriceView, OnPriceViewFilterEdited);
            filterContext.DefaultFilterValues.Add(BestmixEntityViewFilter.All);

            this.PriceViewToken = BestmixToken.UiLabel_PriceView;

            // Seeds the selected values with the stored view under PriceViewToken, the key
            // OnPriceViewFilterEdited later clears and refills.
            filterContext.SelectedFilterValues.Add(PriceViewToken, []);
            filterContext.SelectedFilterValues[PriceViewToken].Add(this.PriceViewName);

            this.IngredientPricesFilterDropdownContext = filterContext;

            return new NorrorelMenuFilterButton(this.IngredientPricesFilterDropdownContext);
        }

        private async Task OnPriceViewFilterEdited(FilterArgs arg)
        {
            // No changes since last time.
            if (PriceViewName == arg.FilterFieldName)
                return;

            // The new view is stored both on the view model and in user settings before the grid
            // is filtered.
            PriceViewName = arg.FilterFieldName;
            UserSettingsService.Data.SetValueForKey(UserSettingKey.UserSettingsIngredientPricelist_PriceView.Name, PriceViewName);

            // Filter the data by price filter for each column.
            ApplyFilterPriceView();

            // Update filter dropdown to make selection persistent.
            this.IngredientPricesFilterDropdownContext.SelectedFilterValues[this.PriceViewToken].Clear();
            // Keeps exactly one selected view name under the token, the one just chosen.
            this.IngredientPricesFilterDropdownContext.SelectedFilterValues[this.PriceViewToken].Add(PriceViewName);

            // Call event that will refresh/update the column where column filters are applied (=minimized).
            this.IngredientPricesButtons.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();

            await Task.FromResult(true);
        }

        /// <summary>
        /// The WithValues view keeps only rows whose HasOverlays is true; any other view name,
        /// including All, installs an empty filter.
        /// </summary>
        private void ApplyFilterPriceView()
        {
            if (DataGridContext is not null)
            {
                if (PriceViewName == BestmixEntityViewFilter.WithValues.Name)
                    IngredientPricesPriceViewFilter = new NorrorelFilter<CustomerPriceOverlayIngredientRow>(x => x.HasOverlays, NorrorelFilterOperator.Equals, true);
                else
                    IngredientPricesPriceViewFilter = new NorrorelFilter<CustomerPriceOverlayIngredientRow>();

                // Reassigned because PricesFilter is rebuilt on each read and the grid keeps the
                // filter it was given.
                DataGridContext.FixedFilter = PricesFilter;
            }
        }

        #endregion

        #region Save and Close

        /// <summary>
        /// A user without update permission for the selected customer never has pending changes;
        /// otherwise any row with HasChanges counts.
        /// </summary>
        public override Task<bool> HasPendingChanges() => !CanSave
            ? Task.FromResult(false)
            : Task.FromResult(Rows.Where(x => x.HasChanges).ToList().Any());

        /// <inheritdoc />
        public async Task<bool> Save()
        {
            // Returns true both when nothing needs saving and after a save; exceptions from saving
            // propagate to the caller.
            if (!await HasPendingChanges())
                return true;

            await SaveChanges();
            return true;
        }

        private async Task SaveChanges()
        {
            using (new BusyIndicator(this, DataGridContext))
            {
                // All rows are passed, and the helper receives the pricelist id to save against.
                await _overlayPricesHelper.SaveChanges(Rows, Entity.Id);
            }
        }

        #endregion

        #region CanSave / CanCastAndClose

        /// <summary>
        /// Same permission check as CanExecuteFunction: update rights on the overlay for the
        /// selected customer and this pricelist.
        /// </summary>
        public bool CanSave => _overlayPricesHelper.HasUpdatePermissionForCustomerOverlay(SelectedCustomer.Id, Entity.Id);

        /// <inheritdoc />
        public async Task SaveAndClose()
        {
            // The dialog closes only when Save returns true.
            if (await Save())
                await TryCloseAsync();
        }

        #endregion

        #region ButtonBar

        private void CreateButtonBar()
        {
            var buttons = new NorrorelMenuItemCollection();

            // Save and close, save and close buttons are always enabled, ordered by priorities 10,
            // 20 and 50.
            var saveAndClose = this.ButtonBuilder.CreateSaveCloseButton(this, () => true, priority: 10);
            var save = this.ButtonBuilder.CreateSaveButton(this, () => true, priority: 20);
            var close = this.ButtonBuilder.CreateCloseButton(this, () => true, 50);

            buttons.Add(saveAndClose);
            buttons.Add(save);
            buttons.Add(close);

            // The reset button is enabled through CanExecuteFunction and shown only when the user
            // holds the reset-overlays function permission.
            buttons.Add(new NorrorelMenuButton(BestmixToken.UILabel_ResetOverlays, BestmixImage.ResetOverlay, this.CommandBuilder.Create(ResetOverlays, () => CanExecuteFunction)).WithIsVisible(HasFunctionResetOverlays));

            this.Buttons = buttons;
        }

        /// <summary>
        /// Re-read whenever SelectedCustomer changes, as its setter raises a notification for it.
        /// </summary>
        public bool CanExecuteFunction => _overlayPricesHelper.HasUpdatePermissionForCustomerOverlay(SelectedCustomer.Id, Entity.Id);

        // Reset single customer overlay to inherited or default prices
        private void ResetOverlays()
        {
            // Nothing is reset unless the user answers OK.
            var question = BestmixToken.MsgBox_ResetOverlaysOfAllPriceOverlays;
            var messagebox = this.DialogProvider.ShowMessageBox(this, question, BestmixToken.UILabel_ResetOverlays, MsgBoxButton.OKCancel, MsgBoxImage.Warning);
            if (messagebox == true)
            {
                using (this.WaitCursor.CreateWaitCursor())
                using (new BusyIndicator(this))
                {
                    // work with snapshot list
                    var rows = Rows.ToList();

                    // For each row only the selected customer's cell is cleared by replacing it
                    // with null, then inheritance is recomputed so the cell shows inherited or
                    // default prices.
                    foreach (var row in rows)
                    {
                        foreach (var priceValue in row.OverlaysByCustomerId.Values)
                        {
                            if (priceValue.CustomerId == SelectedCustomer.Id)
                            {
                                priceValue.ReplacePriceValue(NorrorelReplaceDialogOption.ReplaceWith.Name, null, null);
                            }
                        }
                        _overlayPricesHelper.ApplyOverlayInheritance(row.OverlaysByCustomerId);
                    }

                    // Assigning a new list instance raises the Rows notification; the grid reads
                    // Rows through DynamicItems, so it shows the reset values.
                    Rows = rows;
                }
            }
        }

        #endregion
    }
}
