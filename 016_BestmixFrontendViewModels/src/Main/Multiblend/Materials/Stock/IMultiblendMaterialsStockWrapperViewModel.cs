/*
 * Declares the wrapper contract for the stock tab, matching the stock overview control minus its
 * selection event and with the unsuffixed constraint-change method.
 */
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain.Blobs;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Stock;

public interface IMultiblendMaterialsStockWrapperViewModel
{
    bool IsActive { get; }
    
    Task OnAfterEntityRefresh();

    Task SolutionAvailabilityChanged(bool available);

    /// <summary>
    /// Receives the event source name and the global constraint domain key as plain strings.
    /// </summary>
    void OnGlobalMaterialStockConstraintValueChanged(string eventSourceName, string globalConstraintDomainKey);

    void OnMaterialsStockPriceValueChanged(GlobalMaterialStockPriceValueEditedEventArgs eventArgs);

    void OnAfterBatchWeightChanged();
    Task OnAfterSolutionChanged();

    Task OnAfterSiteFilterSelected(int siteId);

    Task OnAfterDimensionFilterSelected(int dimensionId);
    Task OnAfterDimensionChange();
    void RefreshOnNextActivate();

    void ClearSensitivity();
    void ClearPreviousSolution();
    
    void LoadConstraints(FormulaProjectMaterialStockConstraintCollection formulaProjectMaterialConstraints);
}
