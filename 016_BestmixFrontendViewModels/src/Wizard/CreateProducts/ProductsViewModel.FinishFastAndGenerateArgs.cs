/*
 * Decides whether the products wizard page may finish fast, and builds the inputs used for product
 * generation. OnBeforeTryFinishFast creates the products once, records their ids for the
 * compliance check, rounds recipes, works out compendium rule access and sets a default price
 * list. It then blocks the fast finish when compendium rules or mandatory fields still need input.
 * The other members read the shared main-level and sub-level action rows to pick a configuration,
 * fetch existing product versions from the server, split recipes into main and orphaned included
 * ones, and build generate-product arguments.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.PostProcessing;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.FunctionArguments.PostProcessing;
using Bestmix.Domain.FunctionArguments.Recipes;
using Bestmix.Domain.Helpers;
using Bestmix.Frontend.ViewModels.Formulas;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace Bestmix.Frontend.ViewModels.Wizard.CreateProducts;

public partial class ProductsViewModel : WizardExPageViewModelBase, IFormulaCompositionViewModelConductor<Product>, ICanHaveMultipleViews, IHasFieldErrors
{
    /// <summary>
    /// These permission properties are expression-bodied, so the permission is queried again on
    /// every read and nothing is cached.
    /// </summary>
    private bool HasFunctionManageResultParameterValues => Permissions.HasFunctionPermission(BestmixFunctionPermission
        .ProductFunction_ManageResultParameterValues);

    private bool HasFunctionManageResultParameterTargets => Permissions.HasFunctionPermission(BestmixFunctionPermission
        .ProductFunction_ManageResultParameterTargets);

    private bool HasFunctionManageResultParameterMinMax => Permissions.HasFunctionPermission(BestmixFunctionPermission
        .ProductFunction_ManageResultParameterMinMax);

    private bool HasFunctionPostProcessingCalculate => Permissions.HasFunctionPermission(BestmixFunctionPermission
        .PostProcessing_Calculate);

    private bool HasFunctionPostProcessingAdjustToBatch => Permissions.HasFunctionPermission(BestmixFunctionPermission
        .PostProcessing_AdjustToBatch);

    private bool HasFunctionPostProcessingRoundAgain => Permissions.HasFunctionPermission(BestmixFunctionPermission
        .PostProcessing_RoundAgain);

    /// <summary>
    /// Returns null when no product is selected or no configurations exist.
    /// </summary>
    private Configuration? GetConfigurationForSelectedProduct()
    {
        if (SelectedProduct == null || SharedState.ProductMasterConfigurations.IsNullOrEmpty())
        {
            return null;
        }

        var productOverride = SharedState.MainLevelActionRows.FirstOrDefault(x =>
            x.ProductMasterId == SelectedProduct.ProductMasterId);
        var productMasterOverride = SharedState.SubLevelActionRows.FirstOrDefault(x =>
            x.ProductMasterId == SelectedProduct.ProductMasterId && x.IsSubProduct == false);
        // The main-level row wins. If that row exists but has no configuration id, the `??` falls
        // through to the sub-level row. For example, main null and sub 5 resolves to configuration
        // 5, and two nulls give null.
        var configurationId = productOverride?.ConfigurationId ?? productMasterOverride?.ConfigurationId;

        return configurationId == null ? null : SharedState.ProductMasterConfigurations.Find(x => x.Id == configurationId);
    }

    public override async Task<bool> OnBeforeTryFinishFast()
    {
        var canFinishFast = true;

        // Runs the whole setup only once per page. Once products are initialized, or while
        // initializing, it returns true without doing anything.
        if (!_isInitializing && !_productsInitialized)
        {
            try
            {
                // Duplicate recipe ids returned by CreateProducts collapse into one set entry.
                _recipeIdsToClassify = new HashSet<int>(await CreateProducts());
            }
            catch (NorrorelException norrorelException)
            {
                //Error Popup was already showed, close the wizard and get out of the view
                if (norrorelException.Code == NorrorelExceptionCode.Internal)
                {
                    Wizard.RaiseCloseWizard();
                    // Marks the failure so the error is not shown again. Returning false stops the
                    // fast finish while the wizard closes.
                    _alreadyTriedFinishingFastError = true;
                    return false;
                }

                // Exception codes other than Internal propagate to the caller unchanged.
                throw;
            }


            // The initialized flag stays false here, so the next attempt runs CreateProducts
            // again.
            if (SharedState.Entity.Products.IsNullOrEmpty())
            {
                return false;
            }

            _productIdsForComplianceCheck = new HashSet<int>(SharedState.Entity.Products.Select(x => x.Id));
            await ExecuteRecipeRoundProduct();

            // Compendium rules need the application setting plus at least one row, on either
            // level, whose label action is GenerateLabel.
            HasAccessCompendiumRules = _applicationSettings.UseCompendiumRules &&
                                       (SharedState.MainLevelActionRows.Any(r => r.ProductLabelActionName == BestmixProductLabelAction
                                                                                     .GenerateLabel.Name) ||
                                        SharedState.SubLevelActionRows.Any(r => r.ProductLabelActionName == BestmixProductLabelAction
                                                                               .GenerateLabel.Name));

            if (HasAccessCompendiumRules)
            {
                // The current flag is passed in, and the returned value replaces it, so this call
                // can veto the fast finish.
                canFinishFast = await EnsureCompendiumRuleRows(_compendiumRulesWithConditions, _productMasterById, canFinishFast);
            }

            await SetDefaultRecipePriceList();

            //Short cut for multiple side post processing
            if (!SharedState.IsMultipleSitesPostProcessing ||
                !SharedState.MainLevelActionRows.IsNullOrEmpty() || !SharedState.SubLevelActionRows.IsNullOrEmpty())
            {
                // In multiple-site post-processing with both row lists empty, the flag stays
                // false, so the next attempt repeats the product creation.
                _productsInitialized = true;
            }

            CheckForMandatoryFields();

            // Any mandatory field keeps the user on the page. The products were already created
            // above.
            if (VersionInfoMandatory || ValidFromMandatory || ValidTillMandatory || TagsMandatory)
            {
                canFinishFast = false;
            }
        }

        return canFinishFast;
    }

    /// <summary>
    /// Looks up the existing versions for every product master that will be saved or reported on.
    /// </summary>
    private async Task<Dictionary<FormulaProductVersionsKey, HashSet<int>>> GetProductVersions()
    {
        var mainLevelIds = new List<int>();
        mainLevelIds.AddRange(SharedState.MainLevelActionRows.Where(x => x.SaveProducts || x.GenerateReports)
                                  .Select(x => x.ProductMasterId));
        // Sub-level rows count only when they save products and are not sub-products. The same
        // master id can appear from both levels.
        mainLevelIds.AddRange(SharedState.SubLevelActionRows.Where(x => x.SaveProducts && !x.IsSubProduct).Select(x => x.ProductMasterId));

        var selectedProducts = (await ExecuteFunction(ApiFunction.FormulaGetProductVersions, SharedState.Entity,
                new FunctionArgument().WithJsonObject(mainLevelIds)))
            .Result
            .Json.FromJson<List<FormulaProductVersions>>();

        // Keys combine code, site and customer. ToDictionary throws if the server returns two
        // entries with the same key.
        return selectedProducts.ToDictionary(
            productVersions => new FormulaProductVersionsKey(productVersions.Code, productVersions.SiteId,
                productVersions.CustomerId), productVersions => productVersions.Versions);
    }

    /// <summary>
    /// Any main-level row that generates a product makes the entity itself the only main recipe,
    /// and the orphan set stays empty. Otherwise mainRecipeIds stays empty, and only orphans are
    /// computed.
    /// </summary>
    private void DetermineMainRecipesAndOrphanedIncludes(MaterialTree materialTree, out HashSet<int> mainRecipeIds, out HashSet<int> orphanedIncludedRecipeIds)
    {
        mainRecipeIds = new HashSet<int>();
        orphanedIncludedRecipeIds = new HashSet<int>();

        var generateProduct = SharedState.MainLevelActionRows.Any(x => x.ShouldGenerateProduct);

        if (generateProduct)
        {
            mainRecipeIds.Add(SharedState.Entity.Id);
            return;
        }

        // Candidates are sub-level recipes that are accepted, not sub-products, and set to
        // generate a product.
        var includedRecipeIds =
            SharedState.SubLevelActionRows.Where(x => !x.IsRejected && !x.IsSubProduct && x.ShouldGenerateProduct).Select(x => x.RecipeId).ToList();

        var recipeIdsToUsageRecipeIdsDictionary = new Dictionary<int, HashSet<int>>();
        var allRecipeIds = materialTree.GetMaterialTypedIds().Where(x => x.IsRecipe()).Select(x => x.Id).ToHashSet();

        var currentRecipeId = SharedState.Entity.Id;
        var hasCurrentRecipeUsage = new HashSet<int>() { currentRecipeId, };

        foreach (var recipeId in allRecipeIds)
        {
            // Every recipe in the tree points to the same set instance, which holds only the
            // current recipe id. Changing one entry would change them all.
            recipeIdsToUsageRecipeIdsDictionary[recipeId] = hasCurrentRecipeUsage;
        }

        // Only the current entity's tree is offered as a root for the orphan check.
        var materialTreesByRoot = new Dictionary<NorrorelTypedId, MaterialTree>()
        {
            { SharedState.Entity.GetTypedId(), materialTree },
        };

        orphanedIncludedRecipeIds =
            RecipeSharedDomainPostProcessingHelper.DetermineOrphanedIncludedRecipeIds(includedRecipeIds, recipeIdsToUsageRecipeIdsDictionary,
                materialTreesByRoot);
    }

    private List<GenerateProductArg> PopulateGenerateProductArgs()
    {
        var generateProductsArgs = new List<GenerateProductArg>();
        // Arguments are built only when some main-level row generates a product. Otherwise the
        // returned list is empty.
        var mainLevelGenerateActionRows = SharedState.MainLevelActionRows.Where(x => !x.IsSubProduct && x.ShouldGenerateProduct).ToList();

        if (mainLevelGenerateActionRows.Any())
        {
            SharedState.SubLevelActionRows.Where(x => !x.IsSubProduct && !x.IsRejected).ForEach(x =>
            {
                // Sub-level rows use their own RecipeId and are added before the main-level rows.
                // Rejected rows and sub-products are skipped.
                generateProductsArgs.Add(new GenerateProductArg(x.TypedId, x.RecipeId, x.IsSubFormula, x.ProductMasterId, x.SaveProducts,
                    x.GenerateReports, x.ProductActivationTypeName));
            });

            mainLevelGenerateActionRows.ForEach(x =>
            {
                // Main-level rows pass PostProcessingRecipeId rather than RecipeId.
                generateProductsArgs.Add(new GenerateProductArg(x.TypedId, x.PostProcessingRecipeId, x.IsSubFormula, x.ProductMasterId,
                    x.SaveProducts, x.GenerateReports, x.ProductActivationTypeName));
            });
        }

        return generateProductsArgs;
    }
}
