/*
 * Narrows the Base variant of the transfer detail interface to consumption transfer rows and their
 * collection, adding IsVisible and SetTabVisibility.
 */
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Frontend.ViewModels.Main.Multiblend.MaterialsDetailTransfer;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Consumption
{
    public interface IMultiblendMaterialsConsumptionDetailTransferControlViewModel : IMultiblendMaterialsDetailTransferViewModelBase<RecipeMultiblendMaterialConsumptionDetailTransferRow,RecipeMultiblendMaterialConsumptionDetailTransferRowCollection>
    {
        bool IsVisible { get; }
        void SetTabVisibility();
    }
}
