/*
 * Applies one batch change of a composition field to chosen recipe–material pairs and returns the
 * resulting composition rows. For each distinct recipe in the overwritten-value list, it finds the
 * recipe in the current dimension. For each distinct material, it takes that pair's batch row
 * constraint and converts it. It then either restores min/max or limits from the framework
 * constraint, or writes the new value through the helper, and flags the overwrite state according
 * to the restore mode. The helper then builds rows per recipe. The shared state must be synced
 * before dimension data is read, and the helper initialized before its first use.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.FunctionArguments.Multiblend;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    [ExecutesSharedFunction(nameof(RecipeMultiblendBatchProcessingSetCompositionValueChangeComposition), false)]
    public class RecipeMultiblendBatchProcessingSetCompositionValueChangeComposition : BestmixSharedFunctionExecutor<Configuration>
    {
        /// <summary>
        /// Created and initialized fresh on every Execute call, before the recipe loop uses it.
        /// </summary>
        private RecipeMultiblendBatchProcessingChangeCompositionHelper _batchProcessingHelper = null!;

        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendBatchProcessingSetCompositionValueChangeComposition requires RecipeMultiblendSharedState");

            var sharedState = (RecipeMultiblendSharedState) args.PassThroughObject!;

            var customArgs = args.Json.FromJson<RecipeMultiblendBatchProcessingSetCompositionValueChangeCompositionArg>();
            Ensure.That(customArgs != null, "SharedFunction RecipeMultiblendBatchProcessingSetCompositionValueChangeComposition requires RecipeMultiblendBatchProcessingSetCompositionValueChangeCompositionArg");

            // The entity's JSON object is expected to map recipe ids to material typed ids. Each
            // recipe's list is handed to row creation below.
            var materialTypeIdUsedByRecipeId = (Dictionary<int, List<NorrorelTypedId>>) Entity.JsonObject!;
            var recipeRows = customArgs.BatchProcessingRows;
            var recipeMaterialsWithFrameworkValueOverwritten = customArgs.RecipeMaterialsWithFrameworkValueOverwritten;
            // Every recipe is checked against every distinct material. Pairs not listed together
            // in the overwritten list are skipped by the lookup below.
            var materialTypedIds = recipeMaterialsWithFrameworkValueOverwritten.Select(x => x.MaterialTypedId).Distinct().ToList();

            var recipeIdsToChange = recipeMaterialsWithFrameworkValueOverwritten.Select(x => x.RecipeId).Distinct().ToList();

            var fieldName = customArgs.FieldName;
            var rows = new List<BatchProcessingChangeCompositionPerRecipeRow>();

            // The field name decides whether framework min/max, framework limits or neither is
            // restored, and which overwrite flag is set later.
            var pushPullRestoreMode = fieldName.DetermineRestoreMode();

            await sharedState.SyncDataForOptimization();
            var dimensionData = await sharedState.Dimensions.GetDimensionData(sharedState.CurrentDimensionId);

            _batchProcessingHelper = new RecipeMultiblendBatchProcessingChangeCompositionHelper(BusinessServices);
            await _batchProcessingHelper.Initialize();
            foreach (var recipeId in recipeIdsToChange)
            {
                // Formulas are keyed by typed id, so the plain recipe id is wrapped as a
                // Recipe-typed id.
                var recipe = dimensionData.Formulas.GetValueForKey(NorrorelTypedId.Create(BestmixDomainType.Recipe.Name, recipeId));
                var changedConstraints = new List<MaterialConstraint>();
                foreach (var materialTypedId in materialTypedIds)
                {
                    // A constraint is found only when the pair is in the overwritten list and also
                    // has a batch row. Otherwise it is null and the pair adds no changed
                    // constraint.
                    var materialConstraint = recipeMaterialsWithFrameworkValueOverwritten.Any(x => x.RecipeId == recipeId && x.MaterialTypedId == materialTypedId)
                        ? recipeRows.FirstOrDefault(x => x.RecipeId == recipeId && x.MaterialTypedId == materialTypedId)?.MaterialConstraint
                        : null;
                    if (materialConstraint != null)
                    {
                        var materialConstraintConverted = _batchProcessingHelper.ConvertToMaterialConstraint(materialConstraint);
                        // The factor depends on the recipe and the constraint type. It scales
                        // stored values into the visual values set below.
                        var materialConstraintFactor = await _batchProcessingHelper.MaterialConstraintFactorApplied100(recipe, materialConstraintConverted!.ConstraintType);
                        var frameworkConstraint = recipeMaterialsWithFrameworkValueOverwritten.First(x => x.RecipeId == recipeId && x.MaterialTypedId == materialTypedId).FrameworkMaterialConstraint;

                        // A framework constraint means the field is restored from it, and the new
                        // value is ignored. Without one, the new value is written.
                        if (frameworkConstraint != null)
                        {
                            // In restore mode None, a framework constraint changes nothing on the
                            // converted constraint.
                            if (pushPullRestoreMode == FormulaPushPullRestoreMode.RestoreMinMax)
                            {
                                materialConstraintConverted.Minimum = frameworkConstraint.Minimum;
                                materialConstraintConverted.Maximum = frameworkConstraint.Maximum;

                                // Null bounds stay null. For example, with Minimum 0.5 and a
                                // factor of 100, VisualMinimum becomes 50.
                                materialConstraintConverted.VisualMinimum = frameworkConstraint.Minimum == null ? null : frameworkConstraint.Minimum * materialConstraintFactor;
                                materialConstraintConverted.VisualMaximum = frameworkConstraint.Maximum == null ? null : frameworkConstraint.Maximum * materialConstraintFactor;
                            }

                            else if (pushPullRestoreMode == FormulaPushPullRestoreMode.RestoreLimits)
                            {
                                materialConstraintConverted.LowerLimit = frameworkConstraint.LowerLimit;
                                materialConstraintConverted.UpperLimit = frameworkConstraint.UpperLimit;

                                materialConstraintConverted.VisualLowerLimit = frameworkConstraint.LowerLimit == null ? null : frameworkConstraint.LowerLimit * materialConstraintFactor;
                                materialConstraintConverted.VisualUpperLimit = frameworkConstraint.UpperLimit == null ? null : frameworkConstraint.UpperLimit * materialConstraintFactor;
                            }
                        }
                        else
                        {
                            // The pair's own NewValue takes precedence, and the shared
                            // customArgs.NewValue is used only when it is null.
                            var fieldValue = recipeMaterialsWithFrameworkValueOverwritten.First(x => x.RecipeId == recipeId && x.MaterialTypedId == materialTypedId).NewValue ?? customArgs.NewValue;
                            _batchProcessingHelper.SetMaterialConstraint(fieldName, materialConstraintConverted, fieldValue, materialConstraintFactor);
                            await _batchProcessingHelper.UpdateMaterialInfosOnConstraint(fieldName, recipe.MaterialInfos, materialConstraintConverted);
                        }

                        // Single requires the pair to appear exactly once in the overwritten list;
                        // a repeated pair throws here.
                        var IsOveriden = recipeMaterialsWithFrameworkValueOverwritten.Single(x => x.RecipeId == recipeId && x.MaterialTypedId == materialTypedId).IsFrameworkValueOverwritten;
                        // Only the flag matching the restore mode is set. None leaves both flags
                        // as converted, and any other mode throws.
                        switch (pushPullRestoreMode)
                        {
                            case FormulaPushPullRestoreMode.RestoreLimits:
                                materialConstraintConverted.IsLimitsFrameworkValueOverwritten = IsOveriden;
                                break;
                            case FormulaPushPullRestoreMode.RestoreMinMax:
                                materialConstraintConverted.IsMinMaxFrameworkValueOverwritten = IsOveriden;
                                break;
                            case FormulaPushPullRestoreMode.None:
                                break;
                            default:
                                throw new ArgumentOutOfRangeException("This FormulaPushPullRestoreMode is not supported is this context");
                        }
                        changedConstraints!.Add(materialConstraintConverted);
                    }
                }
                // Runs even when no constraint changed, passing an empty list. The dictionary
                // indexer throws if the recipe id is not a key in the entity's map.
                var newRowsPerRecipe = await _batchProcessingHelper.CreateBatchProcessingChangeCompositionRow(recipe, changedConstraints, customArgs.TranslatedEnumKey, true, null, null, materialTypeIdUsedByRecipeId[recipeId]);
                rows.AddRange(newRowsPerRecipe);
            }

            // Rows from all recipes are returned together, in the order of recipeIdsToChange.
            return FunctionResponse.Ok(new FunctionArgument().WithJsonObject(rows));
        }
    }
}
