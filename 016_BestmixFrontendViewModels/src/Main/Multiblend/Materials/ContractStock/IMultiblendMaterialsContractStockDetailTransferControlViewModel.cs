/*
 * Builds on the non-Base transfer detail interface, closed over the stock transfer row and
 * collection types that the stock tab also uses. It adds IsVisible, a settable
 * MaterialDetailHeader translate token, an awaitable availability hook and SetTabVisibility.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Bestmix.Frontend.ViewModels.Main.Multiblend.MaterialsDetailTransfer;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.ContractStock
{
    public interface IMultiblendMaterialsContractStockDetailTransferControlViewModel : IMultiblendMaterialsDetailTransferViewModel<RecipeMultiblendMaterialStockDetailTransferRow, RecipeMultiblendMaterialStockDetailTransferRowCollection>
    {
        bool IsVisible { get; }

        NorrorelTranslateToken MaterialDetailHeader { get; set; }

        Task SolutionAvailabilityChanged(bool available);

        void SetTabVisibility();
    }
}
