/*
 * Checks on the client whether a set of multiblend recipes may go through post-processing. It
 * returns the chosen main recipe ids, the included recipe ids that no requested main covers, and
 * per-recipe error rows. Execute takes the shared optimisation state from the pass-through object
 * and syncs it. It then passes the current dimension's formulas to CollectMainRecipes, whose
 * result seeds the post-processing recipe models. A composition-wide check then flags recipes
 * whose linked product master also appears in a main recipe's material tree. Only when that finds
 * nothing does CheckRecipeValidity run for each recipe, combining Check100Percent with permission
 * checks on the product master and product involved.
 */
namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;

[ExecutesSharedFunction("RecipeMultiblendCheckPostProcessingValidity")]
public class RecipeMultiblendCheckPostProcessingValidity : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // The shared state arrives as PassThroughObject, which is not serialized, so the function
        // refuses to run in any non-client context.
        Ensure.That(this.BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, $"SharedFunction RecipeMultiblendCheckPostProcessingValidity requires RecipeMultiblendSharedState");

        // The cast throws InvalidCastException if the pass-through object is of another type.
        var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;

        var checkValidityArg = args.Json.FromJson<RecipeMultiblendCheckPostProcessingValidityArg>();
        var allRecipeIds = checkValidityArg.RecipeIds;

        var errorMessages = new FormulaMessageRowCollection();

        List<int> mainRecipeIds;
        List<int> includedRecipeIdsWithoutMain;

        // With no recipe ids, nothing is synced or checked, and both id lists come back empty from
        // the else branch.
        if (allRecipeIds.Count > 0)
        {
            // Sync runs before the dimension data is read, so the formulas and related data below
            // come from the synced state.
            await sharedState.SyncDataForOptimization();

            var currentDimensionId = sharedState.CurrentDimensionId;
            var dimensionData = await sharedState.Dimensions.GetDimensionData(currentDimensionId);

            var sharedStateMainRecipes = CollectMainRecipes(
                allRecipeIds,
                dimensionData.Formulas,
                dimensionData.DimensionFormulaRelatedData,
                checkValidityArg.IncludedRecipesByMainRecipeId,
                out mainRecipeIds,
                out includedRecipeIdsWithoutMain);

            var formulaDataHelper = new FormulaDataHelper(this.BusinessServices);
            // Only the main recipes chosen by CollectMainRecipes get their models initialised
            // here, not every requested recipe.
            await formulaDataHelper.InitializeRecipeModelsPostProcessing(
                this.Entity,
                currentDimensionId,
                sharedStateMainRecipes,
                dimensionData.ForecastList,
                dimensionData.Formulas,
                sharedState.GlobalFormulaRelatedData,
                dimensionData.DimensionFormulaRelatedData,
                sharedState.ExternalConstraintsById,
                sharedState.INutrientsById);

            // Keyed by plain int id so the per-recipe loop can look up each requested recipe;
            // ToDictionary throws if two recipe formulas share an id.
            var sharedStateRecipesById = dimensionData.Formulas.Values
                .Where(x => x.IsRecipe && allRecipeIds.Contains(x.Id))
                .ToDictionary(x => x.Id);

            // Each list type is cached before Get reads it; the same order is followed for product
            // masters, folders and recipe templates.
            await this.BusinessServices.ListObjectCache.CacheListObjects<ListRecipe>(allRecipeIds);
            var cachedRecipesById = this.BusinessServices.ListObjectCache.Get<ListRecipe>(allRecipeIds)
                .ToDictionary(x => x.Id);

            await this.BusinessServices.ListObjectCache.CacheListObjects<ListProductMaster>();
            var cachedProductMasters = this.BusinessServices.ListObjectCache.Get<ListProductMaster>().ToList();

            // Joins each requested recipe id to the product masters whose RecipeId equals it; the
            // int? cast matches the nullable RecipeId, so masters without a recipe never join.
            var linkedProductMasterIdsUsedInCompositions = allRecipeIds
                .Join(cachedProductMasters, x => (int?)x, x => x.RecipeId, (recipeId, productMaster) => productMaster.Id)
                .ToHashSet();

            // Gathers the original product master ids from the material trees of main recipes that
            // include a master.
            var productIds = sharedStateMainRecipes
                .Where(x => x.HasIncludedMaster)
                .Select(x => dimensionData.DimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(x.Model.TypedId))
                .SelectMany(x => x.GetOriginalProductMasterIds())
                .ToHashSet();

            // The set now holds masters both linked to a requested recipe and used inside a
            // composition. Example: recipe 10 links master 40 and master 40 sits in main recipe
            // 3's tree, so 40 stays.
            linkedProductMasterIdsUsedInCompositions.IntersectWith(productIds);

            if (linkedProductMasterIdsUsedInCompositions.Any())
            {
                // Yields recipe ids, not product master ids, one per matching link, so the rows
                // below point at recipes; a recipe linked to two such masters gets two rows.
                var productMasterIdsWithActiveProductInCompositionIdsByRecipeId = allRecipeIds
                    .Join(cachedProductMasters, x => (int?)x, x => x.RecipeId, (recipeId, productMaster) => new { recipeId, productMaster })
                    .Where(x => linkedProductMasterIdsUsedInCompositions.Contains(x.productMaster.Id))
                    .Select(x => x.recipeId);

                errorMessages.AddRange(productMasterIdsWithActiveProductInCompositionIdsByRecipeId.Select(productMasterId => new FormulaMessageRow(
                    NorrorelTypedId.Create(BestmixDomainType.Recipe, productMasterId),
                    new TokenWithParameters(BestmixToken.ErrMsg_PostProcessingForProductMasterWithActiveProductAlsoInComposition))));
            }

            // Per-recipe checks are skipped entirely when the composition check produced any
            // error.
            if (!errorMessages.Any())
            {
                await this.BusinessServices.ListObjectCache.CacheListObjects<ListFolder>();
                var folders = this.BusinessServices.ListObjectCache.Get<ListFolder>().ToList();

                // Product folders are keyed by code and product master folders by id, so a master
                // folder maps to the product folder with the same code; ToDictionary throws if two
                // product folders share a code.
                var productFolderIdsByCode = folders
                    .Where(x => x.DomainTypeName == BestmixDomainType.Product.Name)
                    .ToDictionary(x => x.Code, x => x.Id);

                var productMasterFolderCodesById = folders
                    .Where(x => x.DomainTypeName == BestmixDomainType.ProductMaster.Name)
                    .ToDictionary(x => x.Id, x => x.Code);

                foreach (var recipeId in allRecipeIds)
                {
                    var multiblendRecipe = sharedStateRecipesById.GetValueForKey(recipeId);

                    var cachedRecipe = cachedRecipesById.GetValueForKey(recipeId);

                    // Errors from every recipe are accumulated; a failing recipe does not stop the
                    // loop.
                    var recipeValidityErrors = await CheckRecipeValidity(
                        cachedRecipe,
                        multiblendRecipe,
                        allRecipeIds,
                        cachedProductMasters,
                        productFolderIdsByCode,
                        productMasterFolderCodesById);

                    if (recipeValidityErrors.Any())
                    {
                        errorMessages.AddRange(recipeValidityErrors);
                    }
                }
            }
        }
        else
        {
            mainRecipeIds = new();
            includedRecipeIdsWithoutMain = new();
        }

        // On the non-empty path both id lists are the out values of CollectMainRecipes.
        var resultArg = new RecipeMultiblendCheckPostProcessingValidityResult(
            mainRecipeIds,
            includedRecipeIdsWithoutMain,
            errorMessages);

        return FunctionResponse.Ok(resultArg);
    }

    /// <summary>
    /// Chooses the main recipe formulas to model: the requested mains plus one main for each
    /// requested included recipe not already covered by a requested main.
    /// </summary>
    private static List<FormulaData> CollectMainRecipes(
        HashSet<int> allRecipeIds,
        System.Collections.Concurrent.ConcurrentDictionary<NorrorelTypedId, FormulaData> formulasById,
        RecipeMultiblendDimensionFormulaRelatedData formulaRelatedData,
        Dictionary<int, HashSet<int>> includedRecipesByMainRecipeId,
        out List<int> mainRecipeIds,
        out List<int> includedRecipeIdsWithoutMain)
    {
        // Requested ids are split by whether they have an entry in
        // MainRecipeIdsForIncludedRecipeId; ids with an entry are treated as included recipes, the
        // rest as mains.
        var (includedRecipeIds, mainIds) =
            allRecipeIds.Partition(formulaRelatedData.MainRecipeIdsForIncludedRecipeId.ContainsKey);

        mainRecipeIds = mainIds;

        // An included recipe is uncovered when no requested main lists it in the argument's
        // IncludedRecipesByMainRecipeId; main ids absent from that map contribute nothing.
        includedRecipeIdsWithoutMain = includedRecipeIds
            .Except(
                mainRecipeIds
                    .Where(mainRecipeId => includedRecipesByMainRecipeId.ContainsKey(mainRecipeId))
                    .SelectMany(mainRecipeId => includedRecipesByMainRecipeId.GetValueForKey(mainRecipeId)))
            .ToList();

        var allMainRecipeIds = new HashSet<int>();

        if (includedRecipeIdsWithoutMain.Any())
        {
            // The first main of an uncovered included recipe is added unless one of its mains is
            // already present, so several included recipes can share one main. Example: included 7
            // with mains [3, 5] adds 3, then included 8 with mains [5, 3] adds nothing. First()
            // throws if an entry's list is empty.
            foreach (var includedRecipeId in includedRecipeIdsWithoutMain)
            {
                var mainIdsForIncluded = formulaRelatedData.MainRecipeIdsForIncludedRecipeId.GetValueForKey(includedRecipeId);
                if (!mainIdsForIncluded.Any(allMainRecipeIds.Contains))
                {
                    allMainRecipeIds.Add(mainIdsForIncluded.First());
                }
            }
        }

        // Requested mains are added only after the loop, so the loop can still pick a different
        // main for an included recipe even when one of its mains was requested.
        allMainRecipeIds.AddRange(mainRecipeIds);

        // Filters on the formula's int Id, not its typed-id key; an id with no recipe formula is
        // dropped without error.
        return formulasById.Values
            .Where(x => x.IsRecipe && allMainRecipeIds.Contains(x.Id))
            .ToList();
    }

    /// <summary>
    /// Returns the error rows for one recipe, each tied to the recipe's typed id; an empty list
    /// means no check failed.
    /// </summary>
    private async Task<List<FormulaMessageRow>> CheckRecipeValidity(
        ListRecipe cachedRecipe,
        FormulaData multiblendRecipe,
        HashSet<int> allRecipeIds,
        List<ListProductMaster> cachedProductMasters,
        Dictionary<string, int> productFolderIdsByCode,
        Dictionary<int, string> productMasterFolderCodesById)
    {
        var errorMessages = new List<FormulaMessageRow>();

        // A blocked recipe is rejected unless the user holds the ignore-blocked permission.
        if (cachedRecipe.BlockedRecipe &&
            !this.BusinessServices.Context.Permissions.HasFunctionPermission(
                BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe))
        {
            errorMessages.Add(new FormulaMessageRow(
                NorrorelTypedId.Create(BestmixDomainType.Recipe, cachedRecipe.Id),
                new TokenWithParameters(BestmixToken.ErrMsg_BlockedMaterials)));
        }

        // A composition that does not total as Check100Percent requires is reported, but checking
        // continues.
        if (!Check100Percent(multiblendRecipe))
        {
            errorMessages.Add(new FormulaMessageRow(
                NorrorelTypedId.Create(BestmixDomainType.Recipe, cachedRecipe.Id),
                new TokenWithParameters(BestmixToken.ErrMsg_CompositionNot100Percent)));
        }

        // When the recipe id is in the requested set, every master linked by RecipeId counts;
        // otherwise a master must also match the recipe's code, customer and site.
        var existingProductMasters = allRecipeIds.Contains(cachedRecipe.Id)
            ? cachedProductMasters.Where(x =>
                x.RecipeId == cachedRecipe.Id).ToList()
            : cachedProductMasters.Where(x =>
                x.RecipeId == cachedRecipe.Id &&
                x.Code == cachedRecipe.Code &&
                x.CustomerId == cachedRecipe.CustomerId &&
                x.SiteId == cachedRecipe.SiteId).ToList();

        // With no product master yet, the settings for creating one from the recipe template must
        // exist and be usable.
        if (!existingProductMasters.Any())
        {
            // TemplateId must have a value here; .Value throws InvalidOperationException
            // otherwise.
            await this.BusinessServices.ListObjectCache.CacheListObjects<ListRecipeTemplate>(new List<int> { cachedRecipe.TemplateId.Value });
            var recipeTemplate = this.BusinessServices.ListObjectCache.Get<ListRecipeTemplate>(cachedRecipe.TemplateId.Value);

            var interfaceSetting = new ApplicationSettings(this.BusinessServices.Context).ApplicationSettingsByKey
                .GetValueForKey(BestmixApplicationSettingKey.Product_ProductMasterDetails.Name)?.Value as
                ProductMasterDetailSettings;

            // The settings entry is found by a domain key built only from the recipe template id.
            var key = new ProductMasterDetailsSettingValue
            {
                RecipeTemplateId = (int)cachedRecipe.TemplateId
            }.DomainKey;

            var productMasterFolderId = interfaceSetting?.SettingValues?.GetByDomainKey(key)?.ProductMasterFolderId;
            var productMasterTemplateId = interfaceSetting?.SettingValues?.GetByDomainKey(key)?.ProductMasterTemplateId;

            // Short-circuits, so read permission on the product master template is queried only
            // when a template id is configured.
            var canViewInUse = productMasterTemplateId.HasValue &&
                await this.BusinessServices.SecurityManager.HasEntityPermission(
                    productMasterTemplateId.Value,
                    BestmixDomainType.ProductMasterTemplate,
                    EntityPermission.Read);

            if (!productMasterFolderId.HasValue)
            {
                errorMessages.Add(new FormulaMessageRow(
                    NorrorelTypedId.Create(BestmixDomainType.Recipe, cachedRecipe.Id),
                    new TokenWithParameters(BestmixToken.ErrMsg_NoProductMasterFolderForRecipeTemplate)
                        .WithParameter(recipeTemplate.Code)
                        .WithParameter(BestmixDomainType.RecipeTemplate.Name)));
            }

            if (!productMasterTemplateId.HasValue || !canViewInUse)
            {
                errorMessages.Add(new FormulaMessageRow(
                    NorrorelTypedId.Create(BestmixDomainType.Recipe, cachedRecipe.Id),
                    new TokenWithParameters(BestmixToken.ErrMsg_NoProductMasterTemplateForRecipeTemplate)
                        .WithParameter(recipeTemplate.Code)
                        .WithParameter(BestmixDomainType.RecipeTemplate.Name)));
            }

            // Returns before the permission checks when any error exists, including blocked or
            // composition errors from above. This guarantees the folder and template ids are
            // present for the casts below.
            if (errorMessages.Any())
            {
                return errorMessages;
            }

            // An unsaved master built from the recipe and the configured folder and template, used
            // for its domain key and for the create-permission check.
            var productMaster = new ProductMaster
            {
                Code = cachedRecipe.Code,
                SiteId = cachedRecipe.SiteId,
                CustomerId = cachedRecipe.CustomerId,
                AnimalTypeId = cachedRecipe.AnimalTypeId,
                FolderId = (int)productMasterFolderId,
                TemplateId = (int)productMasterTemplateId
            };

            // A cached master with the same domain key needs Update permission instead of Create;
            // SingleOrDefault throws if two cached masters share the key.
            var editedPermissionProductMaster = cachedProductMasters.SingleOrDefault(x =>
                x.DomainKey == new NorrorelDomainKey(productMaster));

            if (editedPermissionProductMaster == null)
            {
                if (!await this.BusinessServices.SecurityManager.HasEntityPermission(productMaster, EntityPermission.Create))
                {
                    errorMessages.Add(new FormulaMessageRow(
                        NorrorelTypedId.Create(BestmixDomainType.Recipe, cachedRecipe.Id),
                        new TokenWithParameters(BestmixToken.ErrMsg_NoAccessRightsToCreateProductMaster)));
                }
            }
            else
            {
                if (!await this.BusinessServices.SecurityManager.HasEntityPermission(
                    editedPermissionProductMaster,
                    EntityPermission.Update))
                {
                    errorMessages.Add(new FormulaMessageRow(
                        NorrorelTypedId.Create(BestmixDomainType.Recipe, cachedRecipe.Id),
                        new TokenWithParameters(BestmixToken.ErrMsg_NoAccessRightsToUpdateExistingProductMaster)));
                }
            }

            // The product folder is the one whose code equals the configured product master
            // folder's code.
            var productMasterFolderCode = productMasterFolderCodesById.GetValueForKey(productMasterFolderId.GetValueOrDefault());
            var productFolderId = productFolderIdsByCode.GetValueForKey(productMasterFolderCode);

            // A transient product holding only folder, site, customer and animal type, used to ask
            // whether creating a product there is allowed.
            var product = new Product
            {
                FolderId = productFolderId,
                SiteId = productMaster.SiteId,
                CustomerId = productMaster.CustomerId,
                AnimalTypeId = productMaster.AnimalTypeId,
            };

            if (!await this.BusinessServices.SecurityManager.HasEntityPermission(
                product,
                EntityPermission.Create))
            {
                errorMessages.Add(new FormulaMessageRow(
                    NorrorelTypedId.Create(BestmixDomainType.Recipe, cachedRecipe.Id),
                    new TokenWithParameters(BestmixToken.ErrMsg_NoAccessRightsToCreateProduct)));
            }
        }
        else
        {
            // Each existing master needs Create permission for a product in the product folder
            // sharing its folder's code; each failing master adds its own row.
            foreach (var productMaster in existingProductMasters)
            {
                var productMasterFolderCode = productMaster.Folder.Code;
                var productMasterFolderId = productFolderIdsByCode.GetValueForKey(productMasterFolderCode);

                // The master's animal type is used, falling back to the recipe's when the master
                // has none.
                var product = new Product
                {
                    FolderId = productMasterFolderId,
                    SiteId = productMaster.SiteId,
                    CustomerId = productMaster.CustomerId,
                    AnimalTypeId = productMaster.AnimalTypeId ?? cachedRecipe.AnimalTypeId,
                };

                if (!await this.BusinessServices.SecurityManager.HasEntityPermission(
                        product,
                        EntityPermission.Create))
                {
                    errorMessages.Add(new FormulaMessageRow(
                        NorrorelTypedId.Create(BestmixDomainType.Recipe, cachedRecipe.Id),
                        new TokenWithParameters(BestmixToken.ErrMsg_NoAccessRightsToCreateProduct)));
                }
            }
        }

        return errorMessages;
    }

    /// <summary>
    /// Absolute-composition recipes pass with any non-zero total, since the total is then compared
    /// with itself. Others must total the evaporation factor within 1e-06. Example: a factor of 1.0
    /// with amounts 0.6 and 0.4 passes, while 0.6 and 0.3, totalling 0.9, fails.
    /// </summary>
    private static bool Check100Percent(FormulaData recipe)
    {
        // Null amounts count as zero.
        double totalPercentage = recipe.Composition.Sum(x => x.AmountAbsolute ?? 0d);

        // A near-zero total fails even if the evaporation factor is also zero.
        if (Math.Abs(totalPercentage) < 1e-06)
        {
            return false;
        }

        var normFactor = recipe.HasAbsoluteComposition
            ? totalPercentage
            : recipe.EvaporationFactor;

        return Math.Abs(totalPercentage - normFactor) <= 1e-06;
    }
}
