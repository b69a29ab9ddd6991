/*
 * Recomputes the stored minimum, maximum and limit values of each batch row from its visual
 * values, dividing by a per-recipe factor taken from the current dimension's formulas, and returns
 * the same rows as JSON. It runs only on the client, as the shared state arrives as a pass-through
 * object.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Dtos.Multiblend;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Core;
using Newtonsoft.Json;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Business.Helpers.Multiblend;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.SharedFunctions;


namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction(nameof(SharedFunction.RecipeMultiblendBatchProcessingSetConstraintTypeChangeComposition))]
public class RecipeMultiblendBatchProcessingSetConstraintTypeChangeComposition : BestmixSharedFunctionExecutor<Configuration>
{
    /// <summary>
    /// Assigned anew on every Execute call before use.
    /// </summary>
    private RecipeMultiblendBatchProcessingChangeCompositionHelper _batchProcessingHelper;

    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, $"SharedFunction {SharedFunction.RecipeMultiblendBatchProcessingSetConstraintTypeChangeComposition} requires RecipeMultiblendSharedState");
        var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject!;
        RecipeMultiblendBatchProcessingSetConstraintTypeChangeCompositionArg customArgs = args.Json.FromJson<RecipeMultiblendBatchProcessingSetConstraintTypeChangeCompositionArg>()!;
        Ensure.That(customArgs != null, $"SharedFunction {SharedFunction.RecipeMultiblendBatchProcessingSetConstraintTypeChangeComposition} requires RecipeMultiblendBatchProcessingSetConstraintTypeChangeCompositionArg");

        _batchProcessingHelper = new RecipeMultiblendBatchProcessingChangeCompositionHelper(BusinessServices);

        await sharedState.SyncDataForOptimization();
        var dimensionData = await sharedState.Dimensions.GetDimensionData(sharedState.CurrentDimensionId);

        // ToList copies only the list, so changes to each row's constraint also show in
        // customArgs.BatchProcessingRows, which is what gets returned.
        var rows = customArgs.BatchProcessingRows.ToList();
        foreach (var row in rows)
        {
            // The null-forgiving operator assumes every row carries a constraint; a missing one
            // fails at the first member access.
            var materialConstraint = row.MaterialConstraint!;
            var recipe = dimensionData.Formulas.GetValueForKey(NorrorelTypedId.Create(BestmixDomainType.Recipe.Name, row.RecipeId));

            // The factor depends on the recipe and the constraint type of this row.
            double factor100 = await _batchProcessingHelper.MaterialConstraintFactorApplied100(recipe, materialConstraint.ConstraintType);
            // With a zero factor the stored values are left as they were instead of being divided
            // by zero.
            if(factor100 != 0)
            {
                // Dividing undoes a multiplication by the same factor; for example, a visual
                // minimum of 25 with factor100 = 100 becomes a minimum of 0.25.
                materialConstraint.Minimum = materialConstraint.VisualMinimum / factor100;
                materialConstraint.Maximum = materialConstraint.VisualMaximum / factor100;
                materialConstraint.LowerLimit = materialConstraint.VisualLowerLimit / factor100;
                materialConstraint.UpperLimit = materialConstraint.VisualUpperLimit / factor100;
            }
        }
        // Returns the original argument collection, now holding the recomputed values.
        return FunctionResponse.Ok(new FunctionArgument().WithJsonObject(customArgs.BatchProcessingRows));
    }
}
