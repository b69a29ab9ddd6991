/*
 * Adds a main-combination internal material constraint for a site to the recipe multiblend entity
 * and returns the new constraint's id. The argument's bin dimension id is first mapped through the
 * dimension helper. A new id is then computed from the existing constraints of the same subtype,
 * and the materials helper builds the constraint from it.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Extensions;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    [ExecutesSharedFunction(nameof(RecipeMultiblendAddBinAllocation))]
    public class RecipeMultiblendAddBinAllocation : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        public override Task<FunctionResponse> Execute(FunctionArgument args)
        {
            var funcArgs = args.Json.FromJson<RecipeMultiblendAddMaterialAllocationArg>();
            // A null parse result stops execution here, before any argument field is read.
            Ensure.That(funcArgs != null,
                "SharedFunction RecipeMultiblendAddBinAllocation requires RecipeMultiblendAddMaterialAllocationArg");
            var siteId = funcArgs.SiteId;
            var binDimensionId = funcArgs.DimensionId;
            var solutionAvailable = funcArgs.SolutionAvailable;

            var domainSubTypeName = BestmixInternalMaterialConstraintType.MainComb.Name;
            var helper = new RecipeMultiblendDimensionHelper(Entity);
            int? dimensionId = helper.GetMappedDimensionId(binDimensionId);
            // Ids are compared only among constraints of this subtype. With ids 1, 2 and 4 the new
            // id is 5; with none, DefaultIfEmpty yields 0 and the new id is 1.
            int newConstraintId = (Entity.InternalMaterialConstraints
                .Where(x => x.DomainSubTypeName == domainSubTypeName)
                .Select(x => x.Id)
                .DefaultIfEmpty(0)
                .Max()) + 1;

            var constraint = RecipeMultiblendMaterialsHelper.GetOrCreateInternalMaterialConstraintForSite(
                Entity, newConstraintId, domainSubTypeName, funcArgs.SiteId, dimensionId, solutionAvailable);

            Entity.InternalMaterialConstraints.Add(constraint);

            // The response carries the computed id rather than a value read back from the
            // constraint.
            return FunctionResponse.OkTask(newConstraintId);
        }
    }
}
