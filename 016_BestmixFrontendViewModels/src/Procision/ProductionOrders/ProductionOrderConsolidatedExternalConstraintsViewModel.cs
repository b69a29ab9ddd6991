/*
 * Hosts the consolidated external constraints of a production order as a set of grid tabs that
 * share one constraints controller. A combination tab always exists, and sum and ratio tabs are
 * added only when the main order allows multilevel. Synchronization runs through the state
 * helper's shared function at initialization, on activation after a deferred request, on
 * composition sync, and whenever a child tab asks for a refresh while this view is active. Child
 * tabs report requests through RefreshRequested, which is subscribed after the first
 * synchronization and unsubscribed in cleanup. While a composition sync is in progress, child
 * requests do not start another synchronization.
 */
using System;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Caliburn.Micro;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls.ConsolidatedExternalConstraints;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.SharedState;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders
{
    public sealed class ProductionOrderConsolidatedExternalConstraintsViewModel : EditViewModelPartBase<ProductionOrder>
    {
        /// <summary>
        /// Runs the external-constraint synchronization and provides the main production order and
        /// template id used for the grid keys.
        /// </summary>
        private readonly IProductionOrderStateHelper _viewModelStateHelper;

        /// <summary>
        /// Created for every order and passed to each child tab, even when ConstraintsController
        /// does not expose it.
        /// </summary>
        private readonly ProductionOrderConsolidatedExternalConstraintsController _constraintsController;
        private readonly ProductionOrderConsolidatedExternalConstraintsSumControlViewModel _constraintsSumControl;
        private readonly ProductionOrderConsolidatedExternalConstraintsRatioControlViewModel _constraintsRatioControl;
        private readonly ProductionOrderConsolidatedExternalConstraintsCombControlViewModel _constraintsCombControl;

        /// <summary>
        /// Set when a synchronization was requested but could not run yet, and handled on the next
        /// activation.
        /// </summary>
        private bool _resyncConstraints;
        /// <summary>
        /// True while OnSyncComposition drives the child tabs, so their refresh events do not start
        /// a second synchronization.
        /// </summary>
        private bool _syncingComposition;

        public ProductionOrderConsolidatedExternalConstraintsViewModel(IProductionOrderStateHelper viewModelStateHelper,
                                                                       ICanSyncCompositionState canSyncCompositionState)
        {
            var dataSet = new WorkingDataSet(ClientContext);
            // The number of decimals comes from a stored JSON user setting and falls back to 4
            // when no value is stored.
            var decimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsProductionOrder_CompositionDecimals.Name)?.FromJson<int>() ?? 4;

            _viewModelStateHelper = viewModelStateHelper;
            _constraintsController = new ProductionOrderConsolidatedExternalConstraintsController(Entity, viewModelStateHelper, dataSet, decimals);

            var mainProductionOrderId = _viewModelStateHelper.MainProductionOrder.Id;
            // Each grid key is made template-specific through the template id from the shared
            // state.
            _constraintsCombControl = new ProductionOrderConsolidatedExternalConstraintsCombControlViewModel(mainProductionOrderId,
                                                                                                              _constraintsController,
                                                                                                              canSyncCompositionState,
                                                                                                              ProductionOrderViewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.ProductionOrder_Edit_ExternalCombinationGrid,
                                                                                                                                                                        _viewModelStateHelper.Template.Id));

            _resyncConstraints = false;
            _syncingComposition = false;
            // Without multilevel, the sum and ratio controls and ConstraintsController stay null,
            // so every later use of them checks that the controls were created first.
            if (viewModelStateHelper.MainProductionOrder.AllowMultilevel)
            {
                _constraintsSumControl = new ProductionOrderConsolidatedExternalConstraintsSumControlViewModel(mainProductionOrderId,
                                                                                                               _constraintsController,
                                                                                                               canSyncCompositionState,
                                                                                                               ProductionOrderViewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.ProductionOrder_Edit_ConsolidatedExternalSumGrid,
                                                                                                                                                                         _viewModelStateHelper.Template.Id));
                _constraintsRatioControl = new ProductionOrderConsolidatedExternalConstraintsRatioControlViewModel(mainProductionOrderId,
                                                                                                                   _constraintsController,
                                                                                                                   canSyncCompositionState,
                                                                                                                   ProductionOrderViewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.ProductionOrder_Edit_ConsolidatedExternalRatioGrid,
                                                                                                                   _viewModelStateHelper.Template.Id));

                Items.Add(_constraintsSumControl);
                Items.Add(_constraintsRatioControl);

                ConstraintsController = _constraintsController;
                ConstraintsSumControl = _constraintsSumControl;
                ConstraintsRatioControl = _constraintsRatioControl;
            }
            // Added after the sum and ratio tabs, so the combination tab is last when multilevel
            // is on and is the only tab otherwise.
            Items.Add(_constraintsCombControl);
            
            // The first item is the sum tab with multilevel and the combination tab without it.
            ActiveItem = Items[0];

            ConstraintsCombControl = _constraintsCombControl;
        }

        public IProductionOrderConsolidatedExternalConstraintsController ConstraintsController
        {
            get;
        }

        public IProductionOrderConsolidatedExternalConstraintsTabViewModel ConstraintsSumControl { get; }
        public IProductionOrderConsolidatedExternalConstraintsTabViewModel ConstraintsRatioControl { get; }
        public IProductionOrderConsolidatedExternalConstraintsTabViewModel ConstraintsCombControl { get; }


        public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_ConsolidatedExternalConstraints;

        #region Event Handlers
        
        public override async Task OnInitialized()
        {
            // Synchronization runs before the handlers are attached, so child refresh events
            // raised during this first run are not handled.
            await _viewModelStateHelper.ExecuteFunctionPassingSharedState(SharedFunction.ProductionOrderSynchronizeExternalConstraints);

            // Checks whether the sum and ratio controls were created in the constructor.
            if (_constraintsSumControl != null)
            {
                _constraintsSumControl.RefreshRequested += OnRefreshRequested;
                _constraintsRatioControl.RefreshRequested += OnRefreshRequested;
            }
            _constraintsCombControl.RefreshRequested += OnRefreshRequested;
        }

        public override async Task OnActivated()
        {
            // Runs a synchronization deferred by OnRefreshRequested or RefreshInstantlyOrDelayed,
            // and clears the flag only after it completes.
            if (_resyncConstraints)
            {
                await _viewModelStateHelper.ExecuteFunctionPassingSharedState(SharedFunction.ProductionOrderSynchronizeExternalConstraints);
                _resyncConstraints = false;
            }
        }

        /// <summary>
        /// Detaches the same handlers OnInitialized attached, using the same check on the sum
        /// control.
        /// </summary>
        protected override Task OnCleanup()
        {
            if (_constraintsSumControl != null)
            {
                _constraintsSumControl.RefreshRequested -= OnRefreshRequested;
                _constraintsRatioControl.RefreshRequested -= OnRefreshRequested;
            }
            _constraintsCombControl.RefreshRequested -= OnRefreshRequested;

            return Task.CompletedTask;
        }

        public override void UpdateEntity(IDomainObject entity)
        {
            base.UpdateEntity(entity);

            // The controller received Entity at construction, so each entity update is forwarded
            // to keep it on the current entity.
            _constraintsController.Entity = Entity;
        }

        /// <summary>
        /// Trace for an active, initialized view: the synchronization runs once in
        /// RefreshInstantlyOrDelayed. Then, with the base tab behaviour, each child's
        /// OnSyncComposition raises RefreshRequested, which OnRefreshRequested skips because
        /// _syncingComposition is true. When this view is inactive, the same events set
        /// _resyncConstraints, so the synchronization runs on the next activation.
        /// </summary>
        public async Task OnSyncComposition()
        {
            await RefreshInstantlyOrDelayed();

            _syncingComposition = true;
            if (_constraintsSumControl != null)
            {
                await ConstraintsSumControl.OnSyncComposition();
                await ConstraintsRatioControl.OnSyncComposition();
            }
            await ConstraintsCombControl.OnSyncComposition();
            _syncingComposition = false;
        }

        #endregion

        #region Grid Refresh

        /// <summary>
        /// Runs the synchronization at once only when this view is active and no composition sync
        /// is in progress. When the view is inactive, it defers through _resyncConstraints.
        /// </summary>
        private async void OnRefreshRequested(object sender, EventArgs e)
        {
            if (IsActive)
            {
                if (!_syncingComposition)
                {
                    await _viewModelStateHelper.ExecuteFunctionPassingSharedState(SharedFunction.ProductionOrderSynchronizeExternalConstraints);
                }
            }
            else _resyncConstraints = true;
        }
        
        /// <summary>
        /// When the view is initialized but inactive, nothing is flagged here; the deferral then
        /// comes from the child tabs' refresh events handled in OnRefreshRequested.
        /// </summary>
        private async Task RefreshInstantlyOrDelayed()
        {
            if (IsInitialized && IsActive)
            {
                await _viewModelStateHelper.ExecuteFunctionPassingSharedState(SharedFunction.ProductionOrderSynchronizeExternalConstraints);
            }
            else if(!IsInitialized)
            {
                // Before initialization, the flag makes the next activation run a synchronization.
                _resyncConstraints = true;
            }
        }
        #endregion Grid Refresh
    }
}
