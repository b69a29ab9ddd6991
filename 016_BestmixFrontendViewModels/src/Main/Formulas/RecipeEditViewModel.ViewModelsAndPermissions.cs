/*
 * Part of the recipe edit view model that opens the first tab, builds each tab's view model and
 * gates functions by permission. ActivateDefaultTab reads the default tab name from the recipe
 * template and activates the matching tab view model. If that tab is hidden, it activates the
 * general tab instead. The factory overrides create recipe-specific tab view models and hand them
 * shared collaborators such as Controller, FormulaOpenedFrom and RecipeSwingHelper. The permission
 * overrides map function gates to recipe function permissions, some combined with feature flags,
 * customer or dimension checks, and are re-evaluated on every read.
 */
using System.Diagnostics.CodeAnalysis;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Caliburn.Micro;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Ingredients;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Main.Formulas.CompareRecipe;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Bestmix.Frontend.ViewModels.Main.Formulas.CostConstraints;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Business.SharedFunctionExecutors;
using System;
using System.Threading.Tasks;
using Norrorel.Framework.ApiClient;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Autofac;
using Jaldatia.EquationKeywordParser;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Helpers.Swing;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Main.Formulas.NutrientDeviations;
using Bestmix.Frontend.ViewModels.Main.Formulas.Servings;
using Bestmix.Frontend.ViewModels.Main.Formulas.Swing;
using PermissionVersions = Bestmix.Domain.NorrorelEnums.PermissionVersions;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public partial class RecipeEditViewModel : FormulaEditViewModel<Recipe>, ICanSaveAs
{
    /// <summary>
    /// Matches the template's DefaultTabName against fixed tab names and awaits activation of one
    /// tab view model. A name that matches no case activates nothing, since the switch has no
    /// default branch. For example, "Swing" with IsSwingVisible false activates
    /// FormulaGeneralViewModel, and "Swing" with it true activates FormulaSwingViewModel.
    /// </summary>
    protected override async Task ActivateDefaultTab()
    {
        // A C# string switch compares with exact ordinal equality, so "general" or " General"
        // falls through every case and leaves no tab activated here.
        switch (RecipeTemplate.TemplateSettings.TabSettings.DefaultTabName)
        {
            // The general tab has no visibility flag and is the fallback target of every other
            // case, so it must stay activatable whatever the template or permissions say.
            case "General":
                await this.ActivateItemAsync(FormulaGeneralViewModel);
                break;
            case "Parameters":
                // Each remaining case follows the same pattern: activate the named tab when its
                // visibility flag is true, otherwise fall back to the general tab. A new tab needs
                // its own case with its flag and view model.
                if (IsParametersVisible)
                    await this.ActivateItemAsync(FormulaParameterViewModel);
                else
                    await this.ActivateItemAsync(FormulaGeneralViewModel);
                break;
            case "Composition":
                if (IsCompositionVisible)
                    await this.ActivateItemAsync(FormulaCompositionViewModel);
                else
                    await this.ActivateItemAsync(FormulaGeneralViewModel);
                break;
            case "Consolidated":
                if (IsConsolidatedVisible)
                    await this.ActivateItemAsync(FormulaConsolidatedCompositionViewModel);
                else
                    await this.ActivateItemAsync(FormulaGeneralViewModel);
                break;
            case "InternalConstraints":
                if (IsInternalConstraintsVisible)
                    await this.ActivateItemAsync(FormulaInternalConstraintsViewModel);
                else
                    await this.ActivateItemAsync(FormulaGeneralViewModel);
                break;
            case "ConsolidatedInternalConstraints":
                if (IsConsolidatedInternalConstraintsVisible)
                    await this.ActivateItemAsync(FormulaConsolidatedInternalConstraintsViewModel);
                else
                    await this.ActivateItemAsync(FormulaGeneralViewModel);
                break;
            case "ExternalConstraints":
                if (IsExternalConstraintsVisible)
                    await this.ActivateItemAsync(FormulaExternalConstraintsViewModel);
                else
                    await this.ActivateItemAsync(FormulaGeneralViewModel);
                break;
            case "Swing":
                if (IsSwingVisible)
                    await this.ActivateItemAsync(FormulaSwingViewModel);
                else
                    await this.ActivateItemAsync(FormulaGeneralViewModel);
                break;
            case "GHS":
                if (IsGhsVisible)
                    await this.ActivateItemAsync(FormulaGhsViewModel);
                else
                    await this.ActivateItemAsync(FormulaGeneralViewModel);
                break;
            case "Servings":
                if (IsServingsVisible)
                    await this.ActivateItemAsync(FormulaServingsViewModel);
                else
                    await this.ActivateItemAsync(FormulaGeneralViewModel);
                break;
            case "Allergens":
                if (IsAllergensVisible)
                    await this.ActivateItemAsync(FormulaAllergensViewModel);
                else
                    await this.ActivateItemAsync(FormulaGeneralViewModel);
                break;
            case "Claims":
                if (IsClaimsVisible)
                    await this.ActivateItemAsync(FormulaClaimsViewModel);
                else
                    await this.ActivateItemAsync(FormulaGeneralViewModel);
                break;
            case "ProductMasters":
                if (IsProductMastersVisible)
                    await this.ActivateItemAsync(FormulaProductMastersViewModel);
                else
                    await this.ActivateItemAsync(FormulaGeneralViewModel);
                break;
            case "Declaration":
                if (IsDeclarationVisible)
                    await this.ActivateItemAsync(FormulaDeclarationViewModel);
                else
                    await this.ActivateItemAsync(FormulaGeneralViewModel);
                break;
            case "PackagingSets":
                if (IsPackagingSetsVisible)
                    await this.ActivateItemAsync(FormulaPackagingSetsViewModel);
                else
                    await this.ActivateItemAsync(FormulaGeneralViewModel);
                break;
            case "LoadingSheet":
                if (IsLoadingSheetVisible)
                    await this.ActivateItemAsync(FormulaLoadingSheetViewModel);
                else
                    await this.ActivateItemAsync(FormulaGeneralViewModel);
                break;
            case "Measures":
                // The measures tab activates MeasuresViewModel, built by GetMeasuresViewModel as a
                // plain EditViewModelPartBase rather than a formula-specific part.
                if (IsMeasuresVisible)
                    await this.ActivateItemAsync(MeasuresViewModel);
                else
                    await this.ActivateItemAsync(FormulaGeneralViewModel);
                break;
            case "Library":
                if (IsLibraryVisible)
                    await this.ActivateItemAsync(FormulaLibraryValuesViewModel);
                else
                    await this.ActivateItemAsync(FormulaGeneralViewModel);
                break;
            case "Links":
                if (IsLinksVisible)
                    await this.ActivateItemAsync(FormulaLinkValuesViewModel);
                else
                    await this.ActivateItemAsync(FormulaGeneralViewModel);
                break;
            case "Framework":
                if (IsFrameworkVisible)
                {
                    // Only the framework case runs a setup call before activating.
                    // SetFrameworkViewModel runs first so that FrameworkViewModel is prepared at
                    // the moment it is passed to ActivateItemAsync.
                    SetFrameworkViewModel();
                    await this.ActivateItemAsync(FrameworkViewModel);
                }
                else
                    await this.ActivateItemAsync(FormulaGeneralViewModel);
                break;
            case "CostConstraints":
                if (IsCostConstraintsVisible)
                    await this.ActivateItemAsync(FormulaCostConstraintsViewModel);
                else
                    await this.ActivateItemAsync(FormulaGeneralViewModel);
                break;
            case "NutrientDeviation":
                if (IsNutrientDeviationVisible)
                    await this.ActivateItemAsync(FormulaNutrientDeviationViewModel);
                else
                    await this.ActivateItemAsync(FormulaGeneralViewModel);
                // Falling out of the switch ends the method without activating anything, which is
                // the outcome for an unrecognised tab name.
                break;
        }
    }

    #region View models

    /// <summary>
    /// Passes SetSelectedItemForStatusComboFormContext as a delegate, so the general tab can call
    /// back into this view model to change the status combo selection.
    /// </summary>
    public override FormulaGeneralViewModel<Recipe> GetFormulaGeneralViewModel() => new FormulaGeneralViewModel<Recipe>(FormulaOpenedFrom, SetSelectedItemForStatusComboFormContext);
    /// <summary>
    /// The parameter tab receives this view model itself along with the controller, the swing
    /// helper, a true flag and the shared business services, so it can reach back into the edit
    /// screen.
    /// </summary>
    public override FormulaParameterViewModel<Recipe> GetFormulaParameterViewModel() => new RecipeParameterViewModel(Controller, this, RecipeSwingHelper, true, _bxSharedBusinessServices);

    /// <summary>
    /// The cast throws InvalidCastException if Controller does not implement
    /// IFormulaCompositionController. The shared formula comes from the caller rather than from
    /// this view model.
    /// </summary>
    public override FormulaCompositionViewModel<Recipe> GetFormulaCompositionViewModel(ISharedFormula sharedFormula) =>
        new RecipeCompositionViewModel((IFormulaCompositionController)Controller,
            sharedFormula, FormulaOpenedFrom,
            RecipeSwingHelper);

    /// <summary>
    /// Composition grid settings are resolved from FormulaRelatedTemplate.CompositionGridSettings
    /// through TemplateSettingsHelper, keyed by FormulaCompositionGridFieldKey, before the
    /// consolidated view is built.
    /// </summary>
    public override FormulaConsolidatedCompositionViewModel<Recipe> GetFormulaConsolidatedCompositionViewModel() => new RecipeConsolidatedCompositionViewModel(Controller, this, TemplateSettingsHelper.GetCompositionGridSettings<FormulaCompositionGridFieldKey>(FormulaRelatedTemplate.CompositionGridSettings), FormulaOpenedFrom);
    public override FormulaLoadingSheetViewModel<Recipe> GetFormulaLoadingSheetViewModel() => new RecipeLoadingSheetViewModel(Controller);
    public override FormulaEditViewModelPartBase<Recipe> GetFormulaInternalConstraintsViewModel() => new RecipeInternalConstraintsViewModel(Controller, FormulaOpenedFrom);
    public override FormulaEditViewModelPartBase<Recipe> GetFormulaConsolidatedInternalConstraintsViewModel() => new RecipeConsolidatedInternalConstraintsViewModel(Controller, FormulaOpenedFrom);
    /// <summary>
    /// External constraints take RecipeSwingHelper, like the composition, parameter, swing and
    /// product master tabs, so these tabs work from the same helper instance held by this view
    /// model.
    /// </summary>
    public override FormulaEditViewModelPartBase<Recipe> GetFormulaExternalConstraintsViewModel() => new RecipeExternalConstraintsViewModel(Controller, FormulaOpenedFrom, RecipeSwingHelper);
    /// <summary>
    /// The swing tab gets both the swing helper and _swingVisualValueHelper, which no other factory
    /// here receives.
    /// </summary>
    public override FormulaEditViewModelPartBase<Recipe> GetFormulaSwingViewModel() => new RecipeSwingViewModel(Controller, RecipeSwingHelper, _swingVisualValueHelper);
    public override FormulaEditViewModelPartBase<Recipe> GetFormulaCostConstraintsViewModel() => new RecipeCostConstraintsViewModel(Controller);
    public override FormulaEditViewModelPartBase<Recipe> GetFormulaNutrientDeviationViewModel() => new RecipeNutrientDeviationViewModel(Controller);
    public override FormulaEditViewModelPartBase<Recipe> GetFormulaGhsViewModel() => new RecipeGhsViewModel(FormulaOpenedFrom);
    public override FormulaEditViewModelPartBase<Recipe> GetFormulaServingsViewModel() => new RecipeServingViewModel();
    public override FormulaEditViewModelPartBase<Recipe> GetFormulaAllergensViewModel() => new RecipeAllergensViewModel();
    public override FormulaEditViewModelPartBase<Recipe> GetFormulaClaimsViewModel() => new RecipeClaimsViewModel();
    public override FormulaEditViewModelPartBase<Recipe> GetFormulaProductMastersViewModel() => new RecipeProductMastersViewModel(RecipeSwingHelper, FormulaOpenedFrom);
    public override FormulaEditViewModelPartBase<Recipe> GetFormulaDeclarationViewModel() => new RecipeDeclarationViewModel(Controller, FormulaOpenedFrom);
    /// <summary>
    /// The packaging sets tab gets the whole RecipeTemplate in addition to the controller.
    /// </summary>
    public override FormulaEditViewModelPartBase<Recipe> GetFormulaPackagingSetsViewModel() => new RecipePackagingSetsViewModel(Controller, RecipeTemplate);
    
    // Not supported
    public override FormulaEditViewModelPartBase<Recipe> GetFormulaGeneralConstraintsViewModel() => null!;
    /// <summary>
    /// These three factories return null, and the null-forgiving operator silences the nullable
    /// warning, so callers receive null for these parts.
    /// </summary>
    public override FormulaEditViewModelPartBase<Recipe> GetFormulaFeedingSheetViewModel() => null!;
    public override FormulaEditViewModelPartBase<Recipe> GetFormulaCommunicationStatusViewModel() => null!;

    /// <summary>
    /// Measures are built with their information shown and editing enabled for recipes.
    /// </summary>
    public override EditViewModelPartBase<Recipe> GetMeasuresViewModel() => new MeasuresViewModel<Recipe>(showMeasuresInformation: true, isEditable: true);
    /// <summary>
    /// The library values grid stores its user settings under Formula_LibraryValuesGrid, and the
    /// view is told its origin is Recipe.
    /// </summary>
    public override FormulaEditViewModelPartBase<Recipe> GetFormulaLibraryValuesViewModel() => new RecipeLibraryValuesViewModel(UserSettingKey.Formula_LibraryValuesGrid, Bestmix.Frontend.ViewModels.Common.LibraryValuesViewModel.ViewModelOrigin.Recipe);
    /// <summary>
    /// Link values use the generic formula implementation closed over Recipe, not a recipe subclass
    /// like most other tabs here.
    /// </summary>
    public override FormulaEditViewModelPartBase<Recipe> GetFormulaLinkValuesViewModel() => new FormulaLinkValuesViewModel<Recipe>();
    public override FormulaEditViewModelPartBase<Recipe> GetFrameworkViewModel() => new RecipeFrameworkViewModel();

#endregion
    
        #region Permissions
    /// <summary>
    /// When the status control should not be shown, the shared SelectFromComboFormContext.Empty is
    /// returned instead of the recipe status context. The version context below follows the same
    /// rule.
    /// </summary>
    public override SelectFromComboFormContext StatusFormContext => ShouldShowRecipeStatusControl ? RecipeStatusComboFormContext : SelectFromComboFormContext.Empty;
    public override SelectFromComboFormContext VersionFormContext => ShouldShowRecipeVersionControl ? RecipeVersionsComboFormContext : SelectFromComboFormContext.Empty;
    
    /// <summary>
    /// These expression-bodied properties query Permissions on every read and cache nothing, so a
    /// change in permissions shows up the next time a gate is evaluated.
    /// </summary>
    protected override bool HasFunctionOptimize => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_Optimize);
    protected override bool HasFunctionRootOptimization => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_RootOptimization);
    /// <summary>
    /// Needs both the CostConstraintOptimization feature and the function permission. The
    /// &amp;&amp; short-circuits, so the permission is not checked when the feature is off.
    /// </summary>
    protected override bool HasFunctionOptimizeWithCostConstraints => Permissions.HasFeature(BestmixFeature.CostConstraintOptimization) &&
                                                                      Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_OptimizeWithCostConstraint);
    protected override bool HasFunctionRequirementsEquation => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ReqEquation);
    protected override bool HasFunctionEvaluationEquation => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_EvalEquation);
    protected override bool HasFunctionFinancialEquation => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_FinanEquation);
    protected override bool HasFunctionNutrientControl => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_NutrientControl);
    protected override bool HasFunctionAllergenControl => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_AllergenControl);
    protected override bool HasFunctionClaimControl => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ClaimControl);
    protected override bool HasFunctionItemReport => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ItemReport);
    protected override bool HasFunctionOverviewReport => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_OverviewReport);
    
    /// <summary>
    /// A CustomerId of -1 marks a recipe with no customer. A null Entity also yields false, so
    /// customer-specific gates stay closed before an entity is loaded.
    /// </summary>
    public bool IsCustomerSpecific => Entity != null && Entity.CustomerId != -1;
    /// <summary>
    /// Customer values need both the function permission and a customer-specific recipe. With
    /// CustomerId -1, this is false even when the permission is granted.
    /// </summary>
    public override bool HasFunctionCustomerValues => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_CustomerValues) && IsCustomerSpecific; 
    protected override bool HasFunctionSnapshotComparison => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_SnapshotComparison);
    protected override bool HasFunctionTakeSnapshot => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_SetSnapshot);
    protected override bool HasFunctionSetReference => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_SetReference);
    protected override bool HasFunctionShowReference => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ShowReference);
    protected override bool HasFunctionResetReference => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ResetReference);
    protected override bool HasFunctionRestoreReference => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_RestoreReference);    
    protected override bool HasFunctionOptimizationParametrics => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_OptiParametrics);
    protected override bool HasFunctionEvaluationParametrics => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_EvalParametrics);
    protected override bool HasFunctionPriceComparison => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_Pricecomparison);
    /// <summary>
    /// The permission enum member is spelled SaveAsIngedient and is referenced as it stands.
    /// </summary>
    protected bool HasFunctionSaveAsIngredient => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_SaveAsIngedient);
    protected override bool HasFunctionSaveInDimension => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_SaveInDimension);
    /// <summary>
    /// Access to save as ingredient depends only on the user not being read-only. It does not
    /// consult HasFunctionSaveAsIngredient.
    /// </summary>
    public bool HasAccessSaveAsIngredient => !Permissions.IsReadOnlyUser;
    /// <summary>
    /// Requires the save-in-dimension permission and a DimensionId that is neither null nor -1.
    /// Then it checks update rights on the entity, or on the cached ListDimension when Entity is
    /// null or the entity check returns false. For example, DimensionId null gives false at once.
    /// DimensionId 5 with Entity null loads ListDimension 5 from ListObjectCache and checks Update
    /// on it.
    /// </summary>
    public override bool HasAccessSaveInDimension => HasFunctionSaveInDimension && 
                                                     Wds.DimensionId is not null and not -1 &&
                                                     ((Entity != null && Permissions.HasDataPermission(Entity, EntityPermission.Update, throwExceptionIfNoPermission: true)) || 
                                                      Permissions.HasDataPermission(ApiClient.ListObjectCache.Get<ListDimension>(Wds.DimensionId.Value, true), EntityPermission.Update));
    /// <summary>
    /// Post-processing, including the multiple-sites variant below, also needs the ManageProducts
    /// feature. The function permission is checked first and the feature only if it passes.
    /// </summary>
    protected bool HasFunctionPostProcessing => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_PostProcessing) && Permissions.HasFeature(BestmixFeature.ManageProducts);
    protected bool HasFunctionMultipleSitesPostProcessing => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_MultipleSitesPostProcessing) && Permissions.HasFeature(BestmixFeature.ManageProducts);
    protected bool HasFunctionCreateLabel => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_CreateLabel);
    /// <summary>
    /// Approve, reject and proceed each have a separate permission, so a user may be able to move a
    /// workflow step in one way but not another.
    /// </summary>
    protected bool HasFunctionApproveWorkflowStep => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ApproveStep);
    protected bool HasFunctionRejectWorkflowStep => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_RejectStep);
    protected bool HasFunctionProceedWorkflowStep => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_Proceed);
    protected override bool HasFunctionShowResultParameters => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ShowResultParameters);
    protected override bool HasFunctionShowPrices => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ShowPrices);
    protected override bool HasFunctionManageResultParameterValues => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ManageResultParameterValues);
    protected override bool HasFunctionManageResultParameterTargets => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ManageResultParameterTargets);
    protected override bool HasFunctionManageResultParameterMinMax => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ManageResultParameterMinMax);
    /// <summary>
    /// Compare, deviation report, framework push and pull, and forecast are plain permission checks
    /// with no feature or entity condition.
    /// </summary>
    protected bool HasFunctionCompareRecipe => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_CompareRecipe);
    protected bool HasFunctionDeviationReport => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_DeviationReport);
    protected bool HasFunctionPushFrameworkValues => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_PushFrameworkValues);
    protected bool HasFunctionPullFrameworkValues => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_PullFrameworkValues);
    protected bool HasFunctionForecast => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_Forecast);
    #endregion

    #region Events

    #endregion
    
    /// <summary>
    /// Checks whether the user may create an ingredient tied to the given customer. It asks for
    /// Create permission on the Ingredient domain type through its CustomerId security foreign key,
    /// scoped to the customer permission version.
    /// </summary>
    private bool CanUserCreateEntityWithSpecificCustomer(int customerId, ListCustomer listCustomer)
    {
        // For customerId 12, the check passes "12" as the foreign key value against listCustomer,
        // with both boolean options false. Its result is returned directly.
        if (customerId > -1) return Permissions.HasDataPermissionForGivenDomainTypeAndSecurityPropertyForeignKey(listCustomer,
            BestmixDomainType.Ingredient,
            nameof(Domain.DomainObjects.Ingredient.CustomerId),
            customerId.ToString(),
            EntityPermission.Create,
            false,
            false,
            [PermissionVersions.HasCustomerPermissionVersion.Customer.Name]);
        // A customerId of -1 or lower means no specific customer, so no data permission is checked
        // and creation is allowed.
        return true;
    }
}
