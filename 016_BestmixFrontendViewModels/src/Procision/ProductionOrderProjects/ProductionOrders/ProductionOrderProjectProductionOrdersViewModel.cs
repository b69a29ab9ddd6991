/*
 * Hosts the production-orders tab of a production order project. It runs three child screens side
 * by side (extra information, the production orders overview and the production order detail) and
 * keeps them consistent. Refresh or update requests that arrive while the tab is inactive are
 * stored as flags and replayed in OnActivated; while the tab is active or activating they run at
 * once. Selection changes from the controller reload the detail pane only while Synced is true.
 * Production-order entity notifications copy the approval flag from their payload onto the
 * matching overview rows.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Notifications;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Procision;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.Business;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.ProductionOrders.ProductionOrderDetail;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.SharedState;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.ProductionOrders
{
    /// <summary>
    /// Also handles batches of entity notifications through
    /// IHandle&lt;List&lt;EntityNotification&gt;&gt;, beside the single-notification HandleAsync
    /// override.
    /// </summary>
    public sealed class ProductionOrderProjectProductionOrdersViewModel : EditViewModelPartBase<ProductionOrderProject>, IHandle<List<EntityNotification>>
    {
        private readonly ProductionOrderProjectViewModelHelper _viewModelHelper;
        private readonly IProductionOrderProjectProductionOrdersController _productionOrdersController;
        private readonly ProductionOrderProjectExtraInformationViewModel _extraInformationViewModel;
        private readonly ProductionOrderProjectProductionOrdersOverviewViewModel _productionOrdersOverviewViewModel;
        private readonly ProductionOrderProjectProductionOrderDetailViewModel _productionOrderDetailViewModel;

        /// <summary>
        /// Set when a full row reload was asked for while inactive. OnActivated checks it first, so
        /// it takes precedence over a pending update.
        /// </summary>
        private bool _refreshProductionOrderOverview;
        /// <summary>
        /// Set when a lighter row update was asked for while inactive. It is replayed only if no
        /// full refresh is pending.
        /// </summary>
        private bool _updateProductionOrderOverview;
        /// <summary>
        /// Marks that the detail pane must be reloaded on the next activation. The queueing methods
        /// set it only when IsInitialized is true at request time.
        /// </summary>
        private bool _refreshProductionOrderDetail;
        /// <summary>
        /// True only while OnActivated runs. The replayed InstantlyOrDelayed calls then take the
        /// immediate path instead of queueing themselves again as flags.
        /// </summary>
        private bool _isActivating;

        public ProductionOrderProjectProductionOrdersViewModel(
            ITabManager tabManager,
            ProductionOrderProjectViewModelHelper viewModelHelper,
            IProductionOrderProjectProductionOrdersController productionOrdersController,
            ProductionOrderProjectExtraInformationViewModel productionOrderProjectExtraInformationViewModel,
            bool isSingleLevel)
        {
            // Checked here but not stored; it is only handed to the overview view model below.
            tabManager = tabManager ?? throw new ArgumentNullException(nameof(tabManager));
            _viewModelHelper = viewModelHelper ?? throw new ArgumentNullException(nameof(viewModelHelper));
            _productionOrdersController = productionOrdersController ?? throw new ArgumentNullException(nameof(productionOrdersController));

            _extraInformationViewModel = productionOrderProjectExtraInformationViewModel;
            // The detail view model is built first because its ProductionOrderShell is passed to
            // the overview, so both work on the same shell instance.
            _productionOrderDetailViewModel = new ProductionOrderProjectProductionOrderDetailViewModel(_viewModelHelper, _productionOrdersController, isSingleLevel);
            _productionOrdersOverviewViewModel = new ProductionOrderProjectProductionOrdersOverviewViewModel(_viewModelHelper, _productionOrdersController, _productionOrderDetailViewModel.ProductionOrderShell, tabManager);

            // Caliburn.Micro's AllActive conductor activates every item together when the
            // conductor is activated, so all three panes are live at once.
            ActiveItem = new Conductor<IScreen>.Collection.AllActive()
            {
                Items =
                {
                    _extraInformationViewModel,
                    _productionOrdersOverviewViewModel,
                    _productionOrderDetailViewModel
                }
            };

            ExtraInformationViewModel = _extraInformationViewModel;
            ProductionOrdersOverviewViewModel = _productionOrdersOverviewViewModel;
            ProductionOrderDetailViewModel = _productionOrderDetailViewModel;

            // Resolved once at construction, through the helper's per-user template key for this
            // layout control.
            LayoutControlUserSetting = GetControlUserSetting(UserSettingKey.ProductionOrderProject_Composition_ViewOne_LayoutControl);
        }

        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_ProductionOrders;

        public ProductionOrderProjectExtraInformationViewModel ExtraInformationViewModel { get; }

        public IProductionOrderProjectProductionOrdersOverviewViewModel ProductionOrdersOverviewViewModel { get; }

        public IProductionOrderProjectProductionOrderDetailViewModel ProductionOrderDetailViewModel { get; }

        // Setting

        private IControlUserSetting _layoutControlUserSetting;

        public IControlUserSetting LayoutControlUserSetting
        {
            get => _layoutControlUserSetting;
            set
            {
                // Skips the change notification when the same setting instance is assigned again.
                if (Equals(_layoutControlUserSetting, value))
                {
                    return;
                }

                _layoutControlUserSetting = value;
                OnPropertyChanged(nameof(LayoutControlUserSetting));
            }
        }

        // Context

        private bool _synced;

        public bool Synced
        {
            get => _synced;
            // Changed only through SyncStateChanged, which also passes the new state on to both
            // child panes.
            private set
            {
                if (_synced == value)
                {
                    return;
                }

                _synced = value;
                OnPropertyChanged(nameof(Synced));
            }
        }

        private ProductionOrder? _selectedProductionOrder;

        public ProductionOrder? SelectedProductionOrder
        {
            get => _selectedProductionOrder;
            private set
            {
                if (Equals(_selectedProductionOrder, value))
                {
                    return;
                }

                _selectedProductionOrder = value;
                OnPropertyChanged(nameof(SelectedProductionOrder));
            }
        }

        /// <summary>
        /// The overview and detail refreshes are awaited in sequence; the extra-information refresh
        /// is synchronous and runs last.
        /// </summary>
        protected override async Task OnAfterEntityRefresh()
        {
            await ProductionOrdersOverviewViewModel.OnAfterEntityRefresh();
            await ProductionOrderDetailViewModel.OnAfterEntityRefresh();
            ExtraInformationViewModel.OnAfterEntityRefresh();
        }

        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            // Paired with the unsubscription in OnCleanup, so the controller holds no handler
            // after cleanup.
            _productionOrdersController.SelectedProductionOrderChanged += OnSelectedProductionOrderChanged;
        }

        protected override async Task OnCleanup()
        {
            await base.OnCleanup();
            _productionOrdersController.SelectedProductionOrderChanged -= OnSelectedProductionOrderChanged;
        }

        public override async Task OnActivated()
        {
            _isActivating = true;
            await base.OnActivated();

            // Only one branch runs per activation. The first two branches reload the detail
            // themselves when Synced, so they also clear the detail flag. The third branch runs
            // only when neither row operation was pending.
            if (_refreshProductionOrderOverview)
            {
                await RefreshInstantlyOrDelayed();
                _refreshProductionOrderOverview = _refreshProductionOrderDetail = false;
            }
            else if (_updateProductionOrderOverview)
            {
                await UpdateInstantlyOrDelayed();
                _updateProductionOrderOverview = _refreshProductionOrderDetail = false;
            }
            else if (Synced && _refreshProductionOrderDetail)
            {
                // Re-applies the overview's current selection so the detail pane reloads the same
                // order.
                var row = ProductionOrdersOverviewViewModel.ProductionOrdersContext.SelectedItem as ProductionOrderProjectProductionOrderRow;
                await SelectedProductionOrderChanged(row);
                _refreshProductionOrderDetail = false;
            }

            _isActivating = false;
        }

        public void SyncStateChanged(bool synced)
        {
            Synced = synced;
            ProductionOrdersOverviewViewModel.SyncStateChanged(synced);
            ProductionOrderDetailViewModel.SyncStateChanged(synced);
        }

        public void ResetOptimizationStatusToLoaded()
        {
            // The status is kept on the shared helper as well as pushed to both panes, so panes
            // built or refreshed later can read it from there.
            _viewModelHelper.ProjectOptimizationStatus = BestmixFormulaOptimizationStatus.Loaded;
            ExtraInformationViewModel.ResetOptimizationStatusToLoaded();
            ProductionOrderDetailViewModel.UpdateOptimizationStatus(BestmixFormulaOptimizationStatus.Loaded);
        }

        public void OnOptimizationStatusChanged(OptimizationStatusChangedEventArgs args)
        {
            _viewModelHelper.ProjectOptimizationStatus = args.OptimizationStatus;
            ExtraInformationViewModel.UpdateOptimizationStatus(args.OptimizationStatus, args.TotalPrice, args.TotalPricePerWeightUnit);
            ProductionOrderDetailViewModel.UpdateOptimizationStatus(args.OptimizationStatus);
        }

        public async Task OnAfterSolutionChanged()
        {
            // A solution change needs only the lighter row update, not a full reload.
            await UpdateInstantlyOrDelayed();
        }

        public void OnAfterNutrientSelectionTableSelected(ListNutrientSelectionTable nutrientSelectionTable)
        {
            ProductionOrderDetailViewModel.OnAfterNutrientSelectionTableSelected(nutrientSelectionTable);
        }

        public void OnNutrientConstraintValueChanged(int productionOrderId)
        {
            // Only the detail that currently shows this order is invalidated. When the tab is
            // active, RefreshDetailOnNextActivate queues nothing.
            if (IsInitialized && ProductionOrderDetailViewModel.MainProductionOrder.Id == productionOrderId)
            {
                RefreshDetailOnNextActivate();
            }
        }

        public Task ApprovedOrArchivedProductionOrdersChanged(bool isAnyProductionOrderApprovedOrArchived)
        {
            // Any change in approved or archived orders leads to a full row refresh, whatever the
            // argument value.
            return RefreshInstantlyOrDelayed();
        }

        public async Task RefreshInstantlyOrDelayed()
        {
            // Runs now when initialized and either active or inside OnActivated. Otherwise the
            // work is queued as flags.
            if (IsInitialized && (IsActive || _isActivating))
            {
                // The selection is captured before RefreshRows because the reload can replace the
                // row objects. Afterwards the row is found again by Id: if Id 7 was selected and
                // still exists, the new Id 7 row is selected, and if it is gone, SelectedItem
                // becomes null.
                var selectedRow = ProductionOrdersOverviewViewModel.ProductionOrdersContext.SelectedItem as ProductionOrderProjectProductionOrderRow;
                await ProductionOrdersOverviewViewModel.RefreshRows();

                if (Synced)
                {
                    // When synced, this also runs with a null row, which leaves the detail pane
                    // cleared.
                    await SelectedProductionOrderChanged(selectedRow);
                }

                if (selectedRow != null)
                {
                    ProductionOrdersOverviewViewModel.ProductionOrdersContext.SelectedItem = ProductionOrdersOverviewViewModel.ProductionOrderRows.FirstOrDefault(x => x.Id == selectedRow.Id);
                }
            }
            else
            {
                RefreshAllOnNextActivate();
            }
        }

        private void RefreshAllOnNextActivate()
        {
            // Queues only when inactive, so a request made while active but not yet initialized is
            // dropped. A tab that is not initialized gets no detail reload flag.
            if (!IsActive)
            {
                _refreshProductionOrderOverview = true;
                _refreshProductionOrderDetail = IsInitialized;
            }
        }

        public async Task UpdateInstantlyOrDelayed()
        {
            if (IsInitialized && (IsActive || _isActivating))
            {
                var selectedRow = ProductionOrdersOverviewViewModel.ProductionOrdersContext.SelectedItem as ProductionOrderProjectProductionOrderRow;
                // Unlike the refresh path, the selection is not re-applied afterwards, and the
                // detail reloads only when a row was selected.
                await ProductionOrdersOverviewViewModel.UpdateRows();

                if (Synced && selectedRow != null)
                {
                    await SelectedProductionOrderChanged(selectedRow);
                }
            }
            else
            {
                UpdateAllOnNextActivate();
            }
        }

        private void UpdateAllOnNextActivate()
        {
            if (!IsActive)
            {
                _updateProductionOrderOverview = true;
                _refreshProductionOrderDetail = IsInitialized;
            }
        }

        public void RefreshDetailOnNextActivate()
        {
            if (IsInitialized && !IsActive)
            {
                _refreshProductionOrderDetail = true;
            }
        }

        /// <summary>
        /// async void because it is an event handler; the controller cannot await the reload.
        /// </summary>
        private async void OnSelectedProductionOrderChanged(object? sender, SelectedProductionOrderChangedEventArgs e)
        {
            await SelectedProductionOrderChanged(e.ProductionOrderRow);
        }

        private async Task SelectedProductionOrderChanged(ProductionOrderProjectProductionOrderRow? row)
        {
            // The overview context shows as busy until the using block is disposed, which includes
            // the await on the controller.
            using (new BusyIndicator(this, ProductionOrdersOverviewViewModel.ProductionOrdersContext))
            {
                // When not synced, the detail pane keeps whatever it currently shows.
                if (Synced)
                {
                    bool reselectCompositionRows = false;
                    ProductionOrderCompositionSelectedRows? selectedCompositionRows = null;

                    // Reloading the same order keeps the user's composition row selection. For
                    // example, if the row Id is 12 and SelectedProductionOrder.Id is also 12, the
                    // selected rows are captured here and restored after the reload. Any other Id
                    // starts with a fresh selection.
                    if (row != null && row.Id == SelectedProductionOrder?.Id)
                    {
                        reselectCompositionRows = true;
                        selectedCompositionRows = ProductionOrderDetailViewModel.ProductionOrderShell.GetSelectedRows();
                    }

                    // The detail is cleared and the selection nulled before the await, so no stale
                    // order is shown while the new one loads.
                    ProductionOrderDetailViewModel.Clear();
                    SelectedProductionOrder = null;

                    if (row != null)
                    {
                        // The controller makes sure the full order for this row Id is initialized
                        // before the detail pane receives it.
                        SelectedProductionOrder = await _productionOrdersController.EnsureInitializedProductionOrder(row.Id);
                        await ProductionOrderDetailViewModel.SelectedMainProductionOrderChanged(SelectedProductionOrder);

                        if (reselectCompositionRows)
                        {
                            ProductionOrderDetailViewModel.ProductionOrderShell.SetSelectedRows(selectedCompositionRows);
                        }
                    }
                }
            }
        }

        public async Task IgnoreCombinationConstraints()
        {
            await ProductionOrdersOverviewViewModel.IgnoreCombinationConstraints();
        }

        public override Task HandleAsync(EntityNotification message, CancellationToken cancellationToken)
        {
            // Notifications for other domain types are ignored. A production order with no row in
            // the overview reaches Handle as null and changes nothing.
            if (message.DomainObjectType == BestmixDomainType.ProductionOrder.Name)
            {
                var productionOrderRow = ProductionOrdersOverviewViewModel.ProductionOrderRows.FirstOrDefault(po => po.Id == message.EntityId);
                Handle(productionOrderRow, message);
            }

            return Task.CompletedTask;
        }

        public Task HandleAsync(List<EntityNotification> message, CancellationToken cancellationToken)
        {
            // Groups the batch by domain type so only production-order notifications are looked
            // at.
            var notificationsByType = message
                .GroupBy(n => n.DomainObjectType)
                .ToDictionary(g => g.Key, g => g.ToList());

            if (notificationsByType.TryGetValue(BestmixDomainType.ProductionOrder.Name, out var notifications))
            {
                var productionOrderIds = notifications
                    .Select(x => x.EntityId)
                    .ToHashSet();

                // Indexes the affected rows by Id so each notification needs one lookup. This
                // relies on row Ids being distinct, because ToDictionary throws on a repeated key.
                var productionOrderRows = ProductionOrdersOverviewViewModel.ProductionOrderRows
                    .Where(row => productionOrderIds.Contains(row.Id))
                    .ToDictionary(row => row.Id);

                // Notifications without a matching row are skipped. Several notifications for the
                // same Id are applied in order, so the last one wins.
                foreach (var notification in notifications)
                {
                    if (productionOrderRows.TryGetValue(notification.EntityId, out var productionOrderRow))
                    {
                        Handle(productionOrderRow, notification);
                    }
                }
            }

            return Task.CompletedTask;
        }

        private void Handle(ProductionOrderProjectProductionOrderRow? row, EntityNotification notification)
        {
            if (row != null)
            {
                // The payload is compressed JSON that is unpacked into a ListProductionOrder. Only
                // IsApproved is copied onto the row; the row's other values stay as they are.
                var listProductionOrder = notification.EntityJson.Unzip().FromJson<ListProductionOrder>();
                row.IsApproved = listProductionOrder.IsApproved;
            }
        }

        private IControlUserSetting GetControlUserSetting(NorrorelUserSettingKey settingKey)
        {
            // The helper supplies the per-user template key for the setting key, and the user
            // settings service returns the existing control setting or creates one for it.
            var templateKey = _viewModelHelper.GetOrCreateUserTemplateKey(settingKey);
            var userSetting = UserSettingsService.Controls.GetOrCreateUserSetting(templateKey);
            return userSetting;
        }
    }
}
