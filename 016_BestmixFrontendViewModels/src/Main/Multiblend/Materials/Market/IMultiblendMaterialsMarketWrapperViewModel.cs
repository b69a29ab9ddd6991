/*
 * Declares the wrapper contract for the market tab. It mirrors the market overview control without
 * its selection event and without the overlay hook.
 */
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain.Blobs;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Market;

public interface IMultiblendMaterialsMarketWrapperViewModel
{
    bool IsActive { get; }         
    
    Task OnAfterEntityRefresh();

    Task SolutionAvailabilityChanged(bool available);

    void OnGlobalMaterialMarketConstraintValueChanged(string eventSourceName, string globalConstraintDomainKey);

    void OnMaterialsMarketPriceValueChanged(GlobalMaterialMarketPriceValueEditedEventArgs eventArgs);

    void OnAfterBatchWeightChanged();
    Task OnAfterSolutionChanged();

    Task OnAfterSiteFilterSelected(int siteId);

    Task OnAfterDimensionFilterSelected(int dimensionId);
    Task OnAfterDimensionChange();

    /// <summary>
    /// Same signature as the overview control's method, so a wrapper can hand the material, site
    /// and optional dimension straight through.
    /// </summary>
    Task OnAfterMaterialMarketPriceValueChanged(Norrorel.Framework.Core.NorrorelTypedId materialTypedId, int siteId, int? mappedDimensionId);
    void RefreshOnNextActivate();

    void ClearSensitivity();
    void ClearPreviousSolution();

    void LoadConstraints(FormulaProjectMaterialMarketConstraintCollection formulaProjectMaterialConstraints);
}
