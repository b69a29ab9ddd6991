/*
 * Declares what a multiblend external sum control view model is told by its host: entity
 * refreshes, solution availability and solution changes, site and dimension filters, swing and
 * batch weight edits. It also takes a request to refresh on next activation and to clear
 * sensitivity. Most calls return a Task the caller awaits.
 */
using System.Threading.Tasks;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;

#nullable enable
namespace Bestmix.Frontend.ViewModels.Main.Multiblend.ExternalConstraints
{
    public interface IMultiblendExternalSumControlViewModel
    {
        Task OnAfterEntityRefresh();
        Task SolutionAvailabilityChanged(bool available);
        void OnMaterialSwingActiveValueChanged(ExternalMaterialSwingActiveValueChangedEventArgs eventArgs);
        void OnAfterApplySwingConstraintsSettingChanged(string applySwingConstraintsSettingName);
        void OnAfterBatchWeightChanged();
        Task OnAfterSolutionChanged();
        Task OnAfterSiteFilterSelected(int siteId);
        Task OnAfterDimensionFilterSelected(int dimensionId);
        Task OnAfterDimensionChange();
        void RefreshOnNextActivate();
        void ClearSensitivity();
    }
}
