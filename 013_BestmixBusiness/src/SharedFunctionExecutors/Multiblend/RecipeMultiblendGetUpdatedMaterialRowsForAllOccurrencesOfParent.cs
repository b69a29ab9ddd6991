/*
 * Finds every composition row of one material under one parent formula within a main recipe. It
 * calls the shared function that builds the recipe's formula detail composition rows, passing the
 * recipe id as an integer and the same shared state as the pass-through object. It then
 * deserializes the row collection and keeps the rows whose material and parent formula typed ids
 * both match the argument.
 */
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction("RecipeMultiblendGetUpdatedMaterialRowsForAllOccurrencesOfParent")]
public class RecipeMultiblendGetUpdatedMaterialRowsForAllOccurrencesOfParent : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendGetUpdatedMaterialRowsForAllOccurrencesOfParent requires RecipeMultiblendSharedState");
        var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject!;

        var updateRowsArg = args.Json.FromJson<RecipeMultiblendGetUpdatedMaterialRowsForAllOccurrencesOfParentArg>();
        Ensure.That(updateRowsArg is not null, "SharedFunction RecipeMultiblendGetUpdatedMaterialRowsForAllOccurrencesOfParent requires RecipeMultiblendGetUpdatedMaterialRowsForAllOccurrencesOfParentArg");
        // Only the numeric id is forwarded to the row builder, so the main formula must be a
        // recipe for that id to be read correctly.
        Ensure.That(updateRowsArg.MainFormulaTypedId.DomainTypeName == BestmixDomainType.Recipe.Name, "");
        // The nested call runs in the same process and receives the same shared state object, so
        // it sees the same in-memory data.
        var rowCollection = (await ExecuteSharedFunction(SharedFunction.RecipeMultiblendBuildFormulaDetailCompositionRows, new FunctionArgument().WithInt(updateRowsArg.MainFormulaTypedId.Id).WithPassThroughObject(sharedState))).Result.Json.FromJson<RecipeMultiblendFormulaDetailCompositionRowCollection>();
        // Both ids must match. A material can occur several times under the same parent, so
        // several rows can be returned, or an empty list when none match.
        var existingRows = rowCollection.Where(row => row.MaterialTypedId == updateRowsArg.MaterialTypedId && row.MaterialParentFormulaTypedId == updateRowsArg.ParentFormulaTypedId).ToList();

        return FunctionResponse.Ok(new RecipeMultiblendGetUpdatedMaterialRowsForAllOccurrencesOfParentResult(existingRows));
    }
}
