/*
 * Shows product communications in two linked grids: one lists communication routes, and choosing a
 * route loads that route's product communication rows into the other through an API function. The
 * rows are narrowed by a filter helper, a filter control query result and a filter built from the
 * working data set. OnInitialized builds the grid contexts, buttons, filter control and overview
 * filter before the first RefreshData, because the later steps read NavigationContext and
 * OverviewContext. Both grids read the shared CommunicationRoutes and ProductCommunicationRows
 * through DynamicItems delegates. Toolbar and context-menu actions work on the selected overview
 * rows and then reload them, and site or customer changes in the working data set rebuild the
 * filter and rerun the query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.EmptyStatesView;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.FilterControl;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.ProductCommunications;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.FilterControl;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Bestmix.Frontend.ViewModels.Main.Products;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Tracking;
using Caliburn.Micro;
using Newtonsoft.Json;
using Norrorel.Framework.Exceptions;

namespace Bestmix.Frontend.ViewModels.Main.ProductCommunications
{
    /// <summary>
    /// Implements the overview contract for product communications. Creating, copying and view mode
    /// either report false or throw NotSupportedException, so only editing, removing links,
    /// sending, approval, reports and reactivation are active.
    /// </summary>
    [UseViewFrom(typeof(ProductCommunicationOverviewViewModel))]
    public class ProductCommunicationOverviewViewModel : ViewModelBase, IOverviewViewModel, IHandle<EntityNotification>, IHandle<NorrorelWorkingDatasetKey>
    {
        private readonly ApplicationSettings _applicationSettings;
        public override NorrorelTranslateToken DisplayToken => BestmixDomainType.ProductCommunication.TranslateTokenPlural;
        public override NorrorelImage Image => BestmixImage.ExportProduct;

        /// <summary>
        /// Null while no overview row is selected, and that null is what the data permission checks
        /// below receive.
        /// </summary>
        public IListObject SelectedProduct => OverviewContext.SelectedItem?.Product;
        /// <summary>
        /// Stays true while CommunicationRoutes is still null before the first RefreshData, so
        /// buttons bound to it are enabled before the routes arrive. It is false only when the
        /// loaded route list is empty.
        /// </summary>
        public bool CommunicationRoutesAvailable => CommunicationRoutes?.Any() ?? true;

        /// <summary>
        /// Evaluated once in the constructor and never recomputed, so permission changes made later
        /// in the session are not picked up here.
        /// </summary>
        public bool HasAccessReadForCommunicationRoute { get; }

        #region Access Conditions

        public bool HasAccessCreate => false;

        public bool HasAccessRead => Permissions.HasDataPermission(SelectedProduct, EntityPermission.Read);

        public bool HasAccessUpdate => Permissions.HasDataPermission(SelectedProduct, EntityPermission.Update);

        public bool HasAccessDelete => Permissions.HasDataPermission(SelectedProduct, EntityPermission.Delete);

        /// <summary>
        /// The HasAccess properties are computed getters with no backing field, so bound views only
        /// re-read them when this method raises change notifications.
        /// </summary>
        public void NotifyHasAccessProperties()
        {
            NotifyOfPropertyChange(nameof(HasAccessRead));
            NotifyOfPropertyChange(nameof(HasAccessUpdate));
            NotifyOfPropertyChange(nameof(HasAccessCreate));
            NotifyOfPropertyChange(nameof(HasAccessDelete));
        }

        public bool HasAccessShowHideGeneralItems => false;

        protected bool HasFunctionApprove => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_ApproveOverview);

        protected bool HasFunctionReject => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_RejectOverview);

        public bool CanReactivate => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductCommunicationFunction_Reactivate);

        public bool HasFunctionItemReport => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductCommunicationFunction_ItemReport);

        #endregion

        #region Show General Items Button

        /// <summary>
        /// The setter of IsShowingGeneralItems raises notifications for this token and for the
        /// image below, so the button label and icon follow the toggle.
        /// </summary>
        public NorrorelTranslateToken ShowGeneralButtonTranslateToken => IsShowingGeneralItems ? NorrorelTranslateToken.Button_HideGeneral : NorrorelTranslateToken.Button_ShowGeneral;

        public NorrorelImage ShowGeneralButtonImage => IsShowingGeneralItems ? NorrorelImage.HideGeneralItems : NorrorelImage.ShowGeneralItems;

        #endregion Show General Items Button

        #region Properties

        public IList<ListCommunicationRoute> CommunicationRoutes { get; private set; }

        public NorrorelGridContext<ListCommunicationRoute> NavigationContext { get; private set; }

        /// <summary>
        /// This single instance is only mutated through Clear and AddRange and is never reassigned
        /// outside construction, so the overview grid's DynamicItems delegate always sees the
        /// current rows.
        /// </summary>
        public NorrorelObservableCollection<ProductCommunicationRow> ProductCommunicationRows { get; private set; } = new NorrorelObservableCollection<ProductCommunicationRow>();

        public NorrorelGridContext<ProductCommunicationRow> OverviewContext { get; private set; }

        public INorrorelFilter OverviewFilter { get; private set; }

        public IUserSetting GridLayoutUserSettings { get; private set; }

        public NorrorelMenuItemCollection Buttons { get; private set; }

        public string ButtonBarAutomationID => AutomationIdHelper.GetAutomationIdForToolBar(NorrorelTranslateToken.Navigation_Overview);
        public NorrorelMenuItemCollection OverviewButtons { get; set; }
        public IFilterControlViewModel FilterControlViewModel { get; private set; }

        #endregion

        private readonly ProductCommunicationFilterHelper _productCommunicationFilterHelper;
        private readonly WorkingDataSet _wds;

        public ProductCommunicationOverviewViewModel()
        {
            // The filter helper receives a callback that reloads the rows for the selected route
            // whenever its filters change. That callback reads NavigationContext and
            // OverviewContext, which exist only after OnInitialized.
            var settings = new ApplicationSettings(ClientContext);
            _productCommunicationFilterHelper = new ProductCommunicationFilterHelper(
                () => RefreshProductCommunicationRows(),
                UserSettingsService,
                settings,
                true);

            HasAccessReadForCommunicationRoute = Permissions.HasPermissionForGivenDomainType(BestmixDomainType.CommunicationRoute, EntityPermission.Read);

            _wds = new WorkingDataSet(ClientContext);
            _applicationSettings = new ApplicationSettings(ClientContext);
        }

        /// <summary>
        /// The order of steps matters. RefreshData reads NavigationContext.SelectedItem, row
        /// loading reads OverviewContext.SelectedItem, and the grid reads OverviewFilter, so all
        /// three must be assigned before the final refresh.
        /// </summary>
        public override async Task OnInitialized()
        {
            using (WaitCursor.CreateWaitCursor())
            {
                await base.OnInitialized();

                NavigationContext = await CreateNavigationContext();
                OverviewContext = await CreateOverviewContext();
                GridLayoutUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelUserSettingKey.CommonOverview_GridLayout);
                Buttons = await CreateGroupedButtons();
                // The callback reloads the rows whenever the filter control's query result
                // changes, and ApplyFilterControlFilter then narrows the rows to that result.
                FilterControlViewModel = await new FilterControlViewModelFactory()
                    .CreateFilterControl(DomainType, OnFilterControlQueryResultChanged, true, "Overview", true);
                BuildOverviewButtons();
                CreateOverViewFilter();
                await RefreshData();
            }
        }

        public override async Task OnViewLoaded()
        {
            await base.OnViewLoaded();

            // Do not take over when view was loaded and already an item selected
            if (NavigationContext != null && NavigationContext.SelectedItem == null)
            {
                // Selects the first route in the order RefreshData sorted them into. The selection
                // triggers SelectedItemChanged, which loads that route's rows. If there are no
                // routes the selection stays null.
                NavigationContext.SelectedItem = CommunicationRoutes?.FirstOrDefault();
            }
        }

        public override bool IsPinned => true;


        #region Navigation Grid

        /// <summary>
        /// Builds the context synchronously and wraps it in a completed task.
        /// </summary>
        private Task<NorrorelGridContext<ListCommunicationRoute>> CreateNavigationContext()
        {
            var context = ProductCommunicationHelper.CreateCommunicationRouteContext();
            // Every selection change reloads the overview rows for the new route. A null route
            // clears them.
            context.SelectedItemChanged = async f => { await LoadProductCommunicationRows(f); };
            context.DynamicItems = () => CommunicationRoutes;

            var navigationContext = context.WithEmptyStatesManager(
                NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(
                    DetermineNavigationGridCurrentStateCallback)
            );
            return Task.FromResult(navigationContext);
        }

        /// <summary>
        /// Chooses the empty-state message for the route grid by priority: a held state is kept,
        /// missing read permission on routes gives Blocked, active grid filters give NoResults, and
        /// any other case gives Empty.
        /// </summary>
        private void DetermineNavigationGridCurrentStateCallback(INorrorelGridContext ctx, bool gridFiltersActive)
        {
            if (ctx.EmptyStatesManager.HoldCurrentState)
            {
                return;
            }

            if (!HasAccessReadForCommunicationRoute)
            {
                ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Blocked);
                return;
            }

            if (gridFiltersActive)
            {
                ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.NoResults);
                return;
            }

            ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);
        }

        /// <summary>
        /// Reloads the rows for whichever route is currently selected. It is used as the filter
        /// helper callback and after dialogs, deletions and activation.
        /// </summary>
        private Task RefreshProductCommunicationRows()
        {
            return LoadProductCommunicationRows(NavigationContext.SelectedItem);
        }

        private async Task LoadProductCommunicationRows(ListCommunicationRoute selectedItem)
        {
            using (new WaitCursor().CreateWaitCursor())
            {
                // Set before the early return, so the helper always holds the current route id,
                // including null when no route is selected.
                _productCommunicationFilterHelper.CommunicationRouteId = selectedItem?.Id;

                // Captured before the rows are cleared, so the same communication can be selected
                // again after the reload.
                var selectedProductCommunicationId = OverviewContext.SelectedItem?.ProductCommunicationId;

                // With no route, or with no status ticked in the helper's communication filter,
                // the grid is emptied and the API is not called.
                if (selectedItem is null ||
                    !_productCommunicationFilterHelper.FilterProductCommunications.Any())
                {
                    ProductCommunicationRows.Clear();
                    return;
                }

                var filterString = _productCommunicationFilterHelper.GetProductCommunicationsFilter(selectedItem.Id);

                var funcResult = await ApiClient.ExecuteFunction(
                    ApiFunction.GetProductCommunicationRowsByFilter,
                    new ProductCommunication(),
                    new FunctionArgument().WithJsonObject(filterString));

                // The function returns JSON that is deserialized into the full row list for the
                // route.
                var products = funcResult.Result.Json.FromJson<List<ProductCommunicationRow>>();

                ProductCommunicationRows.Clear();
                ProductCommunicationRows.AddRange(products);

                // Runs after the API rows are in place, so the filter control result narrows the
                // fresh data.
                ApplyFilterControlFilter();

                // Restore reselect entity
                if (selectedProductCommunicationId.HasValue &&
                    ProductCommunicationRows.Any(x => x.ProductCommunicationId == selectedProductCommunicationId.Value))
                {
                    OverviewContext.SelectedItem =
                        ProductCommunicationRows.First(x => x.ProductCommunicationId == selectedProductCommunicationId.Value);
                }
            }
        }

        /// <summary>
        /// Configures the product communication grid with its context menu, double-click editing,
        /// auto-filter row, total footer and a per-type layout setting.
        /// </summary>
        private Task<NorrorelGridContext<ProductCommunicationRow>> CreateOverviewContext()
        {
            var context =
                ProductCommunicationHelper.CreateProductCommunicationRowContext(
                    new ApplicationSettings(ClientContext), false);
            // These delegates read the fields at call time, so a later reassignment of
            // OverviewFilter by CreateOverViewFilter takes effect without rebuilding the context.
            context.DynamicItems = () => ProductCommunicationRows;
            context.DynamicFixedFilter = () => OverviewFilter;
            context.ContextMenuItems = new NorrorelMenuItemCollection
            {
                new NorrorelMenuButton(
                    BestmixToken.Button_EditProduct,
                    NorrorelImage.Edit,
                    CommandBuilder.CreateAsync(
                        async () => { await Edit(); },
                        () => CanEdit,
                        Key.Return)
                ),
                new NorrorelMenuButton(
                    BestmixToken.Button_RemoveLinkToRoutes,
                    NorrorelImage.Delete,
                    CommandBuilder.CreateAsync(
                        async () => { await Delete(); },
                        () => CanDelete,
                        Key.Delete))
            };
            // A double-click runs Edit, which opens every selected row's product, not only the row
            // that was clicked.
            context.RowDoubleClicked = async o => { await Edit(); };
            context.ShowAutoFilterRow = true;
            context.ImmediateUpdateRowPosition = true;
            context.ShowSelectedOnFooter = false;
            context.ShowTotalOnFooter = true;
            var settingKey = NorrorelUserSettingKey.GetOrCreateKeyForOverviewGrid<ProductCommunication>();
            context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(settingKey);

            var overviewContext = context.WithEmptyStatesManager(
                NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(
                    DetermineOverviewGridCurrentEmptyStateCallback,
                    EEmptyStatesViewSize.AutomaticDependingOnView)
            );
            return Task.FromResult(overviewContext);
        }

        /// <summary>
        /// Reports Empty only when nothing could be hiding rows. Active grid filters, hidden
        /// general items, site or customer values in the working data set other than -2, or helper
        /// filters other than all products, all versions and every status each lead to NoResults.
        /// </summary>
        private void DetermineOverviewGridCurrentEmptyStateCallback(INorrorelGridContext ctx, bool gridFiltersActive)
        {
            void SetStateToNoResults()
            {
                ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.NoResults);
            }

            if (ctx.EmptyStatesManager.HoldCurrentState)
            {
                return;
            }

            if (!HasAccessReadForCommunicationRoute)
            {
                ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Blocked);
                return;
            }

            if (gridFiltersActive)
            {
                SetStateToNoResults();
                return;
            }

            if (HasAccessShowHideGeneralItems && !IsShowingGeneralItems)
            {
                SetStateToNoResults();
                return;
            }

            // Compares the working data set site id with -2. Any other value selects NoResults.
            if (_wds.SiteId != -2)
            {
                SetStateToNoResults();
                return;
            }

            // Both a customer id other than -2 and general items being hidden select NoResults.
            if (_wds.CustomerId != -2 || !IsShowingGeneralItems)
            {
                SetStateToNoResults();
                return;
            }

            if (_productCommunicationFilterHelper.FilterMyProductsName != BestmixUserProductFilter.AllProducts.Name)
            {
                SetStateToNoResults();
                return;
            }

            if (_productCommunicationFilterHelper.FilterVersionName != BestmixProductFilter.AllVersions.Name)
            {
                SetStateToNoResults();
                return;
            }

            // Compares counts only: if fewer statuses are ticked than the full status filter list
            // holds, the rows may be narrowed, so NoResults is shown.
            if (_productCommunicationFilterHelper.FilterProductCommunications.Count !=
                BestmixProductCommunicationStatus.GetProductCommunicationFilter().Count)
            {
                SetStateToNoResults();
                return;
            }

            ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);
        }

        #endregion

        /// <summary>
        /// Builds the toolbar from prioritized groups. Approve and reject appear only with their
        /// function permissions when approval roles are enabled, and the item report and reactivate
        /// buttons also depend on function permissions.
        /// </summary>
        private Task<NorrorelMenuItemCollection> CreateGroupedButtons()
        {
            var menu = new NorrorelMenuItemGroupCollection()
                .Add(new NorrorelMenuItemCollection(10))
                .Add(new NorrorelMenuItemCollection(20))
                .Add(new NorrorelMenuItemCollection(40));

            // The refresh button is enabled only while routes are available, following
            // CommunicationRoutesAvailable.
            menu.AddToSpecificGroup(10, ButtonBuilder.CreateRefreshButton(
                this, () => CommunicationRoutesAvailable, 70));

            menu.AddToSpecificGroup(50, new NorrorelMenuButton(
                BestmixToken.UILabel_SendProducts,
                BestmixImage.ExportProduct,
                CommandBuilder.CreateAsync(ShowSendProducts),
                () => CommunicationRoutesAvailable, 160));

            if (HasFunctionApprove && _applicationSettings.UseApprovalRoles) // No approval roles -> no approval task/widget/viewmodel
            {
                menu.AddToSpecificGroup(50, new NorrorelMenuButton(
                    BestmixToken.Button_Approve,
                    BestmixImage.Approve,
                    CommandBuilder.CreateAsync(() => ShowApproveRejectDialog(true)),
                    () => true, 130));
            }

            if (HasFunctionReject && _applicationSettings.UseApprovalRoles) // No approval roles -> no approval task/widget/viewmodel
            {
                menu.AddToSpecificGroup(50, new NorrorelMenuButton(
                    BestmixToken.Button_Reject,
                    BestmixImage.Reject,
                    CommandBuilder.CreateAsync(() => ShowApproveRejectDialog(false)),
                    () => true, 140));
            }

            if (HasFunctionItemReport)
            {
                menu.AddToSpecificGroup(40, new NorrorelMenuButton(
                    BestmixToken.UILabel_ItemReport,
                    BestmixImage.Report,
                    CommandBuilder.CreateAsync(() => ShowReportWizard(true), null, Key.R, ModifierKeys.Control),
                    () => true, 110));
            }

            if (CanReactivate)
            {
                menu.AddToSpecificGroup(50, new NorrorelMenuButton(
                    BestmixToken.UILabel_ReactivateRoute,
                    BestmixImage.ReactivateProduct,
                    CommandBuilder.CreateAsync(ShowReactivate),
                    () => CommunicationRoutesAvailable, 161));
            }

            // Orders the groups by priority and flattens them into the single collection bound as
            // Buttons.
            return Task.FromResult(menu.OrderGroupsByPriority().GetJoinedGroupCollections());
        }

        /// <summary>
        /// Passes the product ids of the selected rows to the approve or reject dialog. The rows
        /// are reloaded only when the dialog is confirmed.
        /// </summary>
        private async Task ShowApproveRejectDialog(bool isApprove)
        {
            var productIds = OverviewContext.SelectedItems?.Select(x => x.ProductId).ToList();
            var dialog = new ProductApproveRejectDialogViewModel(isApprove, productIds);

            var okButtonClicked = await DialogProvider.ShowDialog(dialog, this);

            if (okButtonClicked)
            {
                await RefreshProductCommunicationRows();
            }
        }

        #region Refresh Data

        public bool CanRefreshData => true;

        /// <summary>
        /// Reloads every route, then reloads the rows if a route is selected. During OnInitialized
        /// no route is selected yet, so the rows load later through the selection made in
        /// OnViewLoaded.
        /// </summary>
        public async Task RefreshData(bool triggeredByNotification = false,
            bool showPendingChangesMessage = true)
        {
            var listCommunicationRoutes =  await ApiClient.GetListObjects<ListCommunicationRoute>(null);
            
            // Routes using the public API file layout are excluded. Sorting uses the description,
            // or the code when there is no description, then the code. Example: route "Alpha" with
            // code Z1 and an undescribed route with code B7 sort as Alpha, B7.
            CommunicationRoutes = listCommunicationRoutes
                .Where(c => c.FileLayoutName != BestmixImportExportFileLayoutType.PublicAPI.Name)
                .OrderBy(item => item.DescriptionOrNoDescription == (string)NorrorelTranslateToken.NoDescription
                    ? item.Code
                    : item.Description.ToString())
                .ThenBy(x => x.Code)
                .ToList();
            
            if (NavigationContext.SelectedItem is not null)
            {
                await RefreshProductCommunicationRows();
            }
        }

        #endregion

        #region Overview Tab

        public IFolder CurrentFolder { get; set; }
        public NorrorelDomainType DomainType => BestmixDomainType.ProductCommunication;

        /// <summary>
        /// Fetches the settings objects again by their existing key names and raises their change
        /// events so both layouts reapply. A setting whose key is null is left alone.
        /// </summary>
        public void RefreshControlUserSettings()
        {
            var gridLayoutUserSettingName = GridLayoutUserSettings?.UserSettingsKey;
            if (gridLayoutUserSettingName != null)
            {
                var gridSetting = UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelUserSettingKey.GetByName(gridLayoutUserSettingName));
                GridLayoutUserSettings = gridSetting;
                GridLayoutUserSettings.OnUserSettingChanged();
            }

            var overviewSettingName = OverviewContext?.UserSettings?.UserSettingsKey;
            if (overviewSettingName != null)
            {
                OverviewContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelUserSettingKey.GetByName(overviewSettingName));
                OverviewContext.UserSettings.OnUserSettingChanged();
            }
        }

        /// <summary>
        /// Each activation reloads the rows for the selected route, so returning to the tab shows
        /// current data.
        /// </summary>
        public override async Task OnActivated()
        {
            await base.OnActivated();

            await RefreshProductCommunicationRows();
        }

        /// <summary>
        /// Entity notifications are accepted and completed without any action.
        /// </summary>
        public Task HandleAsync(EntityNotification message, CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// The overview bar holds only the communication filter button created by the filter
        /// helper.
        /// </summary>
        private void BuildOverviewButtons()
        {
            var menu = new NorrorelMenuItemCollection();

            var filterButton = _productCommunicationFilterHelper.CreateProductCommunicationFilterButton();
            menu.Add(filterButton);

            OverviewButtons = menu;
        }

        /// <summary>
        /// Only site and customer changes matter. The overview filter is rebuilt and the filter
        /// control query is rerun, and its result callback then reloads the rows.
        /// </summary>
        public async Task HandleAsync(NorrorelWorkingDatasetKey key, CancellationToken cancellationToken)
        {
            if (key != BestmixWorkingDatasetKey.SiteId && key != BestmixWorkingDatasetKey.CustomerId)
            {
                return;
            }

            CreateOverViewFilter();
            FilterControlViewModel?.ExecuteQuery(false);
            await Task.CompletedTask;
        }

        #region CRUD Actions

        #region Create

        public bool CanCreateNew => false;

        public Task<IDomainObject> CreateNew(NorrorelDomainSubType subType = null)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region Edit

        /// <summary>
        /// Checks permission on the Product domain type as a whole, not on the selected row's
        /// product.
        /// </summary>
        public bool CanEdit => Permissions.HasAccessCrudOrAccessFeature(BestmixDomainType.Product, EntityPermission.Update);

        /// <summary>
        /// Reuses an open edit tab for the product, then a popped-out tab, and otherwise creates a
        /// new product edit tab. An id of 0 skips only the edit-tab lookup.
        /// </summary>
        public async Task EditEntity(IListObject listObject, string entityPassword = null)
        {
            var id = listObject.Id;
            var type = BestmixDomainType.Product.DomainObjectType;
            var vm = id != 0 ? (IEditViewModel)TabManager.GetEditTab(type, id) : null;

            if (vm != null)
            {
                await TabManager.OpenTab(vm);
                return;
            }

            vm = TabManager.GetPoppedOutTab(type, id) as IEditViewModel;

            if (vm != null)
            {
                await TabManager.ActivatePoppedOutTab(vm);
                return;
            }

            // Requires listObject to be a ListProduct with a TemplateId. Otherwise the cast or
            // .Value throws before any tab is created.
            var productMasterTemplate = await ApplicationServices.SharedBusinessServices.DomainObjectCache.Cache<ProductMasterTemplate>(((ListProduct)listObject).TemplateId.Value);

            var factory = new FormulaEditViewModelFactory();
            vm = factory.CreateProductEditViewModelOpenedFromOverview(productMasterTemplate, TabManager);

            // The tab is opened before the entity loads. If loading fails with a security
            // exception, the exception is tracked, a message is shown and the tab is closed again.
            await TabManager.OpenTab(vm, BestmixDomainType.Product, id);

            try
            {
                await vm.OpenEntity(id);
            }
            catch (NorrorelException ex) when (ex.Code == NorrorelExceptionCode.Security)
            {
                NorrorelTracker.TrackException(ex);

                DialogProvider.ShowMessageBox(vm, ex.DescriptionToken, ex.MessageToken);

                await vm.TryCloseAsync();
            }
        }

        public async Task Edit()
        {
            // The comparison with false is true only when SelectedItems exists and is empty. A
            // null context or null selection does not show this message.
            if (OverviewContext?.SelectedItems?.Any() == false)
            {
                DialogProvider.ShowMessageBox(this,
                    NorrorelTranslateToken.MsgBox_PleaseSelectItems, NorrorelTranslateToken.MsgBox_NoItemsSelected,
                    MsgBoxButton.Ok, MsgBoxImage.Question);
                return;
            }

            // Rows whose product the user cannot read are dropped silently rather than reported.
            var productItems = OverviewContext.SelectedItems
                .Where(x => Permissions.HasDataPermission(x.Product, EntityPermission.Read))
                .Select(x => x.Product)
                .ToList();

            // Unless the user may ignore blocked recipes, a single blocked product in the
            // selection stops all of the selected products from opening.
            if (Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe) == false)
            {
                if (productItems.Any(x => x.BlockedRecipe))
                {
                    DialogProvider.ShowMessageBox(this,
                        BestmixToken.MsgBox_CannotOpenBlockedProduct,
                        BestmixToken.MsgBox_BlockedProductTitle,
                        MsgBoxButton.Ok,
                        MsgBoxImage.Ban);
                    return;
                }
            }

            // Opens the products one after another, so each tab finishes its open step before the
            // next begins.
            foreach (var product in productItems)
            {
                await EditEntity(product);
            }
        }
        #endregion Edit

        #region Delete

        public bool CanDelete => true;

        /// <summary>
        /// Removes the route links of the selected communications after a Yes/No confirmation, then
        /// reloads the rows. HasAccessDelete checks only the product of the current row.
        /// </summary>
        public async Task Delete()
        {
            if (HasAccessDelete)
            {
                if (OverviewContext?.SelectedItems?.Any() == false)
                {
                    return;
                }
                var selectedProductCommunications = OverviewContext?.SelectedItems?.ToList();
                if (selectedProductCommunications != null && selectedProductCommunications.Any())
                {
                    var result = DialogProvider.ShowMessageBox(this,
                        BestmixToken.MsgBox_RemoveProductCommunications, BestmixToken.Button_RemoveLinkToRoutes,
                        MsgBoxButton.YesNo, MsgBoxImage.Question);
                    if (result == true)
                    {
                        // Sends the ProductCommunicationId of every selected row in one call.
                        await ApiClient.ExecuteFunction(ApiFunction.RemoveProductCommunications, new ProductCommunication(), new FunctionArgument().WithIntList(selectedProductCommunications.Select(x => x.ProductCommunicationId)));

                        await RefreshProductCommunicationRows();
                    }
                }
            }
        }

        #endregion Delete

        #region Copy

        public bool CanCopy => false;

        public Task Copy()
        {
            throw new NotSupportedException();
        }

        #endregion Copy

        #endregion CRUD Actions

        #region Forms and Reports

        /// <summary>
        /// Opens the report wizard for products with the selected rows' product ids preselected.
        /// Users without permission to ignore blocked recipes get a filter that excludes blocked
        /// recipes.
        /// </summary>
        private async Task ShowReportWizard(bool isItemReport)
        {
            var productIds = OverviewContext.SelectedItems?.Select(x => x.ProductId).ToList();

            var reportWizardHelper = new ReportWizardHelper<Product, ListProduct>(this, isItemReport, this);

            var displayBlockedRecipe = Permissions.HasFunctionPermission(
                BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe);

            // NotMatching with true keeps only products whose BlockedRecipe is not true.
            var blockedRecipeFilter = new NorrorelFilter<ListProduct>(x => x.BlockedRecipe, NorrorelFilterOperator.NotMatching, true);

            await reportWizardHelper.ShowReportWizard(
                reportEntityFilter: displayBlockedRecipe ? null : blockedRecipeFilter,
                selectedEntityItems: productIds);
        }

        #endregion Forms and Reports

        #region Send Products

        private async Task ShowSendProducts()
        {
            // Rows already Sent, or rows whose product the user cannot update, are excluded before
            // the dialog sees them.
            var productCommunicationRows = OverviewContext.SelectedItems
                .Where(x => Permissions.HasDataPermission(x.Product, EntityPermission.Update)
                            && x.Status != BestmixProductCommunicationStatus.Sent)
                .ToList();

            var dialog = new ProcessProductCommunicationDialogViewModel(ProductCommunicationType.SendProducts,
                _productCommunicationFilterHelper.FilterVersionName, _productCommunicationFilterHelper.FilterMyProductsName);

            // The dialog receives the selected route id, which may be null, together with the
            // prefiltered rows. The rows actually sent are the ones chosen in the dialog.
            await dialog.Initialize(NavigationContext.SelectedItem?.Id, productCommunicationRows);

            if (await DialogProvider.ShowDialog(dialog, this))
            {
                await SendProducts(dialog.SelectedProductCommunications);
                // A full RefreshData reloads the route list as well as the rows after sending.
                await RefreshData(true, true);
            }
        }

        /// <summary>
        /// Converts the rows to communication ids and passes them with all loaded routes to the
        /// import/export wizard helper.
        /// </summary>
        private async Task SendProducts(List<ProductCommunicationRow> productCommunicationRows)
        {
            var productCommunicationIds = productCommunicationRows.Select(x => x.ProductCommunicationId).ToList();
            
            var wizardHelper = new ImportExportWizardHelper(this);
            
            await wizardHelper.SendProductsAndLabels(productCommunicationIds, CommunicationRoutes, this);
        }
        #endregion

        #region Reactivate
        
        /// <summary>
        /// Only Sent rows whose product the user may update are offered for reactivation. The
        /// permission guard repeats the condition under which the button was added.
        /// </summary>
        private async Task ShowReactivate()
        {
            if (!CanReactivate)
            {
                return;
            }

            var selectedProductCommunications = OverviewContext.SelectedItems
                .Where(x => x.Status == BestmixProductCommunicationStatus.Sent
                            && Permissions.HasDataPermission(x.Product, EntityPermission.Update))
                .ToList();

            var dialog = new ProductCommunicationReactivateDialogViewModel(
                selectedProductCommunications,
                _productCommunicationFilterHelper.FilterVersionName,
                _productCommunicationFilterHelper.FilterMyProductsName,
                CommunicationRoutes);

            await dialog.Initialize(OverviewContext);

            if (await DialogProvider.ShowDialog(dialog, this))
            {
                // The job is registered with the task manager instead of being awaited here, so it
                // keeps running in the background after the dialog closes.
                var task = ReactivateJob(dialog);

                ApplicationServices.TaskManager.RegisterRunningTask(BestmixToken.UILabel_ReactivateRoute, task);
            }
        }

        /// <summary>
        /// Uses the rows left in the dialog, which may differ from the preselection. It waits until
        /// the queued backend function has finished, then refreshes everything and shows a
        /// completion notice.
        /// </summary>
        private async Task ReactivateJob(ProductCommunicationReactivateDialogViewModel dialog)
        {
            var productCommunicationIds = dialog.ProductCommunicationRows.Select(x => x.ProductCommunicationId).ToList();

            var reactivateTask = await QueuedBackendClient.EnqueueFunction(
                BestmixDomainType.ProductCommunication,
                ApiFunction.Reactivate,
                new FunctionArgument().WithIntList(productCommunicationIds));

            await reactivateTask.Task;

            await RefreshData(true, true);

            DialogProvider.ShowHideableDialog(this, BestmixDomainType.ProductCommunication.TranslateToken,
                BestmixToken.UILabel_ReactivateComplete,
                BestmixToken.UILabel_Reactivate);
        }

        #endregion

        #region Show General Items

        /// <summary>
        /// Defaults to true, so general items count as shown until the property is changed.
        /// </summary>
        private bool _isShowingGeneralItems = true;
        public bool IsShowingGeneralItems
        {
            get => _isShowingGeneralItems;
            set
            {
                // The equality check avoids raising notifications when the value does not change.
                // The button token and image depend on this flag, so they are notified together
                // with it.
                if (_isShowingGeneralItems == value)
                {
                    return;
                }
                _isShowingGeneralItems = value;
                NotifyOfPropertyChange(nameof(ShowGeneralButtonTranslateToken));
                NotifyOfPropertyChange(nameof(ShowGeneralButtonImage));
                NotifyOfPropertyChange(nameof(IsShowingGeneralItems));
            }
        }

        #endregion Show General Items

        public bool CanOpenViewMode => throw new NotSupportedException();

        public bool IsViewModeButtonVisible => throw new NotSupportedException();

        /// <summary>
        /// Wraps the working data set conditions in an AND filter. The grid picks up the new filter
        /// through its DynamicFixedFilter delegate.
        /// </summary>
        public void CreateOverViewFilter()
        {
            var settingsFilter = ProductCommunicationFilterHelper.SetGridWorkingDataSetFilter(ClientContext);

            OverviewFilter = new NorrorelFilter<ProductCommunicationRow>(NorrorelBooleanOperator.AND, settingsFilter);
        }

        public Task OpenViewMode()
        {
            throw new NotSupportedException();
        }

        public List<IListObject> GetSelectedListObjects()
        {
            throw new NotSupportedException();
        }

        public void SelectRootFolder()
        {
        }
        #endregion Overview Tab

        #region Filter

        /// <summary>
        /// Filter control callback that starts a reload of the rows for the selected route.
        /// </summary>
        void OnFilterControlQueryResultChanged()
        {
            RefreshProductCommunicationRows();
        }

        /// <summary>
        /// Keeps only rows whose communication id appears in the query result, and a null result
        /// leaves every row. Example: rows 1, 2, 3 with result {2, 3} leave 2 and 3. The hash set
        /// keeps each lookup constant-time.
        /// </summary>
        void ApplyFilterControlFilter()
        {
            if (FilterControlViewModel?.QueryResult != null)
            {
                var allowedIds = FilterControlViewModel.QueryResult.ToHashSet();
                var filteredItems = ProductCommunicationRows
                    .Where(row => allowedIds.Contains(row.ProductCommunicationId))
                    .ToList();

                ProductCommunicationRows.Clear();
                ProductCommunicationRows.AddRange(filteredItems);
            }
        }
        #endregion Filter
    }
}
