using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Frontend.ViewModels.Main.Multiblend.MaterialsDetailPerRecipe;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.ExternalConstraints
{
    /// <summary>
    /// Per-recipe detail of the external sum constraints view.
    /// </summary>
    public interface IMultiblendExternalSumDetailPerRecipeControlViewModel
        : IMultiblendMaterialsDetailPerRecipeViewModelBase<RecipeMultiblendExternalSumDetailPerRecipeRow, RecipeMultiblendExternalSumDetailPerRecipeRowCollection, BestmixFormulaExtraMaterialConstraintType>
    {
    }
}
