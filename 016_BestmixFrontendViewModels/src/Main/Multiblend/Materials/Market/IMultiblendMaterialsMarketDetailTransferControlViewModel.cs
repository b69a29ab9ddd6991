/*
 * Builds on the non-Base transfer detail interface closed over market transfer rows and their
 * collection, adding IsVisible, a settable MaterialDetailHeader, an awaitable availability hook
 * and SetTabVisibility.
 */
namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Market
{
    using System.Threading.Tasks;
    using Bestmix.Domain.Dtos.Multiblend.Rows;
    using Bestmix.Frontend.ViewModels.Main.Multiblend.MaterialsDetailTransfer;

    public interface IMultiblendMaterialsMarketDetailTransferControlViewModel : IMultiblendMaterialsDetailTransferViewModel<RecipeMultiblendMaterialMarketDetailTransferRow, RecipeMultiblendMaterialMarketDetailTransferRowCollection>
    {
        bool IsVisible { get; }

        Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken MaterialDetailHeader { get; set; }

        Task SolutionAvailabilityChanged(bool available);

        void SetTabVisibility();
    }
}
