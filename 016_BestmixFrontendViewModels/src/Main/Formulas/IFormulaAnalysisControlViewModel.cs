/*
 * Declares a formula analysis control with synchronous rebinding and async application of the
 * nutrient selection.
 */
#nullable enable
namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public interface IFormulaAnalysisControlViewModel
    {
        void RebindAnalysis();
        
        System.Threading.Tasks.Task ApplyNutrientSelection();
    }
}
