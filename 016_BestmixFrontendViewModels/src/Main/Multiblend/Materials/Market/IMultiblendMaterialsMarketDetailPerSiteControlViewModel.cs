namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Market
{
    using Bestmix.Domain.Dtos.Multiblend.Rows;
    using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
    using Bestmix.Frontend.ViewModels.Main.Multiblend.MaterialsDetailPerSite;

    /// <summary>
    /// Market per-site detail. It handles price edits itself, because the rows show per-site
    /// prices.
    /// </summary>
    public interface IMultiblendMaterialsMarketDetailPerSiteControlViewModel : IMultiblendMaterialsDetailPerSiteViewModelBase<RecipeMultiblendMaterialMarketDetailPerSiteRow, RecipeMultiblendMaterialMarketDetailPerSiteRowCollection>
    {
        bool IsVisible { get; }
        void OnMaterialsMarketPriceValueChanged(GlobalMaterialMarketPriceValueEditedEventArgs eventArgs);

        void SetTabVisibility();
    }
}
