/*
 * Contract for a parametrics optimization data view: it sets display value names, reacts
 * asynchronously to a highlight toggle, and builds grid contexts from an optimization result.
 */
using Bestmix.Domain.FunctionArguments.Formulas;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Wizard.ParametricsPages.Formulas.Optimization
{
    public interface IParametricsOptimizationData
    {
        void SetVisualValues(string valueTypeName, string valueOptionName);

        Task HighlightCheckboxChanged(bool value);

        Task InitializeGridContexts(FormulaOptimizationParametricsResult result);
    }
}
