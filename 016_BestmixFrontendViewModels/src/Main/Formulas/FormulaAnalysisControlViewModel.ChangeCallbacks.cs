using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public partial class FormulaAnalysisControlViewModel<TFormula> : ViewModelBase, IFormulaAnalysisControlViewModel, IHasEntity, IHasNutrientSelectionTable, IHandle<RecipeSwingHelper.SwingConstraintsChanged>, IHandle<RecipeSwingHelper.SwingUseConstraintsChanged> where TFormula : Formula
{
    /// <summary>
    /// Called by an ingoing analysis row when its shown value changes. The ingoing view and filter are applied again,
    /// since the "with values" view depends on the shown values.
    /// </summary>
    private void NotifyChange() => SetViewAndFilterIngoingAnalysis();

    /// <summary>
    /// The controller reports a new inclusion rate. The values on the end product are scaled by it, so the analysis is
    /// built again.
    /// </summary>
    private async void OnInclusionRateSet(double? previousInclusionRate, double? inclusionRate)
    {
        await BuildAnalysis(true);
    }
}
