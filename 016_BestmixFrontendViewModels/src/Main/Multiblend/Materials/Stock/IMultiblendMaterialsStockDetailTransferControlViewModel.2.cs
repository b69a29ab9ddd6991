using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Frontend.ViewModels.Main.Multiblend.MaterialsDetailTransfer;
using System.Threading.Tasks;
namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Stock;

/// <summary>
/// Transfer detail for stock materials, built on the shared transfer base.
/// </summary>
public interface IMultiblendMaterialsStockDetailTransferControlViewModel : IMultiblendMaterialsDetailTransferViewModel<RecipeMultiblendMaterialStockDetailTransferRow, RecipeMultiblendMaterialStockDetailTransferRowCollection>
{
    bool IsVisible { get; }

    NorrorelTranslateToken MaterialDetailHeader { get; set; }

    Task SolutionAvailabilityChanged(bool available);

    /// <summary>
    /// Recomputes IsVisible after a change that may hide or show the tab.
    /// </summary>
    void SetTabVisibility();
}
