/*
 * Holds a fixed reference to a ParametricsEvaluationDataViewModel, set once at construction, so UI
 * elements can bind to that page through a separate object.
 */
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Wizard.ParametricsPages.Formulas.Evaluation;

public class ParametricsDataWrapperViewModel : ViewModelBase
{
    public ParametricsDataWrapperViewModel(ParametricsEvaluationDataViewModel comparisonViewModel)
        => ComparisonViewModel = comparisonViewModel;

    public ParametricsEvaluationDataViewModel ComparisonViewModel { get; }
}
