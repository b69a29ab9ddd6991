/*
 * Narrows the shared per-site detail base to consumption per-site rows and their collection,
 * adding IsVisible and SetTabVisibility on top.
 */
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Frontend.ViewModels.Main.Multiblend.MaterialsDetailPerSite;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Consumption
{
    public interface IMultiblendMaterialsConsumptionDetailPerSiteControlViewModel : IMultiblendMaterialsDetailPerSiteViewModelBase<RecipeMultiblendMaterialConsumptionDetailPerSiteRow, RecipeMultiblendMaterialConsumptionDetailPerSiteRowCollection>
    {
        bool IsVisible { get; }
        void SetTabVisibility();
    }
}
