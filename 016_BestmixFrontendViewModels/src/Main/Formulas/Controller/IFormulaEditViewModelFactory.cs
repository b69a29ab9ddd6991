/*
 * Declares a factory for the edit view models and edit dialogs of products, rations and recipes.
 * Each one is built from the matching master template plus the context it opens in, such as a
 * formula, a formula project with its edit controller, a parent formula edit controller or a tab
 * manager. Methods for formula project dialogs return only ViewModelBase, so callers see the base
 * type; the others return the concrete view model type.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Frontend.ViewModels.Main.ProductMasters;
using Bestmix.Frontend.ViewModels.Main.Products;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.Controller;

public interface IFormulaEditViewModelFactory
{
    EditLinkedProductDialogViewModel CreateEditLinkedProductDialogViewModel(
        ProductMasterTemplate template, int productId, bool isViewMode, ITabManager tabManager);

    /// <summary>
    /// The copy variant receives the already opened Ration, whereas the project variant receives
    /// the Formula to edit; neither ration dialog takes a tab manager, unlike the recipe dialogs.
    /// </summary>
    ViewModelBase CreateFormulaProjectRationEditDialogViewModelOpenedFromCopy(RationTemplate template,
        Ration openedRation, FormulaProject formulaProject, FormulaProjectEditController projectEditController);

    ViewModelBase CreateFormulaProjectRationEditDialogViewModelOpenedFromProject(RationTemplate template,
        Formula formulaToEdit, FormulaProject formulaProject, FormulaProjectEditController projectEditController);

    ViewModelBase CreateFormulaProjectRecipeEditDialogViewModelOpenedFromCopy(RecipeTemplate template,
        Formula formulaToEdit, FormulaProject formulaProject, FormulaProjectEditController projectEditController,
        ITabManager tabManager);

    ViewModelBase CreateFormulaProjectRecipeEditDialogViewModelOpenedFromProject(RecipeTemplate template, Formula formulaToEdit,
        FormulaProject formulaProject, FormulaProjectEditController projectEditController, ITabManager tabManager);

    IncludedProductEditDialogViewModel CreateIncludedProductEditDialogViewModel(
        FormulaEditController parentController, ProductMasterTemplate productMasterTemplate, Formula formula,
        NorrorelTypedId materialTypedId, ITabManager tabManager);

    /// <summary>
    /// Only this included recipe variant takes a nullable ingredient price list id; the variant
    /// opened from sub-recipe management has none.
    /// </summary>
    IncludedRecipeEditDialogViewModel CreateIncludedRecipeEditDialogViewModelOpenedFromFormula(
        FormulaEditController parentController, RecipeTemplate recipeTemplate, Formula formula,
        NorrorelTypedId materialTypedId, int? ingredientPricelistId, ITabManager tabManager);

    IncludedRecipeEditDialogViewModel CreateIncludedRecipeEditDialogViewModelOpenedFromManageSubRecipe(
        FormulaEditController parentController, RecipeTemplate recipeTemplate, Formula formula,
        NorrorelTypedId materialTypedId, ITabManager tabManager);

    /// <summary>
    /// Editors opened from an overview need only a template and a tab manager.
    /// </summary>
    ProductEditViewModel CreateProductEditViewModelOpenedFromOverview(ProductMasterTemplate template,
        ITabManager tabManager);

    RationEditViewModel CreateRationEditViewModelOpenedFromOverview(RationTemplate template, ITabManager tabManager);

    RecipeEditViewModel CreateRecipeEditViewModelOpenedFromOverview(RecipeTemplate template, ITabManager tabManager);
}
