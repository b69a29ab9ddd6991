/*
 * Narrows the per-site detail base to market per-site rows and their collection. It adds
 * IsVisible, a settable MaterialDetailHeader written with its full namespace, an awaitable
 * availability hook, a market price-edit handler and SetTabVisibility.
 */
namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Market
{
    using System.Threading.Tasks;
    using Bestmix.Domain.Dtos.Multiblend.Rows;
    using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
    using Bestmix.Frontend.ViewModels.Main.Multiblend.MaterialsDetailPerSite;

    public interface IMultiblendMaterialsMarketDetailPerSiteControlViewModel : IMultiblendMaterialsDetailPerSiteViewModelBase<RecipeMultiblendMaterialMarketDetailPerSiteRow, RecipeMultiblendMaterialMarketDetailPerSiteRowCollection>
    {
        bool IsVisible { get; }

        Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken MaterialDetailHeader { get; set; }

        Task SolutionAvailabilityChanged(bool available);

        void OnMaterialsMarketPriceValueChanged(GlobalMaterialMarketPriceValueEditedEventArgs eventArgs);

        void SetTabVisibility();
    }
}
