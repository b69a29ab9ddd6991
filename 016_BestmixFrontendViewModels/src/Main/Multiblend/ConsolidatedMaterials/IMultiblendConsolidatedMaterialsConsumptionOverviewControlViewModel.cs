/*
 * Declares the three notifications the consumption overview reacts to, the last one being
 * synchronous.
 */
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.ConsolidatedMaterials
{
    public interface IMultiblendConsolidatedMaterialsConsumptionOverviewControlViewModel
    {
        Task OnAfterSolutionChanged();
        Task OnAfterEntityRefresh();
        void OnConsolidatedMaterialConstraintValueEdited();
    }
}
