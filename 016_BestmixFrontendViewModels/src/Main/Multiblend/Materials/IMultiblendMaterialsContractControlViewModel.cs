/*
 * Contract for the materials contract view model. Besides refresh, solution and site
 * notifications, it takes global contract constraint changes identified by an event source name
 * and a domain key, plus batch weight changes. It can also clear sensitivity and previous-solution
 * data.
 */
using System.Threading.Tasks;

#nullable enable
namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials
{
    public interface IMultiblendMaterialsContractControlViewModel
    {
        bool IsActive { get; }
        Task OnAfterEntityRefresh();
        Task SolutionAvailabilityChanged(bool available);
        void OnGlobalMaterialContractConstraintValueChanged(string eventSourceName, string globalConstraintDomainKey);
        void OnAfterBatchWeightChanged();
        Task OnAfterSolutionChanged();
        Task OnAfterSiteFilterSelected(int siteId);
        void RefreshOnNextActivate();
        void ClearSensitivity();
        void ClearPreviousSolution();
    }
}
