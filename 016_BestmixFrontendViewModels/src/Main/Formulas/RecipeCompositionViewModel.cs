/*
 * Recipe variant of the generic formula composition view model. It supplies the recipe-specific
 * permission checks that the base class consults, and it can also hold an optional multiblend
 * helper used for cost display. Each HasFunction override asks the current Permissions for a
 * single permission, so the result follows the user's permissions at the moment of reading. The
 * view is borrowed from the generic composition view model through UseViewFrom.
 */
using Norrorel.Framework.Frontend.Attributes;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

[UseViewFrom(typeof(FormulaCompositionViewModel<>))]
public sealed class RecipeCompositionViewModel : FormulaCompositionViewModel<Recipe>
{
    /// <summary>
    /// Null unless the second constructor was used; CalculateVisualStdCostPerUnit depends on it
    /// being set.
    /// </summary>
    private readonly RecipeMultiblendViewModelHelper? _multiblendViewModelHelper;

    /// <summary>
    /// Leaves the multiblend helper null, so the cost-per-unit calculation yields null; swingHelper
    /// may be omitted and is then passed on to the base as null.
    /// </summary>
    public RecipeCompositionViewModel(
        IFormulaCompositionController controller, 
        ISharedFormula sharedFormula,
        FormulaOpenedFrom formulaOpenedFrom,
        RecipeSwingHelper swingHelper = null)
        : base(controller, sharedFormula, formulaOpenedFrom, swingHelper)
    {
    }

    /// <summary>
    /// Used when a multiblend helper and a nutrient selection table override are available; the
    /// override, which may be null, is forwarded to the base unchanged.
    /// </summary>
    public RecipeCompositionViewModel(
        IFormulaCompositionController controller, 
        ISharedFormula sharedFormula, 
        FormulaOpenedFrom formulaOpenedFrom,
        RecipeSwingHelper swingHelper, 
        RecipeMultiblendViewModelHelper multiblendViewModelHelper,
        int? nutrientSelectionTableIdOverride)
        : base(controller, sharedFormula, formulaOpenedFrom, swingHelper, nutrientSelectionTableIdOverride)
    {
        _multiblendViewModelHelper = multiblendViewModelHelper;
    }
    
    /// <summary>
    /// Every permission property here is expression-bodied, so it is rechecked on each access
    /// instead of being fixed at construction.
    /// </summary>
    protected override bool HasFunctionMakeAllAvailable => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_MakeAllAvailable);

    protected override bool HasFunctionMakeMaterialAvailable => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_MakeMaterialAvailable);
    
    protected override bool HasFunctionMakeMaterialUnAvailable => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_MakeMaterialUnAvailable);
    
    protected override bool HasFunctionNutrientControl => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_NutrientControl);
    
    protected override bool HasFunctionEnzymeEvaluation => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_EnzymeEvaluation);
    
    protected override bool HasFunctionCreateNewRecipe => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_CreateRecipe);
    
    protected override bool HasFunctionCreateCustomerSpecificSubRecipe => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_CreateCustomerSpecificSubRecipe);
    
    protected override bool HasFunctionUpdateRecipe => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_UpdateRecipe);
    
    protected override bool HasFunctionMergeToNewSubRecipe => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_MergeToNewSubRecipe);
    
    protected override bool HasFunctionMergeToCustomerSpecificSubRecipe => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_MergeToCustomerSpecificSubRecipe);
    
    protected override bool HasFunctionMergeToExistingSubRecipe => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_MergeToExistingSubRecipe);
    
    protected override bool HasFunctionEditMaterial => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_EditMaterial);
    
    protected override bool HasFunctionEditIngredientOverlay => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_EditIngredientOverlay);
    
    protected override bool HasFunctionReplaceByIngredient => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ReplaceByIngredient);

    protected override bool HasFunctionReplaceByRecipe => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ReplaceByRecipe);
    
    protected override bool HasFunctionCopyAndAddSubRecipe => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_CopyAndAddSubRecipe);

    protected override bool HasFunctionCopyAndReplaceSubRecipe => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_CopyAndReplaceSubRecipe);
    
    protected override bool HasFunctionRemoveMaterial => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_RemoveMaterial);
    
    protected override bool HasFunctionManageLowerAndUpperLimits => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ManageLowerAndUpperLimits);
    
    protected override bool HasFunctionShowPrices => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ShowPrices);
    
    protected override bool HasFunctionManageNutrientTargets => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ManageNutrientTargets);
    
    protected override bool HasFunctionAddMaterialsProportionally => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_AddMaterialsProportionally);
    
    protected override bool HasFunctionRemoveMaterialsProportionally => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_RemoveMaterialsProportionally);
    
    /// <summary>
    /// Unlike the properties around it, this one checks the Option_RootOptimization permission, not
    /// a RecipeFunction permission.
    /// </summary>
    protected override bool HasFunctionOptionRootOptimization => Permissions.HasFunctionPermission(BestmixFunctionPermission.Option_RootOptimization);
    
    /// <summary>
    /// Root min/max management is a separate recipe permission from the root optimization option
    /// above, and the two are checked independently.
    /// </summary>
    protected override bool HasFunctionManageRootMinMax => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ManageRootMinMax);
    
    public override Task<double?> CalculateVisualStdCostPerUnit(double visualCostPerUnit, int mainRecipeId)
    {
        // With a helper, the call is delegated with the same arguments. Without one, the
        // null-coalescing gives a completed task holding null; for example, visualCostPerUnit 12.5
        // returns null after the first constructor.
        return _multiblendViewModelHelper?.CalculateVisualStdCostPerUnit(visualCostPerUnit, mainRecipeId) 
               ?? Task.FromResult<double?>(null);
    }
}
