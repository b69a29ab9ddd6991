/*
 * Stages post-processing data for a multiblend save job. Execute must run in a client context,
 * because the shared state is passed only as an unserialized pass-through object. It reads the job
 * id, the post-processing argument and the batch root size from JSON, then picks the recipes to
 * merge: main recipes with the recipes their material trees include, then orphaned included
 * recipes with what they include. For each selected recipe formula it builds a merge argument,
 * blanking the constraint and parameter parts whose change flags are not dirty. The arguments and
 * the collected material tree DTOs are attached to the post-processing argument, which is sent as
 * JSON to the staging-table function.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Tracking;
using Bestmix.Domain;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Swing.Deviations;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    [ExecutesSharedFunction(nameof(RecipeMultiblendSavePostProcessingData))]
    public class RecipeMultiblendSavePostProcessingData : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            Ensure.That(BusinessServices.Context is INorrorelClientContext,
                        $"RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");

            Ensure.NotNull(args.PassThroughObject,
                           "SharedFunction RecipeMultiblendSavePostProcessingData requires RecipeMultiblendSharedState");

            Ensure.NotNull(args.Json,
                           "SharedFunction RecipeMultiblendSavePostProcessingData requires RecipeMultiblendSavePostProcessingDataArg to post process");

            var savePostProcessingDataArg = args.Json.FromJson<RecipeMultiblendSavePostProcessingDataArg>();

            var jobId = savePostProcessingDataArg.JobId;
            var executePostProcessingArg = savePostProcessingDataArg.ExecutePostProcessingArg;
            var batchRootSize = savePostProcessingDataArg.BatchRootSize;

            // Only recipes in this set are considered below, whether as main recipes or as
            // orphaned included ones.
            var allRecipeIds = executePostProcessingArg.RecipeIdsWithDefaultConstraintType.Select(x => x.RecipeId).ToHashSet();
            var mainRecipeIds                      = executePostProcessingArg.MainRecipeIds.ToHashSet();
            // A null orphan list becomes an empty set, which makes the orphan loop below do
            // nothing.
            var orphanedIncludedRecipeIds          = executePostProcessingArg.OrphanedIncludedRecipeIds?.ToHashSet() ?? new();
            var mainRecipeIdByOrphanedIncludedRecipeId = executePostProcessingArg.MainRecipeIdByOrphanedIncludedRecipeId;

            var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;

            var localRecipeChanges = new List<RecipeMultiblendMergeFormulaDataIntoRecipeArg>();

            var recipeIdsToMerge = new HashSet<int>();

            var materialTreeDTOByMainRecipeId = new Dictionary<int, MaterialTreeDTO>();

            await sharedState.SyncDataForOptimization();

            // Only the current dimension's data is used here, even for a multi-dimension
            // multiblend.
            var changeData = await sharedState.Dimensions.GetDimensionData(sharedState.CurrentDimensionId);

            // Main recipes are the intersection of both sets; for example, with allRecipeIds {1,
            // 2, 3} and mainRecipeIds {2, 5}, only recipe 2 is processed.
            foreach (var mainRecipeId in allRecipeIds.Where(mainRecipeIds.Contains).ToList())
            {
                recipeIdsToMerge.Add(mainRecipeId);

                var includedRecipeIds = GetIncludedRecipeIdsForMainRecipe(mainRecipeId,
                                                                          changeData.DimensionFormulaRelatedData,
                                                                          materialTreeDTOByMainRecipeId);

                recipeIdsToMerge.AddRange(includedRecipeIds);
            }

            // The Where clause runs lazily while the loop body executes, and Add both filters and
            // records. An orphan already added as a main recipe, or as an include of an earlier
            // recipe, makes Add return false and is skipped; any other orphan is added and
            // processed.
            foreach (var recipeId in allRecipeIds.Where(recipeId => orphanedIncludedRecipeIds.Contains(recipeId) && recipeIdsToMerge.Add(recipeId)))
            {
                var mainRecipeId = mainRecipeIdByOrphanedIncludedRecipeId.GetValueForKey(recipeId);

                var includedRecipeIds = GetIncludedRecipeIdsForIncludedRecipe(recipeId,
                                                                              mainRecipeId,
                                                                              changeData.DimensionFormulaRelatedData,
                                                                              materialTreeDTOByMainRecipeId);

                recipeIdsToMerge.AddRange(includedRecipeIds);
            }

            // Selection matches on the formula Id, while the dirty checks below use the formula's
            // RecipeId.
            foreach (var formulaData in changeData.Formulas.Values.Where(x => x.IsRecipe && recipeIdsToMerge.Contains(x.Id)).ToList())
            {
                // GetOrAdd stores an empty SwingDeviations for a recipe that has none yet, so each
                // merge argument starts with a non-null deviations object.
                var swingDeviations = changeData.DimensionFormulaRelatedData.SwingDeviationsByRecipeId.GetOrAdd(formulaData.Id,
                                                                                                                a => new SwingDeviations());

                // Parameter values travel only when the recipe's parameter values are marked
                // dirty.
                var parameterValues = sharedState.ChangeManagement.RecipeChanges.IsDirty(formulaData.RecipeId, FormulaChanges.ParameterValue)
                                      ? formulaData.ParameterValues
                                      : null;

                localRecipeChanges.Add(new RecipeMultiblendMergeFormulaDataIntoRecipeArg(formulaData,
                                                                                         swingDeviations,
                                                                                         parameterValues));
            }

            foreach (var formulaDataArg in localRecipeChanges)
            {
                // If neither the constraints nor the main marking of a recipe changed, all
                // constraint and swing data is stripped and UpdateLocalConstraints is set to
                // false, so the staged merge carries no constraint changes for that recipe.
                if (!sharedState.ChangeManagement.RecipeChanges.IsDirty(formulaDataArg.RecipeId, FormulaChanges.Constraint)
                    && !sharedState.ChangeManagement.RecipeChanges.IsDirty(formulaDataArg.RecipeId, FormulaChanges.MarkedAsMain))
                {
                    formulaDataArg.UpdateLocalConstraints               = false;
                    formulaDataArg.MaterialConstraints                  = null;
                    formulaDataArg.MainMaterialConstraints              = null;
                    formulaDataArg.MaterialInfos                        = null;
                    formulaDataArg.NutrientConstraints                  = null;
                    formulaDataArg.ConsolidatedMaterialConstraints      = null;
                    formulaDataArg.InternalMaterialConstraints          = null;
                    formulaDataArg.ExternalMaterialConstraints          = null;
                    formulaDataArg.SwingDeviations                      = null;
                }

                if (!sharedState.ChangeManagement.RecipeChanges.IsDirty(formulaDataArg.RecipeId, FormulaChanges.ParameterValue))
                {
                    formulaDataArg.ParameterValues = null;
                }
            }

            executePostProcessingArg.MergeFormulaDataIntoRecipeArgs = localRecipeChanges;

            executePostProcessingArg.MaterialTreeDTOByMainRecipeId = materialTreeDTOByMainRecipeId;

            // The enriched argument is sent as JSON together with the job id and batch root size
            // from the input; the response of this call is not read, and Execute returns Ok with
            // the job id.
            await ExecuteFunction(ApiFunction.RecipeMultiblendSavePostProcessingToStagingTable,
                                  Entity,
                                  new RecipeMultiblendSavePostProcessingToStagingTableArg(jobId,
                                                                                          executePostProcessingArg.ToJson(),
                                                                                          batchRootSize));

            return FunctionResponse.Ok(jobId);
        }

        /// <summary>
        /// Looks up the main recipe's material tree and returns the ids of its materials that are
        /// recipes. It also stores the tree's DTO under the main recipe id, replacing any earlier
        /// entry. The returned sequence is lazy and is enumerated by the AddRange call in Execute.
        /// </summary>
        private IEnumerable<int> GetIncludedRecipeIdsForMainRecipe(int mainRecipeId,
                                                                   RecipeMultiblendDimensionFormulaRelatedData formulaRelatedData,
                                                                   Dictionary<int, MaterialTreeDTO> materialTreeByMainRecipeId)
        {
            var mainRecipeTypedId = NorrorelTypedId.Create(BestmixDomainType.Recipe.Name, mainRecipeId);

            var materialTreeForMainRecipe = formulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(mainRecipeTypedId);

            var includedRecipeIds = materialTreeForMainRecipe.GetMaterialTypedIds()
                                                             .Where(x => x.IsRecipe())
                                                             .Select(x => x.Id);

            materialTreeByMainRecipeId[mainRecipeId] = materialTreeForMainRecipe.ToDTO();

            return includedRecipeIds;
        }

        /// <summary>
        /// Use this method to determine included recipe ids for included recipes. This method is a bit tricky since we have to use the material tree for the main recipe to check for included
        /// recipes. But the material tree for the main recipe doesn't include the parsed equation sections, so we'll use that to determine which included recipes the current recipe (which is
        /// included but not a main recipe) includes.
        /// </summary>
        private IEnumerable<int> GetIncludedRecipeIdsForIncludedRecipe(int recipeId,
                                                                       int mainRecipeId,
                                                                       RecipeMultiblendDimensionFormulaRelatedData formulaRelatedData,
                                                                       Dictionary<int, MaterialTreeDTO> materialTreeByMainRecipeId)
        {
            var recipeTypedId     = NorrorelTypedId.Create(BestmixDomainType.Recipe.Name, recipeId);
            var mainRecipeTypedId = NorrorelTypedId.Create(BestmixDomainType.Recipe.Name, mainRecipeId);

            var materialTreeForMainRecipe = formulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(mainRecipeTypedId);

            var includedRecipeIds = materialTreeForMainRecipe.GetMaterialTypedIdsForInclude(recipeTypedId)
                                                             .Where(x => x.IsRecipe())
                                                             .Select(x => x.Id);

            // Unlike the main-recipe method, an existing tree for the main recipe is kept, so a
            // tree stored during main-recipe processing or for an earlier orphan is not replaced.
            if (!materialTreeByMainRecipeId.ContainsKey(mainRecipeId))
            {
                materialTreeByMainRecipeId[mainRecipeId] = materialTreeForMainRecipe.ToDTO();
            }

            return includedRecipeIds;
        }
    }
}
