using Norrorel.Framework.Frontend.Classes.Grid;
using System.Threading.Tasks;
using Bestmix.Domain.Blobs;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Stock;

/// <summary>
/// Contract for the material stock screen.
/// </summary>
public interface IMultiblendMaterialsStockControlViewModel
{
    bool IsActive { get; }

    Task OnAfterEntityRefresh();

    Task SolutionAvailabilityChanged(bool available);

    /// <summary>
    /// The event source name tells the receiver which screen made the edit, so the change is not
    /// applied twice.
    /// </summary>
    void OnGlobalMaterialStockConstraintValueChanged(string eventSourceName, string globalConstraintDomainKey);

    void OnMaterialsStockPriceValueChanged(GlobalMaterialStockPriceValueEditedEventArgs eventArgs);

    void OnAfterBatchWeightChanged();
    Task OnAfterSolutionChanged();

    Task OnAfterSiteFilterSelected(int siteId);

    Task OnAfterDimensionFilterSelected(int dimensionId);
    Task OnAfterDimensionChange();
    /// <summary>
    /// Defers the reload until the screen is next activated.
    /// </summary>
    void RefreshOnNextActivate();

    void ClearSensitivity();
    void ClearPreviousSolution();

    void LoadConstraints(FormulaProjectMaterialStockConstraintCollection formulaProjectMaterialConstraints);
}
