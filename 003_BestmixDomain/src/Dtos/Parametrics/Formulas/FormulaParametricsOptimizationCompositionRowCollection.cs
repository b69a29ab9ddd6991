/*
 * Typed observable collection of composition rows, adding nothing to its base.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.Parametrics.Formulas;

public class FormulaParametricsOptimizationCompositionRowCollection : NorrorelObservableCollection<FormulaParametricsOptimizationCompositionRow>
{
}
