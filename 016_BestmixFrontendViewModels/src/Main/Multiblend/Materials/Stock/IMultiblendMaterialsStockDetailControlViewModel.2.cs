using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using System.Threading.Tasks;
namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Stock;

/// <summary>
/// Contract for the detail pane of the selected stock material.
/// </summary>
public interface IMultiblendMaterialsStockDetailControlViewModel
{     
    Task SelectedMaterialChanged(NorrorelTypedId materialTypedId);

    Task SolutionAvailabilityChanged(bool available);

    Task OnAfterSiteFilterSelected(int siteId);

    Task OnAfterDimensionFilterSelected(int dimensionId);

    void OnGlobalMaterialStockConstraintValueChanged(string eventSourceName, string globalConstraintDomainKey);
        
    void OnMaterialsStockPriceValueChanged(GlobalMaterialStockPriceValueEditedEventArgs eventArgs);

    /// <summary>
    /// Clear resets the whole pane, while the two methods after it remove only solver results.
    /// </summary>
    void Clear();

    void ClearAllSensitivity();

    void ClearPreviousSolution();
}
