/*
 * A view model that keeps the processing view model it was created with and exposes it read-only;
 * it holds no other state.
 */
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.FormulaNutrientConstraints;

public class RecipeChangeNutrientConstraintsDataViewModel : ViewModelBase
{
    /// <summary>
    /// Set only in the constructor and stored as given, so a null argument stays null.
    /// </summary>
    public RecipeChangeNutrientConstraintsProcessingViewModel ParentViewModel { get; }

    public RecipeChangeNutrientConstraintsDataViewModel(RecipeChangeNutrientConstraintsProcessingViewModel parentViewModel)
    {
        ParentViewModel = parentViewModel;
    }
}
