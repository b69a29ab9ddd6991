/*
 * Gives the recipe nutrient deviation data view a link back to its parent processing view model,
 * which it keeps for its whole life.
 */
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.FormulaNutrientDeviation
{
    public class RecipeNutrientDeviationDataViewModel : ViewModelBase
    {
        public RecipeNutrientDeviationDataViewModel(RecipeNutrientDeviationProcessingViewModel parentViewModel)
        {
            ParentViewModel = parentViewModel;
        }

        public RecipeNutrientDeviationProcessingViewModel ParentViewModel { get; }
    }
}
