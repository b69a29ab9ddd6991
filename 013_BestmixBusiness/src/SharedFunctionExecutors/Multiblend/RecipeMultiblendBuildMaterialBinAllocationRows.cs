/*
 * Builds the material rows of a multiblend recipe's bin-allocation grid for the current dimension.
 * Execute gathers the shared state, the dimension mapping, optional production consumption and the
 * main-combination internal constraints per site. It then calls AddMaterialForSite once for the
 * main level (site -1) and once per distinct participating site of each eligible material.
 * AddMaterialForSite adds one row per call, with consumption figures and one bool per constraint
 * of that site. It also increments NumberUsed on the shared constraint objects, so summary rows
 * are appended only after every material row exists.
 */
namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes;
    using Norrorel.Framework.Core;
    using Norrorel.Framework.Exceptions;
    using Norrorel.Framework.Extensions;
    using Bestmix.Business.Calculation;
    using Bestmix.Business.Helpers.Multiblend;
    using Bestmix.Domain.NorrorelEnums;
    using Bestmix.Domain.Blobs;
    using Bestmix.Domain.DomainObjects.Multiblend;
    using Bestmix.Domain.Dtos.Formulas;
    using Bestmix.Domain.Dtos.Multiblend;
    using Bestmix.Domain.Dtos.Multiblend.Rows;
    using Bestmix.Domain.FunctionArguments.Multiblend;
    using Bestmix.Domain.Helpers;

    [ExecutesSharedFunction(nameof(RecipeMultiblendBuildMaterialBinAllocationRows), false)]
    public class RecipeMultiblendBuildMaterialBinAllocationRows : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // The shared state arrives as PassThroughObject, which the check's message says is not
            // serialized, so the executor must run in a client context.
            Ensure.That(this.BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendBuildMaterialBinAllocationRows requires RecipeMultiblendSharedState");

            var recipeMultiblendBinAllocation = args.Json.FromJson<RecipeMultiblendBuildMaterialBinAllocationRowsArg>();
            Ensure.That(recipeMultiblendBinAllocation != null, "SharedFunction RecipeMultiblendBuildMaterialBinAllocationRows requires RecipeMultiblendBuildMaterialBinAllocationRowsArg");

            var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;

            var isSolutionAvailable = recipeMultiblendBinAllocation.IsSolutionAvailable;
            var applyStock = recipeMultiblendBinAllocation.ApplyStock;
            var isMultiDimension = Entity.IsMultiDimension;
            var materialRows = new RecipeMultiblendMaterialBinAllocationRowCollection();

            var materialsHelper = new RecipeMultiblendMaterialsHelper(BusinessServices, sharedState, Entity);

            await UnitConverterFactory.BuildUnitConsumptionConverter(BusinessServices);
            var useRecipeVersions = BusinessServices.ApplicationSettings.UseRecipeVersions;

            // Awaited before CurrentDimensionId is read, so every later lookup uses the id as it
            // stands after the sync.
            await sharedState.SyncDataForOptimization();
            var currentDimensionId = sharedState.CurrentDimensionId;

            var recipesAndSitesByMaterialTypedId = await materialsHelper.GetRecipesAndSitesByMaterialTypedId(currentDimensionId);

            var takeFutureDimensionsIntoAccount = sharedState.GlobalFormulaRelatedData.MultiblendMaterialsCache.TakeFutureDimensionsIntoAccount;

            var dimensions = sharedState.Dimensions;
            await dimensions.GetDimensionData(currentDimensionId);
            var dimensionHelper = new RecipeMultiblendDimensionHelper(Entity);
            // Two dimension ids are in play: currentDimensionId drives the data lookups, while the
            // mapped id filters constraints and is stamped on every row.
            var mappedDimensionId = dimensionHelper.GetMappedDimensionId(currentDimensionId);

            Dictionary<NorrorelTypedId, Dictionary<int, double?>> visualProductConsumptionByMaterialIdBySiteId;
            // Production consumption is loaded only when the compare-with-production check passes
            // and a solution exists. Otherwise an empty dictionary is used, so the per-material
            // lookup below finds nothing.
            if (RecipeMultiblendDataHelper.CheckCompareWithProduction(BusinessServices.Context.Permissions, Entity) && isSolutionAvailable)
            {
                visualProductConsumptionByMaterialIdBySiteId = await materialsHelper.GetMaterialConsumptionByFormulaTypedIdByCachedModelDimensionIdAsync(currentDimensionId);
            }
            else
            {
                visualProductConsumptionByMaterialIdBySiteId = [];
            }

            // Only materials that occur on the main level get rows. Materials used solely in
            // sub-levels are dropped here.
            var materialsByMaterialDomainKeyAndSiteId = recipesAndSitesByMaterialTypedId.Values.Where(x => x.HasMainLevelOccurrence).ToList();

            // Only MainComb constraints of the mapped dimension are kept, grouped by site and
            // sorted by Id so the bool columns have a stable order. NumberUsed is reset to zero
            // inside the Select, which runs during ToList, so counts from an earlier build don't
            // accumulate.
            var internalMaterialContraintsBySiteId = Entity.InternalMaterialConstraints
                .Where(x => x.ExtraConstraintType == BestmixInternalMaterialConstraintType.MainComb && x.DimensionId == mappedDimensionId)
                .GroupBy(x => x.SiteId)
                .ToDictionary(
                    x => x.Key,
                    x => x.OrderBy(x => x.Id).Select(x =>
                    {
                        x.NumberUsed = 0;
                        return x;
                    }).ToList());

            foreach (var formulaProjectMaterialModule in materialsByMaterialDomainKeyAndSiteId)
            {
                var material = formulaProjectMaterialModule.FirstProjectMaterial;

                var matches = true;
                // With future dimensions taken into account, a material is shown only if its first
                // dimension is the current one or one already passed. Otherwise every main-level
                // material is shown.
                if (takeFutureDimensionsIntoAccount)
                {
                    matches = dimensionHelper.IsCurrentOrPassedDimension(formulaProjectMaterialModule.FirstDimensionId, currentDimensionId);
                }

                if (matches)
                {
                    // Looked up once per material and shared by all of its site rows.
                    var materialDimensionSpread = visualProductConsumptionByMaterialIdBySiteId.GetValueForKey(material.MaterialTypedId);
                    //First parentSiteId == -1 => look for constraints of MAIN level (so all sites of main levels)
                    AddMaterialForSite(materialRows, isSolutionAvailable, -1, mappedDimensionId, material, materialDimensionSpread, internalMaterialContraintsBySiteId, materialsHelper, isMultiDimension, applyStock, useRecipeVersions);

                    // Distinct gives one row per site even when several main recipes share a site.
                    // For example, site ids 3, 3 and 5 yield rows for -1, 3 and 5.
                    foreach (var parentSiteId in formulaProjectMaterialModule.ParticipatingMainRecipeIdsWithSiteId.Select(x => x.SiteId).Distinct())
                    {
                        AddMaterialForSite(materialRows, isSolutionAvailable, parentSiteId, mappedDimensionId, material, materialDimensionSpread, internalMaterialContraintsBySiteId, materialsHelper, isMultiDimension, applyStock, useRecipeVersions);
                    }
                }
            }

            // Runs after all rows are added, so NumberUsed on every constraint holds its final
            // count.
            RecipeMultiblendMaterialBinAllocationRowHelper.AddSummaryRowsForBinAllocationConstraints(materialRows, internalMaterialContraintsBySiteId, mappedDimensionId);

            // Returns, per site, the constraint ids in the same Id order used for the bool values,
            // together with the rows.
            return FunctionResponse.Ok(new RecipeMultiblendBuildMaterialBinAllocationRowsResult(
                internalMaterialContraintsBySiteId.ToDictionary(kv => kv.Key, kv => kv.Value.Select(x => x.Id).ToList()), materialRows));
        }

        /// <summary>
        /// Adds one row for a material at one site, where -1 means the main level. Consumption
        /// comes from a consumption constraint when stock is applied or the recipe is
        /// multi-dimensional, and from a market constraint otherwise.
        /// </summary>
        private static void AddMaterialForSite(RecipeMultiblendMaterialBinAllocationRowCollection result, bool isSolutionAvailable, int parentSiteId, int? mappedDimensionId,
            FormulaProjectMaterial material,
            Dictionary<int, double?> visualProductConsumptionBySiteId,
            Dictionary<int, List<FormulaProjectInternalMaterialConstraint>> internalMaterialContraintsBySiteId,
            RecipeMultiblendMaterialsHelper materialsHelper,
            bool isMultiDimension, bool applyStock, bool useRecipeVersion)
        {
            // Passed to SetConsumptionsAndBinAllocations while still empty. The per-constraint
            // values are added to it further down.
            var binAllocationValues = new List<RecipeMultiblendMaterialBinAllocationValue>();

            RecipeMultiblendMaterialBinAllocationRow newRow;
            //Full calc requires stock level constraints to be set. 
            //However, no stock => no need for it and only using MarketConstraints (to make the full model simpler AND the results more natural)
            if (applyStock || isMultiDimension)
            {
                var materialConsumptionConstraint = materialsHelper.GetOrCreateMaterialConsumptionConstraintForSite(material.MaterialTypedId, parentSiteId, mappedDimensionId,
                    isSolutionAvailable, visualProductConsumptionBySiteId);
                newRow = new RecipeMultiblendMaterialBinAllocationRow(material, parentSiteId, mappedDimensionId, useRecipeVersion)
                    .SetConsumptionsAndBinAllocations(materialConsumptionConstraint.VisualConsumption, materialConsumptionConstraint.VisualProductConsumption, binAllocationValues);
            }
            else
            {
                var materialMarketConstraint = materialsHelper.GetOrCreateMaterialMarketConstraintForSite(material.MaterialTypedId, parentSiteId, mappedDimensionId,
                    isSolutionAvailable, visualProductConsumptionBySiteId);
                newRow = new RecipeMultiblendMaterialBinAllocationRow(material, parentSiteId, mappedDimensionId, useRecipeVersion)
                    .SetConsumptionsAndBinAllocations(materialMarketConstraint.VisualConsumption, materialMarketConstraint.VisualProductConsumption, binAllocationValues);
            }

            // For parentSiteId -1 this picks up the constraints grouped under site -1. A site with
            // no constraints gets a row with no allocation values.
            var internalConstraintsForSite = internalMaterialContraintsBySiteId.GetValueForKey(parentSiteId);
            if (internalConstraintsForSite.IsNotNullOrEmpty())
            {
                var materialKey = material.CreateMaterialDomainKey();
                foreach (var internalMaterialConstraint in internalConstraintsForSite)
                {
                    var num = internalMaterialConstraint.Constraints.NumeratorConstraints.GetByDomainKey(materialKey);
                    // A constraint counts as applied to this material only if its numerator
                    // contains the material's domain key with a non-zero factor.
                    var isAllocationApplied = num is not null && num.Factor != 0;
                    binAllocationValues.Add(new RecipeMultiblendMaterialBinAllocationValue(internalMaterialConstraint.Id,
                        isAllocationApplied, NorrorelDataType.Bool, false));
                    // NumberUsed counts only materials that are actually consumed. A null
                    // VisualConsumption counts as 0, and anything not above 0.00001 is treated as
                    // zero, so a value of 0.000005 with an applied constraint is not counted.
                    if ((newRow.VisualConsumption ?? 0) > 0.00001 && isAllocationApplied)
                    {
                        internalMaterialConstraint.NumberUsed++;
                    }
                }
            }

            // Added last, after its allocation values are filled. Rows keep the material order
            // from Execute, with each material's main-level row first.
            result.Add(newRow);
        }
    }
}
