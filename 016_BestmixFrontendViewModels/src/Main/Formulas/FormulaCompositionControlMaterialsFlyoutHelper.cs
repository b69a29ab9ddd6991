/*
 * Builds searchable selection flyouts for adding ingredients, recipes, active products or products
 * to a formula's composition, or returns null when that flyout is not offered. Each method first
 * rejects some FormulaOpenedFrom contexts (the two product flyouts also reject a missing
 * UseProducts feature). It then checks a function permission chosen by whether the current formula
 * is a Ration. Finally it builds the flyout with a loader delegate, filters and callbacks taken
 * from the wrapped composition control view model, and subscribes the caller's selection handler.
 */
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Bestmix.Domain.DomainTypes;
using System;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

/// <summary>
/// Helper class for components that need to select materials with a search flyout.
/// </summary>
public class FormulaCompositionControlMaterialsFlyoutHelper
{
    /// <summary>
    /// Only source of state: Formula and Permissions are read through it on each call, so every
    /// flyout reflects the formula current at creation time, not at construction.
    /// </summary>
    private IFormulaCompositionControlViewModel _compositionControlViewModel;

    public FormulaCompositionControlMaterialsFlyoutHelper(IFormulaCompositionControlViewModel compositionControlViewModel)
    {
        _compositionControlViewModel = compositionControlViewModel;
    }

    /// <summary>
    /// It returns null if the user has no cogrant.
    /// </summary>
    public async Task<ISelectModelsFromSearchableFlyoutViewModel> CreateSearchableIngredientsFlyoutViewModel(FormulaOpenedFrom formulaOpenedFrom, bool filterOutEnzymes, EventHandler<EntitiesSelectedEventArgs> entitiesSelectedHandler)
    {
        //NOTE: crashes if we open the ingredients fylyout when we are in submerge recipe flow
        if (formulaOpenedFrom.IsAnyOf(FormulaOpenedFrom.UsageInProject, FormulaOpenedFrom.Product, FormulaOpenedFrom.CreateSubRecipe, FormulaOpenedFrom.MergeSubRecipe))
            return null;

        // A Ration gets the ration-edit permission; any other formula type falls back to the
        // recipe-edit permission.
        NorrorelFunctionPermission ingredientPermission = _compositionControlViewModel.Formula is Ration ? BestmixFunctionPermission.RationEdit_Tab_AddIngredient : BestmixFunctionPermission.RecipeEdit_Tab_AddIngredient;

        // A null result here and in the sibling methods means "no flyout", so callers must check
        // for null before showing or using the result.
        if (!_compositionControlViewModel.Permissions.HasFunctionPermission(ingredientPermission, false))
            return null;

        // The same clear method is passed below as the refresh hook, so the first build and later
        // refreshes both start from an empty availability cache.
        _compositionControlViewModel.ClearIngredientsAvailableForSiteCache();
        // The loader is a lambda, so wrappers are fetched whenever the flyout asks for them rather
        // than now.
        var ingredients = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<FormulaListIngredientWrapper>(async () => await _compositionControlViewModel.GetFormulaListIngredientWrapper(), null, null, false, true);
        // The filter is awaited and computed once from the current formula; a later change of
        // formula is not reflected unless a new flyout is created.
        ingredients.Filter = await _compositionControlViewModel.FilterIngredients(_compositionControlViewModel.Formula, true, filterOutEnzymes);
        // The status callback is stored as a method group and runs against the view model's state
        // at the moment the flyout invokes it.
        ingredients.ListViewInvalidator = _compositionControlViewModel.DetermineIngredientStatus;
        ingredients.RefreshListViewInvalidatorCache = _compositionControlViewModel.ClearIngredientsAvailableForSiteCache;
        // The caller's handler stays subscribed for the flyout's lifetime; this helper does not
        // detach it.
        ingredients.EntitiesSelected += entitiesSelectedHandler;
        return ingredients;
    }

    /// <summary>
    /// It returns null if the user has no cogrant.
    /// </summary>
    public ISelectModelsFromSearchableFlyoutViewModel CreateSearchableRecipesFlyoutViewModel(FormulaOpenedFrom formulaOpenedFrom, EventHandler<EntitiesSelectedEventArgs> entitiesSelectedHandler)
    {
        // Unlike the ingredients flyout, this also rejects CreateProduct and both Multiblend
        // contexts.
        if (formulaOpenedFrom.IsAnyOf(FormulaOpenedFrom.UsageInProject,
                                      FormulaOpenedFrom.CreateProduct,
                                      FormulaOpenedFrom.Product,
                                      FormulaOpenedFrom.CreateSubRecipe,
                                      FormulaOpenedFrom.MergeSubRecipe,
                                      FormulaOpenedFrom.Multiblend_MainRecipe,
                                      FormulaOpenedFrom.Multiblend_SubRecipe))
            return null;
        
        // Same Ration-versus-other split as for ingredients, using the add-recipe permissions.
        NorrorelFunctionPermission recipePermission = _compositionControlViewModel.Formula is Ration ? BestmixFunctionPermission.RationEdit_Tab_AddRecipe : BestmixFunctionPermission.RecipeEdit_Tab_AddRecipe;
        if (!_compositionControlViewModel.Permissions.HasFunctionPermission(recipePermission, false))
            return null;

        // The loader is deferred as for ingredients; the fourth builder argument is true here,
        // where the ingredients flyout passes false.
        ISelectModelsFromSearchableFlyoutViewModel recipes = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<FormulaListRecipeWrapper>(async () => await _compositionControlViewModel.GetFormulaListRecipeWrappers(), null, null, true, true);
        recipes.ListViewInvalidator = _compositionControlViewModel.DetermineRecipeStatus;
        // Unlike FilterIngredients, FilterRecipes is synchronous, so this method needs no await
        // and returns directly.
        recipes.Filter = _compositionControlViewModel.FilterRecipes(_compositionControlViewModel.Formula);
        // FlyoutFilter is set separately from Filter; it keeps only wrappers whose ActiveVersion
        // equals true.
        recipes.FlyoutFilter = new NorrorelFilter<FormulaListRecipeWrapper>(x => x.ActiveVersion, NorrorelFilterOperator.EqualTo, true);
        recipes.EntitiesSelected += entitiesSelectedHandler;
        return recipes;
    }

    /// <summary>
    /// It returns null if the user has no cogrant.
    /// </summary>
    public ISelectModelsFromSearchableFlyoutViewModel CreateSearchableProductMastersFlyoutViewModel(FormulaOpenedFrom formulaOpenedFrom, EventHandler<EntitiesSelectedEventArgs> entitiesSelectedHandler)
    {
        // Both conditions are evaluated before the permission check; failing either one returns
        // null immediately.
        if (!_compositionControlViewModel.Permissions.HasFeature(Bestmix.Domain.NorrorelEnums.BestmixFeature.UseProducts,false)
            || formulaOpenedFrom.IsAnyOf(FormulaOpenedFrom.UsageInProject,
                                    FormulaOpenedFrom.CreateProduct,
                                    FormulaOpenedFrom.Product,
                                    FormulaOpenedFrom.CreateSubRecipe,
                                    FormulaOpenedFrom.MergeSubRecipe,
                                    FormulaOpenedFrom.Multiblend_MainRecipe,
                                    FormulaOpenedFrom.Multiblend_SubRecipe))

            return null;

        // The Ration check picks the add-active-product permission for rations and the recipe
        // variant otherwise.
        NorrorelFunctionPermission productMasterPermission = _compositionControlViewModel.Formula is Ration ? BestmixFunctionPermission.RationEdit_Tab_AddActiveProduct : BestmixFunctionPermission.RecipeEdit_Tab_AddActiveProduct;

        if (!_compositionControlViewModel.Permissions.HasFunctionPermission(productMasterPermission, false))
            return null;

        // Image and translate token come from ActiveProduct, giving this flyout its own icon and
        // caption; the last builder argument is false here, where the ingredient and recipe
        // flyouts pass true.
        ISelectModelsFromSearchableFlyoutViewModel productMasters = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<FormulaListProductMasterWrapper>(async () => await _compositionControlViewModel.GetFormulaListProductMasterWrappers(), BestmixDomainType.ActiveProduct.Image, BestmixDomainType.ActiveProduct.TranslateToken, true, false);
        // No ListViewInvalidator or FlyoutFilter is set, so entries get only this filter.
        productMasters.Filter = _compositionControlViewModel.FilterProductMasters(_compositionControlViewModel.Formula);
        productMasters.EntitiesSelected += entitiesSelectedHandler;
        return productMasters;
    }

    /// <summary>
    /// It returns null if the user has no cogrant.
    /// </summary>
    public ISelectModelsFromSearchableFlyoutViewModel CreateSearchableProductFlyoutViewModel(FormulaOpenedFrom formulaOpenedFrom, EventHandler<EntitiesSelectedEventArgs> entitiesSelectedHandler)
    {
        // Allows both Multiblend contexts, which the active-product and recipe flyouts reject.
        if (!_compositionControlViewModel.Permissions.HasFeature(Bestmix.Domain.NorrorelEnums.BestmixFeature.UseProducts, false)
            || formulaOpenedFrom.IsAnyOf(FormulaOpenedFrom.UsageInProject,
                                    FormulaOpenedFrom.CreateProduct,
                                    FormulaOpenedFrom.Product,
                                    FormulaOpenedFrom.CreateSubRecipe,
                                    FormulaOpenedFrom.MergeSubRecipe))

            return null;

        NorrorelFunctionPermission productPermission = _compositionControlViewModel.Formula is Ration ? BestmixFunctionPermission.RationEdit_Tab_AddProduct : BestmixFunctionPermission.RecipeEdit_Tab_AddProduct;

        if (!_compositionControlViewModel.Permissions.HasFunctionPermission(productPermission, false))
            return null;

        // Uses the same wrapper type and loader as the active-product flyout; only the Product
        // image and translate token differ.
        ISelectModelsFromSearchableFlyoutViewModel products = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<FormulaListProductMasterWrapper>(async () => await _compositionControlViewModel.GetFormulaListProductMasterWrappers(), BestmixDomainType.Product.Image, BestmixDomainType.Product.TranslateToken, true, false);
        // Filtered by FilterProductMasters for the current formula, just as in the active-product
        // flyout.
        products.Filter = _compositionControlViewModel.FilterProductMasters(_compositionControlViewModel.Formula);
        products.EntitiesSelected += entitiesSelectedHandler;
        return products;
    }
}
