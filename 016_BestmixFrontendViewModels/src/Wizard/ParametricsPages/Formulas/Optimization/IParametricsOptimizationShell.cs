/*
 * Holds the highlight flag and the selected value option and composition value type names.
 */
namespace Bestmix.Frontend.ViewModels.Wizard.ParametricsPages.Formulas.Optimization
{
    public interface IParametricsOptimizationShell
    {
        public bool HighLight { get; set; }
        public string ValueOptionName { get; set; }
        public string CompositionValueTypeName { get; set; }
    }
}
