/*
 * Runs a batch-processing wizard step for editing ingredient overlay prices, and optionally fixed
 * costs, with two views: one row per ingredient and overlay entity, or one row per ingredient and
 * price list. Flat base rows from the server are folded into the rows of the active view, and its
 * grid reads them through live callbacks. Picking an entity in the navigation grid sets a filter
 * that is AND-combined with the price-view filter from the dropdown. Cell edits and replace
 * dialogs call API functions and then patch the base rows or the visible rows in place. A
 * confirmed reset sets a flag that the next SetProcessingGridContext call consumes.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Dialog;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.EmptyStatesView;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums.Dialog;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.Replace;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing
{
    /// <summary>
    /// TOverlay is the overlay entity type, such as a site, that forms one axis of the per-overlay
    /// view; it must be a list object with a parameterless constructor so it can be loaded through
    /// Configuration.GetEntities.
    /// </summary>
    public class IngredientPricelistOverlayPricesProcessingViewModel<TOverlay> : BatchProcessingBaseViewModel<
        BatchProcessingIngredientPricelistPricesBaseRow>
        where TOverlay : class, IListObject, new()
    {
        /// <summary>
        /// Domain type of the overlay; its Name is matched against ViewOptionName to pick the
        /// per-overlay view and against the site type to decide whether fixed-cost columns are
        /// possible.
        /// </summary>
        private readonly NorrorelDomainType _overlayType;

        /// <summary>
        /// Cached processing grid for the per-overlay view; SetProcessingGridContext nulls it on
        /// refresh or reset so the next call rebuilds its columns from the current rows.
        /// </summary>
        private NorrorelGridContext<BatchProcessingIngredientPricelistPricesPerOverlayRow<TOverlay>>
            _overlayProcessingGridContext;

        /// <summary>
        /// Cached processing grid for the per-pricelist view, rebuilt under the same conditions as
        /// the per-overlay grid.
        /// </summary>
        private NorrorelGridContext<BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow>
            _ingredientPricelistProcessingGridContext;

        /// <summary>
        /// Navigation grid listing overlay entities, built once and kept; refreshes only null the
        /// list it reads through its item callback.
        /// </summary>
        private NorrorelGridContext<TOverlay> _overlayNavigationContext;

        private NorrorelGridContext<ListIngredientPricelist> _ingredientPricelistNavigationContext;

        /// <summary>
        /// Set when the user confirms the reset dialog and cleared by SetProcessingGridContext as
        /// soon as it has sent the reset request, so one confirmation gives exactly one reset call.
        /// </summary>
        private bool _resetOverlaysConfirmed;
        /// <summary>
        /// Name of the selected price-view filter option; compared with the All and WithValues
        /// options to choose the values filter and the empty-state message.
        /// </summary>
        private string _priceFilterName;
        private NorrorelEnum _priceFilterToken;
        /// <summary>
        /// Key of the user setting that stores whether the fixed-cost column is shown, kept as the
        /// text of a bool.
        /// </summary>
        private readonly NorrorelUserSettingKey _showFixedCostColumnKey;
        /// <summary>
        /// Only ever true when fixed costs are enabled and the overlay is a site: it is set only in
        /// the branch that checks both and is recomputed with both conditions before the
        /// per-pricelist grid is built.
        /// </summary>
        private bool _showFixedCostColumn;
        private readonly bool _useFixedCosts;
        /// <summary>
        /// Decimal places for price and fixed-cost columns, read once from the general user setting
        /// and falling back to 2.
        /// </summary>
        private readonly int _priceValueDecimals;

        /// <summary>
        /// Each of the three overrides hands the base class one API function; the reset, replace
        /// and fixed-cost functions below are called directly by this class instead.
        /// </summary>
        protected override NorrorelApiFunction CalculateBatchProcessingRows =>
            ApiFunction.CalculateBatchProcessingIngredientPricelistOverlayPricesRows;

        protected override NorrorelApiFunction ExecuteBatchProcessing =>
            ApiFunction.ExecuteBatchProcessingIngredientPricelistOverlayPrices;

        protected override NorrorelApiFunction SetBatchProcessingValue =>
            ApiFunction.SetIngredientOverlayPriceValuesBatchProcessing;

        /// <summary>
        /// Menu holding the price-view filter button; OnPriceFilterEdited reaches the dropdown
        /// context through the first filter button in this collection.
        /// </summary>
        public NorrorelMenuItemCollection IngredientPricesButtons
        {
            get => field;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }

                field = value;
                OnPropertyChanged(nameof(IngredientPricesButtons));
            }
        }

        /// <summary>
        /// Dropdown context built by CreateIngredientPricesFilterButton; its SelectedFilterValues
        /// map is rewritten in place when the price view changes.
        /// </summary>
        public NorrorelFilterDropdownContext IngredientPricesFilterDropdownContext
        {
            get => field;
            private set
            {
                if (Equals(field, value))
                {
                    return;
                }

                field = value;
                OnPropertyChanged(nameof(IngredientPricesFilterDropdownContext));
            }
        }

        public NorrorelImage ResetOverlayImage => BestmixImage.ResetOverlay;
        public NorrorelTranslateToken ResetOverlayToken => BestmixToken.UILabel_ResetOverlays;

        /// <summary>
        /// Evaluated on each read, so it follows the current configuration type and permissions.
        /// </summary>
        public bool HasFunctionResetOverlays => CheckResetOverlaysAccess();

        /// <summary>
        /// A new async command object is built on each read of the property.
        /// </summary>
        public ICommand ResetOverlaysCommand =>
            CommandBuilder.CreateAsync(ResetOverlays);
        /// <summary>
        /// Rows of the per-overlay view; the grid reads this list through its DynamicItems
        /// callback, and it is cleared in place on refresh so that callback keeps pointing at the
        /// same list.
        /// </summary>
        public List<BatchProcessingIngredientPricelistPricesPerOverlayRow<TOverlay>> OverlayProcessingRows
        {
            get => field;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }

                field = value;
                OnPropertyChanged(nameof(OverlayProcessingRows));
            }
        } = new();

        /// <summary>
        /// Rows of the per-pricelist view, handled like OverlayProcessingRows: cleared in place on
        /// refresh and refilled by CalculateIngredientPricelistRows.
        /// </summary>
        public List<BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow> IngredientPricelistProcessingRows
        {
            get => field;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }

                field = value;
                OnPropertyChanged(nameof(IngredientPricelistProcessingRows));
            }
        } = new();

        /// <summary>
        /// Overlay entities shown in the navigation grid; set to null on a data refresh so the next
        /// CreateOverlayNavigationGridContext call reloads them from configuration.
        /// </summary>
        public List<TOverlay> Overlays
        {
            get => field;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }

                field = value;
                OnPropertyChanged(nameof(Overlays));
            }
        }

        /// <summary>
        /// Price lists shown in the navigation grid, reset and reloaded in the same way as
        /// Overlays.
        /// </summary>
        public List<ListIngredientPricelist> IngredientPricelists
        {
            get => field;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }

                field = value;
                OnPropertyChanged(nameof(IngredientPricelists));
            }
        }

        /// <summary>
        /// Compares domain type names, so it is true only when the overlay type has the same Name
        /// as the site type.
        /// </summary>
        public bool IsSiteOverlay => _overlayType.Name == BestmixDomainType.Site.Name;

        /// <summary>
        /// Filter from the overlay navigation selection, restricting rows to one OverlayId.
        /// </summary>
        public NorrorelFilter<BatchProcessingIngredientPricelistPricesPerOverlayRow<TOverlay>> OverlayFilter
        {
            get => field;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }

                field = value;
                // OverlayPricesFilter is computed from this filter, so its change is raised too;
                // otherwise the grid, which reads the combined filter, would not update.
                OnPropertyChanged(nameof(OverlayPricesFilter));
                OnPropertyChanged(nameof(OverlayFilter));
            }
        }

        /// <summary>
        /// Filter from the price-view dropdown for the per-overlay view; ApplyPriceValuesFilter
        /// sets it either to HasValues equal true or to an empty filter.
        /// </summary>
        public NorrorelFilter<BatchProcessingIngredientPricelistPricesPerOverlayRow<TOverlay>> OverlayPriceValuesFilter
        {
            get => field;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }

                field = value;
                OnPropertyChanged(nameof(OverlayPricesFilter));
                OnPropertyChanged(nameof(OverlayPriceValuesFilter));
            }
        }

        /// <summary>
        /// Combined filter handed to the per-overlay grid: navigation filter AND price-view filter,
        /// built anew on each read from the two current parts.
        /// </summary>
        public NorrorelFilter<BatchProcessingIngredientPricelistPricesPerOverlayRow<TOverlay>> OverlayPricesFilter
        {
            get
            {
                return new NorrorelFilter<BatchProcessingIngredientPricelistPricesPerOverlayRow<TOverlay>>(NorrorelBooleanOperator.And,
                    OverlayFilter, OverlayPriceValuesFilter);
            }
        }

        /// <summary>
        /// Filter from the price-list navigation selection, restricting rows to one
        /// IngredientPricelistId.
        /// </summary>
        public NorrorelFilter<BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow>
            IngredientPricelistFilter
        {
            get => field;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }

                field = value;
                OnPropertyChanged(nameof(IngredientPricesFilter));
                OnPropertyChanged(nameof(IngredientPricelistFilter));
            }
        }

        /// <summary>
        /// Price-view filter for the per-pricelist view, set only while that view is active.
        /// </summary>
        public NorrorelFilter<BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow>
            IngredientPriceValuesFilter
        {
            get => field;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }

                field = value;
                OnPropertyChanged(nameof(IngredientPricesFilter));
                OnPropertyChanged(nameof(IngredientPriceValuesFilter));
            }
        }

        /// <summary>
        /// Combined filter for the per-pricelist grid, built like OverlayPricesFilter.
        /// </summary>
        public NorrorelFilter<BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow> IngredientPricesFilter
        {
            get
            {
                return new NorrorelFilter<BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow>(
                    NorrorelBooleanOperator.And,
                    IngredientPricelistFilter, IngredientPriceValuesFilter);
            }
        }

        /// <summary>
        /// Reads user and application settings once and registers the two view options, price list
        /// and overlay; ViewOptionName later names one of them and drives every view-dependent
        /// branch.
        /// </summary>
        public IngredientPricelistOverlayPricesProcessingViewModel(
            ISharedConfiguration sharedState,
            NorrorelDomainType overlayType,
            NorrorelUserSettingKey processingUserSettingKey)
            : base(sharedState)
        {
            _overlayType = overlayType;
            string priceValueDecimals =
                UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name);
            // A null setting means it was never stored, so 2 decimals are used; otherwise the
            // stored JSON number is parsed, for example "3" gives 3.
            _priceValueDecimals = priceValueDecimals == null ? 2 : priceValueDecimals.FromJson<int>();

            // Whether fixed costs are in use is read once here; together with IsSiteOverlay it
            // gates every fixed-cost column and dropdown group.
            _useFixedCosts = new ApplicationSettings(ApplicationServices.ClientContext).UseFixedCosts;
            _showFixedCostColumnKey =
                NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.IngredientPricelist,
                    UserSettingKey.UserSettingsIngredientPricelistProcessing_ShowFixedCostColumn.Name);

            ProcessingUserSettingKey = processingUserSettingKey;
            // Order of this list: price list first, then the overlay type; both names are matched
            // against ViewOptionName in SetNavigationGridContext and SetProcessingGridContext.
            OptionViewDomainTypes = new List<NorrorelDomainType>
            {
                BestmixDomainType.IngredientPricelist,
                overlayType
            };
        }

        /// <summary>
        /// Builds the dropdown with a price-view group and, for sites with fixed costs enabled, a
        /// show-columns group, seeds the selected values from user settings and stores the context
        /// in IngredientPricesFilterDropdownContext.
        /// </summary>
        private NorrorelMenuFilterButton CreateIngredientPricesFilterButton()
        {
            _priceFilterName = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_PriceView.Name);

            // With no stored price view, All is used, which applies no values filter and makes an
            // empty grid show the plain empty state.
            _priceFilterName ??= BestmixEntityViewFilter.All.Name;

            _priceFilterToken = BestmixToken.UiLabel_PriceView;

            NorrorelFilterDropdownContext ctx = new NorrorelFilterDropdownContext();

            // The price-view options form an OR group whose change runs OnPriceFilterEdited; the
            // stored option is passed as the initial selection.
            ctx.AddEnumFilterCheckFieldsOr(
                BestmixEntityViewFilter.GetAll(), BestmixEntityViewFilter.GetByName(_priceFilterName),
                BestmixToken.UiLabel_PriceView, OnPriceFilterEdited);

            // The show-columns group is added only when fixed costs are enabled and the overlay is
            // a site; any other overlay gets only the price-view group.
            if (_useFixedCosts && IsSiteOverlay)
            {
                // A missing setting counts as shown; otherwise the stored "True" or "False"
                // written by OnShowFixedCostsColumnsEdited is parsed back.
                _showFixedCostColumn =
                    UserSettingsService.Data.GetValueForKey(_showFixedCostColumnKey.Name) == null ||
                    bool.Parse(UserSettingsService.Data.GetValueForKey(_showFixedCostColumnKey.Name));

                HashSet<BestmixIngredientPricelistProcessingShowColumns> selectedColumns = new HashSet<BestmixIngredientPricelistProcessingShowColumns>();

                if (_showFixedCostColumn)
                {
                    selectedColumns.Add(BestmixIngredientPricelistProcessingShowColumns.FixedCost);
                }

                string ss = BestmixIngredientPricelistProcessingShowColumns.FixedCost.Name;

                // The show-columns options form an AND group whose edits run
                // OnShowFixedCostsColumnsEdited with every checked option.
                ctx.AddEnumFilterCheckFieldsAnd(BestmixIngredientPricelistProcessingShowColumns.GetAll(),
                    selectedColumns, BestmixToken.UiLabel_ShowColumns, OnShowFixedCostsColumnsEdited);

                // Defaults cover both groups here: the All price view and the fixed-cost column.
                ctx.DefaultFilterValues = new HashSet<NorrorelEnum>
                {
                    BestmixEntityViewFilter.All,
                    BestmixIngredientPricelistProcessingShowColumns.FixedCost
                };

                NorrorelTranslateToken showColumn = BestmixToken.UiLabel_ShowColumns;
                ctx.SelectedFilterValues.Add(_priceFilterToken, []);
                ctx.SelectedFilterValues.Add(showColumn, []);

                // Seeds the selected-value map with the current price-view name so the dropdown
                // shows the stored choice when it opens.
                ctx.SelectedFilterValues[_priceFilterToken].Add(_priceFilterName);
                ctx.SelectedFilterValues[showColumn].Add(ss);
            }
            else
            {
                // Without the fixed-cost group, only the All price view is a default and only the
                // price-view token gets a selected-value entry.
                ctx.DefaultFilterValues = new HashSet<NorrorelEnum>
                {
                    BestmixEntityViewFilter.All,
                };

                ctx.SelectedFilterValues.Add(_priceFilterToken, []);

                ctx.SelectedFilterValues[_priceFilterToken].Add(_priceFilterName);
            }

            // Stored before the button is built so the button and OnPriceFilterEdited share one
            // context instance.
            IngredientPricesFilterDropdownContext = ctx;

            return new NorrorelMenuFilterButton(IngredientPricesFilterDropdownContext);
        }

        /// <summary>
        /// Called from OnInitialized; FilterEdited runs right after the button is created so the
        /// context reflects the seeded selections before the menu is published.
        /// </summary>
        private void BuildIngredientPricesButtons()
        {
            NorrorelMenuFilterButton filterButton = CreateIngredientPricesFilterButton();

            filterButton.Filtercontext.FilterEdited();
            NorrorelMenuItemCollection buttons = new NorrorelMenuItemCollection();
            buttons.Add(filterButton);
            IngredientPricesButtons = buttons;
        }

        /// <summary>
        /// Does nothing when the chosen option equals the current one; otherwise it saves the
        /// choice, rewrites the selected values, refreshes the dropdown and re-applies the values
        /// filter to the active view.
        /// </summary>
        private Task OnPriceFilterEdited(FilterArgs arg)
        {
            if (_priceFilterName != arg.FilterFieldName)
            {
                _priceFilterName = arg.FilterFieldName;
                UserSettingsService.Data.SetValueForKey(UserSettingKey.UserSettingsIngredient_PriceView.Name, _priceFilterName);
                // Clearing before adding keeps exactly one entry for the price view, since its
                // options are mutually exclusive.
                IngredientPricesFilterDropdownContext.SelectedFilterValues[_priceFilterToken].Clear();
                IngredientPricesFilterDropdownContext.SelectedFilterValues[_priceFilterToken].Add(_priceFilterName);
                // First assumes the button collection holds a filter button, which
                // BuildIngredientPricesButtons guarantees once OnInitialized has run.
                IngredientPricesButtons.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();
                
                ApplyPriceValuesFilter();
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Any checked option named like the fixed-cost option turns the column on; an empty list
        /// turns it off.
        /// </summary>
        private async Task OnShowFixedCostsColumnsEdited(IList<FilterArgs> arg)
        {
            _showFixedCostColumn =
                arg.Any(a => a.FilterFieldName == BestmixIngredientPricelistProcessingShowColumns.FixedCost.Name);

            // bool.ToString gives "True" or "False", the form bool.Parse reads back in
            // CreateIngredientPricesFilterButton.
            UserSettingsService.Data.SetValueForKey(_showFixedCostColumnKey.Name, _showFixedCostColumn.ToString());

            // Columns are fixed when a grid context is built, so the grid is rebuilt with refresh
            // true: the cached contexts and rows are dropped and recalculated with the new column
            // choice.
            ProcessingGridContext = await SetProcessingGridContext(true);
        }

        /// <summary>
        /// The per-site reset permission applies when the configuration is the site-prices composed
        /// type; every other configuration is checked against the per-customer permission.
        /// </summary>
        private bool CheckResetOverlaysAccess()
        {
            return
                Configuration.ConfigurationComposedTypeName ==
                BestmixConfigurationComposedType.BatchProcessingIngredientPricelistsIngredientSitePrices.Name
                    ? Permissions.HasFunctionPermission(
                        BestmixFunctionPermission.IngredientPricelist_PerSite_ResetOverlays)
                    : Permissions.HasFunctionPermission(BestmixFunctionPermission
                        .IngredientPricelist_PerCustomer_ResetOverlays);
        }

        private async Task ResetOverlays()
        {
            // GetValueOrDefault turns a null dialog result into false, so closing the box without
            // an answer does nothing.
            _resetOverlaysConfirmed = DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_ResetOverlaysOfAllPriceOverlays,
                BestmixToken.MsgBox_ResetOverlaysTitle, MsgBoxButton.YesNo, MsgBoxImage.Question, false, false,
                MsgBoxResult.Yes).GetValueOrDefault();

            if (_resetOverlaysConfirmed)
            {
                // The flag set above makes SetProcessingGridContext clear the cached grids and
                // rows and send the reset request whatever refresh value it receives.
                ProcessingGridContext = await SetProcessingGridContext(_sharedState.HasPendingChanges);
            }
        }

        /// <summary>
        /// Returns the navigation grid for the active view and throws for any other view name.
        /// </summary>
        protected override INorrorelGridContext SetNavigationGridContext(bool refreshData)
        {
            // Nulling both lists lets the ??= in the creators reload them; the cached navigation
            // contexts stay, and they read the lists through callbacks.
            if (refreshData)
            {
                Overlays = null;
                IngredientPricelists = null;
            }

            if (ViewOptionName == _overlayType.Name)
            {
                return CreateOverlayNavigationGridContext();
            }

            if (ViewOptionName == BestmixDomainType.IngredientPricelist.Name)
            {
                return CreateIngredientPricelistNavigationGridContext();
            }

            throw new NorrorelException(NorrorelExceptionCode.Enums, "Invalid view option name");
        }

        private INorrorelGridContext CreateOverlayNavigationGridContext()
        {
            // Overlays come from configuration index 3, the same source CalculateOverlayRows
            // walks, so navigation and processing rows use the same overlay set.
            Overlays ??= Configuration.GetEntities<TOverlay>(ConfigurationObjectIndex.Index3); 
            // First Selection Object = IngredientPricelist, don't want to have static entities displayed
            if (_overlayNavigationContext == null)
            {
                _overlayNavigationContext = CommonGridContexts.CreateEntityNavigationGridContext<TOverlay>(() => Overlays);

                // Selecting an overlay replaces OverlayFilter with an OverlayId match, which
                // through OverlayPricesFilter narrows the processing grid to that overlay.
                _overlayNavigationContext.SelectedItemChanged = overlay =>
                {
                    OverlayFilter =
                        new NorrorelFilter<BatchProcessingIngredientPricelistPricesPerOverlayRow<TOverlay>>(
                            x => x.OverlayId, overlay.Id);

                    return Task.CompletedTask;
                };
            }

            return _overlayNavigationContext;
        }

        /// <summary>
        /// Same pattern as the overlay navigation, with price lists taken from the main
        /// configuration object.
        /// </summary>
        private INorrorelGridContext CreateIngredientPricelistNavigationGridContext()
        {
            IngredientPricelists ??= Configuration.GetEntities<ListIngredientPricelist>(ConfigurationObjectIndex
                .Main);

            if (_ingredientPricelistNavigationContext == null)
            {
                _ingredientPricelistNavigationContext = CommonGridContexts
                    .CreateEntityNavigationGridContext(() => IngredientPricelists);

                // Selecting a price list narrows the per-pricelist processing grid to rows with
                // that IngredientPricelistId.
                _ingredientPricelistNavigationContext.SelectedItemChanged = async ingredientPricelist =>
                {
                    IngredientPricelistFilter =
                        new NorrorelFilter<BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow>(
                            x => x.IngredientPricelistId, ingredientPricelist.Id);

                    await Task.CompletedTask;
                };
            }

            return _ingredientPricelistNavigationContext;
        }

        public override Task OnInitialized()
        {
            base.OnInitialized();

            // The dropdown is built here, after base initialization has been started, and not in
            // the constructor.
            BuildIngredientPricesButtons();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Picks rows and grid for the active view: optional cache clearing, an optional server
        /// reset, then recalculation of the view's rows for the selected ingredients and lazy
        /// creation of its grid.
        /// </summary>
        protected override async Task<INorrorelGridContext> SetProcessingGridContext(bool refreshData)
        {
            // A reset needs the same clearing as a refresh, because every row will be rebuilt from
            // the base rows the server returns.
            if (refreshData || _resetOverlaysConfirmed)
            {
                _overlayProcessingGridContext = null;
                _ingredientPricelistProcessingGridContext = null;
                OverlayProcessingRows.Clear();
                IngredientPricelistProcessingRows.Clear();
            }

            if (_resetOverlaysConfirmed)
            {
                // Cleared before the await so that a second call during the request does not send
                // the reset again.
                _resetOverlaysConfirmed = false;

                FunctionResponse resetResult
                    = await ExecuteFunction(ApiFunction.ResetIngredientPricelistOverlayValuesBatchProcessing, Configuration);

                // The reset response replaces the whole base row list; both views derive their
                // rows from it.
                BaseProcessingRows = resetResult.Result.Json.FromJson<List<BatchProcessingIngredientPricelistPricesBaseRow>>();
            }

            if (ViewOptionName == _overlayType.Name)
            {
                // ObjectCollection2 holds the selected ingredient ids; rows are computed for each
                // of them in both views.
                CalculateOverlayRows(Configuration.Selections.ObjectCollection2.EntityIds.ToList());

                // The grid is built only when missing because its columns are laid out from the
                // first row; rows recalculated into an existing grid reach it through the
                // DynamicItems callback.
                if (_overlayProcessingGridContext == null)
                {
                    CreateOverlayProcessingGridContext();
                }

                return _overlayProcessingGridContext;
            }

            if (ViewOptionName == BestmixDomainType.IngredientPricelist.Name)
            {
                CalculateIngredientPricelistRows(Configuration.Selections.ObjectCollection2.EntityIds.ToList());

                if (_ingredientPricelistProcessingGridContext == null)
                {
                    CreateIngredientPricelistProcessingGridContext();
                }

                return _ingredientPricelistProcessingGridContext;
            }

            // Reached only when ViewOptionName names neither registered view option.
            throw new NorrorelException(NorrorelExceptionCode.Enums, "Invalid view option name");
        }

        /// <summary>
        /// Delegates to the shared helper with the given ingredients, the price lists from the main
        /// configuration object, the base rows and the row list the per-pricelist grid reads.
        /// </summary>
        private void CalculateIngredientPricelistRows(List<int> ingredientIds)
        {
            BatchProcessingViewModelHelper.CalculateIngredientPricelistRows(ingredientIds,
                Configuration.GetEntities<ListIngredientPricelist>(ConfigurationObjectIndex.Main),
                BaseProcessingRows,
                IngredientPricelistProcessingRows);
        }

        /// <summary>
        /// Builds the per-pricelist grid: fixed ingredient columns in a pinned band, then overlay
        /// columns added by the helper from the first row, with live items, filter, empty states
        /// and saved layout.
        /// </summary>
        private void CreateIngredientPricelistProcessingGridContext()
        {
            NorrorelGridContext<BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow> gridCtx =
                new NorrorelGridContext<BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow>();

            ApplicationSettings appSettings = new ApplicationSettings(ApplicationServices.ClientContext);

            gridCtx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Ingredient.Code);
            gridCtx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Ingredient.DescriptionText);
            gridCtx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Ingredient.ExtendedDescriptionText)
                .WithIsVisible(false);

            gridCtx.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Ingredient.Folder.DisplayValue);

            // The status column is added only when statuses are enabled and starts hidden.
            if (appSettings.UseStatuses)
            {
                gridCtx.AddFieldLabel(BestmixToken.Field_Status,
                        x => x.Ingredient.Status.DescriptionOrNoDescription)
                    .WithIsVisible(false);
            }

            gridCtx.AddFieldLabel(BestmixToken.Field_Unit, x => x.DisplayUnit);

            gridCtx.GridBands = new NorrorelObservableCollection<NorrorelGridBand>();
            NorrorelGridBand emptyBand =
                new NorrorelGridBand(NorrorelTranslateToken.Empty).WithAllowMoving(false)
                    .WithIsFixed(true);

            // All columns added so far go into one fixed, unmovable band so they stay pinned while
            // the overlay bands follow.
            gridCtx.GridFields.ForEach(x => x.Band = emptyBand);
            gridCtx.GridBands.Add(emptyBand);

            // Normalized here so the helper gets false unless fixed costs are enabled, the overlay
            // is a site and the column was chosen.
            _showFixedCostColumn = _useFixedCosts && _showFixedCostColumn && IsSiteOverlay;

            // The first row decides the overlay columns, so the grid must be built after
            // CalculateIngredientPricelistRows; the callbacks receive the column index as counter.
            BatchProcessingViewModelHelper.AddOverlayFieldsForIngredientPricelistGridContext(gridCtx,
                IngredientPricelistProcessingRows.FirstOrDefault(),
                IngredientPricelistProcessingValueEdited,
                IngredientPricelistProcessingReplacePriceValue,
                _showFixedCostColumn,
                IngredientPricelistProcessingFixedCostValueEdited,
                IngredientPricelistProcessingReplaceIngredientFixedCostValue,
                OverlayValueDecorating,
                _priceValueDecimals);

            gridCtx.ShowAutoFilterRow = true;
            // Both are callbacks, so the grid sees later recalculated rows and newly combined
            // filters without being rebuilt.
            gridCtx.DynamicItems = () => IngredientPricelistProcessingRows;
            gridCtx.DynamicFixedFilter = () => IngredientPricesFilter;
            gridCtx.WithEmptyStatesManager(
                    NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(
                        DetermineCurrentEmptyStateCallback, EEmptyStatesViewSize.Medium));

            // Column layout is stored under the per-pricelist grid key, separate from the
            // per-overlay grid.
            gridCtx.UserSettings =
                UserSettingsService.Controls.GetOrCreateUserSetting(
                    UserSettingKey.IngredientPricelistOverlay_BatchProcessing_Prices_PerPricelist_Grid);

            _ingredientPricelistProcessingGridContext = gridCtx;
        }

        /// <summary>
        /// Sends one set-value request per edited cell, awaited one after another, then
        /// recalculates the affected ingredients once and notifies each edited row.
        /// </summary>
        private async Task IngredientPricelistProcessingValueEdited(List<RowCellValue> listRowcell, int counter)
        {
            foreach (RowCellValue rowcell in listRowcell)
            {
                BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow ingredientPricelistRow =
                    (BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow)rowcell.CurrentRow;

                // Each request carries a single value: the price list from the row and the edited
                // cell value, which may be null.
                List<SetIngredientOverlayPriceValuesBatchProcessingArg.ValueArg> valuesArg = new()
                {
                    new SetIngredientOverlayPriceValuesBatchProcessingArg.ValueArg
                    {
                        IngredientPricelistId = ingredientPricelistRow.IngredientPricelistId,
                        EditValue = (double?)rowcell.CellValue
                    }
                };

                // The overlay entity comes from the edited column, counter being that column's
                // index into VisualValues.
                SetIngredientOverlayPriceValuesBatchProcessingArg arg = new(
                    ingredientPricelistRow.IngredientId,
                    ingredientPricelistRow.VisualValues[counter].OverlayEntityId,
                    valuesArg);

                await SetValueBatchProcessing(arg);
            }

            // Recalculates each distinct ingredient once; for example, cells edited for
            // ingredients 10, 10 and 12 give three requests and one recalculation for 10 and 12.
            CalculateIngredientPricelistRows(listRowcell.Select(x =>
                    ((BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow)x.CurrentRow).IngredientId)
                .Distinct().ToList());

            listRowcell.ForEach(x =>
                ((BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow)x.CurrentRow).NotifyOfPropertyChange(
                    nameof(IngredientPricelistProcessingValueEdited)));
        }

        /// <summary>
        /// Opens the replace dialog for a price column; the callback sends one replace request
        /// covering all given rows and patches the base rows with the server's answer.
        /// </summary>
        private async Task IngredientPricelistProcessingReplacePriceValue(IList rows, int counter, string caption)
        {
            // Null or empty row lists open no dialog.
            if (rows is { Count: > 0 })
            {
                ReplaceNumericalDialogViewModel dialog =
                    new(BestmixToken.UiLabel_ReplacePriceValue.WithParams(caption),
                        ReplaceInputType.DoubleInitialNotEditable,
                        async inputFields =>
                        {
                            List<BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow> ingredientRows =
                                rows.Cast<BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow>().Select(x => x)
                                    .ToList();

                            // A set, so an ingredient selected twice is sent once.
                            HashSet<int> ingredientIds = ingredientRows.Select(x => x.IngredientId).ToHashSet();
                            // Only the first row's price list is sent, and the overlay likewise
                            // comes from the first row's cell in this column.
                            HashSet<int> pricelistIds = [ingredientRows.First().IngredientPricelistId];
                            int overlayId = ingredientRows.First().VisualValues[counter].OverlayEntityId;

                            // Current values grouped price list to ingredient to value; for
                            // example rows (5, 10, 2.5) and (5, 11, null) give {5: {10: 2.5, 11:
                            // null}}. ToDictionary throws if one price list holds the same
                            // ingredient twice.
                            Dictionary<int, Dictionary<int, double?>> ingredientPriceValues =
                                ingredientRows
                                    .Select(x => (x.IngredientPricelistId, x.IngredientId, x.VisualValues[counter].VisualValue.Value))
                                    .GroupBy(x => x.IngredientPricelistId)
                                    .ToDictionary(x => x.Key, x => x.ToDictionary(y => y.IngredientId, y => y.Value));

                            ReplaceIngredientPriceValuesBatchProcessingArg arg = new(ingredientIds, pricelistIds,
                                overlayId, ingredientPriceValues,
                                inputFields.SelectedReplaceOptionName,
                                inputFields.NumericDoubleInput,
                                inputFields.NumericDoubleOldValue);

                            FunctionResponse result = await ExecuteFunction(
                                ApiFunction.ReplaceIngredientOverlayPriceValueBatchProcessing, Configuration, arg);

                            // On failure nothing local changes.
                            if (result.Success)
                            {
                                List<BatchProcessingIngredientPricelistPricesBaseRow> refreshedRows
                                    = result.Result.Json.FromJson<List<BatchProcessingIngredientPricelistPricesBaseRow>>();

                                // Base rows are keyed by their string Id, which must be unique for
                                // ToDictionary.
                                Dictionary<string, BatchProcessingIngredientPricelistPricesBaseRow> rowsToBeUpdated
                                    = BaseProcessingRows.ToDictionary(x => x.Id);

                                foreach (BatchProcessingIngredientPricelistPricesBaseRow refreshedRow in refreshedRows)
                                {
                                    // Overwriting in place keeps the base row objects that both
                                    // views have already taken values from.
                                    rowsToBeUpdated.GetValueForKey(refreshedRow.Id).OverwriteFrom(refreshedRow);
                                }

                                // Rebuilds the rows of the replaced ingredients from the patched
                                // base rows.
                                CalculateIngredientPricelistRows(ingredientIds.ToList());

                                foreach (BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow row in ingredientRows)
                                {
                                    row.NotifyOfPropertyChange(nameof(IngredientPricelistProcessingReplacePriceValue));
                                }
                            }
                        });

                await DialogProvider.ShowDialog(dialog);
            }
        }

        /// <summary>
        /// Only the first edited cell is used; its new fixed cost is sent as a ReplaceWith for one
        /// ingredient, price list and site, with no old value.
        /// </summary>
        private async Task IngredientPricelistProcessingFixedCostValueEdited(
            List<RowCellValue> rowcell, int counter)
        {
            BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow ingredientPricelistRow =
                (BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow)rowcell.First().CurrentRow;

            int ingredientId = ingredientPricelistRow.IngredientId;
            int pricelistId = ingredientPricelistRow.IngredientPricelistId;
            int siteId = ingredientPricelistRow.VisualValues[counter].OverlayEntityId;
            double? editNewFixedCost = (double?)rowcell.First().CellValue;

            ReplaceIngredientFixedCostValuesBatchProcessingArg arg = new(
                [ingredientId],
                [pricelistId],
                siteId,
                NorrorelReplaceDialogOption.ReplaceWith.Name,
                editNewFixedCost,
                null);

            // The response is not read here, so the row keeps the value the user typed.
            await ExecuteFunction(ApiFunction.ReplaceIngredientFixedCostValueBatchProcessing, Configuration, arg);
        }

        /// <summary>
        /// Replace dialog for a fixed-cost column; the answer updates fixed costs directly in the
        /// visible per-pricelist rows, not through base rows.
        /// </summary>
        private async Task IngredientPricelistProcessingReplaceIngredientFixedCostValue(IList rows, int counter,
            string caption)
        {
            if (rows is { Count: > 0 })
            {
                ReplaceNumericalDialogViewModel dialog =
                    new(BestmixToken.UiLabel_ReplaceFixedCostValue.WithParams(caption),
                        ReplaceInputType.DoubleInitialNotEditable,
                        async inputFields =>
                        {
                            List<BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow> ingredientRows =
                                rows.Cast<BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow>().Select(x => x)
                                    .ToList();

                            HashSet<int> ingredientIds = ingredientRows.Select(x => x.IngredientId).ToHashSet();
                            HashSet<int> pricelistIds = [ingredientRows.First().IngredientPricelistId];
                            int siteId = ingredientRows.First().VisualValues[counter].OverlayEntityId;

                            ReplaceIngredientFixedCostValuesBatchProcessingArg arg = new(ingredientIds, pricelistIds, siteId,
                                inputFields.SelectedReplaceOptionName,
                                inputFields.NumericDoubleInput,
                                inputFields.NumericDoubleOldValue);

                            FunctionResponse result = await ExecuteFunction(
                                ApiFunction.ReplaceIngredientFixedCostValueBatchProcessing, Configuration, arg);

                            // A null response body means there is nothing to apply.
                            if (result.Success && result.Result.Json != null)
                            {
                                Dictionary<int, List<(int, double?)>> refreshedRows
                                    = result.Result.Json.FromJson<Dictionary<int, List<(int, double?)>>>();

                                // The response maps price list id to pairs of ingredient id and
                                // new fixed cost; only the first price list in it is applied.
                                int ingredientPriceListId = refreshedRows.First().Key;

                                // Lookup keyed by ingredient id of that price list's cells for
                                // this site; for example, price list 7 and site 3 give, per
                                // ingredient, the row's value whose SiteId is 3.
                                Dictionary<int, (BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow row, OverlayPriceVisualValue overlayValue)>
                                    pricelistRowsToBeUpdated
                                        = IngredientPricelistProcessingRows.Where(x =>
                                                x.IngredientPricelistId == ingredientPriceListId)
                                            .SelectMany(row => row.VisualValues, (row, overlayValue) => (row, overlayValue))
                                            .Where(x => x.overlayValue.SiteId == siteId)
                                            .ToDictionary(x => x.row.IngredientId);

                                // Each ingredient in the response must be in the lookup, since the
                                // dictionary indexer throws otherwise.
                                foreach ((int ingredientId, double? newFixedCost) in refreshedRows[ingredientPriceListId])
                                {
                                    pricelistRowsToBeUpdated[ingredientId].overlayValue.VisualValue.FixedCostValue =
                                        newFixedCost;
                                }
                            }
                        });

                await DialogProvider.ShowDialog(dialog);
            }
        }

        /// <summary>
        /// For every ingredient and every overlay from configuration index 3, gathers the matching
        /// base rows, creates the per-overlay row if it is missing and adds or updates one visual
        /// value per price list.
        /// </summary>
        private void CalculateOverlayRows(List<int> ingredientIds)
        {
            // The work grows with ingredients times overlays times base rows, since each pair
            // scans BaseProcessingRows and OverlayProcessingRows.
            foreach (int ingredientId in ingredientIds)
            {
                foreach (TOverlay overlay in Configuration.GetEntities<TOverlay>(ConfigurationObjectIndex.Index3))
                {
                    List<BatchProcessingIngredientPricelistPricesBaseRow> baseRow = BaseProcessingRows
                        .Where(x => x.IngredientId == ingredientId && x.OverlayEntityId == overlay.Id).ToList();

                    BatchProcessingIngredientPricelistPricesPerOverlayRow<TOverlay> priceOverlayRow = OverlayProcessingRows
                        .FirstOrDefault(x => x.IngredientId == ingredientId && x.OverlayId == overlay.Id);

                    // No row is created when no base rows match, so an ingredient without data for
                    // an overlay gets no row.
                    if (priceOverlayRow == null)
                    {
                        BatchProcessingIngredientPricelistPricesBaseRow firstBaseRow = baseRow.FirstOrDefault();
                        if (firstBaseRow == null)
                        {
                            continue;
                        }

                        // Ids, currency and unit are taken from the first matching base row.
                        priceOverlayRow = new BatchProcessingIngredientPricelistPricesPerOverlayRow<TOverlay>
                        {
                            IngredientId = firstBaseRow.IngredientId,
                            OverlayId = firstBaseRow.OverlayEntityId,
                            CurrencyId = firstBaseRow.CurrencyId,
                            PriceWeightUnitId = firstBaseRow.PriceWeightUnitId
                        };

                        OverlayProcessingRows.Add(priceOverlayRow);
                    }

                    // Visual values are matched by price list id, so recalculating an existing row
                    // updates its cells and keeps their column order.
                    foreach (BatchProcessingIngredientPricelistPricesBaseRow overlayBaseRow in baseRow)
                    {
                        IngredientPricelistPriceVisualValue visualValue = priceOverlayRow.VisualValues
                            .FirstOrDefault(x => x.IngredientPricelistId == overlayBaseRow.IngredientPricelistId);

                        if (visualValue == null)
                        {
                            priceOverlayRow.VisualValues.Add(new IngredientPricelistPriceVisualValue
                            {
                                IngredientPricelistId = overlayBaseRow.IngredientPricelistId,
                                IsReadonly = overlayBaseRow.IsReadonly,
                                VisualValue = overlayBaseRow.VisualValue
                            });
                        }
                        else
                        {
                            // Overwrites in place so the objects the grid cells are bound to stay
                            // the same.
                            visualValue.VisualValue.OverwriteFrom(overlayBaseRow.VisualValue);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the per-overlay grid: pinned ingredient columns, then one movable-locked band per
        /// price list of the first row holding a price column and, if enabled, a fixed-cost column.
        /// </summary>
        private void CreateOverlayProcessingGridContext()
        {
            NorrorelGridContext<BatchProcessingIngredientPricelistPricesPerOverlayRow<TOverlay>> gridCtx = new()
            {
                GridBands = new NorrorelObservableCollection<NorrorelGridBand>()
            };

            ApplicationSettings appSettings = new ApplicationSettings(ApplicationServices.ClientContext);

            gridCtx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Ingredient.Code);
            gridCtx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Ingredient.DescriptionText);
            gridCtx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Ingredient.ExtendedDescriptionText)
                .WithIsVisible(false);

            gridCtx.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Ingredient.Folder.DisplayValue);
            if (appSettings.UseStatuses)
            {
                gridCtx.AddFieldLabel(BestmixToken.Field_Status,
                        x => x.Ingredient.Status.DescriptionOrNoDescription)
                    .WithIsVisible(false);
            }

            gridCtx.AddFieldLabel(BestmixToken.Field_Unit, x => x.DisplayUnit);

            NorrorelGridBand emptyBand =
                new NorrorelGridBand(NorrorelTranslateToken.NullToken).WithAllowMoving(false)
                    .WithIsFixed(true);

            gridCtx.GridFields.ForEach(x => x.Band = emptyBand);
            gridCtx.GridBands.Add(emptyBand);

            // With no rows, only the fixed columns are set up; items, filter, empty states and
            // saved layout are left unset.
            BatchProcessingIngredientPricelistPricesPerOverlayRow<TOverlay> firstItem =
                OverlayProcessingRows.FirstOrDefault();

            if (firstItem != null)
            {
                for (int i = 0; i < firstItem.VisualValues.Count; i++)
                {
                    // A per-iteration copy, because the lambdas below would otherwise all see the
                    // final value of the shared loop variable i.
                    int counter = i;

                    // The band caption is the price list's code and description, for example "PL1
                    // - Main"; it is also the caption passed to the replace dialogs.
                    string caption = firstItem.VisualValues[i].IngredientPricelist.Code + " - " +
                                     firstItem.VisualValues[i].IngredientPricelist.DescriptionOrNoDescription;

                    NorrorelGridBand band =
                        new NorrorelGridBand(NorrorelTranslateToken.FromText(caption)).WithAllowMoving(false)
                            .WithIsDynamic(true);

                    gridCtx.GridBands.Add(band);

                    // The decimals setting is read again for each price column and, as in the
                    // constructor, falls back to 2.
                    string priceValueDecimals =
                        UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name);

                    // Price column bound to this price list's visual value; readonly is decided
                    // per row from the cell's IsReadonly flag.
                    NorrorelGridField fieldPrice = gridCtx.AddFieldNumeric(BestmixToken.Field_Price,
                            x => x.VisualValues[counter].VisualValue.Value, true,
                            priceValueDecimals == null ? 2 : priceValueDecimals.FromJson<int>())
                        .WithDynamicIsReadonly<BatchProcessingIngredientPricelistPricesPerOverlayRow<TOverlay>>(
                            x => x.VisualValues[counter].IsReadonly)
                        .WithIsSortable(false)
                        .WithAllowMoving(false);

                    // Column replace and cell edit pass along this column's index, so the handlers
                    // know which price list was touched.
                    fieldPrice.OnColumnReplaceValues = x => OverlayProcessingReplacePriceValue(x, counter, caption);
                    fieldPrice.OnGridCellUserEdited = x => OverlayProcessingValueEdited(x, counter);
                    fieldPrice.WithDecorator<BatchProcessingIngredientPricelistPricesPerOverlayRow<TOverlay>>(
                        x => OverlayValueDecorating(x.CurrentRow.VisualValues[counter].VisualValue),
                        x => x.VisualValues[counter].VisualValue.OverlayMode);

                    fieldPrice.Band = band;

                    // The fixed-cost column sits in the same band next to the price and uses
                    // _priceValueDecimals.
                    if (_showFixedCostColumn && _useFixedCosts)
                    {
                        NorrorelGridField fieldFixedCost = gridCtx.AddFieldNumeric(BestmixToken.Field_FixedCost,
                                x => x.VisualValues[counter].VisualValue.FixedCostValue, true,
                                _priceValueDecimals)
                            .WithDynamicIsReadonly<BatchProcessingIngredientPricelistPricesPerOverlayRow<TOverlay>>(
                                x => x.VisualValues[counter].IsReadonly)
                            .WithIsSortable(false)
                            .WithAllowMoving(false);

                        fieldFixedCost.OnColumnReplaceValues = x =>
                            OverlayProcessingReplaceIngredientFixedCost(x, counter, caption);
                        fieldFixedCost.OnGridCellUserEdited = x =>
                            OverlayProcessingFixedCostValueEdited(x, counter);

                        fieldFixedCost.Band = band;
                    }
                }

                gridCtx.ShowAutoFilterRow = true;
                // Callbacks give the grid the current row list and the current combined filter on
                // each read.
                gridCtx.DynamicItems = () => OverlayProcessingRows;
                gridCtx.DynamicFixedFilter = () => OverlayPricesFilter;
                gridCtx.WithEmptyStatesManager(
                    NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(
                        DetermineCurrentEmptyStateCallback, EEmptyStatesViewSize.Medium));

                gridCtx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(
                    UserSettingKey.IngredientPricelistOverlay_BatchProcessing_Prices_PerOverlay_Grid);

            }

            // Assigned even when there were no rows, so SetProcessingGridContext does not rebuild
            // it until a refresh clears it.
            _overlayProcessingGridContext = gridCtx;
        }

        /// <summary>
        /// Chooses the empty-state message: NoResults when grid filters are active or the price
        /// view is not All, otherwise the plain Empty state, unless the manager holds its current
        /// state.
        /// </summary>
        private void DetermineCurrentEmptyStateCallback(INorrorelGridContext ctx,
            bool gridFiltersActive)
        {
            if (ctx.EmptyStatesManager.HoldCurrentState)
            {
                return;
            }

            if (gridFiltersActive || _priceFilterName != BestmixEntityViewFilter.All.Name)
            {
                ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.NoResults);
            }
            else
            {
                ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);
            }
        }

        /// <summary>
        /// Sends the edited price for the row's ingredient and overlay and the column's price list,
        /// then recalculates only that ingredient.
        /// </summary>
        private async Task OverlayProcessingValueEdited(RowCellValue rowcell, int counter)
        {
            BatchProcessingIngredientPricelistPricesPerOverlayRow<TOverlay> overlayRow =
                (BatchProcessingIngredientPricelistPricesPerOverlayRow<TOverlay>)rowcell.CurrentRow;

            List<SetIngredientOverlayPriceValuesBatchProcessingArg.ValueArg> valuesArg = new()
            {
                new SetIngredientOverlayPriceValuesBatchProcessingArg.ValueArg
                {
                    IngredientPricelistId = overlayRow.VisualValues[counter].IngredientPricelistId,
                    EditValue = (double?)rowcell.CellValue
                }
            };

            // Unlike the per-pricelist handler, the overlay id comes from the row and the price
            // list from the column.
            SetIngredientOverlayPriceValuesBatchProcessingArg arg = new(
                overlayRow.IngredientId,
                overlayRow.OverlayId,
                valuesArg);

            await SetValueBatchProcessing(arg);

            CalculateOverlayRows([overlayRow.IngredientId]);
        }

        /// <summary>
        /// Replace dialog for a price column in the per-overlay view; the request and the base row
        /// patching match the per-pricelist version, with the price list taken from the column.
        /// </summary>
        private async Task OverlayProcessingReplacePriceValue(IList rows, int counter, string caption)
        {
            if (rows is { Count: > 0 })
            {
                ReplaceNumericalDialogViewModel dialog =
                    new(BestmixToken.UiLabel_ReplacePriceValue.WithParams(caption),
                        ReplaceInputType.DoubleInitialNotEditable,
                        async inputFields =>
                        {
                            List<BatchProcessingIngredientPricelistPricesPerOverlayRow<TOverlay>> overlayRows =
                                rows.Cast<BatchProcessingIngredientPricelistPricesPerOverlayRow<TOverlay>>().Select(x => x)
                                    .ToList();

                            HashSet<int> ingredientIds = overlayRows.Select(x => x.IngredientId).ToHashSet();
                            // Only the first row's price list for this column and the first row's
                            // overlay are sent.
                            HashSet<int> pricelistIds = [overlayRows.First().VisualValues[counter].IngredientPricelistId];
                            int overlayId = overlayRows.First().OverlayId;

                            // Groups by the column's price list, so every row lands under the same
                            // key; for example {4: {10: 1.2, 11: 3.0}}.
                            Dictionary<int, Dictionary<int, double?>> ingredientPriceValues =
                                overlayRows
                                    .Select(x => (x.VisualValues[counter].IngredientPricelistId, x.IngredientId, x.VisualValues[counter].VisualValue.Value))
                                    .GroupBy(x => x.IngredientPricelistId)
                                    .ToDictionary(x => x.Key, x => x.ToDictionary(y => y.IngredientId, y => y.Value));

                            ReplaceIngredientPriceValuesBatchProcessingArg arg = new(ingredientIds, pricelistIds,
                                overlayId, ingredientPriceValues,
                                inputFields.SelectedReplaceOptionName,
                                inputFields.NumericDoubleInput,
                                inputFields.NumericDoubleOldValue);

                            FunctionResponse result = await ExecuteFunction(
                                ApiFunction.ReplaceIngredientOverlayPriceValueBatchProcessing, Configuration, arg);

                            // On success the base rows are patched in place by Id and the replaced
                            // ingredients are recalculated, as in the per-pricelist replace.
                            if (result.Success)
                            {
                                List<BatchProcessingIngredientPricelistPricesBaseRow> refreshedRows
                                    = result.Result.Json.FromJson<List<BatchProcessingIngredientPricelistPricesBaseRow>>();

                                Dictionary<string, BatchProcessingIngredientPricelistPricesBaseRow> rowsToBeUpdated
                                    = BaseProcessingRows.ToDictionary(x => x.Id);

                                foreach (BatchProcessingIngredientPricelistPricesBaseRow refreshedRow in refreshedRows)
                                {
                                    rowsToBeUpdated.GetValueForKey(refreshedRow.Id).OverwriteFrom(refreshedRow);
                                }

                                CalculateOverlayRows(ingredientIds.ToList());

                                foreach (BatchProcessingIngredientPricelistPricesPerOverlayRow<TOverlay> row in overlayRows)
                                {
                                    row.NotifyOfPropertyChange(nameof(OverlayProcessingReplacePriceValue));
                                }
                            }
                        });

                await DialogProvider.ShowDialog(dialog);
            }
        }

        /// <summary>
        /// Single-cell fixed-cost edit in the per-overlay view: the row's overlay is sent as the
        /// site and the column's price list as the price list.
        /// </summary>
        private async Task OverlayProcessingFixedCostValueEdited(RowCellValue rowcell, int counter)
        {
            BatchProcessingIngredientPricelistPricesPerOverlayRow<TOverlay> overlayRow =
                (BatchProcessingIngredientPricelistPricesPerOverlayRow<TOverlay>)rowcell.CurrentRow;

            int ingredientId = overlayRow.IngredientId;
            int pricelistId = overlayRow.VisualValues[counter].IngredientPricelistId;
            int siteId = overlayRow.OverlayId;
            double? editNewFixedCost = (double?)rowcell.CellValue;

            ReplaceIngredientFixedCostValuesBatchProcessingArg arg = new(
                [ingredientId],
                [pricelistId],
                siteId,
                NorrorelReplaceDialogOption.ReplaceWith.Name,
                editNewFixedCost,
                null);

            // As in the per-pricelist edit, the response is not read.
            await ExecuteFunction(ApiFunction.ReplaceIngredientFixedCostValueBatchProcessing, Configuration, arg);
        }

        /// <summary>
        /// Replace dialog for a fixed-cost column in the per-overlay view; the answer updates fixed
        /// costs directly in the visible per-overlay rows.
        /// </summary>
        private async Task OverlayProcessingReplaceIngredientFixedCost(IList rows, int counter, string caption)
        {
            if (rows is { Count: > 0 })
            {
                ReplaceNumericalDialogViewModel dialog =
                    new(BestmixToken.UiLabel_ReplaceFixedCostValue.WithParams(caption),
                        ReplaceInputType.DoubleInitialNotEditable,
                        async inputFields =>
                        {
                            List<BatchProcessingIngredientPricelistPricesPerOverlayRow<TOverlay>> overlayRows =
                                rows.Cast<BatchProcessingIngredientPricelistPricesPerOverlayRow<TOverlay>>().Select(x => x)
                                    .ToList();

                            HashSet<int> ingredientIds = overlayRows.Select(x => x.IngredientId).ToHashSet();
                            HashSet<int> pricelistIds = [overlayRows.First().VisualValues[counter].IngredientPricelistId];
                            // The row's overlay id is sent as the site id, so this applies to site
                            // overlays, the only case where the column exists.
                            int siteId = overlayRows.First().OverlayId;

                            ReplaceIngredientFixedCostValuesBatchProcessingArg arg = new(ingredientIds, pricelistIds, siteId,
                                inputFields.SelectedReplaceOptionName,
                                inputFields.NumericDoubleInput,
                                inputFields.NumericDoubleOldValue);

                            FunctionResponse result = await ExecuteFunction(
                                ApiFunction.ReplaceIngredientFixedCostValueBatchProcessing, Configuration, arg);

                            if (result.Success && result.Result.Json != null)
                            {
                                Dictionary<int, List<(int, double?)>> refreshedRows
                                    = result.Result.Json.FromJson<Dictionary<int, List<(int, double?)>>>();

                                // Only the first price list in the response is applied, as in the
                                // per-pricelist version.
                                int ingredientPriceListId = refreshedRows.First().Key;

                                // Lookup keyed by ingredient id of cells for that price list in
                                // rows of this site; a returned ingredient missing from it makes
                                // the indexer throw.
                                Dictionary<int, (BatchProcessingIngredientPricelistPricesPerOverlayRow<TOverlay> row, IngredientPricelistPriceVisualValue overlayValue)>
                                    pricelistRowsToBeUpdated
                                        = OverlayProcessingRows
                                            .SelectMany(row => row.VisualValues, (row, overlayValue) => (row, overlayValue))
                                            .Where(x => x.overlayValue.IngredientPricelistId == ingredientPriceListId)
                                            .Where(x => x.row.OverlayId == siteId)
                                            .ToDictionary(x => x.row.IngredientId);

                                foreach ((int ingredientId, double? newFixedCost) in refreshedRows[ingredientPriceListId])
                                {
                                    pricelistRowsToBeUpdated[ingredientId].overlayValue.VisualValue.FixedCostValue =
                                        newFixedCost;
                                }
                            }
                        });

                await DialogProvider.ShowDialog(dialog);
            }
        }

        /// <summary>
        /// After the base switches views, the price-view filter is re-applied because each view has
        /// its own values filter.
        /// </summary>
        protected override async Task ViewChanged(string viewOptionName)
        {
            await base.ViewChanged(viewOptionName);

            ApplyPriceValuesFilter();
        }

        /// <summary>
        /// Sets the values filter of the active view only: HasValues equal true for the WithValues
        /// option, an empty filter for any other option; the other view's filter is set when that
        /// view becomes active.
        /// </summary>
        public void ApplyPriceValuesFilter()
        {
            // Only WithValues narrows the rows; All and any other option fall through to the empty
            // filter.
            if (_priceFilterName == BestmixEntityViewFilter.WithValues.Name)
            {
                if (ViewOptionName == _overlayType.Name)
                {
                    OverlayPriceValuesFilter =
                        new NorrorelFilter<BatchProcessingIngredientPricelistPricesPerOverlayRow<TOverlay>>(x => x.HasValues,
                            NorrorelFilterOperator.Equal, true);
                    return;
                }

                if (ViewOptionName == BestmixDomainType.IngredientPricelist.Name)
                {
                    IngredientPriceValuesFilter =
                        new NorrorelFilter<BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow>(x => x.HasValues,
                            NorrorelFilterOperator.Equal, true);
                }
            }
            else
            {
                // An empty filter lets every row through, and the combined filter then depends on
                // the navigation filter alone.
                if (ViewOptionName == _overlayType.Name)
                {
                    OverlayPriceValuesFilter =
                        new NorrorelFilter<BatchProcessingIngredientPricelistPricesPerOverlayRow<TOverlay>>();
                    return;
                }

                if (ViewOptionName == BestmixDomainType.IngredientPricelist.Name)
                {
                    IngredientPriceValuesFilter =
                        new NorrorelFilter<BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow>();
                }
            }
        }

        /// <summary>
        /// Colors a cell by overlay mode: yellow for an own overlay, dark orange for an inherited
        /// value, otherwise the default decoration; Overlay wins when both flags are set.
        /// </summary>
        public NorrorelGridCellDecoration OverlayValueDecorating(PriceVisualValue priceVisualValue)
        {
            NorrorelGridCellDecoration norrorelGridCellDecoration = new NorrorelGridCellDecoration();

            if (priceVisualValue.OverlayMode.HasFlag(PriceOverlayMode.Overlay))
            {
                norrorelGridCellDecoration.BackgroundColor = BestmixColor.GridCellColorYellow;
            }
            else if (priceVisualValue.OverlayMode.HasFlag(PriceOverlayMode.Inherited))
            {
                norrorelGridCellDecoration.BackgroundColor = BestmixColor.GridCellColorDarkOrange;
            }

            return norrorelGridCellDecoration;
        }
    }
}
