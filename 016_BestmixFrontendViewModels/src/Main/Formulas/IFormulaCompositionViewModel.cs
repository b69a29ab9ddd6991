/*
 * Declares a formula composition view that exposes its formula analysis control.
 */
namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public interface IFormulaCompositionViewModel
    {
        IFormulaAnalysisControlViewModel FormulaAnalysisControl { get; }
    }
}
