/*
 * Builds on the non-Base transfer detail interface, closed over stock transfer rows and their
 * collection, which the contract-stock transfer interface also uses. It adds IsVisible,
 * MaterialDetailHeader, an awaitable availability hook and SetTabVisibility.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Bestmix.Frontend.ViewModels.Main.Multiblend.MaterialsDetailTransfer;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Stock
{
    public interface IMultiblendMaterialsStockDetailTransferControlViewModel : IMultiblendMaterialsDetailTransferViewModel<RecipeMultiblendMaterialStockDetailTransferRow, RecipeMultiblendMaterialStockDetailTransferRowCollection>
    {
        bool IsVisible { get; }

        NorrorelTranslateToken MaterialDetailHeader { get; set; }

        Task SolutionAvailabilityChanged(bool available);

        void SetTabVisibility();
    }
}
