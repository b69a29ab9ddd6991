/*
 * Deletes whole dimensions from a multi-dimension multiblend project on the client. For each
 * requested id, the dimension's formulas are removed through the RecipeMultiblendRemoveRecipes
 * shared function, and the dimension's data is dropped from the shared state. Afterwards,
 * material, market, stock and consolidated constraints belonging to any of those dimensions are
 * removed, and the ids are taken out of DimensionSelections. An empty id list returns Ok without
 * changing anything.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;
[ExecutesSharedFunction(nameof(RecipeMultiblendRemoveDimensions))]
public class RecipeMultiblendRemoveDimensions : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
	public override async Task<FunctionResponse> Execute(FunctionArgument args)
	{	  
		Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
		Ensure.NotNull(args.PassThroughObject, $"SharedFunction RecipeMultiblendRemoveDimensions requires RecipeMultiblendSharedState");

		var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject!;

		// Other project types are rejected, because only the multi-dimension type has dimensions
		// to remove.
		Ensure.That(Entity.ProjectTypeName == BestmixFormulaProjectSpecificType.MultiblendProjectMultiDimension.Name, $"SharedFunction RecipeMultiblendRemoveDimensions should only be called from ProjectType {BestmixFormulaProjectSpecificType.MultiblendProjectMultiDimension.Name}");

		var dimensionIdsToDelete = args.IntListNonNullable;
		
		if (dimensionIdsToDelete.Any())
		{
			foreach (var dimensionId in dimensionIdsToDelete)
			{
				var formulaIds = Entity.Formulas.Where(x => x.DimensionId == dimensionId).Select(x => x.Id).ToList();
				if (formulaIds.Any())
				{
					// To avoid very large constraint-tables, we split the remove into different sets, per dimension to be removed.
					var removeRecipeArg = new RecipeMultiblendRemoveRecipesArg(formulaIds, dimensionId);
					// The same shared state is passed on, so the nested function works on this
					// client state; each call is awaited before the next dimension starts.
					await ExecuteSharedFunction(SharedFunction.RecipeMultiblendRemoveRecipes, Entity, new FunctionArgument().WithJsonObject(removeRecipeArg).WithPassThroughObject(sharedState));
				}

				// The dimension data is dropped even when the dimension had no formulas.
				await sharedState.Dimensions.RemoveDimensionData(dimensionId);
			}
			
			// A set gives a fast membership test for the RemoveAll passes over the four constraint
			// lists.
			var setOfDimensionIdsToDelete = dimensionIdsToDelete.ToHashSet();
			// Every constraint in these lists is expected to have a DimensionId; the
			// null-forgiving Value throws for one that does not.
			Entity.MaterialConstraints.RemoveAll(x => setOfDimensionIdsToDelete.Contains(x.DimensionId!.Value));
			Entity.MaterialMarketConstraints.RemoveAll(x => setOfDimensionIdsToDelete.Contains(x.DimensionId!.Value));
			Entity.MaterialStockConstraints.RemoveAll(x => setOfDimensionIdsToDelete.Contains(x.DimensionId!.Value));
			Entity.ConsolidatedMaterialConstraints.RemoveAll(x => setOfDimensionIdsToDelete.Contains(x.DimensionId!.Value));
			
			EntityIdBlobCollectionHelper.RemoveIdsFromEntityIdWithSequenceCollection(Entity.DimensionSelections, dimensionIdsToDelete);
		}
		
		return FunctionResponse.Ok(); 
	}
}
