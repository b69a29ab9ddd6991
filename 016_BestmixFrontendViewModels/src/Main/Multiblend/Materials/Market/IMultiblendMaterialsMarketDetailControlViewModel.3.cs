using Norrorel.Framework.Core;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Market;

/// <summary>
/// Contract for the detail pane of the market material selected in the overview.
/// </summary>
public interface IMultiblendMaterialsMarketDetailControlViewModel
{     
    Task SelectedMaterialChanged(NorrorelTypedId materialTypedId);

    Task SolutionAvailabilityChanged(bool available);

    Task OnAfterSiteFilterSelected(int siteId);

    Task OnAfterDimensionFilterSelected(int dimensionId);

    void OnGlobalMaterialMarketConstraintValueChanged(string eventSourceName, string globalConstraintDomainKey);

    void OnMaterialsMarketPriceValueChanged(GlobalMaterialMarketPriceValueEditedEventArgs eventArgs);

    /// <summary>
    /// Clear empties the pane, while ClearAllSensitivity and ClearPreviousSolution remove only
    /// solver results.
    /// </summary>
    void Clear();

    void ClearAllSensitivity();

    void ClearPreviousSolution();
}
