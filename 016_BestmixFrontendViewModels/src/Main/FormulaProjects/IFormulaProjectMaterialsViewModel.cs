/*
 * Declares the materials part of a formula project edit view. Unlike the formulas part, its
 * pricelist hook takes a formula typed id and its site filter hook is synchronous. Only the
 * equation, optimize and material refresh hooks return tasks.
 */
namespace Bestmix.Frontend.ViewModels.Main.FormulaProjects
{
    public interface IFormulaProjectMaterialsViewModel : Norrorel.Framework.Frontend.Interfaces.ViewModels.IEditViewModelPart
    {
        void OnAfterPricelistChanged(Norrorel.Framework.Core.NorrorelTypedId formulaTypedId);

        void OnAfterBatchWeightChanged();

        void FormulaCompositionChanged(Norrorel.Framework.Core.NorrorelTypedId materialTypedId);

        void RefreshOnNextActivate();

        System.Threading.Tasks.Task OnAfterExecuteEquation();

        System.Threading.Tasks.Task OnAfterOptimize();

        void OnAfterSiteFilterSelected(int siteId);

        System.Threading.Tasks.Task OnAfterRefreshMaterials();
    }
}
