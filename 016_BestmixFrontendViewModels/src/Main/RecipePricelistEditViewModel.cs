/*
 * Edits a recipe pricelist: a header form picks the pricelist currency, and a prices tab shows one
 * grid row per product master price value. That grid's fixed filter is the And of five parts: the
 * working data set, the chosen folder, the price view, the saved selections and a query filter.
 * Each part's setter also reports ProductMasterPricesFilter as changed. OnInitialized loads the
 * lookup lists and builds the grid, form and filter button; OnAfterEntityOpened then applies the
 * entity's currency and restores saved selections. Single-cell edits and currency changes go to
 * API functions, while bulk replace rewrites values locally through a unit converter.
 */
using System.Collections;
using System.Linq.Expressions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Dialog;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.EmptyStatesView;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Selection;
using Norrorel.Framework.Frontend.Enums.Dialog;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.UserSettings.Controls;
using Norrorel.Framework.Utilities;
using Bestmix.Business.Helpers;
using Bestmix.Business.Calculation;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.FunctionArguments.RecipePricelists;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.DomainTypes;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.Replace;
using Microsoft.ApplicationInsights;

namespace Bestmix.Frontend.ViewModels.Main
{
    /// <summary>
    /// Implements IHasTabIndexValidation so that header-form validation errors can be mapped to the
    /// General tab through GetFieldsOnTab and TabErrors.
    /// </summary>
    public class RecipePricelistEditViewModel : EditViewModelBase<RecipePricelist>, IHasTabIndexValidation
    {
        private int _selectedTabIndex;
        private IList<ListUnit> _currencies;
        private IList<ListSelection> _selections;
        private string _priceViewSelection;
        private NorrorelEnum _priceViewSelectionToken;
        /// <summary>
        /// Set only while OnAfterEntityOpened applies the entity's own currency. While it is true,
        /// VisualCurrencyWasChanged returns early, so opening an entity never triggers a
        /// server-side price recalculation.
        /// </summary>
        private bool _isVisualCurrencyChangedAutomatically;
        private INorrorelGridContext _productMasterPricesGridContext;
        private INorrorelFormContext _visualCurrencyFormContext;
        private IControlUserSetting _productMasterGridUserSettings;
        private NorrorelMenuItemCollection _productMasterPricesButtons;
        private FolderNavigationViewModel<ListProductMaster> _productMasterFolders;
        private ListUnit _visualCurrency;
        /// <summary>
        /// Holds the ids of the chosen selection entities, not product master ids. SetSelections
        /// expands these into product master ids for the filter.
        /// </summary>
        private EntityIdBlobCollection _productMasterSelections;
        private NorrorelFilter<ProductMasterPriceValue> _productMasterPricesWdsFilter;
        private NorrorelFilter<ProductMasterPriceValue> _productMasterPricesFolderFilter;
        private NorrorelFilter<ProductMasterPriceValue> _productMasterPricesPriceViewFilter;
        private NorrorelFilter<ProductMasterPriceValue> _productMasterSelectionFilter;
        private NorrorelFilter<ProductMasterPriceValue> _productMasterQueryFilter;
        private NorrorelFilterDropdownContext _productMasterPricelistFilterDropdownContext;

        /// <summary>
        /// Tab positions used both for the default tab in OnInitialized and for GetFieldsOnTab, so
        /// they must match the view's tab order.
        /// </summary>
        private const int TabIndexGeneral = 0;
        private const int TabIndexPrices = 1;

        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set
            {
                if (_selectedTabIndex == value) return;
                _selectedTabIndex = value;
                OnPropertyChanged(nameof(SelectedTabIndex));
            }
        }

        public INorrorelGridContext ProductMasterPricesGridContext
        {
            get => _productMasterPricesGridContext;
            private set
            {
                if (Equals(_productMasterPricesGridContext, value)) return;
                _productMasterPricesGridContext = value;
                OnPropertyChanged(nameof(ProductMasterPricesGridContext));
            }
        }

        public INorrorelFormContext VisualCurrencyFormContext
        {
            get => _visualCurrencyFormContext;
            private set
            {
                if (Equals(_visualCurrencyFormContext, value)) return;
                _visualCurrencyFormContext = value;
                OnPropertyChanged(nameof(VisualCurrencyFormContext));
            }
        }

        public IControlUserSetting ProductMasterGridUserSettings
        {
            get => _productMasterGridUserSettings;
            private set
            {
                if (Equals(_productMasterGridUserSettings, value)) return;
                _productMasterGridUserSettings = value;
                OnPropertyChanged(nameof(ProductMasterGridUserSettings));
            }
        }

        public NorrorelMenuItemCollection ProductMasterPricesButtons
        {
            get => _productMasterPricesButtons;
            private set
            {
                if (Equals(_productMasterPricesButtons, value)) return;
                _productMasterPricesButtons = value;
                OnPropertyChanged(nameof(ProductMasterPricesButtons));
            }
        }

        public FolderNavigationViewModel<ListProductMaster> ProductMasterFolders
        {
            get => _productMasterFolders;
            private set
            {
                if (Equals(_productMasterFolders, value)) return;
                _productMasterFolders = value;
                OnPropertyChanged(nameof(ProductMasterFolders));
            }
        }

        public ListUnit VisualCurrency
        {
            get => _visualCurrency;
            private set
            {
                if (Equals(_visualCurrency, value)) return;
                _visualCurrency = value;
                OnPropertyChanged(nameof(VisualCurrency));
            }
        }

        public EntityIdBlobCollection ProductMasterSelections
        {
            get => _productMasterSelections;
            set
            {
                if (Equals(_productMasterSelections, value)) return;
                _productMasterSelections = value;
                // The display text is derived from the collection, so it is notified before the
                // collection itself.
                OnPropertyChanged(nameof(ProductMasterSelectionsDisplayValue));
                OnPropertyChanged(nameof(ProductMasterSelections));
            }
        }

        public string ProductMasterSelectionsDisplayValue
        {
            // Joins the descriptions of the chosen selections with formatting tags stripped. For
            // example, two selections described as A and B give "A, B".
            get => string.Join(", ", ProductMasterSelections.ListObjects.Select(x => (x as ListSelection).DescriptionOrNoDescription.WithoutCustomFormatTags()));
        }

        /// <summary>
        /// Controls both visibility of the prices tab and, in OnInitialized, whether it can be the
        /// tab opened by default.
        /// </summary>
        public bool PricesVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipePricelist_TabPrices);

        /// <summary>
        /// Built anew on every read, so the grid's DynamicFixedFilter always sees the current
        /// parts. A part that is null adds no restriction.
        /// </summary>
        public NorrorelFilter<ProductMasterPriceValue> ProductMasterPricesFilter => new NorrorelFilter<ProductMasterPriceValue>(
            NorrorelBooleanOperator.And,
            ProductMasterPricesWdsFilter,
            ProductMasterPricesFolderFilter,
            ProductMasterPricesPriceViewFilter,
            ProductMasterSelectionFilter,
            ProductMasterQueryFilter
            );

        public NorrorelFilter<ProductMasterPriceValue> ProductMasterPricesWdsFilter
        {
            get => _productMasterPricesWdsFilter;
            private set
            {
                if (Equals(_productMasterPricesWdsFilter, value)) return;
                _productMasterPricesWdsFilter = value;
                OnPropertyChanged(nameof(ProductMasterPricesFilter));
                OnPropertyChanged(nameof(ProductMasterPricesWdsFilter));
            }
        }

        public NorrorelFilter<ProductMasterPriceValue> ProductMasterPricesFolderFilter
        {
            get => _productMasterPricesFolderFilter;
            private set
            {
                if (Equals(_productMasterPricesFolderFilter, value)) return;
                _productMasterPricesFolderFilter = value;
                OnPropertyChanged(nameof(ProductMasterPricesFilter));
                OnPropertyChanged(nameof(ProductMasterPricesFolderFilter));
            }
        }

        public NorrorelFilter<ProductMasterPriceValue> ProductMasterPricesPriceViewFilter
        {
            get => _productMasterPricesPriceViewFilter;
            private set
            {
                if (Equals(_productMasterPricesPriceViewFilter, value)) return;
                _productMasterPricesPriceViewFilter = value;
                OnPropertyChanged(nameof(ProductMasterPricesFilter));
                OnPropertyChanged(nameof(ProductMasterPricesPriceViewFilter));
            }
        }

        public NorrorelFilter<ProductMasterPriceValue> ProductMasterSelectionFilter
        {
            get => _productMasterSelectionFilter;
            private set
            {
                if (Equals(_productMasterSelectionFilter, value)) return;
                _productMasterSelectionFilter = value;
                OnPropertyChanged(nameof(ProductMasterPricesFilter));
                OnPropertyChanged(nameof(ProductMasterSelectionFilter));
            }
        }

        public NorrorelFilter<ProductMasterPriceValue> ProductMasterQueryFilter
        {
            get => _productMasterQueryFilter;
            set
            {
                if (Equals(_productMasterQueryFilter, value)) return;
                _productMasterQueryFilter = value;
                OnPropertyChanged(nameof(ProductMasterPricesFilter));
                OnPropertyChanged(nameof(ProductMasterQueryFilter));
            }
        }

        public NorrorelFilterDropdownContext ProductMasterPricelistFilterDropdownContext
        {
            get => _productMasterPricelistFilterDropdownContext;
            set
            {
                if (Equals(_productMasterPricelistFilterDropdownContext, value)) return;
                _productMasterPricelistFilterDropdownContext = value;
                OnPropertyChanged(nameof(ProductMasterPricelistFilterDropdownContext));
            }
        }

        /// <summary>
        /// One flag per tab index, sized 10; only the two indexes declared above are used in this
        /// class.
        /// </summary>
        public bool[] TabErrors { get; } = new bool[10];

        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            var workingDataSet = new WorkingDataSet(ClientContext);
            // A site restriction is added only when the working data set's SiteId differs from -2;
            // the same -2 test applies to CustomerId on the next line.
            var wdsSiteFilter = workingDataSet.SiteId != -2 ? new NorrorelFilter<ProductMasterPriceValue>(x => x.ProductMaster.SiteId, workingDataSet.SiteId) : null;
            // The customer part accepts either -1 or the working data set's customer id.
            var wdsCustomerFilter = workingDataSet.CustomerId != -2 ? new NorrorelFilter<ProductMasterPriceValue>(x => x.ProductMaster.CustomerId, new List<int> { -1, workingDataSet.CustomerId }, false) : null;
            // Both parts may be null. The And-combination then relies on NorrorelFilter ignoring
            // null operands, so one or both restrictions can drop out.
            ProductMasterPricesWdsFilter = new NorrorelFilter<ProductMasterPriceValue>(
                NorrorelBooleanOperator.And,
                wdsSiteFilter,
                wdsCustomerFilter);
            // Created empty before the grid and empty-state callback are built, because both read
            // ProductMasterSelections.EntityIds.
            ProductMasterSelections = new EntityIdBlobCollection(BestmixDomainType.Selection);
            _selections = await ApiClient.GetListObjects<ListSelection>();
            _currencies = await ApiClient.GetListObjects<ListUnit>(new ApiFilter
            {
                {"DomainSubTypeName", BestmixUnitType.CurrencyUnit.Name}
            });
            var recipeMasters = await ApiClient.GetListObjects<ListProductMaster>(ApiFilter.ForField(nameof(ListProductMaster.HasReadPermission), true));
            // A new entity, or a user without price-tab permission, opens on General; otherwise
            // the Prices tab is shown first.
            var defaultTabIndex = IsNewlyCreatedEntity || !PricesVisible ? TabIndexGeneral : TabIndexPrices;
            SelectedTabIndex = defaultTabIndex;
            ProductMasterFolders = new FolderNavigationViewModel<ListProductMaster>(recipeMasters, ProductMasterFolderWasChanged);
            ProductMasterGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.RecipePricelist_Edit_RecipesGrid);
            ProductMasterPricesGridContext = BuildProductMasterPricesGridContext();
            // Needs _currencies loaded above: BuildVisualCurrencyFormContext passes the list as it
            // is now, while the header lookup reads it through a delegate.
            VisualCurrencyFormContext = BuildVisualCurrencyFormContext();
            ProductMasterPricesButtons = BuildProductMasterPricesButtons();
            // Must run after BuildProductMasterPricesButtons, which loads _priceViewSelection from
            // user settings. ApplyPriceViewFilter reads that field.
            ApplyPriceViewFilter();
        }

        public override async Task OnAfterEntityOpened()
        {
            await base.OnAfterEntityOpened();
            // Raising the flag around SetVisualCurrency keeps any currency-edit callback from
            // running the recalculation for the value the entity already has.
            _isVisualCurrencyChangedAutomatically = true;
            await SetVisualCurrency(Entity.Unit);
            _isVisualCurrencyChangedAutomatically = false;
            // The prefix must match the one SaveFilterSelectionsInUserSettings writes, or saved
            // selections are never found.
            GetFilterSelectionsFromUserSettings("RecipeSelections");
        }

        public override async Task CustomizeHeaderFormContext(NorrorelFormContext<RecipePricelist> formContext)
        {
            await base.CustomizeHeaderFormContext(formContext);

            // Picking a currency here also moves the visual currency and rewrites the grid unit
            // labels, but it does not call the recalculation function that
            // VisualCurrencyWasChanged runs.
            formContext.AddFieldForeignKeyLookup(
                            this,
                            this,
                            BestmixToken.Field_Currency,
                                x => x.Unit,
                                () => _currencies,
                                additionalOnSelectItemChanged: SetVisualCurrency
                                )
                .WithHideClear(true)
                .WithAllowNullInput(false);
        }

        public List<string> GetFieldsOnTab(int tabIndex)
        {
            // Only the General tab owns header-form fields. Every other index gets an empty list,
            // so no validation error is ever attributed to the Prices tab.
            var result = tabIndex == TabIndexGeneral ? TabValidator.GetBoundFields(new List<INorrorelFormContext> { HeaderFormContext }) : new List<string>();
            return result;
        }

        private INorrorelGridContext BuildProductMasterPricesGridContext()
        {
            var appSettings = new ApplicationSettings(ApplicationServices.ClientContext);

            var gridContext = new NorrorelGridContext<ProductMasterPriceValue>();
            gridContext.AddFieldText(NorrorelTranslateToken.Field_Code, x => x.ProductMaster.Code);
            gridContext.AddFieldText(NorrorelTranslateToken.Field_Description, x => x.ProductMaster.DescriptionText);
            gridContext.AddFieldText(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ProductMaster.ExtendedDescriptionText).WithIsVisible(false);
            gridContext.AddFieldText(BestmixToken.Field_Site, x => x.ProductMaster.Site.DescriptionText);
            gridContext.AddFieldText(BestmixToken.Field_Customer, x => x.ProductMaster.Customer.DescriptionText);
            gridContext.AddFieldText(BestmixToken.Field_Status, x => x.ProductMaster.StatusDescription).WithIsVisible(false);
            gridContext.AddFieldText(BestmixToken.Field_AnimalType, x => x.ProductMaster.AnimalType.DescriptionText);
            gridContext.AddFieldText(BestmixToken.Field_Unit, x => x.VisualUnit);
            // The decimals setting is stored as JSON. When it is missing, prices show 2 decimals;
            // a stored 4 would show 4.
            var priceValuesDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name);
            // Cell edits go to SetProductMasterPriceValue, and column-wide replace goes to the
            // dialog-driven ReplaceProductMasterPriceValues.
            gridContext.AddFieldNumeric(BestmixToken.Field_Price, x => x.VisualValue, true, priceValuesDecimals == null ? 2 : Norrorel.Framework.Extensions.JsonExtensions.FromJson<int>(priceValuesDecimals), SetProductMasterPriceValue)
                .OnColumnReplaceValues = ReplaceProductMasterPriceValues;

            // Items and the fixed filter are delegates, so the grid reads the entity's current
            // rows and the latest combined filter on each refresh rather than values captured
            // here.
            gridContext.DynamicItems = () => Entity.VisualProductMasterPriceValues;

            gridContext.DynamicFixedFilter = () => ProductMasterPricesFilter;
            gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.RecipePricelist_Edit_RecipePricesGridContext);
            gridContext.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(DetermineProductMasterPricelistCurrentEmptyStateCallback, EEmptyStatesViewSize.Small));

            return gridContext;
        }

        private void DetermineProductMasterPricelistCurrentEmptyStateCallback(INorrorelGridContext ctx, bool gridFiltersActive)
        {
            // Evaluated before the hold check, but only used when the current state is not being
            // held.
            var hasReadPermission = Permissions.HasPermissionForGivenDomainType(BestmixDomainType.ProductMaster, EntityPermission.Read);
            if (ctx.EmptyStatesManager.HoldCurrentState)
                return;

            if (!hasReadPermission)
            {
                ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Blocked);
                return;
            }

            // Any saved or chosen selection collection counts as a filtered result and shows
            // NoResults rather than the plain Empty state.
            if (ProductMasterSelections.EntityIds != null)
            {
                ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.NoResults);
                return;
            }

            ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);
        }

        private INorrorelFormContext BuildVisualCurrencyFormContext()
        {
            var visualCurrencyFormContext = new NorrorelFormContext2<RecipePricelistEditViewModel>(this);
            // Bound to VisualCurrency on this view model. Only user edits reach
            // VisualCurrencyWasChanged; programmatic changes through SetVisualCurrency do not go
            // through that callback.
            visualCurrencyFormContext.AddFieldLookupedit(
                    NorrorelTranslateToken.Empty,
                    x => x.VisualCurrency,
                    GridContextBuilder.CreateLookupEditContext(_currencies),
                    displayWidth: DisplayWidth.Medium,
                    onFieldUserEdited: VisualCurrencyWasChanged)
                .WithHideClear(true)
                .WithAllowNullInput(false);
            // The lookup stands beside the grid without a caption, which is why the label token
            // above is empty.
            visualCurrencyFormContext.ShowLabels = false;
            return visualCurrencyFormContext;
        }

        private Task SetSelections(IEnumerable<int> selectionsIds)
        {
            // Diffs the requested ids against the current ones and changes only what differs, so
            // the observable collection keeps items that are still chosen. For example, current
            // {1,2} and requested {2,3} add 3 and remove 1.
            var selectionsIdsToAdd = selectionsIds.Where(x => !ProductMasterSelections.EntityIds.Contains(x)).ToList();
            var selectionsIdsToRemove = ProductMasterSelections.EntityIds.Where(x => !selectionsIds.Contains(x)).ToList();
            ProductMasterSelections.EntityIds.AddRange(selectionsIdsToAdd);
            ProductMasterSelections.EntityIds.RemoveRange(selectionsIdsToRemove);

            var productMasterIds = new List<int>();
            // Expands each chosen selection into the product master ids it holds. An id in two
            // selections appears twice, which still filters the same way.
            foreach (var selection in _selections.Where(x => ProductMasterSelections.EntityIds.Contains(x.Id)))
            {
                productMasterIds.AddRange(selection.EntityIds);
            }

            // Built even when the list is empty, so clearing all selections still leaves a
            // selection filter in the combined filter.
            ProductMasterSelectionFilter = new NorrorelFilter<ProductMasterPriceValue>(x => x.ProductMasterId, productMasterIds, false);

            var productMasterSelectionsValue = ProductMasterSelections.EntityIds.ToList();
            // Persisted per pricelist id, so each pricelist reopens with its own selections.
            SaveFilterSelectionsInUserSettings(productMasterSelectionsValue);
            NotifyOfPropertyChange(nameof(ProductMasterSelectionsDisplayValue));
            return Task.CompletedTask;
        }

        public void SaveFilterSelectionsInUserSettings(List<int> selectedIds)
        {
            // The key combines the fixed prefix with Entity.Id, which GetFilteredProductMasterIds
            // rebuilds the same way when reading.
            var userSettingsKey = UserSettingKey.GetProductMasterSelectionsFilterKey(
                        "RecipeSelections",
                        Entity.Id);

            UserSettingsService.Data.SetValueForKey(userSettingsKey.Name, selectedIds.ToJson());
        }

        public void GetFilterSelectionsFromUserSettings(string userSettingsKeyPrefix)
        {
            var filteredProductMasterIds = GetFilteredProductMasterIds(userSettingsKeyPrefix);

            if (filteredProductMasterIds != null)
            {
                // Replaces the whole collection with the saved ids. The following SetSelections
                // then finds nothing to add or remove, and only builds the filter and writes the
                // same ids back to settings.
                ProductMasterSelections.EntityIds = new NorrorelObservableCollection<int>(filteredProductMasterIds);
                NotifyOfPropertyChange(nameof(ProductMasterSelectionsDisplayValue));
                SetSelections(filteredProductMasterIds);
            }
        }

        private List<int> GetFilteredProductMasterIds(string userSettingsPrefix)
        {
            // A newly created entity has no stored key yet, so null is returned and the caller
            // leaves the selections untouched.
            if (!IsNewlyCreatedEntity)
            {
                var userSettingKey = UserSettingKey.GetProductMasterSelectionsFilterKey(
                        userSettingsPrefix,
                        Entity.Id);

                return UserSettingsService.Data.GetValueForKey(userSettingKey.Name).FromJson<List<int>>();
            }

            return null;
        }

        private NorrorelMenuItemCollection BuildProductMasterPricesButtons()
        {
            var buttons = new NorrorelMenuItemCollection();

            // Falls back to the All view when the user has never chosen one.
            _priceViewSelection = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipePricelist_PriceView.Name) ?? BestmixEntityViewFilter.All.Name;

            var filterDropdownContext = new NorrorelFilterDropdownContext();
            // Offers every BestmixEntityViewFilter value, preselects the stored one, and routes
            // changes to PriceViewFilterWasChanged.
            filterDropdownContext.AddEnumFilterCheckFieldsOr(BestmixEntityViewFilter.GetAll(), BestmixEntityViewFilter.GetByName(_priceViewSelection), BestmixToken.UiLabel_PriceView, PriceViewFilterWasChanged);
            filterDropdownContext.DefaultFilterValues.Add(BestmixEntityViewFilter.All);

            _priceViewSelectionToken = BestmixToken.UiLabel_PriceView;
            // The token is the dictionary key under which the dropdown keeps its chosen names.
            // PriceViewFilterWasChanged later clears and refills the same entry, so it must be the
            // same token.
            filterDropdownContext.SelectedFilterValues.Add(_priceViewSelectionToken, new HashSet<string>());
            filterDropdownContext.SelectedFilterValues[_priceViewSelectionToken].Add(_priceViewSelection);

            ProductMasterPricelistFilterDropdownContext = filterDropdownContext;
            var fltr = new NorrorelMenuFilterButton(ProductMasterPricelistFilterDropdownContext);
            // Tells the dropdown its selection was set, so the button reflects the stored view
            // from the start.
            fltr.Filtercontext.FilterEdited();

            buttons.Add(fltr);
            return buttons;
        }

        private Task PriceViewFilterWasChanged(FilterArgs priceViewFilter)
        {
            // Choosing the view that is already active does nothing: no settings write, no filter
            // change and no refresh.
            if (_priceViewSelection != priceViewFilter.FilterFieldName)
            {
                _priceViewSelection = priceViewFilter.FilterFieldName;
                UserSettingsService.Data.SetValueForKey(UserSettingKey.UserSettingsRecipePricelist_PriceView.Name, _priceViewSelection);

                ApplyPriceViewFilter();

                // The dropdown keeps exactly one chosen name, the new view, so the two views never
                // appear selected together.
                ProductMasterPricelistFilterDropdownContext.SelectedFilterValues[_priceViewSelectionToken].Clear();
                ProductMasterPricelistFilterDropdownContext.SelectedFilterValues[_priceViewSelectionToken].Add(_priceViewSelection);

                // Relies on the collection holding the filter button added in
                // BuildProductMasterPricesButtons.
                ProductMasterPricesButtons.OfType<NorrorelMenuFilterButton>().First()
                    .Filtercontext.FilterEdited();
            }

            return Task.CompletedTask;
        }

        private async Task VisualCurrencyWasChanged(ListUnit currency)
        {
            // Returns early only during OnAfterEntityOpened; a user edit always falls through to
            // the recalculation below.
            if (_isVisualCurrencyChangedAutomatically)
                return;
            await SetVisualCurrency(currency);
            // The new currency id goes to the server, which recomputes the entity's price values
            // in that currency.
            await ExecuteFunction(ApiFunction.RecalculateProductMasterPriceValues, Entity, new FunctionArgument().WithInt(VisualCurrency.Id));
        }

        private Task SetProductMasterPriceValue(RowCellValue productMasterCell)
        {
            var productMasterPriceValueEntity = productMasterCell.CurrentRow as ProductMasterPriceValue;
            // Sends the row's product master id, the visual currency id and the value as typed, so
            // the server receives a value in the visual currency rather than the base unit.
            var arg = new SetProductMasterPriceValueArg(productMasterPriceValueEntity.ProductMasterId, VisualCurrency.Id, productMasterPriceValueEntity.VisualValue);
            return ExecuteFunction(ApiFunction.SetProductMasterPriceValue, Entity, new FunctionArgument().WithJsonObject(arg));
        }

        private async Task ReplaceProductMasterPriceValues(IList rows)
        {
            if (rows != null && rows.Count > 0)
            {
                // An empty or null row list opens no dialog.
                var viewModel = new ReplaceNumericalDialogViewModel(BestmixToken.Field_Price, ReplaceInputType.DecimalPoint, async (inputFields) =>
                {
                    var itemsToReplace = rows.Cast<ProductMasterPriceValue>().ToList();
                    // A null visual currency passes null here, and the overload then falls back to
                    // the pricelist's own unit.
                    await ReplaceProductMasterPriceValues(itemsToReplace, VisualCurrency?.Id, inputFields.SelectedReplaceOptionName, inputFields.NumericDoubleInput, inputFields.NumericDoubleOldValue);
                });

                await DialogProvider.ShowDialog(viewModel);
            }
        }

        private async Task ReplaceProductMasterPriceValues(IReadOnlyCollection<ProductMasterPriceValue> values, int? overrideCurrencyId, string selectedReplaceOptionName, double? numericDoubleInput, double? numericDoubleOldValue)
        {
            // Precondition: at least one value to replace.
            Ensure.That(values.IsNotNullOrEmpty(), "RecipePricelistIds must contain at least one item.");
            var sharedBusinessServices = new BestmixSharedBusinessServices(SharedBusinessServices);
            var unitConverter = await UnitConverterFactory.BuildUnitPriceConverter(sharedBusinessServices);

            // The converter is always fed values in the visual currency when one is set. The
            // pricelist's own unit is used only as a fallback.
            var pricelistCurrencyId = overrideCurrencyId ?? Entity.UnitId;
            foreach (var productMasterPriceValue in values)
            {
                // The grid row and the entity's stored price value are separate objects. The
                // stored one is looked up by product master id as text, and both are updated
                // below.
                var entity = Entity.ProductMasterPriceValues.GetByDomainKey(productMasterPriceValue.ProductMasterId.ToString());

                // Computes the new displayed value from the old one and the chosen replace option.
                // For example, a set option with input 5 turns 3 into 5.
                var replacedValue = GridValueReplaceLogicHelper.Replace(productMasterPriceValue.VisualValue, selectedReplaceOptionName, numericDoubleInput, numericDoubleOldValue);
                // Value holds the base-unit amount and VisualValue the displayed one, so both are
                // written to keep the row consistent.
                productMasterPriceValue.Value = unitConverter.ConvertValueFromUnitSystemToBase(replacedValue, Entity, pricelistCurrencyId);
                productMasterPriceValue.VisualValue = replacedValue;
                entity.Value = unitConverter.ConvertValueFromUnitSystemToBase(replacedValue, Entity, pricelistCurrencyId);
            }
        }

        private Task SetVisualCurrency(ListUnit currency)
        {
            VisualCurrency = currency;
            SetVisualUnit(currency);
            return Task.CompletedTask;
        }

        private void ProductMasterFolderWasChanged(NorrorelTranslateToken token, IFolder folder, IEnumerable<int> foldersIds)
        {
            // A null folder, or one whose HierarchicalId is -1, removes the folder restriction;
            // otherwise rows are limited to product masters in that folder's Id.
            ProductMasterPricesFolderFilter = folder != null && folder.HierarchicalId != -1 ? new NorrorelFilter<ProductMasterPriceValue>(x => x.ProductMaster.FolderId, folder.Id) : null;
        }

        private void ApplyPriceViewFilter()
        {
            // Only the names All and WithValues are handled; any other name leaves the current
            // price-view filter unchanged.
            if (_priceViewSelection == "All")
            {
                ProductMasterPricesPriceViewFilter = null;
            }
            else if (_priceViewSelection == "WithValues")
            {
                // Keeps only rows whose base Value is not empty.
                ProductMasterPricesPriceViewFilter = new NorrorelFilter<ProductMasterPriceValue>(x => x.Value, NorrorelFilterOperator.IsNotEmpty);
            }
        }

        private void SetVisualUnit(ListUnit currency)
        {
            var wds = new WorkingDataSet(ClientContext);
            var priceWeightUnitDescription = wds.PriceWeightUnit.DescriptionOrNoDescription;
            // Each iteration writes only its own element, so the loop needs no locking. The label
            // is rebuilt for every row whenever the visual currency changes.
            Parallel.For(0, Entity.VisualProductMasterPriceValues.Count, (itr) =>
            {
                var value = Entity.VisualProductMasterPriceValues[itr];
                // Joins the currency and price weight unit descriptions. For example, currencies
                // EUR and kg give "EUR / kg".
                value.VisualUnit = string.Join(" / ", [currency.DescriptionOrNoDescription, priceWeightUnitDescription]);
            });
        }
    }
}
