/*
 * Declares the side-by-side part of a formula project edit view, which also handles tab
 * activation. It has async optimize and equation hooks and a synchronous site filter hook.
 */
#nullable enable
namespace Bestmix.Frontend.ViewModels.Main.FormulaProjects
{
    public interface IFormulaProjectSideBySideViewModel : Norrorel.Framework.Frontend.Interfaces.ViewModels.IEditViewModelPart, Norrorel.Framework.Frontend.Interfaces.ViewModels.IHandleTabActivated
    {
        System.Threading.Tasks.Task OnAfterOptimize();

        System.Threading.Tasks.Task OnAfterExecuteEquation();

        void OnAfterSiteFilterSelected(int siteId);
    }
}
