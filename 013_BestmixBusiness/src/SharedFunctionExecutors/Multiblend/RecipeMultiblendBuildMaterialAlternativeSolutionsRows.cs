/*
 * Builds the material bin-allocation rows for one alternative solver solution in one dimension.
 * Execute reads the caller's argument and the in-memory shared state, then loads the material
 * recipes and sites, the solution's consumption converted to the unit system, and optionally the
 * production consumption. It fills NumberUsed on each active internal constraint, emits rows per
 * material through AddMaterialForSite, and then appends summary rows. The response carries the
 * rows and, per site, the constraint ids in the same order as each row's constraint values.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    [ExecutesSharedFunction("RecipeMultiblendBuildMaterialAlternativeSolutionsRows")]
    public class RecipeMultiblendBuildMaterialAlternativeSolutionsRows : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendBuildMaterialAlternativeSolutionsRows requires RecipeMultiblendSharedState");

            var arg = args.Json.FromJson<RecipeMultiblendBuildMaterialAlternativeSolutionsRowsArg>();
            Ensure.That(arg != null, "SharedFunction RecipeMultiblendBuildMaterialAlternativeSolutionsRows requires RecipeMultiblendBuildMaterialAlternativeSolutionsRowsArg");

            var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
            // Multi-dimension entities use the dimension the caller chose. Otherwise the shared
            // state's current dimension is used.
            int dimensionId = Entity.IsMultiDimension ? arg.SelectedDimensionId : sharedState.CurrentDimensionId;
            int solutionIndex = arg.SolutionIndex;
            var materialRows = new RecipeMultiblendMaterialBinAllocationRowCollection();
            var materialsHelper = new RecipeMultiblendMaterialsHelper(BusinessServices, sharedState, Entity);
            var unitConverter = await UnitConverterFactory.BuildUnitConsumptionConverter(BusinessServices);
            bool useRecipeVersions = BusinessServices.ApplicationSettings.UseRecipeVersions;

            // This is awaited before any lookup below, so the recipes, dimension data and solution
            // are all read from synchronized shared state.
            await sharedState.SyncDataForOptimization();

            Dictionary<NorrorelTypedId, RecipeMultiblendMaterialForDimension> recipesAndSitesByMaterialTypedId = await materialsHelper.GetRecipesAndSitesByMaterialTypedId(dimensionId);
            bool takeFutureDimensionsIntoAccount = sharedState.GlobalFormulaRelatedData.MultiblendMaterialsCache.TakeFutureDimensionsIntoAccount;
            await sharedState.Dimensions.GetDimensionData(dimensionId);

            var dimensionHelper = new RecipeMultiblendDimensionHelper(Entity);
            // The mapped id can be null. It filters the constraints and is passed on to every row
            // and to the summary rows, while the unmapped dimensionId is still used for
            // consumption lookups.
            int? mappedDimensionId = dimensionHelper.GetMappedDimensionId(dimensionId);

            Dictionary<NorrorelTypedId, Dictionary<int, double?>> visualConsumptionBySiteIdByMaterialTypedId;
            Dictionary<int, List<NorrorelTypedId>> usedMaterialTypedIdsBySiteId;
            // When IsDirty reports true for Idle, the alternative solution is not read. Both maps
            // stay empty, so every row gets a null consumption and every NumberUsed becomes 0.
            if (sharedState.ChangeManagement.SolverStatus.IsDirty(MultiblendSolverStatus.Idle))
            {
                visualConsumptionBySiteIdByMaterialTypedId = new Dictionary<NorrorelTypedId, Dictionary<int, double?>>();
                usedMaterialTypedIdsBySiteId = new Dictionary<int, List<NorrorelTypedId>>();
            }
            else
            {
                var optimizer = new MultiblendOptimizer(BusinessServices, Entity, sharedState);
                var alternative = await optimizer.GetAlternativeSolution(solutionIndex);
                // This is the converted value of one base unit, so multiplying by it converts each
                // base consumption. If it is null, every consumption becomes null and none passes
                // the usage threshold below.
                double? factorConsumption = unitConverter.ConvertValueFromBaseToUnitSystem(1);
                List<RecipeMultiblendAlternativeSolutionResult.ConsumptionValue> materialConsumptionDimensionIdsOnly = alternative.MaterialConsumption
                    .Where(x => x.DimensionId == dimensionId)
                    .ToList();
                // Take entries (M1, site 3, 2.0) and (M1, site 5, 0.0) with a factor of 1000. They
                // give M1 -> {3: 2000, 5: 0}. A second entry for the same material and site in
                // this dimension would make ToDictionary throw.
                visualConsumptionBySiteIdByMaterialTypedId = materialConsumptionDimensionIdsOnly.GroupBy(x => x.MaterialTypedId).ToDictionary(x => x.Key, x =>
                    x.ToDictionary(g => g.SiteId, g => g.Consumption * factorConsumption)
                );
                // Only converted consumptions above 1e-05 count as used. In the example above,
                // site 5 still gets a key, but with an empty list.
                usedMaterialTypedIdsBySiteId = materialConsumptionDimensionIdsOnly
                  .GroupBy(x => x.SiteId)
                  .ToDictionary(x => x.Key, x => x
                  .Where(y => y.Consumption * factorConsumption > 1e-05)
                  .Select(y => y.MaterialTypedId).ToList());
            }

            Dictionary<NorrorelTypedId, Dictionary<int, double?>> visualProductConsumptionBySiteIdByMaterialTypedId;
            bool compareWithProduction = RecipeMultiblendDataHelper.CheckCompareWithProduction(BusinessServices.Context.Permissions, Entity);
            if (compareWithProduction)
            {
                // Production consumption is only fetched when the permission and entity check
                // allows it. Otherwise the map is empty and productionConsumption is null on every
                // row.
                visualProductConsumptionBySiteIdByMaterialTypedId = await materialsHelper.GetMaterialConsumptionByFormulaTypedIdByCachedModelDimensionIdAsync(dimensionId);
            }
            else
            {
                visualProductConsumptionBySiteIdByMaterialTypedId = new Dictionary<NorrorelTypedId, Dictionary<int, double?>>();
            }

            // Only materials with a main-level occurrence produce rows.
            var materialRow = recipesAndSitesByMaterialTypedId.Values.Where(x => x.HasMainLevelOccurrence).ToList();

            // All MainComb constraints for the mapped dimension are kept as columns, including
            // unused ones. Only those with Use set get NumberUsed recalculated below.
            var internalMaterialConstraints = Entity.InternalMaterialConstraints.Where(x => x.ExtraConstraintType == BestmixInternalMaterialConstraintType.MainComb && x.DimensionId == mappedDimensionId).ToList();

            foreach (var internalMaterialConstraint in internalMaterialConstraints.Where(ic => ic.Use))
            {
                var numeratorConstraintTypedMaterialIds = internalMaterialConstraint.Constraints.NumeratorConstraints.Where(numc => numc.Factor != 0).Select(numc => numc.MaterialTypedId);
                // The site may have no entry in the used-materials map, for example when the
                // solver state is dirty and the map is empty. A missing entry then counts as zero
                // used materials.
                var usedInSite = usedMaterialTypedIdsBySiteId.GetValueForKey(internalMaterialConstraint.SiteId);
                // This counts the distinct used materials of the site that appear in the numerator
                // with a nonzero factor. For example, used {A, B, C} and numerator {B, C, D} give
                // 2.
                internalMaterialConstraint.NumberUsed = usedInSite?.Intersect(numeratorConstraintTypedMaterialIds).Count() ?? 0;
            }

            // Ordering by Id fixes the column order. AddMaterialForSite iterates these lists, and
            // the result exposes their ids in that same order.
            Dictionary<int, List<FormulaProjectInternalMaterialConstraint>> internalMaterialContraintsBySiteId = internalMaterialConstraints.GroupBy(x => x.SiteId).ToDictionary(x => x.Key, x => x.OrderBy(a => a.Id).ToList());

            foreach (var material in materialRow)
            {
                var firstMaterial = material.FirstProjectMaterial;
                bool currentOrPassedDimension = true;
                // When future dimensions are considered, materials for which
                // IsCurrentOrPassedDimension returns false get no rows at all.
                if (takeFutureDimensionsIntoAccount)
                {
                    currentOrPassedDimension = dimensionHelper.IsCurrentOrPassedDimension(material.FirstDimensionId, dimensionId);
                }
                if (currentOrPassedDimension)
                {
                    var visualConsumptionBySiteId = visualConsumptionBySiteIdByMaterialTypedId.GetValueForKey(firstMaterial.MaterialTypedId);
                    var visualProductConsumptionBySiteId = visualProductConsumptionBySiteIdByMaterialTypedId.GetValueForKey(firstMaterial.MaterialTypedId);
                    // Each material first gets a row with parent site -1. The consumption maps and
                    // constraint map are looked up with that key too.
                    AddMaterialForSite(materialRows, -1, mappedDimensionId, firstMaterial, visualConsumptionBySiteId, visualProductConsumptionBySiteId, internalMaterialContraintsBySiteId, useRecipeVersions);
                    // Several participating recipes can share a site, so Distinct keeps it to one
                    // row per site.
                    foreach (int siteId in material.ParticipatingMainRecipeIdsWithSiteId.Select(x => x.SiteId).Distinct())
                    {
                        AddMaterialForSite(materialRows, siteId, mappedDimensionId, firstMaterial, visualConsumptionBySiteId, visualProductConsumptionBySiteId, internalMaterialContraintsBySiteId, useRecipeVersions);
                    }
                }
            }

            // Summary rows are appended after all material rows, using the same ordered
            // constraints and mapped dimension.
            RecipeMultiblendMaterialBinAllocationRowHelper.AddSummaryRowsForBinAllocationConstraints(materialRows, internalMaterialContraintsBySiteId, mappedDimensionId);

            // The constraint lists are reduced to their ids per site, preserving the Id order used
            // for the row values.
            var result = new RecipeMultiblendBuildMaterialBinAllocationRowsResult(internalMaterialContraintsBySiteId.ToDictionary(kv => kv.Key, kv => kv.Value.Select(x => x.Id).ToList()), materialRows);
            return FunctionResponse.Ok(result);
        }

        /// <summary>
        /// Builds and appends a single row for one material under parentSiteId. Consumption and
        /// production consumption are looked up by that site id and are null when either map or the
        /// key is missing. One bool value is produced per constraint of that site, in list order.
        /// </summary>
        private static void AddMaterialForSite(RecipeMultiblendMaterialBinAllocationRowCollection result, int parentSiteId, int? mappedDimensionId, FormulaProjectMaterial material, Dictionary<int, double?>? visualConsumptionBySiteId, Dictionary<int, double?>? visualProductConsumptionBySiteId, Dictionary<int, List<FormulaProjectInternalMaterialConstraint>>? internalMaterialContraintsBySiteId, bool useRecipeVersions)
        {
            var constraintValues = new List<RecipeMultiblendMaterialBinAllocationValue>();

            double? consumption = visualConsumptionBySiteId?.GetValueForKey(parentSiteId);
            double? productionConsumption = visualProductConsumptionBySiteId?.GetValueForKey(parentSiteId);
            List<FormulaProjectInternalMaterialConstraint>? formulaProjectInternalMaterialConstraints = internalMaterialContraintsBySiteId.GetValueForKey(parentSiteId);
            if (formulaProjectInternalMaterialConstraints.IsNotNullOrEmpty())
            {
                // The material's domain key is what identifies it among a constraint's numerator
                // entries.
                string materialKey = material.CreateMaterialDomainKey();
                foreach (var constraint in formulaProjectInternalMaterialConstraints)
                {
                    var numeratorConstraint = constraint.Constraints.NumeratorConstraints.GetByDomainKey(materialKey);
                    // A material is marked true only if it is in the numerator with a nonzero
                    // factor. This is the same filter that decides what counts toward NumberUsed.
                    var value = numeratorConstraint != null && numeratorConstraint.Factor != 0;
                    constraintValues.Add(new RecipeMultiblendMaterialBinAllocationValue(constraint.Id, value, NorrorelDataType.Bool, false));
                }
            }

            // An empty constraintValues list is passed when the site has no constraints, so the
            // row is still added.
            var row = new RecipeMultiblendMaterialBinAllocationRow(material, parentSiteId, mappedDimensionId, useRecipeVersions).SetConsumptionsAndBinAllocations(consumption, productionConsumption, constraintValues);
            result.Add(row);
        }
    }
}
