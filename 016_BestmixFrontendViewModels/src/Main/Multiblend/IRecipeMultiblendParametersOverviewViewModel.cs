/*
 * Declares the multiblend parameters overview part, which is told when formulas are added, removed
 * by typed id or dropped, after an equation runs, and when a site filter is selected.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend
{
    public interface IRecipeMultiblendParametersOverviewViewModel : 
        IEditViewModelPart
    {
        void OnAfterFormulasAdded();
        void OnAfterFormulasRemoved(IEnumerable<NorrorelTypedId> formulaTypedIds);
        void OnAfterFormulasDropped();
        Task OnAfterExecuteEquation();
        Task OnAfterSiteFilterSelected(int siteId);
    }
}
