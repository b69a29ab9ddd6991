/*
 * Drives the consolidated composition tab of a production order. It hosts an extra-information
 * panel and a consolidated composition control side by side and fills both from the current
 * entity. A refresh runs in a fixed order: the extra information is initialized, then the business
 * manager syncs composition state, recalculates prices and builds the consolidated material rows,
 * and those rows are handed to the control. When the tab is not active, a refresh waits behind a
 * flag and runs on the next activation. The layout user setting is stored per template, so each
 * template keeps its own layout.
 */
using System;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Tracking;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.SharedFunctions;
using Caliburn.Micro;
using Bestmix.Frontend.ViewModels.Interfaces.Procision;
using Bestmix.Frontend.ViewModels.Main.Formulas.Enums;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Business;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.SharedState;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.Core;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders
{
    public sealed class ProductionOrderConsolidatedCompositionViewModel : EditViewModelPartBase<ProductionOrder>
    {
        /// <summary>
        /// Shared production-order state that supplies the template id for the layout setting key
        /// and records which tab section was last focused.
        /// </summary>
        private readonly IProductionOrderStateHelper _viewModelStateHelper;
        
        private readonly IProductionOrderManager _businessManager;
        
        private readonly ProductionOrderExtraInformationViewModel _extraInformationViewModel;
        private readonly ProductionOrderConsolidatedCompositionControlViewModel _productionOrderConsolidatedCompositionControl;
        
        /// <summary>
        /// Starts true so the first activation always builds the tab, and is cleared only at the
        /// end of a completed refresh.
        /// </summary>
        private bool _refreshConsolidatedCompositionTab;

        /// <summary>
        /// The child view models are kept in fields for internal calls and are also published
        /// through the public properties for view binding.
        /// </summary>
        public ProductionOrderConsolidatedCompositionViewModel(
            IProductionOrderStateHelper viewModelStateHelper,
            IProductionOrderManager productionOrderManager,
            ProductionOrderExtraInformationViewModel productionOrderExtraInformationViewModel,
            ProductionOrderConsolidatedCompositionControlViewModel productionOrderCompositionControlViewModel)
        {
            _viewModelStateHelper = viewModelStateHelper ?? throw new ArgumentNullException(nameof(viewModelStateHelper));
            _businessManager = productionOrderManager ?? throw new ArgumentNullException(nameof(productionOrderManager));
            
            _extraInformationViewModel = productionOrderExtraInformationViewModel;
            _productionOrderConsolidatedCompositionControl = productionOrderCompositionControlViewModel;
            
            ExtraInformationViewModel = _extraInformationViewModel;
            ProductionOrderConsolidatedCompositionControl = _productionOrderConsolidatedCompositionControl;
            
            _refreshConsolidatedCompositionTab = true;
        }

        #region public injected properties
        public ProductionOrderExtraInformationViewModel ExtraInformationViewModel
        {
            get => field;
            private set
            {
                if (Equals(field, value)) return;
                field = value;
                OnPropertyChanged(nameof(ExtraInformationViewModel));
            }
        }
        
        /// <summary>
        /// Reset to 0 whenever an entity is opened; no other code here assigns it.
        /// </summary>
        public int PreviousParentNodeId
        {
            get;
            private set
            {
                if (field == value) return;
                field = value;
                OnPropertyChanged(nameof(PreviousParentNodeId));
            }
        }

        public IProductionOrderConsolidatedCompositionControl ProductionOrderConsolidatedCompositionControl
        {
            get;
            private set
            {
                if (Equals(field, value)) return;
                field = value;
                OnPropertyChanged(nameof(ProductionOrderConsolidatedCompositionControl));
            }
        }
        
        public ProductionOrderConsolidatedMaterialCompositionRowCollection ConsolidatedCompositionMaterialRows
        {
            get;
            private set
            {
                if (Equals(field, value)) return;
                field = value;
                OnPropertyChanged(nameof(ConsolidatedCompositionMaterialRows));
            }
        }
        #endregion

        #region Overrides

        public override Task OnInitialized()
        {
            // An AllActive conductor activates both children together, so the info panel and the
            // composition control act as one active item.
            ActiveItem = new Conductor<IScreen>.Collection.AllActive
            {
                Items =
                {
                    _extraInformationViewModel,
                    _productionOrderConsolidatedCompositionControl
                }
            };
            LayoutControlUserSetting = GetControlUserSetting(UserSettingKey.ProductionOrder_ConsolidatedComposition_MaterialsView_LayoutControl);

            return Task.CompletedTask;
        }
        
        public override async Task OnActivated()
        {
            await base.OnActivated();
            // Base activation runs first, and the tab is rebuilt only when the flag is set, which
            // happens at first show or after a request while inactive. The focused section is
            // recorded even when no rebuild happens.
            if (_refreshConsolidatedCompositionTab) await RefreshConsolidatedCompositionTab();
            _viewModelStateHelper.LastFocusedTabSection = EFocusedTabSection.ConsolidatedComposition;
        }

        protected override async Task OnAfterEntityOpen()
        {
            await base.OnAfterEntityOpen();
            
            PreviousParentNodeId = 0;
        }

        private async Task RefreshConsolidatedCompositionTab()
        {
            // The using declaration disposes the timer when the method ends, on an exception too,
            // and the intermediate results mark each stage for timing.
            using var sw = new StopWatchTimer("ProductionOrderCompositionViewModel RefreshConsolidatedCompositionTab Finished", NorrorelTrackCategory.Stopwatch);
            sw.IntermediateResult("ProductionOrderCompositionViewModel RefreshConsolidatedCompositionTab Starting");
            
            _extraInformationViewModel.InitializeValues(Entity);
            sw.IntermediateResult("ProductionOrderCompositionViewModel RefreshConsolidatedCompositionTab Initialized InfoOnTop");
            
            // Rows must be rebuilt before the control is initialized, because the control receives
            // the ConsolidatedCompositionMaterialRows produced by this call.
            await RebuildConsolidatedCompositionRows();
            sw.IntermediateResult("ProductionOrderCompositionViewModel RefreshConsolidatedCompositionTab Built Collections");
            
            await ProductionOrderConsolidatedCompositionControl.InitializeConsolidatedComposition(Entity, ConsolidatedCompositionMaterialRows);
            sw.IntermediateResult("ProductionOrderCompositionViewModel RefreshConsolidatedCompositionTab Initialized Consolidated composition");

            // Cleared last, so if any earlier step throws, the flag stays set and the next
            // activation retries the whole refresh.
            _refreshConsolidatedCompositionTab = false;
        }
        #endregion

        /// <summary>
        /// Public so callers can rebuild the rows without reinitializing the control. Syncing state
        /// comes before pricing, and pricing before building, so the rows reflect the current
        /// composition and prices. A null row collection in the result throws ArgumentNullException
        /// instead of leaving the property null.
        /// </summary>
        public async Task RebuildConsolidatedCompositionRows()
        {
            await _businessManager.EnsureSyncedCompositionState(Entity.Id);
            await _businessManager.CalculatePrices(Entity);

            var args = await _businessManager.BuildConsolidatedCompositionRows(Entity);
            ConsolidatedCompositionMaterialRows = args.ConsolidatedCompositionMaterialRows
                                            ?? throw new ArgumentNullException(nameof(ProductionOrderBuildConsolidatedCompositionRowsResult.ConsolidatedCompositionMaterialRows));
        }

        #region Refresh
        public void RefreshOnNextActivate()
        {
            // While active, nothing is flagged, because an initialized active view is refreshed
            // directly by RefreshInstantlyOrDelayed. A view that is active but not yet initialized
            // also returns here without setting the flag.
            if (IsActive) return;
            _refreshConsolidatedCompositionTab = true;
        }
        
        private async Task RefreshInstantlyOrDelayed()
        {
            // Refreshes at once only when the view is both initialized and active; otherwise the
            // refresh waits for the next activation.
            if (IsInitialized && IsActive) await RefreshConsolidatedCompositionTab();
            else RefreshOnNextActivate();
        }
        
        public Task OnSyncComposition()
        {
            return RefreshInstantlyOrDelayed();
        }
        #endregion

        public async Task OnSelectedMaterialChanged(NorrorelTypedId materialTypedId)
        {
            await ProductionOrderConsolidatedCompositionControl.OnSelectedMaterialChanged(materialTypedId);
        }
        
        /// <summary>
        /// Only recalculates prices on the entity; the consolidated rows and the control are not
        /// rebuilt by this call.
        /// </summary>
        public Task OnPricelistEdited() => _businessManager.CalculatePrices(Entity);
        
        public IControlUserSetting LayoutControlUserSetting
        {
            get;
            set
            {
                if (Equals(field, value)) return;
                field = value;
                OnPropertyChanged(nameof(LayoutControlUserSetting));
            }
        }
        
        private IControlUserSetting GetControlUserSetting(NorrorelUserSettingKey settingKey)
        {
            // The stored key name is the base name, an underscore and the template id in the
            // ProductionOrder category. For example, a base name Layout with template id 12 gives
            // Layout_12.
            var userTemplateBasedSetting = NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.ProductionOrder, $"{settingKey.Name}_{_viewModelStateHelper.Template.Id}");
            return UserSettingsService.Controls.GetOrCreateUserSetting(userTemplateBasedSetting);
        }

        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_ConsolidatedComposition;
    }
}
