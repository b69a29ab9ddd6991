using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Frontend.ViewModels.Main.Multiblend.MaterialsDetailTransfer;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Market;

/// <summary>
/// Transfer detail for market materials, built on the shared transfer base.
/// </summary>
public interface IMultiblendMaterialsMarketDetailTransferControlViewModel : IMultiblendMaterialsDetailTransferViewModel<RecipeMultiblendMaterialMarketDetailTransferRow, RecipeMultiblendMaterialMarketDetailTransferRowCollection>
{
    bool IsVisible { get; }
    
    /// <summary>
    /// Settable header, set by the owner when the selected material changes.
    /// </summary>
    Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken MaterialDetailHeader { get; set; }

    Task SolutionAvailabilityChanged(bool available);

    void SetTabVisibility();
}
