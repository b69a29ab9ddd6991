/*
 * Composition control for one formula. It builds NorrorelFilters over ingredient, product master
 * and recipe list wrappers; the ingredient filter is async and takes an image-based availability
 * flag and an enzyme-exclusion flag that defaults to false. Matching async getters return the
 * wrapper lists, and one method clears the per-site ingredient availability cache. Two status
 * functions map an untyped argument to an untyped result, and Permissions exposes a PermissionSet.
 */
using Bestmix.Domain.DomainObjects.Formulas;
using Norrorel.Framework.DynamicQueries;
using Bestmix.Domain.DomainObjects;
using Bestmix.Frontend.ViewModels.Main.Formulas;
using Norrorel.Framework.Security;

namespace Bestmix.Frontend.ViewModels.Interfaces.Formulas;

public interface IFormulaCompositionControlViewModel
{
    Formula Formula { get; }

    Task<NorrorelFilter<FormulaListIngredientWrapper>> FilterIngredients(Formula formula, bool allowFilteringAvailabilityByImage, bool filterOutEnzymes = false);

    NorrorelFilter<FormulaListProductMasterWrapper> FilterProductMasters(Formula formula);

    NorrorelFilter<FormulaListRecipeWrapper> FilterRecipes(Formula formula);

    Task<List<FormulaListIngredientWrapper>> GetFormulaListIngredientWrapper();

    Task<List<FormulaListProductMasterWrapper>> GetFormulaListProductMasterWrappers();

    Task<List<FormulaListRecipeWrapper>> GetFormulaListRecipeWrappers();

    void ClearIngredientsAvailableForSiteCache();

    object DetermineIngredientStatus(object arg);

    object DetermineRecipeStatus(object arg);

    PermissionSet Permissions { get; }
}
