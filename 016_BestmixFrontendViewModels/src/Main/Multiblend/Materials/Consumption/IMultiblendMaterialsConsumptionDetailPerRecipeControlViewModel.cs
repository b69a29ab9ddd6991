/*
 * Narrows the shared per-recipe detail interface to consumption per-recipe rows, their collection
 * and BestmixFormulaMaterialConstraintType, and adds IsVisible with SetTabVisibility.
 */
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Frontend.ViewModels.Main.Multiblend.MaterialsDetailPerRecipe;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Consumption
{
    public interface IMultiblendMaterialsConsumptionDetailPerRecipeControlViewModel : IMultiblendMaterialsDetailPerRecipeViewModelBase<RecipeMultiblendMaterialConsumptionDetailPerRecipeRow, RecipeMultiblendMaterialConsumptionDetailPerRecipeRowCollection, BestmixFormulaMaterialConstraintType>
    {
        bool IsVisible { get; }
        void SetTabVisibility();
    }

}
