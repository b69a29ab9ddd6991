/*
 * Declares the parameters overview part, notified after formulas are added, removed or dropped and
 * after equation and site filter events. Only removal names the formulas involved, as a sequence
 * of typed ids.
 */
namespace Bestmix.Frontend.ViewModels.Main.FormulaProjects
{
    public interface IFormulaProjectParametersOverviewViewModel : Norrorel.Framework.Frontend.Interfaces.ViewModels.IEditViewModelPart
    {
        void OnAfterFormulasAdded();

        void OnAfterFormulasRemoved(System.Collections.Generic.IEnumerable<Norrorel.Framework.Core.NorrorelTypedId> formulaTypedIds);

        void OnAfterFormulasDropped();

        System.Threading.Tasks.Task OnAfterExecuteEquation();

        System.Threading.Tasks.Task OnAfterSiteFilterSelected(int siteId);
    }
}
