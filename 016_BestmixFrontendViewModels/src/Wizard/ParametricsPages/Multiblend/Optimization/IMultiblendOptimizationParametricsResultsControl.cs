/*
 * Contract for the multiblend optimization results control. It offers a full rebuild from
 * dimension, site and value option, plus async handlers for site, dimension, option and highlight
 * changes.
 */
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Wizard.ParametricsPages.Multiblend.Optimization
{
    public interface IMultiblendOptimizationParametricsResultsControl
    {
        Task RebuildAndPopulateRows(int selectedDimensionId, int selectedSiteId, string valueOptionName);
        Task OnAfterSiteFilterSelected(int selectedSiteId);
        Task OnAfterDimensionFilterSelected(int selectedDimensionId);
        Task OnValueOptionChanged(string valueOptionName);
        Task OnHighlightChanged(bool highlight);
    }
}
