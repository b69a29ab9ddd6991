/*
 * Builds two single-select navigation grids, one over the selected replacement materials and one
 * over the selected recipes, and turns the row picked in each into a filter for the per-material
 * or per-recipe detail view. A selection change in either grid recomputes the matching filter. The
 * preselect helpers pick the first item and set the filter directly, so the grid contexts must be
 * created before they run. SetView stores a view option name and derives the three view flags from
 * it.
 */
using Norrorel.Framework;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.BatchProcessing.ChangeComposition.Recipe;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Frontend.ViewModels.Builders;
using System.Linq;
using System.Threading.Tasks;
using NorrorelEnums = Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.ChangeComposition.RecipeComposition;

public partial class RecipeProcessingReplaceMaterialsViewModel : WizardPageViewModelBase, IWizardFinisher, ICanSave
{
    /// <summary>
    /// Creates the material grid as one star-width column with no grid lines, indicator, filter
    /// row, footer or alternating colour, so it works as a plain pick list.
    /// </summary>
    private void CreateMaterialNavigationGridContext()
    {
        MaterialNavigationContext = new NorrorelGridContext<BatchProcessingChangeCompositionMaterialRow>();

        MaterialNavigationContext.AddFieldLabel(BestmixToken.UiLabel_ReplaceWithMaterials, x => x.ReplaceWithDisplayValue)
            .WithDecorator<BatchProcessingChangeCompositionMaterialRow>(NavigationCompositionCodeDecorator)
            .WithWidthInStars(1);

        MaterialNavigationContext.ShowGridLines = false;
        MaterialNavigationContext.ShowIndicator = false;
        MaterialNavigationContext.ShowAutoFilterRow = false;
        MaterialNavigationContext.AlternateRowColor = NorrorelEnums.NorrorelColor.None;
        MaterialNavigationContext.IsMultiSelect = false;
        MaterialNavigationContext.ShowFooter = false;
        MaterialNavigationContext.ShowTotalOnFooter = false;

        // Read through a delegate, so the grid gets SelectedMaterials each time it asks rather
        // than a fixed snapshot.
        MaterialNavigationContext.DynamicItems = () => SelectedMaterials;

        // Selecting a row, or clearing it to null, rebuilds ViewPerMaterialFilter; the work is
        // synchronous, so a completed task is returned.
        MaterialNavigationContext.SelectedItemChanged = row =>
        {
            ViewPerMaterialFilter = GetViewPerMaterialFilter(row);
            return Task.CompletedTask;
        };
    }

    private void CreateRecipeNavigationGridContext()
    {
        // Read through a delegate so the grid always shows the current SelectedRecipes.
        RecipeNavigationContext = CommonGridContexts.CreateEntityNavigationGridContext<ListRecipe>(() => SelectedRecipes);

        // Selecting a recipe, or clearing it to null, rebuilds ViewPerRecipeFilter in the same
        // way.
        RecipeNavigationContext.SelectedItemChanged = recipe =>
        {
            ViewPerRecipeFilter = GetViewPerRecipeFilter(recipe);
            return Task.CompletedTask;
        };
    }

    /// <summary>
    /// Must run after CreateRecipeNavigationGridContext, because it writes to
    /// RecipeNavigationContext.
    /// </summary>
    private void PreSelectFirstRecipeInNavigation()
    {
        var recipe = SelectedRecipes.FirstOrDefault();
        // Current and selected item are set together; with no recipes both become null and the
        // filter below is empty.
        RecipeNavigationContext.CurrentItem = RecipeNavigationContext.SelectedItem = recipe;
        ViewPerRecipeFilter = GetViewPerRecipeFilter(recipe);
    }

    /// <summary>
    /// A null recipe yields an empty filter, so the detail view is left unfiltered.
    /// </summary>
    private static NorrorelFilter<BatchProcessingRecipeChangeCompositionPerRecipeRow> GetViewPerRecipeFilter(ListRecipe recipe)
    {
        return recipe == null
            ? new NorrorelFilter<BatchProcessingRecipeChangeCompositionPerRecipeRow>()
            : new NorrorelFilter<BatchProcessingRecipeChangeCompositionPerRecipeRow>(x => x.FormulaId, recipe.Id);
    }

    /// <summary>
    /// Stores the chosen view option and derives the three view flags from it, so exactly one
    /// of them is true.
    /// </summary>
    private void SetView(string viewOptionName)
    {
        ViewOptionName = viewOptionName;
        // Each flag is an exact, case-sensitive string comparison, so a name that matches no
        // option leaves all three flags false.
        ViewPerRecipe = viewOptionName == Domain.NorrorelEnums.ViewOptions.BatchProcessingRecipeChangeCompositionViewOptions.ViewPerRecipe.Name;
        ViewPerMaterial = viewOptionName == Domain.NorrorelEnums.ViewOptions.BatchProcessingRecipeChangeCompositionViewOptions.ViewPerMaterials.Name;
        ViewPerRecipeAndMaterial = viewOptionName == Domain.NorrorelEnums.ViewOptions.BatchProcessingRecipeChangeCompositionViewOptions.ViewPerRecipeAndMaterials.Name;
    }

    /// <summary>
    /// Must run after CreateMaterialNavigationGridContext, because it writes to
    /// MaterialNavigationContext.
    /// </summary>
    private void PreSelectFirstMaterialInNavigation()
    {
        var row = SelectedMaterials.FirstOrDefault();
        MaterialNavigationContext.CurrentItem = MaterialNavigationContext.SelectedItem = row;
        ViewPerMaterialFilter = GetViewPerMaterialFilter(row);
    }

    private static NorrorelFilter<BatchProcessingRecipeChangeCompositionPerMaterialRow> GetViewPerMaterialFilter(BatchProcessingChangeCompositionMaterialRow row)
    {
        if (row == null)
            return new NorrorelFilter<BatchProcessingRecipeChangeCompositionPerMaterialRow>();

        // A product-master replacement is matched by its product id under the Product type name.
        // Any other type is matched by its material id under its own type name. For example, a
        // ProductMaster row filters on ReplaceWithProductId with type Product.
        var materialId = row.ReplaceByMaterialTypeName == BestmixDomainType.ProductMaster.Name ? row.ReplaceWithProductId : row.ReplaceWithMaterialId;
        var materialTypeName = row.ReplaceByMaterialTypeName == BestmixDomainType.ProductMaster.Name ? BestmixDomainType.Product.Name : row.ReplaceByMaterialTypeName;
        var filter = new NorrorelFilter<BatchProcessingRecipeChangeCompositionPerMaterialRow>(x => x.MaterialId, materialId);
        var filter2 = new NorrorelFilter<BatchProcessingRecipeChangeCompositionPerMaterialRow>(x => x.MaterialTypeName, materialTypeName);

        // The two conditions are joined with And, so a detail row must match both id and type; the
        // same id under another type is excluded.
        return new NorrorelFilter<BatchProcessingRecipeChangeCompositionPerMaterialRow>(NorrorelBooleanOperator.And, [filter, filter2]);
    }
}
