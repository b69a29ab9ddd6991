/*
 * Runs the recipe post-processing flows: an optional evaluation optimization, a single-site
 * post-processing wizard and a multi-site post-processing wizard. Both wizard entry points first
 * verify a linked product master in read-only mode, run the status checks and close the compare
 * dialog. After a successful run they refresh included products and rebuild the compositions. The
 * single-site path locks fixed included sub-recipes around PostProcessRecipe. The multi-site path
 * calls PreparePostProcessing and then MultipleSitesPostProcessRecipe, which owns a lock group
 * that it releases on every cancel path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.WizardEx;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Formulas.CompareRecipe;
using Bestmix.Frontend.ViewModels.Wizard;
using Bestmix.Frontend.ViewModels.Wizard.CreateMultipleSitesProducts;
using Bestmix.Frontend.ViewModels.Wizard.CreateProducts;
using DevExpress.Xpf.Core.Native;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public partial class RecipeEditViewModel : 
    FormulaEditViewModel<Recipe>, 
    ICanSaveAs
{
    /// <summary>
    /// Returns true when the caller may continue and false when the user cancels or a precondition
    /// fails. Nothing happens unless the recipe is in the Free composition state and the evaluation
    /// optimization feature is granted.
    /// </summary>
    private async Task<bool> ApplyEvaluationOptimization(bool checkPostProcessingMinimalStatus)
    {
        if (Entity.CompositionStateName != BestmixFormulaCompositionState.Free.Name ||
            !Permissions.HasFeature(BestmixFeature.EvaluationOptimization, false))
        {
            // True here means continue without optimizing.
            return true;
        }

        // Check whether there are parameter settings and not a optimization reference
        if (new ApplicationSettings(ClientContext.ApplicationSettings).EvaluationOptimizationSettings.SettingValues.Any(x=>x.ParameterId.HasValue))
        {
            // With an optimization equation set, the evaluation optimization is not run: Ok skips
            // ahead to return true without optimizing, while Cancel stops the caller.
            if (Entity.OptimizationEquationId != null)
            {
                // Check whether a optimization reference is present
                if (DialogProvider.ShowMessageBox(
                        this,
                        BestmixToken.MsgBox_OptimizeEvaluationWithOptimizationEquationNotAllowedMessage,
                        BestmixToken.MsgBox_OptimizeEvaluationTitle,
                        MsgBoxButton.OkCancel,
                        MsgBoxImage.Information,
                        false,
                        false,
                        MsgBoxResult.Ok) != true)
                {
                    return false;
                }
            }
            else
            {
                // The minimal optimization status is only enforced when the caller asks for it.
                if (checkPostProcessingMinimalStatus)
                {
                    if (!CheckOptimizationStatus())
                    {
                        // The required status name is lowercased and inserted into the error
                        // message.
                        var statusToken = _applicationSettings.PostProcessingMinimalOptimizationStatus.TranslateToken.TokenTranslatedValue.ToLower();
                        DialogProvider.ShowMessageBox(
                            this,
                            BestmixToken.ErrMsg_PostProcessingMinimalOptimizationStatusNotMet.WithParams(statusToken),
                            BestmixToken.MsgBox_OptimizeEvaluationTitle,
                            MsgBoxButton.Ok,
                            MsgBoxImage.Stop,
                            false,
                            false,
                            MsgBoxResult.Ok);
                        return false;
                    }
                }

                // A failed optimize validation stops the caller just as a cancelled dialog does.
                if (!await ValidateOptimizeAllowed())
                {
                    return false;
                }

                // Optimizes against evaluation constraints, using the view model's current
                // integer, local-limit and swing-override flags; every other option is off or
                // null.
                await ExecuteSharedFunction(SharedFunction.FormulaOptimize, Entity, new FormulaOptimizeArg(
                    SubOptimal.None,
                    false,
                    false,
                    false,
                    false,
                    false,
                    null,
                    null,
                    false,
                    false,
                    false,
                    ApplyIntegerConstraints,
                    ApplyLocalLowerUpperLimits,
                    ApplySwingConstraintsOverride,
                    null,
                    null,
                    OptimizationType.EvaluationConstraints));

                // Reloads the view so it shows the optimized amounts before post-processing
                // continues.
                await RefreshAfterOptimize();
            }
        }

        // Also reached when no setting has a parameter, in which case nothing was optimized.
        return true;
    }

    /// <summary>
    /// Single-site post-processing. Fixed included sub-recipes are locked first, PostProcessRecipe
    /// runs, the locks are released, and on completion the product data and compositions are
    /// refreshed.
    /// </summary>
    private async Task ShowPostProcessingWizard()
    {
        if (!HasFunctionPostProcessing)
        {
            return;
        }

        // In read-only mode the server must confirm a linked product master; without one,
        // post-processing is refused with a warning.
        if (!HasAccessUpdate || IsViewMode)
        {
            var argCheckProductMaster = new RecipeVerifyLinkedProductMasterArg(Entity.ToJsonWithoutRelatedData()!);
            var result = (await ApiClient.ExecuteFunction(ApiFunction.RecipeVerifyLinkedProductMaster, argCheckProductMaster)).Result.Json.FromJson<bool>()!;
            if (!result)
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_PostProcessingRecipeNotPossibleWithoutLinkedProductMaster, BestmixToken.UILabel_PostProcessing, MsgBoxButton.Ok, MsgBoxImage.Warning, false, false, MsgBoxResult.Ok);
                return;
            }
        }
        
        // The label is passed so that status messages name this action.
        if (!ExecutePostProcessingStatusChecks(Entity, BestmixToken.UILabel_PostProcessing))
        {
            return;
        }

        // The compare dialog is closed before the wizard opens.
        if (IsCompareRecipeShown && CompareRecipeDialog is not null)
        {
            await CompareRecipeDialog.TryCloseAsync();
        }
        
        var isReadOnly = !HasAccessUpdate || IsViewMode;
        // This stays null in read-only mode; the check before unlocking relies on the
        // short-circuit of !isReadOnly to avoid calling Any on null.
        List<NorrorelTypedId> fixedSubRecipeIds = null;

        if (!isReadOnly)
        {
            // Distinct keeps each fixed sub-recipe from being locked twice when it is included
            // more than once.
            fixedSubRecipeIds = Entity.IncludedSubRecipes.Where(r => r.IsFixedInc).Select(r => r.GetTypedId())
                .Distinct().ToList();

            if (fixedSubRecipeIds.Any())
            {
                // If the lock conflict is cancelled, nothing is post-processed and no locks need
                // releasing.
                if (await Controller.FormulaEditLockStrategy.AddLocksToGroupOrShowMdc(
                        EntityLockActionType.PostProcessing, fixedSubRecipeIds, this) ==
                    Common.MultiUserDataControl.LockResult.CancelCurrentAction)
                {
                    return;
                }
            }
        }
        
        var isCompleted = await PostProcessRecipe(Entity);

        if (!isReadOnly && fixedSubRecipeIds.Any())
        {
            // Locks are released whether or not post-processing completed.
            await Controller.FormulaEditLockStrategy.RemoveFixedSubRecipeLocks(fixedSubRecipeIds.Select(x => x.Id));
        }

        if (isCompleted)
        {
            // Product refresh only applies when the recipe template works with products.
            if (RecipeTemplate.UseProduct)
            {
                // Included products missing their related data are reloaded before the percentages
                // are computed.
                if (Entity.IncludedSubProducts != null &&
                    Entity.IncludedSubProducts.Any(x => x.FormulaRelatedData == null))
                {
                    await UpdateIncludedProducts(Entity.IncludedSubProducts, Entity);
                }

                // The compositions are rebuilt only when the shared function reports true.
                var result = (await ExecuteSharedFunction(SharedFunction.CalculateProductsVisualAmountPercentage, Entity)).Result.Bool;

                if (result.Value)
                {
                    if (FormulaCompositionViewModel is not null)
                    {
                        await FormulaCompositionViewModel.BuildComposition();
                    }

                    if (FormulaConsolidatedCompositionViewModel is not null)
                    {
                        await FormulaConsolidatedCompositionViewModel.OnAfterPostProcessing();
                    }
                }
            }
            
            // The setting is stored as a JSON string; only an explicit true closes the item, so a
            // missing or false value keeps it open.
            var closeItemAfterPostProcessing = ((string?)UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_CloseItemAfterPP.Name)).FromJson<bool?>();
            if (closeItemAfterPostProcessing == true)
            {
                await TryCloseAsync(true, true);
            }
        }
    }

    /// <summary>
    /// Multi-site variant. Instead of locking fixed sub-recipes it calls PreparePostProcessing, and
    /// it does not read the close-after-post-processing setting.
    /// </summary>
    private async Task ShowMultipleSitesPostProcessingWizard()
    {
        if (!HasFunctionMultipleSitesPostProcessing)
        {
            return;
        }

        if (!HasAccessUpdate || IsViewMode)
        {
            var argCheckProductMaster = new RecipeVerifyLinkedProductMasterArg(Entity.ToJsonWithoutRelatedData()!);
            var result = (await ApiClient.ExecuteFunction(ApiFunction.RecipeVerifyLinkedProductMaster, argCheckProductMaster)).Result.Json.FromJson<bool>()!;
            if (!result)
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_PostProcessingRecipeNotPossibleWithoutLinkedProductMaster, BestmixToken.UILabel_MultipleSitesPostProcessing, MsgBoxButton.Ok, MsgBoxImage.Warning, false, false, MsgBoxResult.Ok);
                return;
            }
        }

        if (!ExecutePostProcessingStatusChecks(Entity, BestmixToken.UILabel_MultipleSitesPostProcessing))
        {
            return;
        }

        if (IsCompareRecipeShown && CompareRecipeDialog is not null)
        {
            await CompareRecipeDialog.TryCloseAsync();
        }

        // A false result from preparation aborts before any wizard is shown.
        if (!await PreparePostProcessing(Entity, true))
        {
            return;
        }

        // Product refresh follows only a successful run on a product-based template.
        var isSuccessful = await MultipleSitesPostProcessRecipe(Entity);
        if (isSuccessful && RecipeTemplate.UseProduct)
        {
            if (Entity.IncludedSubProducts != null &&
                Entity.IncludedSubProducts.Any(x => x.FormulaRelatedData == null))
            {
                await UpdateIncludedProducts(Entity.IncludedSubProducts, Entity);
            }

            var result = (await ExecuteSharedFunction(SharedFunction.CalculateProductsVisualAmountPercentage, Entity)).Result.Bool;

            if (result.Value)
            {
                if (FormulaCompositionViewModel is not null)
                {
                    await FormulaCompositionViewModel.BuildComposition();
                }

                if (FormulaConsolidatedCompositionViewModel is not null)
                {
                    await FormulaConsolidatedCompositionViewModel.OnAfterPostProcessing();
                }
            }
        }
    }

    /// <summary>
    /// Builds and runs the multi-site wizard. It returns true only when the wizard finished, and
    /// false when the user cancels at a warning or in the wizard.
    /// </summary>
    protected async Task<bool> MultipleSitesPostProcessRecipe(Recipe recipe)
    {
        var entityLockHelper = new EntityLockHelper();
        // The group starts empty and is shared with the recipe selection page and the shared
        // state; every early return below unlocks it.
        await entityLockHelper.CreateLockGroupOrShowMdc(EntityLockActionType.BatchProcessing, [], this);

        var isEntityReadOnly = !HasAccessUpdate || IsViewMode;

        var sharedState =  new SharedCreateProductsMultipleSites(ApiClient, recipe, isEntityReadOnly, Permissions, _appSettings, entityLockHelper);
        // The product master order shown in the view is passed on by id so the wizard can keep
        // that sequence.
        if (FormulaProductMastersViewModel is RecipeProductMastersViewModel viewModel && viewModel.ProductMasters != null)
        {
            sharedState.ProductMastersSequence = viewModel.ProductMasters
                .ToDictionary(
                    x => x.ListProductMaster.Id,
                    x => x.Sequence);
        }

        // Candidates are active versions with the same code, compared case-insensitively (so "a1"
        // matches "A1"), at another site, for the same customer and of the same subtype. Update
        // permission is only required when this recipe is editable.
        var otherSiteSameRecipes = (await ApiClient.ListObjectCache.GetList<ListRecipe>()).Where(x => Entity.Code.Equals(x.Code, StringComparison.OrdinalIgnoreCase)
                                                                                            && x.SiteId != Entity.SiteId
                                                                                            && x.CustomerId == Entity.CustomerId
                                                                                            && x.ActiveVersion
                                                                                            && ((isEntityReadOnly || x.HasUpdatePermission) && x.DomainSubTypeName == Entity.DomainSubTypeName))
                                                                                .ToList();

        // Recipes whose status forbids post-processing are listed by site. Ok continues, and those
        // recipes stay in the candidate list.
        var noPostProcessingStatusOtherEntities = otherSiteSameRecipes.Where(x => !StatusSettingsHelper.CanExecutePostProcessing(x)).ToList();
        if (noPostProcessingStatusOtherEntities.Any())
        {
            var sites = string.Join(", ", noPostProcessingStatusOtherEntities.Select(x => x.Site.DescriptionOrNoDescription));
            var okIsPressed = DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_YouCannotPostProcessForRecipesOfSitesBecauseStatus.WithParams(sites), BestmixToken.UILabel_MultipleSitesPostProcessing, MsgBoxButton.OkCancel, MsgBoxImage.Information, false, false, MsgBoxResult.Ok);
            // ShowMessageBox returns a nullable bool, so only an explicit false counts as cancel.
            if (okIsPressed == false)
            {
                await entityLockHelper.UnlockEntityGroup();
                return false;
            }
        }

        // A second check, on sub-recipe status for the current dimension, replaces the first list
        // and uses the same Ok/Cancel handling.
        noPostProcessingStatusOtherEntities = await RecipePostProcessingHelper.GetRecipesForWhichSubRecipesPostProcessingIsNotAllowed(ApiClient, otherSiteSameRecipes, Wds.DimensionId);
        if (noPostProcessingStatusOtherEntities.Count > 0)
        {
            var sites = string.Join(", ", noPostProcessingStatusOtherEntities.Select(x => x.Site.DescriptionOrNoDescription));
            var okIsPressed = DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_YouCannotPostProcessForRecipesOfSitesBecauseSubRecipeStatus.WithParams(sites), BestmixToken.UILabel_MultipleSitesPostProcessing, MsgBoxButton.OkCancel, MsgBoxImage.Information, false, false, MsgBoxResult.Ok);
            if (okIsPressed == false)
            {
                await entityLockHelper.UnlockEntityGroup();
                return false;
            }
        }

        // The last chosen copy type comes from user settings and defaults to NoCopy when unset.
        var selectCopyPostProcessingTypeName = ((string?)UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CopySitesProcessingTypeName.Name)).FromJson<string?>()
                                               ?? BestmixCopySitesPostProcessingType.NoCopy.Name;

        // Page order: recipe selection, actions, products, finish.
        var wizardPages = new List<IWizardExPageViewModel>()
        {
            new SelectRecipesForSitesPostProcessingWithListControlViewModel(sharedState, otherSiteSameRecipes, selectCopyPostProcessingTypeName, entityLockHelper),
            new ActionsViewModel(sharedState),
            new ProductsViewModel(sharedState),
            new FinishViewModel(sharedState)
        };
        // For the Recipes copy type, the selections page is inserted at index 1, directly after
        // recipe selection and before actions.
        if (selectCopyPostProcessingTypeName == BestmixCopySitesPostProcessingType.Recipes.Name)
        {
            wizardPages.Insert(1, new PostProcessingSelectionsViewModel(sharedState));
        }

        // The window size is remembered per user, defaulting to 1400 by 800.
        var wizardSettings = new WizardExSettings(BestmixToken.UILabel_MultipleSitesPostProcessingForEntity.WithParams(recipe.DisplayValue), BestmixImage.PostProcessingSite,
            UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.PostProcessing_Wizard_Window, 1400, 800), UserSettingKey.WizardProgressBarIsCollapsed);

        var wizardContext = new WizardExContext(wizardPages, wizardSettings);
        var isDone = await DialogProvider.ShowWizardExtended(wizardContext, this);
        // The group is released when the wizard is cancelled or no copy is to be executed;
        // otherwise it is left locked here.
        if (!isDone || !sharedState.ExecuteCopy)
        {
            await entityLockHelper.UnlockEntityGroup();
        }

        // The recipe's product list is cleared whether or not the wizard finished.
        recipe.Products = [];
        if (isDone)
        {
            // After completion, the active product master, swing references and constraints, and
            // the declaration's product masters are reloaded.
            await HandleActiveProductMasterChanged(true);
            RecipeSwingHelper?.RecalculateReferencesAndConstraints(recipe.ActiveProductProductMasterId, recipe);
            if (FormulaDeclarationViewModel is RecipeDeclarationViewModel declarationViewModel)
            {
                await declarationViewModel.ReloadProductMasters();
            }
        }

        return isDone;
    }
}
