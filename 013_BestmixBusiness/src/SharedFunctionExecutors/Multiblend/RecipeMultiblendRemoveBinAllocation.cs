/*
 * Removes one internal material allocation constraint from the recipe. The JSON argument gives the
 * constraint id, site and dimension. The dimension id is translated through
 * RecipeMultiblendDimensionHelper before the lookup, so callers pass the dimension id they see,
 * not the stored one.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;
[ExecutesSharedFunction(nameof(RecipeMultiblendRemoveBinAllocation))]
public class RecipeMultiblendRemoveBinAllocation : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
	public override Task<FunctionResponse> Execute(FunctionArgument args)
	{
		var recipeMultiblendRemoveMaterialAllocationArg = args.Json.FromJson<RecipeMultiblendRemoveMaterialAllocationArg>();
		Ensure.That(recipeMultiblendRemoveMaterialAllocationArg != null, $"SharedFunction RecipeMultiblendRemoveBinAllocation requires RecipeMultiblendRemoveMaterialAllocationArg");
	
		// Only constraints with the MainComb usage are matched, so constraints with other usages
		// that share the same id, site and dimension stay in place.
		string usageName = BestmixInternalMaterialConstraintType.MainComb.Name;
		int? mappedDimensionId = new RecipeMultiblendDimensionHelper(Entity).GetMappedDimensionId(recipeMultiblendRemoveMaterialAllocationArg.DimensionId);
		
		// The lookup needs all four values to match: id, usage, site and the mapped dimension,
		// which may be null.
		var intConstraint = Entity.InternalMaterialConstraints.Find(recipeMultiblendRemoveMaterialAllocationArg.Id, usageName, recipeMultiblendRemoveMaterialAllocationArg.SiteId, mappedDimensionId);
		Entity.InternalMaterialConstraints.Remove(intConstraint);
		
		return FunctionResponse.OkTask();
	}
}
