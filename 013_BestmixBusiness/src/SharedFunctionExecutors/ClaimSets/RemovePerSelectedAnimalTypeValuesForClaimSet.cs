/*
 * Removes from a claim set every per-animal-type claim entry whose domain key is in the given
 * string list; keys with no matching entry are ignored.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Business.SharedFunctionExecutors.ClaimSets
{
    [ExecutesSharedFunction(nameof(RemovePerSelectedAnimalTypeValuesForClaimSet))]
    public class RemovePerSelectedAnimalTypeValuesForClaimSet : BestmixSharedFunctionExecutor<ClaimSet>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            var domainKeys = args?.StringList;

            Ensure.NotNull(domainKeys, $"SharedFunction RemovePerSelectedAnimalTypeValuesForClaimSet requires domain keys");

            // do the removal
            var claimPerSelectedAnimalTypes = this.Entity.ClaimPerSelectedAnimalTypeValues.Where(x => domainKeys.Contains(x.DomainKey)).ToList();
            // The matches are copied to a list first, so the collection is not changed while the
            // Where query is still reading it.
            this.Entity.ClaimPerSelectedAnimalTypeValues.RemoveRange(claimPerSelectedAnimalTypes);

            await Task.CompletedTask;
            return FunctionResponse.Ok();
        }
    }
}
