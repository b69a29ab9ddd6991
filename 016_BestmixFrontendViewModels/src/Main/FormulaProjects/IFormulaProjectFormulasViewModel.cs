/*
 * Declares the formulas part of a formula project edit view. It exposes the selected formula's
 * analysis control and hooks that run after pricelist, batch weight, equation, optimize and site
 * filter events. The equation, optimize and site filter hooks return tasks; the others are
 * synchronous.
 */
namespace Bestmix.Frontend.ViewModels.Main.FormulaProjects
{
    public interface IFormulaProjectFormulasViewModel : Norrorel.Framework.Frontend.Interfaces.ViewModels.IEditViewModelPart
    {
        Bestmix.Frontend.ViewModels.Main.Formulas.IFormulaAnalysisControlViewModel SelectedFormulaAnalysisControl { get; }

        void OnAfterPricelistChanged();

        void OnAfterBatchWeightChanged();

        void SetSelectedFormulaChanged(Norrorel.Framework.Core.NorrorelTypedId formulaTypedId);

        System.Threading.Tasks.Task OnAfterExecuteEquation();

        void RefreshOnNextActivate();

        System.Threading.Tasks.Task OnAfterOptimize();

        System.Threading.Tasks.Task OnAfterSiteFilterSelected(int siteId);
    }
}
