/*
 * Narrows the per-site detail base to stock per-site rows and their collection. It adds IsVisible,
 * a settable MaterialDetailHeader translate token, an awaitable availability hook, a stock
 * price-edit handler and SetTabVisibility.
 */
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Bestmix.Frontend.ViewModels.Main.Multiblend.MaterialsDetailPerSite;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Stock
{
    public interface IMultiblendMaterialsStockDetailPerSiteControlViewModel : IMultiblendMaterialsDetailPerSiteViewModelBase<RecipeMultiblendMaterialStockDetailPerSiteRow, RecipeMultiblendMaterialStockDetailPerSiteRowCollection>
    {
        bool IsVisible { get; }

        NorrorelTranslateToken MaterialDetailHeader { get; set; }

        Task SolutionAvailabilityChanged(bool available);

        void OnMaterialsStockPriceValueChanged(GlobalMaterialStockPriceValueEditedEventArgs eventArgs);

        void SetTabVisibility();

    }

    
}
