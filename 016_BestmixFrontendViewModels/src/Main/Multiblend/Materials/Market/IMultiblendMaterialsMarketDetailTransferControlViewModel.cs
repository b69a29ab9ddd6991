namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Market
{
    using Bestmix.Domain.Dtos.Multiblend.Rows;
    using Bestmix.Frontend.ViewModels.Main.Multiblend.MaterialsDetailTransfer;

    /// <summary>
    /// Market transfer detail. It has a visibility flag that SetTabVisibility recomputes.
    /// </summary>
    public interface IMultiblendMaterialsMarketDetailTransferControlViewModel : IMultiblendMaterialsDetailTransferViewModel<RecipeMultiblendMaterialMarketDetailTransferRow, RecipeMultiblendMaterialMarketDetailTransferRowCollection>
    {
        bool IsVisible { get; }

        void SetTabVisibility();
    }
}
