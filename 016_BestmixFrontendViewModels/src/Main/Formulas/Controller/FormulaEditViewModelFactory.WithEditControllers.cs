/*
 * Builds the edit view models for recipes, rations and products, and wires each one to a new
 * FormulaEditController whose setup depends on where the editor is opened. Editors opened from an
 * overview, and linked product dialogs, get their own lock strategy over a fresh EntityLockHelper.
 * Only the recipe overview editors also get a new push/pull cache helper, built from the view
 * model's shared business services. Editors opened from a formula project reuse the project
 * controller's lock strategy and cache helper. Included recipe or product dialogs reuse the parent
 * controller's lock strategy, cache helper and view mode. The view model is always created first
 * because the controller is built around it, and wherever view mode is set it is written to both
 * the controller and the view model.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business.Helpers.Formulas.PushPull;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Dtos.Copy;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.FormulaProjects;
using Bestmix.Frontend.ViewModels.Main.Products;
using Bestmix.Frontend.ViewModels.Main.ProductMasters;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.Controller;

/// <summary>
/// Holds no state, so each call returns a fully independent view model and controller pair.
/// </summary>
public class FormulaEditViewModelFactory : IFormulaEditViewModelFactory
{
    public RecipeEditViewModel CreateRecipeEditViewModelOpenedFromOverview(RecipeTemplate template, ITabManager tabManager)
    {
        // TabManager is set in the initializer, so it is already in place when the controller is
        // built and assigned on the next lines.
        var recipeEditViewModel = new RecipeEditViewModel(FormulaOpenedFrom.Overview) { TabManager = tabManager };
        // The cache helper is built from the view model's SharedBusinessServices, so it can only
        // be created after the view model exists.
        var formulaPushPullFrameworkCacheHelper = new FormulaPushPullFrameworkCacheHelper(recipeEditViewModel.SharedBusinessServices);
        recipeEditViewModel.Controller = CreateMainFormulaEditController(recipeEditViewModel, template, BestmixUserSettingCategory.Recipe, formulaPushPullFrameworkCacheHelper);
        return recipeEditViewModel;
    }

    public RecipeEditViewModel CreateRecipeEditViewModelOpenedFromCopyWizard(RecipeTemplate template, ITabManager tabManager, CopyAndOpenArg copyAndOpenArg)
    {
        var recipeEditViewModel = new RecipeEditViewModel(FormulaOpenedFrom.CopyWizardWithoutSaving) { TabManager = tabManager };
        var formulaPushPullFrameworkCacheHelper = new FormulaPushPullFrameworkCacheHelper(recipeEditViewModel.SharedBusinessServices);
        recipeEditViewModel.Controller = CreateMainFormulaEditController(recipeEditViewModel, template, BestmixUserSettingCategory.Recipe, formulaPushPullFrameworkCacheHelper);
        // CopyAndOpenArg lives on the controller, so it can only be set after the controller has
        // been assigned.
        recipeEditViewModel.Controller.CopyAndOpenArg = copyAndOpenArg;
        return recipeEditViewModel;
    }

    public RationEditViewModel CreateRationEditViewModelOpenedFromOverview(RationTemplate template, ITabManager tabManager)
    {
        var rationEditViewModel = new RationEditViewModel(FormulaOpenedFrom.Overview) { TabManager = tabManager };
        // No cache helper is passed, so this ration controller's
        // FormulaPushPullFrameworkCacheHelper stays null.
        rationEditViewModel.Controller = CreateMainFormulaEditController(rationEditViewModel, template, BestmixUserSettingCategory.Ration);
        return rationEditViewModel;
    }

    public ProductEditViewModel CreateProductEditViewModelOpenedFromOverview(ProductMasterTemplate template, ITabManager tabManager)
    {
        // The tab manager is handed to the constructor and is also assigned to the TabManager
        // property.
        var productEditViewModel = new ProductEditViewModel(FormulaOpenedFrom.Overview, tabManager) { TabManager = tabManager };
        productEditViewModel.Controller = CreateMainFormulaEditController(productEditViewModel, template, BestmixUserSettingCategory.Product);
        return productEditViewModel;
    }

    internal RationEditViewModel CreateRationViewModeViewModelOpenedFromOverview(RationTemplate template, ITabManager tabManager)
    {
        // Reuses the overview factory, then switches both the controller and the view model into
        // view mode so the two flags agree.
        var rationEditViewModel = CreateRationEditViewModelOpenedFromOverview(template, tabManager);
        rationEditViewModel.Controller.IsViewMode = rationEditViewModel.IsViewMode = true;
        return rationEditViewModel;
    }

    internal RecipeEditViewModel CreateRecipeViewModeViewModelOpenedFromOverview(RecipeTemplate template, ITabManager tabManager)
    {
        // Same pattern as the ration variant: the editor is built normally, then both view mode
        // flags are set to true.
        var recipeEditViewModel = CreateRecipeEditViewModelOpenedFromOverview(template, tabManager);
        recipeEditViewModel.Controller.IsViewMode = recipeEditViewModel.IsViewMode = true;
        return recipeEditViewModel;
    }

    public ViewModelBase CreateFormulaProjectRecipeEditDialogViewModelOpenedFromProject(RecipeTemplate template, Formula formulaToEdit, FormulaProject formulaProject, FormulaProjectEditController projectEditController, ITabManager tabManager)
    {
        // The formula to edit and its project go to the view model, and the origin is marked
        // Project.
        var vm = new FormulaProjectRecipeEditDialogViewModel(formulaToEdit, FormulaOpenedFrom.Project, formulaProject);
        // The controller shares the project controller's lock strategy and cache helper.
        vm.Controller = CreateFormulaOpenedFromProjectController(vm, template, BestmixUserSettingCategory.Recipe, projectEditController);
        // View mode is copied from the project controller, so a project in view mode opens its
        // recipes in view mode.
        vm.Controller.IsViewMode = vm.IsViewMode = projectEditController.IsViewMode;
        vm.TabManager = tabManager;
        return vm;
    }

    public ViewModelBase CreateFormulaProjectRecipeEditDialogViewModelOpenedFromCopy(RecipeTemplate template, Formula formulaToEdit, FormulaProject formulaProject, FormulaProjectEditController projectEditController, ITabManager tabManager)
    {
        // The wiring matches the project variant; only the FormulaOpenedFrom.Copy origin differs.
        var vm = new FormulaProjectRecipeEditDialogViewModel(formulaToEdit, FormulaOpenedFrom.Copy, formulaProject);
        vm.Controller = CreateFormulaOpenedFromProjectController(vm, template, BestmixUserSettingCategory.Recipe, projectEditController);
        vm.Controller.IsViewMode = vm.IsViewMode = projectEditController.IsViewMode;
        vm.TabManager = tabManager;
        return vm;
    }

    public ViewModelBase CreateFormulaProjectRationEditDialogViewModelOpenedFromProject(RationTemplate template, Formula formulaToEdit, FormulaProject formulaProject, FormulaProjectEditController projectEditController)
    {
        // The ration dialog from a project opens with FormulaOpenedFrom.Project, as the recipe
        // variant does. No TabManager is assigned to the ration dialogs.
        var vm = new FormulaProjectRationEditDialogViewModel(formulaToEdit, FormulaOpenedFrom.Project, formulaProject);
        vm.Controller = CreateFormulaOpenedFromProjectController(vm, template, BestmixUserSettingCategory.Ration, projectEditController);
        vm.Controller.IsViewMode = vm.IsViewMode = projectEditController.IsViewMode;
        return vm;
    }

    /// <summary>
    /// This overload also passes onAfterEquationExecuted to the view model constructor; the rest of
    /// the wiring matches the overload above.
    /// </summary>
    public ViewModelBase CreateFormulaProjectRationEditDialogViewModelOpenedFromProject(RationTemplate template, Formula formulaToEdit, FormulaProject formulaProject, FormulaProjectEditController projectEditController, Func<Task>? onAfterEquationExecuted = null)
    {
        var vm = new FormulaProjectRationEditDialogViewModel(formulaToEdit, FormulaOpenedFrom.Project, formulaProject, onAfterEquationExecuted);
        vm.Controller = CreateFormulaOpenedFromProjectController(vm, template, BestmixUserSettingCategory.Ration, projectEditController);
        vm.Controller.IsViewMode = vm.IsViewMode = projectEditController.IsViewMode;
        return vm;
    }

    public ViewModelBase CreateFormulaProjectRationEditDialogViewModelOpenedFromCopy(RationTemplate template, Ration openedRation, FormulaProject formulaProject, FormulaProjectEditController projectEditController)
    {
        // When copying, the ration being copied is passed as the formula to edit, and the origin
        // is marked Copy.
        var vm = new FormulaProjectRationEditDialogViewModel(openedRation, FormulaOpenedFrom.Copy, formulaProject);
        vm.Controller = CreateFormulaOpenedFromProjectController(vm, template, BestmixUserSettingCategory.Ration, projectEditController);
        vm.Controller.IsViewMode = vm.IsViewMode = projectEditController.IsViewMode;
        return vm;
    }

    public EditLinkedProductDialogViewModel CreateEditLinkedProductDialogViewModel(ProductMasterTemplate template, int productId, bool isViewMode, ITabManager tabManager)
    {
        // The view model receives the product id and tab manager in its constructor, and the
        // controller gets its own lock strategy as on the overview path.
        var vm = new EditLinkedProductDialogViewModel(productId, FormulaOpenedFrom.Overview, tabManager);
        vm.Controller = CreateMainFormulaEditController(vm, template, BestmixUserSettingCategory.Product);
        // View mode comes from the caller's flag, not from a parent controller.
        vm.Controller.IsViewMode = vm.IsViewMode = isViewMode;
        return vm;
    }

    public IncludedRecipeEditDialogViewModel CreateIncludedRecipeEditDialogViewModelOpenedFromFormula(FormulaEditController parentController, RecipeTemplate recipeTemplate, Formula formula, NorrorelTypedId materialTypedId, int? ingredientPricelistId, ITabManager tabManager)
    {
        // The ingredient pricelist id is passed through, and the origin Formula marks the dialog
        // as opened from a parent formula.
        var viewModel = new IncludedRecipeEditDialogViewModel(formula, materialTypedId, ingredientPricelistId, FormulaOpenedFrom.Formula);
        // The child controller takes its lock strategy, cache helper and view mode from
        // parentController.
        viewModel.Controller = CreateIncludedFormulaController(viewModel, recipeTemplate, BestmixUserSettingCategory.Recipe, parentController);
        viewModel.Controller.IsViewMode = viewModel.IsViewMode = parentController.IsViewMode;
        viewModel.TabManager = tabManager;
        return viewModel;
    }

    public IncludedRecipeEditDialogViewModel CreateIncludedRecipeEditDialogViewModelOpenedFromManageSubRecipe(FormulaEditController parentController, RecipeTemplate recipeTemplate, Formula formula, NorrorelTypedId materialTypedId, ITabManager tabManager)
    {
        // When opened from sub-recipe management, no ingredient pricelist id is given.
        var viewModel = new IncludedRecipeEditDialogViewModel(formula, materialTypedId, null, FormulaOpenedFrom.ManageSubRecipe);
        viewModel.Controller = CreateIncludedFormulaController(viewModel, recipeTemplate, BestmixUserSettingCategory.Recipe, parentController);
        viewModel.Controller.IsViewMode = viewModel.IsViewMode = parentController.IsViewMode;
        viewModel.TabManager = tabManager;
        return viewModel;
    }

    public IncludedProductEditDialogViewModel CreateIncludedProductEditDialogViewModel(FormulaEditController parentController, ProductMasterTemplate productMasterTemplate, Formula formula, NorrorelTypedId materialTypedId, ITabManager tabManager)
    {
        // Here the tab manager goes into the constructor; this method does not assign the
        // TabManager property afterwards.
        var viewModel = new IncludedProductEditDialogViewModel(formula, materialTypedId, FormulaOpenedFrom.Formula, tabManager);
        viewModel.Controller = CreateIncludedFormulaController(viewModel, productMasterTemplate, BestmixUserSettingCategory.Product, parentController);
        viewModel.Controller.IsViewMode = viewModel.IsViewMode = parentController.IsViewMode;
        return viewModel;
    }

    private static FormulaEditController CreateMainFormulaEditController(IFormulaEditViewModel viewModel, IFormulaRelatedTemplate formulaRelatedTemplate, NorrorelUserSettingCategory userSettingCategory, FormulaPushPullFrameworkCacheHelper? formulaPushPullFrameworkCacheHelper = null)
    {
        // The view model is cast to ViewModelBase and, below, to IHasEntity. A view model that
        // implements IFormulaEditViewModel but not those types fails here with an
        // InvalidCastException.
        var viewModelBase = (ViewModelBase)viewModel;
        var getIngredientOverlayDescriptionsForCustomerHelper = new GetIngredientOverlayDescriptionsForCustomerHelper(viewModelBase);
        // Each main controller gets its own EntityLockHelper, wrapped in a lock strategy bound to
        // the view model's entity.
        EntityLockHelper entityLockHelper = new EntityLockHelper();
        var formulaEditLockStrategy = new FormulaEditLockStrategy(entityLockHelper, (IHasEntity)viewModel);
        // When the cache helper argument is omitted it stays null, which is what happens on the
        // ration, product and linked-product paths.
        return new FormulaEditController(viewModel, formulaRelatedTemplate, userSettingCategory, viewModelBase, getIngredientOverlayDescriptionsForCustomerHelper) { FormulaEditLockStrategy = formulaEditLockStrategy, FormulaPushPullFrameworkCacheHelper = formulaPushPullFrameworkCacheHelper };
    }

    private static FormulaEditController CreateIncludedFormulaController(IFormulaEditViewModel viewModel, IFormulaRelatedTemplate formulaRelatedTemplate, NorrorelUserSettingCategory userSettingCategory, FormulaEditController parentController)
    {
        var viewModelBase = (ViewModelBase)viewModel;
        var getIngredientOverlayDescriptionsForCustomerHelper = new GetIngredientOverlayDescriptionsForCustomerHelper(viewModelBase);
        // The child holds ParentController and uses the same lock strategy and cache helper
        // objects as its parent, so the parent and included editors share that state.
        return new FormulaEditController(viewModel, formulaRelatedTemplate, userSettingCategory, viewModelBase, getIngredientOverlayDescriptionsForCustomerHelper) { ParentController = parentController, FormulaEditLockStrategy = parentController.FormulaEditLockStrategy, IsViewMode = parentController.IsViewMode, FormulaPushPullFrameworkCacheHelper = parentController.FormulaPushPullFrameworkCacheHelper };
    }

    /// <summary>
    /// This builder takes an IFormulaTemplate rather than the broader IFormulaRelatedTemplate. It
    /// copies the project's lock strategy and cache helper, and leaves view mode for the caller to
    /// set.
    /// </summary>
    private FormulaEditController CreateFormulaOpenedFromProjectController(IFormulaEditViewModel viewModel, IFormulaTemplate template, NorrorelUserSettingCategory userSettingCategory, FormulaProjectEditController projectEditController)
    {
        var viewModelBase = (ViewModelBase)viewModel;
        var getIngredientOverlayDescriptionsForCustomerHelper = new GetIngredientOverlayDescriptionsForCustomerHelper(viewModelBase);

        return new FormulaEditController(viewModel, template, userSettingCategory, viewModelBase, getIngredientOverlayDescriptionsForCustomerHelper) { FormulaEditLockStrategy = projectEditController.FormulaEditLockStrategy, FormulaPushPullFrameworkCacheHelper = projectEditController.FormulaPushPullFrameworkCacheHelper };
    }
}
