/*
 * Wraps a composition control so a view can toggle between composition views. The view reads
 * CompositionView from the wrapped control and changes it through SwitchCompositionView;
 * NotifyCompositionViewChanged must be called afterwards so bindings re-read the value. Each
 * instance gets its own numbered group name, so several toggles on one screen stay separate.
 */
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Frontend.ViewModels.Interfaces.Procision;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls
{
    public class ProductionOrderCompositionToggleViewControlViewModel : Norrorel.Framework.Frontend.ViewModels.Base.ViewModelBase
    {
        private readonly int _instanceId;

        public ProductionOrderCompositionToggleViewControlViewModel(IProductionOrderCompositionControl compositionControl, bool allowMultilevel)
        {
            // Create unique instance identifier and composition group name for ap multiple instances of the view control in the view.view

            _instanceId = ObjectIdCounter++; ;
            _compositionControl = compositionControl;
            _allowMultilevel = allowMultilevel;
        }

        /// <summary>
        /// With id 3 this yields "CompositionView_3".
        /// </summary>
        public string CompositionGroupName => $"CompositionView_{_instanceId}";

        public bool IsToggleButtonVisible => !_allowMultilevel;

        public void NotifyCompositionViewChanged()
        {
            NotifyOfPropertyChange(nameof(CompositionView));
        }

        /// <summary>
        /// Read through to the control on each get, with nothing cached here, so the view only
        /// refreshes when NotifyCompositionViewChanged raises the change.
        /// </summary>
        public BestmixProductionOrderCompositionView CompositionView => _compositionControl.CompositionView;

        private readonly IProductionOrderCompositionControl _compositionControl;
        private readonly bool _allowMultilevel;

        public void SwitchCompositionView(BestmixProductionOrderCompositionView compositionView)
        {
            _compositionControl.SwitchCompositionView(compositionView);
        }

        public override object GetView(object context = null)
        {
            return null; // this view is loaded in the controlview itself
        }

        internal static int ObjectIdCounter = 1;
    }
}
