/*
 * Specialises the generic formula composition view model for rations and reuses its view through
 * UseViewFrom. The only logic here maps each function flag of the base class to the matching
 * ration function permission. Each flag is an expression-bodied property, so the permission is
 * checked again on every read. Four flags are fixed to false, so no permission can switch those
 * functions on for rations.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Grid;
using System.Windows;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

/// <summary>
/// Represents the view model responsible for managing the composition of a ration,
/// with the ration-specific function permissions.
/// </summary>
[UseViewFrom(typeof(FormulaCompositionViewModel<>))]
public sealed class RationCompositionViewModel : FormulaCompositionViewModel<Ration>
{
    /// <summary>
    /// Initializes a new instance of the RationCompositionViewModel class with the
    /// specified controller, shared formula, and formula opening context.
    /// </summary>
    /// <param name="controller">The controller that manages ration composition operations.</param>
    /// <param name="sharedFormula">The shared formula used for ration calculations.</param>
    /// <param name="formulaOpenedFrom">Specifies the context from which the formula was opened.</param>
    public RationCompositionViewModel(
        IFormulaCompositionController controller,
        ISharedFormula sharedFormula,
        FormulaOpenedFrom formulaOpenedFrom) : base(controller, sharedFormula, formulaOpenedFrom)
    {
    }

    #region Function permissions

    /// <summary>
    /// Each flag in this group uses its own ration permission. Having one of them, for example
    /// MakeAllAvailable, does not imply having MakeMaterialAvailable or MakeMaterialUnAvailable.
    /// </summary>
    protected override bool HasFunctionMakeAllAvailable =>
        Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_MakeAllAvailable);

    protected override bool HasFunctionMakeMaterialAvailable =>
        Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_MakeMaterialAvailable);

    protected override bool HasFunctionMakeMaterialUnAvailable =>
        Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_MakeMaterialUnAvailable);

    protected override bool HasFunctionNutrientControl =>
        Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_NutrientControl);

    protected override bool HasFunctionEnzymeEvaluation =>
        Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_EnzymeEvaluation);

    /// <summary>
    /// Creating a new recipe and creating a customer-specific sub-recipe are checked against
    /// separate permissions.
    /// </summary>
    protected override bool HasFunctionCreateNewRecipe =>
        Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_CreateRecipe);
    protected override bool HasFunctionCreateCustomerSpecificSubRecipe =>
        Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_CreateCustomerSpecificSubRecipe);

    protected override bool HasFunctionUpdateRecipe =>
        Permissions.HasFunctionPermission(
            BestmixFunctionPermission.RationFunction_UpdateRecipe);

    /// <summary>
    /// The three merge targets (new, customer-specific and existing sub-recipe) each need their own
    /// permission.
    /// </summary>
    protected override bool HasFunctionMergeToNewSubRecipe =>
        Permissions.HasFunctionPermission(
            BestmixFunctionPermission.RationFunction_MergeToNewSubRecipe);

    protected override bool HasFunctionMergeToCustomerSpecificSubRecipe =>
        Permissions.HasFunctionPermission(
            BestmixFunctionPermission.RationFunction_MergeToCustomerSpecificSubRecipe);

    protected override bool HasFunctionMergeToExistingSubRecipe =>
        Permissions.HasFunctionPermission(
            BestmixFunctionPermission.RationFunction_MergeToExistingSubRecipe);

    /// <summary>
    /// Editing the material and editing the ingredient overlay are separate permissions.
    /// </summary>
    protected override bool HasFunctionEditMaterial =>
        Permissions.HasFunctionPermission(
            BestmixFunctionPermission.RationFunction_EditMaterial);

    protected override bool HasFunctionEditIngredientOverlay =>
        Permissions.HasFunctionPermission(
            BestmixFunctionPermission.RationFunction_EditIngredientOverlay);

    /// <summary>
    /// Replacing by ingredient and replacing by recipe are checked independently.
    /// </summary>
    protected override bool HasFunctionReplaceByIngredient =>
        Permissions.HasFunctionPermission(
            BestmixFunctionPermission.RationFunction_ReplaceByIngredient);

    protected override bool HasFunctionReplaceByRecipe =>
        Permissions.HasFunctionPermission(
            BestmixFunctionPermission.RationFunction_ReplaceByRecipe);

    /// <summary>
    /// Copy-and-add and copy-and-replace of a sub-recipe are checked independently.
    /// </summary>
    protected override bool HasFunctionCopyAndAddSubRecipe =>
        Permissions.HasFunctionPermission(
            BestmixFunctionPermission.RationFunction_CopyAndAddSubRecipe);

    protected override bool HasFunctionCopyAndReplaceSubRecipe =>
        Permissions.HasFunctionPermission(
            BestmixFunctionPermission.RationFunction_CopyAndReplaceSubRecipe);

    protected override bool HasFunctionRemoveMaterial =>
        Permissions.HasFunctionPermission(
            BestmixFunctionPermission.RationFunction_RemoveMaterial);

    /// <summary>
    /// This flag and ShowPrices use the same ration permissions as the consolidated composition and
    /// internal constraints view models for rations.
    /// </summary>
    protected override bool HasFunctionManageLowerAndUpperLimits =>
        Permissions.HasFunctionPermission(
            BestmixFunctionPermission.RationFunction_ManageLowerAndUpperLimits);

    protected override bool HasFunctionShowPrices =>
        Permissions.HasFunctionPermission(
            BestmixFunctionPermission.RationFunction_ShowPrices);

    protected override bool HasFunctionManageNutrientTargets =>
        Permissions.HasFunctionPermission(
            BestmixFunctionPermission.RationFunction_ManageNutrientTargets);

    /// <summary>
    /// This flag and the three below are constant false and never consult Permissions, so these
    /// functions stay off for rations.
    /// </summary>
    protected override bool HasFunctionAddMaterialsProportionally => false;

    protected override bool HasFunctionRemoveMaterialsProportionally => false;

    protected override bool HasFunctionOptionRootOptimization => false;

    protected override bool HasFunctionManageRootMinMax => false;

    #endregion
}
