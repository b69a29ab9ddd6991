/*
 * Closes the generic detail-per-recipe view model over the same row, collection and constraint
 * types as the consolidated materials controller, and adds tab visibility control.
 */
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Frontend.ViewModels.Main.Multiblend.MaterialsDetailPerRecipe;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.ConsolidatedMaterials
{
    public interface IMultiblendConsolidatedMaterialsDetailPerRecipeControlViewModel :
        IMultiblendMaterialsDetailPerRecipeViewModelBase<RecipeMultiblendConsolidatedMaterialDetailPerRecipeRow,
            RecipeMultiblendConsolidatedMaterialDetailPerRecipeRowCollection,
            BestmixFormulaMaterialConstraintType>
    {
        bool IsVisible { get; }
        void SetTabVisibility();
    }
}
