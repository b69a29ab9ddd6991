/*
 * Specialises the generic per-site detail contract to contract rows and their collection. It adds
 * a read-only visibility flag, an availability hook and a call to set tab visibility.
 */
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Frontend.ViewModels.Main.Multiblend.MaterialsDetailPerSite;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Contracts;

public interface IMultiblendContractsDetailPerSiteControlViewModel : IMultiblendMaterialsDetailPerSiteViewModelBase<RecipeMultiblendContractDetailPerSiteRow, RecipeMultiblendContractDetailPerSiteRowCollection>
{
    bool IsVisible { get; }

    Task SolutionAvailabilityChanged(bool available);

    void SetTabVisibility();
}
