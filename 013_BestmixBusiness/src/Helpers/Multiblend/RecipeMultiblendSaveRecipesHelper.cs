/*
 * Builds the arguments for writing changed multiblend recipe data to a staging table as JSON
 * batches, one or more per dimension. CreateStagingArguments picks the dimensions to process. For
 * each one it can first refresh the main material constraints that included recipes use, then
 * turns each non-fixed recipe formula with dirty changes into a save row via AddRowWithChanges.
 * Rows are grouped so that a participating main recipe and the included recipes in its material
 * tree go into the same batch. FlushBatch serializes a batch and empties the batch list and id
 * set, which are reused across flushes. The batch size limit comes from configuration and defaults
 * to 500.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Extensions;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Models;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.Blobs.Swing.Deviations;

namespace Bestmix.Business.Helpers.Multiblend
{
    /// <summary>
    /// Keeps only the entity and the services between calls; every collection used while building
    /// batches is created inside CreateStagingArguments, so repeated calls do not share batch
    /// state.
    /// </summary>
    public sealed class RecipeMultiblendSaveRecipesHelper
    {
        private readonly IBestmixSharedBusinessServices _businessServices;
        
        private readonly RecipeMultiblend _entity;
        public RecipeMultiblendSaveRecipesHelper(IBestmixSharedBusinessServices businessServices, RecipeMultiblend entity)
        {
            _entity = entity;
            _businessServices = businessServices;
        }

        /// <summary>
        /// Returns the batches of all processed dimensions in dimension order, each element holding
        /// one serialized batch and its row count; dimensions are loaded and handled one after
        /// another, not in parallel.
        /// </summary>
        public async Task<List<RecipeMultiblendSaveRecipesToStagingTableArg>> CreateStagingArguments(
            RecipeMultiblendSaveRecipesArg saveRecipesArgs, RecipeMultiblendSharedState sharedState, Guid jobId, int currentDimensionId, bool swingPerAnimalType)
        {
            var dimensionHelper = new RecipeMultiblendDimensionHelper(_entity);

            // For a multi-dimension entity the list starts at sharedState.FirstDimensionId and
            // currentDimensionId is not used; otherwise only currentDimensionId is processed.
            var dimensionIds = _entity.IsMultiDimension
                ? dimensionHelper.GetOrderedListOfCurrentAndFutureDimensionIds(sharedState.FirstDimensionId)
                : new List<int> { currentDimensionId };

            var saveRecipesToStagingTableArguments = new List<RecipeMultiblendSaveRecipesToStagingTableArg>();

            foreach (var dimensionId in dimensionIds)
            {
                // A dimension id of 0 is written to the batch as null, so 0 becomes null and 7
                // stays 7.
                var dbDimensionId = dimensionId != 0 ? (int?)dimensionId : null;

                var dimensionData = await sharedState.Dimensions.GetDimensionData(dimensionId);
                var helper = new MultiblendForecastHelper(_entity, dimensionData.ForecastList);

                // The two sets differ only in the second argument; the active set decides whether
                // results are saved and which parent an included recipe is saved under, while the
                // participating set drives the material trees and the batching.
                var activeRecipeIds = helper.GetMainRecipeIdsThatParticipate(dimensionId, false, false);
                var participatingRecipeIds = helper.GetMainRecipeIdsThatParticipate(dimensionId, true, false);

                // Must run before the rows are built, because AddRowWithChanges copies each
                // recipe's UsedMainMaterialConstraints into its save row.
                if (_businessServices.ApplicationSettings.SaveMainConstraintsWithSubrecipe && saveRecipesArgs.SaveLocalConstraints)
                {
                    DetermineUsedMainMaterialConstraints(sharedState, dimensionData);
                }

                // Holds one material tree DTO per participating main recipe, keyed by the plain
                // recipe id; each batch of this dimension receives the whole dictionary, not only
                // the trees of its own rows.
                var materialTreeDTOByMainRecipeId = participatingRecipeIds
                    .Select(id => NorrorelTypedId.Create(BestmixDomainType.Recipe.Name, id))
                    .Select(typedId => (typedId, dimensionData.DimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(typedId)))
                    .Select(t => (t.typedId.Id, t.Item2.ToDTO()))
                    .ToDictionary(t => t.Id, t => t.Item2);

                var recipesToSave = new List<RecipeMultiblendRecipeDataSaveRowModel>();
                // Only recipe formulas are considered; a main formula is skipped when
                // CompositionStateName is Fixed, and an included one when CompositionStateIncName
                // is Fixed.
                dimensionData.Formulas.Values
                    .Where(x => x.IsRecipe)
                    .Where(x => x.IsMainFormula ? x.CompositionStateName != BestmixFormulaCompositionState.Fixed.Name : x.CompositionStateIncName != BestmixFormulaCompositionState.Fixed.Name)
                    .ForEach(formula => AddRowWithChanges(recipesToSave, sharedState, saveRecipesArgs, dimensionData, formula, activeRecipeIds, swingPerAnimalType));

                // A missing or non-numeric setting falls back to a limit of 500 rows per batch.
                if (!int.TryParse(ConfigurationAppSettings.Get("RecipeMultiblendSaveRecipes.MaxStagingSize"), out int maxStagingSize))
                    maxStagingSize = 500;

                // ToDictionary throws if two save rows share an Id.
                var recipesToSaveById = recipesToSave.ToDictionary(x => x.Id);

                // Counts down over the participating recipes so that the last one triggers the
                // final flush.
                int remainingLegalRecipes = participatingRecipeIds.Count;
                var batchRecipeIds = new HashSet<int>();
                var batchToSave = new List<RecipeMultiblendRecipeDataSaveRowModel>();

                //used to group and order recipes together
                foreach (var legalRecipeId in participatingRecipeIds)
                {
                    // Collects the recipe ids in this main recipe's tree plus the main recipe
                    // itself, removes duplicates and keeps only those that have a save row; for
                    // example, main 10 including 20 and 30, where only 10 and 30 changed, yields
                    // the rows of 10 and 30.
                    var txSameRecipe = materialTreeDTOByMainRecipeId[legalRecipeId].MaterialTypedIdByNodeId.Values
                        .Where(x => x.IsRecipe())
                        .Select(x => x.Id)
                        .Append(legalRecipeId)
                        .ToHashSet()
                        .Where(recipesToSaveById.ContainsKey)
                        .Select(id => recipesToSaveById[id])
                        .ToList();

                    // Flushes before adding when the group would push the batch past the limit, so
                    // that a group is not split across batches; with a limit of 500, a batch of
                    // 480 and a group of 30, the 480 rows are flushed and the 30 start a new
                    // batch.
                    if (batchToSave.Count + txSameRecipe.Count > maxStagingSize)
                    {
                        FlushBatch(jobId, saveRecipesToStagingTableArguments, dbDimensionId, materialTreeDTOByMainRecipeId, batchToSave, batchRecipeIds);
                    }

                    foreach (var row in txSameRecipe)
                    {
                        // An included recipe shared by several main recipes is added only once per
                        // batch; because the id set is cleared on flush, it can appear again in a
                        // later batch.
                        if (batchRecipeIds.Add(row.Id))
                        {
                            batchToSave.Add(row);
                        }
                    }

                    remainingLegalRecipes--;
                    // The final flush sends whatever remains after the last participating recipe;
                    // rows whose recipes fall in no participating tree are not staged at all.
                    if (remainingLegalRecipes == 0 && batchToSave.Any())
                    {
                        FlushBatch(jobId, saveRecipesToStagingTableArguments, dbDimensionId, materialTreeDTOByMainRecipeId, batchToSave, batchRecipeIds);
                    }
                }
            }

            return saveRecipesToStagingTableArguments;
        }

        /// <summary>
        /// The row count is read before the list is cleared, and ToJson runs first, so the
        /// serialized batch keeps its rows even though the same list is then emptied for reuse.
        /// </summary>
        private static void FlushBatch(
            Guid jobId,
            List<RecipeMultiblendSaveRecipesToStagingTableArg> saveRecipesToStagingTableArguments,
            int? dbDimensionId,
            Dictionary<int, MaterialTreeDTO> materialTreeDTOByMainRecipeId,
            List<RecipeMultiblendRecipeDataSaveRowModel> batchToSave,
            HashSet<int> batchRecipeIds)
        {
            saveRecipesToStagingTableArguments.Add(
                new RecipeMultiblendSaveRecipesToStagingTableArg(
                    jobId,
                    new RecipeMultiblendSaveRecipesStagingBatch(dbDimensionId, materialTreeDTOByMainRecipeId, batchToSave).ToJson(),
                    batchToSave.Count));

            batchRecipeIds.Clear();
            batchToSave.Clear();
        }

        /// <summary>
        /// Considers each main recipe that has included recipes, non-empty main material
        /// constraints and a dirty material constraint flag, and rebuilds the
        /// UsedMainMaterialConstraints of every recipe in its material tree.
        /// </summary>
        private static void DetermineUsedMainMaterialConstraints(RecipeMultiblendSharedState sharedState, RecipeMultiblendDimensionData dimensionData)
        {
            foreach (var mainRecipeData in dimensionData.Formulas.Values
                    .Where(x => x.Model.IsMainRecipe && x.HasIncludedRecipes && x.MainMaterialConstraints.IsNotNullOrEmpty() && sharedState.ChangeManagement.RecipeChanges.IsDirty(x.Id, FormulaChanges.MaterialConstraint)))
            {
                var includedRecipeTypedIds = dimensionData.DimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId
                    .GetValueForKey(mainRecipeData.Model.TypedId)
                    .GetMaterialTypedIds()
                    .Where(typedId => typedId.IsRecipe())
                    .Distinct();

                var includedRecipeDatas = includedRecipeTypedIds.Select(dimensionData.Formulas.GetValueForKey);
                // Grouped by FormulaTypedId, so each included recipe picks up only the main
                // constraints that point at its own typed id.
                var mainConstraintsByConstraintId = mainRecipeData.MainMaterialConstraints
                    .GroupBy(x => x.FormulaTypedId)
                    .ToDictionary(x => x.Key, x => x.ToList());

                foreach (var includedRecipeData in includedRecipeDatas)
                {
                    // Cleared even when no constraint matches, so an included recipe left without
                    // main constraints ends up with an empty list, not stale entries.
                    includedRecipeData.UsedMainMaterialConstraints.Clear();

                    var mainMaterialConstraints = mainConstraintsByConstraintId.GetValueForKey(includedRecipeData.Model.TypedId);
                    if (mainMaterialConstraints != null)
                    {
                        foreach (var mainMaterialConstraint in mainMaterialConstraints)
                        {
                            // Builds a new object with the values copied, rather than adding the
                            // main constraint instance to the included recipe's list.
                            var usedMaster = new UsedMainMaterialConstraint(mainMaterialConstraint.MaterialTypeName, mainMaterialConstraint.Id,
                                    mainMaterialConstraint.IsConcentrate)
                            {
                                Minimum = mainMaterialConstraint.Minimum,
                                Maximum = mainMaterialConstraint.Maximum,
                                LowerLimit = mainMaterialConstraint.LowerLimit,
                                UpperLimit = mainMaterialConstraint.UpperLimit,
                                RootMinimum = mainMaterialConstraint.RootMinimum,
                                RootMaximum = mainMaterialConstraint.RootMaximum,
                                ConstraintTypeName = mainMaterialConstraint.ConstraintTypeName
                            };

                            includedRecipeData.UsedMainMaterialConstraints.Add(usedMaster);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Change flags are checked against saveId, so an included recipe uses the dirty state of a
        /// parent main recipe; a row is added only when results, constraints or composition state
        /// are to be saved, and swing data on its own never creates a row.
        /// </summary>
        private static void AddRowWithChanges(
            List<RecipeMultiblendRecipeDataSaveRowModel> saveRowModels,
            RecipeMultiblendSharedState sharedState,
            RecipeMultiblendSaveRecipesArg saveRecipesArg,
            RecipeMultiblendDimensionData dimensionData,
            FormulaData recipe,
            HashSet<int> activeRecipeIds,
            bool swingPerAnimalType)
        {
            int saveId;
            if (recipe.IsMainFormula)
            {
                saveId = recipe.Id;
            }
            else
            {
                var parentRecipeIds = dimensionData.DimensionFormulaRelatedData.MainRecipeIdsForIncludedRecipeId.GetValueForKey(recipe.Id);
                // FirstOrDefault on ints returns 0 when no parent is active, which is the case
                // handled next.
                saveId = parentRecipeIds.FirstOrDefault(activeRecipeIds.Contains);

                if (saveId == 0)
                {
                    saveId = parentRecipeIds.First(); // We arbitrarily save it to the first parent's analysis even though it doesn't participate on purpose, to enable display of the concerned
                }
            }

            // Results are saved only when the recipe they are saved under is active, even if the
            // recipe itself is dirty.
            var saveResults = saveRecipesArg.SaveResults && activeRecipeIds.Contains(saveId) && sharedState.ChangeManagement.RecipeChanges.IsDirty(saveId, FormulaChanges.SaveInfo);
            var saveContraints = saveRecipesArg.SaveLocalConstraints &&
                                   (sharedState.ChangeManagement.RecipeChanges.IsDirty(saveId, FormulaChanges.MaterialConstraint) ||
                                    sharedState.ChangeManagement.RecipeChanges.IsDirty(saveId, FormulaChanges.NutrientConstraint));
            var saveSwing = saveRecipesArg.SaveSwing && (sharedState.ChangeManagement.RecipeChanges.IsDirty(saveId, FormulaChanges.MaterialSwingInfo) ||
                                                                                    sharedState.ChangeManagement.RecipeChanges.IsDirty(saveId, FormulaChanges.NutrientSwingInfo));

            var saveCompositionState = saveRecipesArg.SaveLocalConstraints && sharedState.ChangeManagement.RecipeChanges.IsDirty(saveId, FormulaChanges.CompositionState);

            if (saveResults || saveContraints || saveCompositionState)
            {
                var model = new RecipeMultiblendRecipeDataSaveRowModel
                {
                    Id = recipe.Id,
                    ModifiedOn = recipe.Model.FormulaModifiedOn,
                    IsMainFormula = recipe.IsMainFormula,
                    HasIncludedMaster = recipe.HasIncludedMaster,
                    EvaporationFactor = recipe.EvaporationFactor
                };

                if (saveResults)
                {
                    // The row gets a new empty analysis collection rather than the recipe's own
                    // analysis.
                    model.Analysis = new AnalysisValueCollection();
                    model.Composition = recipe.Composition;
                    model.SensitivityData = recipe.SensitivityData;
                }

                if (saveContraints)
                {
                    model.CompositionStateName = recipe.CompositionStateName;
                    var constraints = recipe.MaterialConstraints;

                    // Constraints of a main formula are cloned before conversion so that the
                    // in-memory recipe keeps its original amounts.
                    if (recipe.IsMainFormula)
                    {
                        constraints = constraints.Clone();
                        FormulaDataHelper.ConvertAmountToAmountRecipe(constraints);
                    }

                    // Swing deviations are written only inside the constraints branch, so a swing
                    // change alone reaches the row only when constraints are saved too.
                    if (saveSwing)
                    {
                        var swingDeviations = dimensionData.DimensionFormulaRelatedData.SwingDeviationsByRecipeId.GetValueForKey(recipe.Id);
                        // When swing is per animal type, a clone has its deviation types and
                        // bounds cleared, leaving the deviations held in the dimension data
                        // unchanged.
                        if (swingPerAnimalType && swingDeviations != null)
                        {
                            if (swingDeviations.MaterialDeviations.IsNotNullOrEmpty() ||
                                swingDeviations.ExternalMaterialDeviations.IsNotNullOrEmpty() ||
                                swingDeviations.NutrientDeviations.IsNotNullOrEmpty())
                            {
                                swingDeviations = swingDeviations.Clone();
                                ClearSwingDeviationData(swingDeviations.MaterialDeviations);
                                ClearSwingDeviationData(swingDeviations.ExternalMaterialDeviations);
                                ClearSwingDeviationData(swingDeviations.NutrientDeviations);
                            }
                        }

                        // If the recipe has no swing deviation entry, all three swing fields stay
                        // null.
                        model.SwingMaterialDeviations = swingDeviations?.MaterialDeviations;
                        model.SwingExternalMaterialDeviations = swingDeviations?.ExternalMaterialDeviations;
                        model.SwingNutrientDeviations = swingDeviations?.NutrientDeviations;
                    }

                    model.MaterialConstraints = constraints;
                    model.MainMaterialConstraints = recipe.MainMaterialConstraints;
                    model.UsedMainMaterialConstraints = recipe.UsedMainMaterialConstraints;
                    model.MaterialInfos = recipe.MaterialInfos;
                    model.NutrientConstraints = recipe.NutrientConstraints;
                    model.ConsolidatedMaterialConstraints = recipe.ConsolidatedMaterialConstraints;
                    model.InternalMaterialConstraints = recipe.InternalMaterialConstraints;
                    model.ExternalMaterialConstraints = recipe.ExternalMaterialConstraints;
                    model.MaterialCostConstraints = recipe.MaterialCostConstraints;
                    model.NutrientCostConstraints = recipe.NutrientCostConstraints;
                    model.ListIngredientsSettings = recipe.ListIngredientsSettings;
                    model.RecipeDeclarationSettings = recipe.RecipeDeclarationSettings;

                }

                if (saveCompositionState)
                {
                    model.ParameterValues = recipe.Model.ParameterValues;
                }

                if (recipe.HasIncludedMaster)
                {
                    // clone recipeMaterialCons to avoid making changes for the parent formula in memory
                    // only made changes where HasIncludedMaster for replaing product with productMaster
                    model = model.Clone();
                    // The parent is built from saveId, so the replacement uses the same main
                    // recipe that the change flags were taken from.
                    RecipeMultiblendDataHelper.ReplaceActiveProductsWithTheirProductMasterForFormula(NorrorelTypedId.Create(BestmixDomainType.Recipe.Name, saveId), recipe.Model.TypedId, model, dimensionData.ActiveProductTypedIdByProductMasterId, dimensionData.DimensionFormulaRelatedData);

                }

                saveRowModels.Add(model);
            }
        }

        /// <summary>
        /// Sets the type name and both bounds to null on every deviation's SwingDeviation; a null
        /// or empty sequence is left as it is.
        /// </summary>
        private static void ClearSwingDeviationData(IEnumerable<IHasSwingDeviation> recipeSwingDeviations)
        {
            if (recipeSwingDeviations.IsNotNullOrEmpty())
            {
                recipeSwingDeviations.ForEach(x =>
                {
                    x.SwingDeviation.SwingDeviationTypeName = null;
                    x.SwingDeviation.Lower = x.SwingDeviation.Upper = null;
                });
            }
        }
    }
}
