using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Bestmix.Frontend.ViewModels.Main.Multiblend.MaterialsDetailPerSite;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Stock;

/// <summary>
/// Per-site detail for stock materials, built on the shared per-site base.
/// </summary>
public interface IMultiblendMaterialsStockDetailPerSiteControlViewModel : IMultiblendMaterialsDetailPerSiteViewModelBase<RecipeMultiblendMaterialStockDetailPerSiteRow, RecipeMultiblendMaterialStockDetailPerSiteRowCollection>
{
    bool IsVisible { get; }

    /// <summary>
    /// Settable so the owner can retitle the pane when the selection changes.
    /// </summary>
    Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken MaterialDetailHeader { get; set; }

    Task SolutionAvailabilityChanged(bool available);

    /// <summary>
    /// Shows a stock price edit made elsewhere in the per-site rows.
    /// </summary>
    void OnMaterialsStockPriceValueChanged(GlobalMaterialStockPriceValueEditedEventArgs eventArgs);       
    void SetTabVisibility();
}
