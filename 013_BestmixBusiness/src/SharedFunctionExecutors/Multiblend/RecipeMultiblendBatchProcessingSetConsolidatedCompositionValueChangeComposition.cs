/*
 * Rebuilds the consolidated composition rows for a batch change of one composition field across
 * several recipes, and runs only on the client because the shared state arrives as a pass-through
 * object. For each recipe and material pair found in the incoming table rows, it converts the
 * table constraint and then does one of two things: restore min/max or limits from the framework
 * constraint, or write the new value through the helper. It also records the overwritten flag for
 * the edited field group. Values are kept both raw and as visual copies multiplied by a per-recipe
 * factor, and the helper's per-recipe rows are returned as JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Blobs;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Dtos.Multiblend;
using Norrorel.Framework.Core;
using Newtonsoft.Json;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Business.Helpers.Multiblend;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction(nameof(SharedFunction.RecipeMultiblendBatchProcessingSetConsolidatedCompositionValueChangeComposition))]
public class RecipeMultiblendBatchProcessingSetConsolidatedCompositionValueChangeComposition : BestmixSharedFunctionExecutor<Configuration>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, $"SharedFunction {SharedFunction.RecipeMultiblendBatchProcessingSetConsolidatedCompositionValueChangeComposition} requires RecipeMultiblendSharedState");
        // The cast throws if the pass-through object is not a RecipeMultiblendSharedState.
        var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject!;
        RecipeMultiblendBatchProcessingSetConsolidatedCompositionValueChangeCompositionArg customArgs = args.Json.FromJson<RecipeMultiblendBatchProcessingSetConsolidatedCompositionValueChangeCompositionArg>()!;
        Ensure.That(customArgs != null, $"SharedFunction {SharedFunction.RecipeMultiblendBatchProcessingSetConsolidatedCompositionValueChangeComposition} requires RecipeMultiblendBatchProcessingSetConsolidatedCompositionValueChangeCompositionArg");

        List<BatchProcessingChangeConsolidatedCompositionPerRecipeRow> recipeRows = customArgs.BatchProcessingRows;
        // Field name and overwritten entries are read through the base argument type; each entry
        // carries recipe id, material id, framework constraint, new value and overwritten flag.
        var recipeMaterialsWithFrameworkValueOverwritten = ((SetCompositionValueChangeCompositionBatchProcessingArg)customArgs).RecipeMaterialsWithFrameworkValueOverwritten;
        // Distinct ids drive the nested loops below, so a recipe and material pair repeated in the
        // entries is processed once.
        List<NorrorelTypedId> materialTypedIds = (from x in recipeMaterialsWithFrameworkValueOverwritten select (x.MaterialTypedId)).Distinct().ToList();
        List<int> recipeIds = (from x in recipeMaterialsWithFrameworkValueOverwritten select (x.RecipeId)).Distinct().ToList();

        string fieldName = ((SetCompositionValueChangeCompositionBatchProcessingArg)customArgs).FieldName;

        List<BatchProcessingChangeConsolidatedCompositionPerRecipeRow> rows = [];

        // The restore mode picks which field group (min/max or limits) is restored and which
        // overwritten flag is updated further down.
        var pushPullRestoreMode = fieldName.DetermineRestoreMode();
        // Syncing is awaited before the dimension data is read, so the formulas looked up below
        // come after the sync.
        await sharedState.SyncDataForOptimization();
        var dimensionData = await sharedState.Dimensions.GetDimensionData(sharedState.CurrentDimensionId);

        var _batchProcessingHelper = new RecipeMultiblendBatchProcessingChangeCompositionHelper(BusinessServices);
        // Initialize is awaited before any conversion or factor call on the helper.
        await _batchProcessingHelper.Initialize();

        foreach (var recipeId in recipeIds)
        {
            // The recipe formula is looked up once per recipe id and reused for every material of
            // that recipe.
            var recipe = dimensionData.Formulas.GetValueForKey(NorrorelTypedId.Create(BestmixDomainType.Recipe.Name, recipeId));

            List<ConsolidatedMaterialConstraint> consolidatedConstraintList = [];

            foreach (var materialTypedId in materialTypedIds)
            {
                // Pairs with no matching table row are skipped entirely, so a recipe can end up
                // with an empty constraint list.
                var consolidatedMaterialConstraintInTable = recipeRows.FirstOrDefault(x => x.RecipeId == recipeId && x.MaterialTypedId == materialTypedId)?.ConsolidatedMaterialConstraint;
                
                if (consolidatedMaterialConstraintInTable != null)
                {
                    var consolidatedMaterialConstraint = _batchProcessingHelper.ConvertToMaterialConstraint(consolidatedMaterialConstraintInTable);

                    // The factor depends on the recipe and the constraint type, and scales every
                    // visual value set below.
                    double factor100 = await _batchProcessingHelper.ConsolidatedMaterialConstraintFactorApplied100(recipe, consolidatedMaterialConstraint.ConstraintType);
                    // First throws when no entry matches the pair.
                    var frameworkMaterialConstraint = recipeMaterialsWithFrameworkValueOverwritten.First(x => x.RecipeId == recipeId && x.MaterialTypedId == materialTypedId).FrameworkMaterialConstraint;
                    if (frameworkMaterialConstraint != null)
                    {
                        if (pushPullRestoreMode == FormulaPushPullRestoreMode.RestoreMinMax)
                        {
                            // In None mode neither branch runs, so a restore leaves the
                            // constraint values unchanged.
                            consolidatedMaterialConstraint.Minimum = frameworkMaterialConstraint.Minimum;
                            consolidatedMaterialConstraint.Maximum = frameworkMaterialConstraint.Maximum;
                            // For example, with factor100 = 100, a framework minimum of 0.25 gives
                            // a visual minimum of 25.
                            consolidatedMaterialConstraint.VisualMinimum = frameworkMaterialConstraint.Minimum * factor100;
                            consolidatedMaterialConstraint.VisualMaximum = frameworkMaterialConstraint.Maximum * factor100;
                        }
                        else if (pushPullRestoreMode == FormulaPushPullRestoreMode.RestoreLimits)
                        {
                            consolidatedMaterialConstraint.LowerLimit = frameworkMaterialConstraint.LowerLimit;
                            consolidatedMaterialConstraint.UpperLimit = frameworkMaterialConstraint.UpperLimit;
                            consolidatedMaterialConstraint.VisualLowerLimit = frameworkMaterialConstraint.LowerLimit * factor100;
                            consolidatedMaterialConstraint.VisualUpperLimit = frameworkMaterialConstraint.UpperLimit * factor100;
                        }
                    }
                    else
                    {
                        // when the changed value has become framework value, then the changed value needs to be become the last user setting values
                        object newValue = (recipeMaterialsWithFrameworkValueOverwritten.First(x => x.RecipeId == recipeId && x.MaterialTypedId == materialTypedId).NewValue ?? customArgs.NewValue)!;
                        _batchProcessingHelper.SetConsolidatedMaterialConstraint(fieldName, consolidatedMaterialConstraint, newValue, factor100);
                    }

                    // IsFrameworkValueOverwritten
                    var isFrameworkValueOverwritten = recipeMaterialsWithFrameworkValueOverwritten.Single(x => x.RecipeId == recipeId && x.MaterialTypedId == materialTypedId).IsFrameworkValueOverwritten;

                    switch (pushPullRestoreMode)
                    {
                        case FormulaPushPullRestoreMode.RestoreLimits:
                            {
                                // Only the flag matching the edited field group is updated;
                                // None leaves both flags as they were.
                                consolidatedMaterialConstraint.IsLimitsFrameworkValueOverwritten = isFrameworkValueOverwritten;
                                break;
                            }
                        case FormulaPushPullRestoreMode.RestoreMinMax:
                            {
                                consolidatedMaterialConstraint.IsMinMaxFrameworkValueOverwritten = isFrameworkValueOverwritten;
                                break;
                            }
                        case FormulaPushPullRestoreMode.None:
                            {
                                break;
                            }
                        // Any restore mode other than the three listed aborts the whole call with
                        // an exception.
                        default: throw new ArgumentOutOfRangeException("This FormulaPushPullRestoreMode is not supported is this context");

                    };
                    // Only converted and updated constraints reach the row builder.
                    consolidatedConstraintList.Add(consolidatedMaterialConstraint);
                }
            }

            // Called once per recipe even when no constraint was collected, passing the translated
            // enum key through to the built rows.
            var batchProcessingChangeConsolidatedCompositionPerRecipeRow = _batchProcessingHelper.CreateBatchProcessingChangeConsolidatedCompositionRow(recipe, consolidatedConstraintList, customArgs.TranslatedEnumKey);

            // The helper may return several rows per recipe, so they are appended rather than
            // added singly.
            rows.AddRange(batchProcessingChangeConsolidatedCompositionPerRecipeRow);
        }

        return FunctionResponse.Ok(new FunctionArgument().WithJsonObject(rows));
    }
}
