/*
 * Each instance backs a detail or snapshot toggle and takes a sequential id from a static counter,
 * so its group name is unique, for example "SelectedFormula_3" for the third instance. DetailView
 * reads through to the owning control, and switching is handed back to the owner. The owner calls
 * NotifyCompositionViewChanged so that bindings re-read DetailView.
 */
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend
{
    public class RecipeMultiblendSelectedFormulaToggleViewControlViewModel : ViewModelBase
    {
        internal static int ObjectIdCounter = 1;
        private readonly int _instanceId;
        private readonly ICanSwitchSelectedFormulaDetailView _selectedFormulaControl;

        public RecipeMultiblendSelectedFormulaToggleViewControlViewModel(ICanSwitchSelectedFormulaDetailView selectedFormulaControl)
        {
            _instanceId = ObjectIdCounter++;
            _selectedFormulaControl = selectedFormulaControl;
        }

        public string SelectedFormulaGroupName => $"SelectedFormula_{_instanceId}";

        public void NotifyCompositionViewChanged()
        {
            NotifyOfPropertyChange(nameof(DetailView));
        }

        public MultiblendSelectedFormulaDetailView DetailView => _selectedFormulaControl.DetailView;

        public void SwitchDetailView(MultiblendSelectedFormulaDetailView detailView)
        {
            _selectedFormulaControl.SwitchDetailView(detailView);
        }

        /// <summary>
        /// No view is supplied for this view model.
        /// </summary>
        public override object GetView(object context = null)
        {
            return null;
        }
    }
}
