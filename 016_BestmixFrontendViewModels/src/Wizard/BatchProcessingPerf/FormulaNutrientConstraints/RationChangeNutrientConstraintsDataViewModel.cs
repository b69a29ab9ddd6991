using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.FormulaNutrientConstraints
{
    /// <summary>
    /// ViewModel for ration nutrient constraints data display
    /// This is a simple data display panel with no commands
    /// </summary>
    public class RationChangeNutrientConstraintsDataViewModel : ViewModelBase
    {
        /// <summary>
        /// Gives the view access to the processing step's data, because this panel holds no
        /// commands of its own.
        /// </summary>
        public RationChangeNutrientConstraintsProcessingViewModel ParentViewModel { get; }

        public RationChangeNutrientConstraintsDataViewModel(
            RationChangeNutrientConstraintsProcessingViewModel parentViewModel)
        {
            ParentViewModel = parentViewModel;
        }
    }
}
