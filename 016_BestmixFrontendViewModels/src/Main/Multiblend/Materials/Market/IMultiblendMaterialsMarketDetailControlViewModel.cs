/*
 * Defines the contract for a market detail panel that can show several views and hosts optional
 * per-site and transfer child panels. Callers push events into it: material selection, solution
 * availability, site and dimension filter choices, constraint and price edits, and reset requests.
 * In return it exposes the selected material, its header, the row collections built for each child
 * and the selected tab index.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using System.Threading.Tasks;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Market;

public interface IMultiblendMaterialsMarketDetailControlViewModel : ICanHaveMultipleViews
{
    bool HasPerSite { get; }
    bool HasTransfer { get; }

    bool SolutionAvailable { get; }
    NorrorelTypedId? SelectedMaterialTypedId { get; }
    NorrorelTranslateToken MaterialDetailHeader { get; }

    int FormulaSiteIdForFilter { get; set; }
    int DimensionIdForFilter { get; set; }

    IMultiblendMaterialsMarketDetailPerSiteControlViewModel? MaterialsDetailPerSiteControl { get; }
    RecipeMultiblendMaterialMarketDetailPerSiteRowCollection? FormulaMultiblendMaterialsDetailPerSiteRowCollection { get; }

    /// <summary>
    /// In the implementation, -1 means no tab is selected. The index is positional, so 0 is the
    /// transfer tab when no per-site child exists. LastSelectedDetailTab keeps the last index that
    /// was not -1.
    /// </summary>
    int SelectedDetailTab { get; set; }
    int LastSelectedDetailTab { get; set; }

    /// <summary>
    /// Loads the newly selected tab's child only while that child is not yet initialized, so it is
    /// meant to be called after SelectedDetailTab changes.
    /// </summary>
    Task SelectedTabChanged();

    IMultiblendMaterialsMarketDetailTransferControlViewModel? MaterialsDetailTransferControl { get; }
    RecipeMultiblendMaterialMarketDetailTransferRowCollection? FormulaMultiblendMaterialsDetailTransferRowCollection { get; }

    Task SelectedMaterialChanged(NorrorelTypedId? material);
    Task SolutionAvailabilityChanged(bool available);
    Task OnAfterSiteFilterSelected(int selectedSiteId);
    Task OnAfterDimensionFilterSelected(int selectedDimensionId);

    void UpdateTabVisibility();

    void OnGlobalMaterialMarketConstraintValueChanged(string eventSourceName, string globalConstraintDomainKey);
    void OnMaterialsMarketPriceValueChanged(GlobalMaterialMarketPriceValueEditedEventArgs eventArgs);

    void Clear();
    void ClearAllSensitivity();
    void ClearPreviousSolution();
}
