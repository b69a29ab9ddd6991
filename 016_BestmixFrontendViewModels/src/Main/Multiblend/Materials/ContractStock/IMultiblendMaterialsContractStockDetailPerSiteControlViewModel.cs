/*
 * Narrows the per-site detail base to the stock per-site row and collection types, the same pair
 * the stock tab's per-site interface uses. It adds IsVisible, a settable translated
 * MaterialDetailHeader, an awaitable availability hook, a contract-stock price-edit handler and
 * SetTabVisibility.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Bestmix.Frontend.ViewModels.Main.Multiblend.MaterialsDetailPerSite;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.ContractStock
{
    public interface IMultiblendMaterialsContractStockDetailPerSiteControlViewModel : IMultiblendMaterialsDetailPerSiteViewModelBase<RecipeMultiblendMaterialStockDetailPerSiteRow, RecipeMultiblendMaterialStockDetailPerSiteRowCollection>
    {
        bool IsVisible { get; }

        NorrorelTranslateToken MaterialDetailHeader { get; set; }

        Task SolutionAvailabilityChanged(bool available);

        void OnMaterialsContractStockPriceValueChanged(GlobalMaterialContractStockPriceValueEditedEventArgs eventArgs);

        void SetTabVisibility();

    }
}
