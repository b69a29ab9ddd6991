/*
 * Links a list of claims to one animal type in a claim set, skipping claims already linked to that
 * type. Each new entry takes a sequence one higher than the current maximum across the whole set,
 * or 0 when the set is empty.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Business.SharedFunctionExecutors.ClaimSets
{
    [ExecutesSharedFunction(nameof(AddPerSelectedAnimalTypeValuesForClaimSet))]
    public class AddPerSelectedAnimalTypeValuesForClaimSet : BestmixSharedFunctionExecutor<ClaimSet>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            int? aniTypeIdToCopy = args?.Int;
            List<int> claimIds = args?.IntListNonNullable; // The claim ids to add
            // Both the animal type id and the claim id list are required; Ensure.NotNull stops the
            // function when either is missing.
            Ensure.NotNull(aniTypeIdToCopy, $"SharedFunction AddPerSelectedAnimalTypeValuesForClaimSet requires Animal Type ID");
            Ensure.NotNull(claimIds, $"SharedFunction AddPerSelectedAnimalTypeValuesForClaimSet requires claim IDs");

            // This set is taken once and not updated in the loop, so a claim id that appears twice
            // in claimIds is added twice.
            var existingClaimIdsForAniType = this.Entity.ClaimPerSelectedAnimalTypeValues.Where(x => x.AnimalTypeId == aniTypeIdToCopy).Select(x => x.ClaimId).ToHashSet();

            foreach (int claimId in claimIds)
            {
                if (!existingClaimIdsForAniType.Contains(claimId))
                {
                    // The maximum is recomputed on every pass and includes entries just added. For
                    // example, with a maximum of 4, two new claims get sequences 5 and 6.
                    var sequence = this.Entity.ClaimPerSelectedAnimalTypeValues.Any() ? this.Entity.ClaimPerSelectedAnimalTypeValues.Max(x => x.Sequence) + 1 : 0;

                    var claimPerSelAniType = new ClaimPerSelectedAnimalTypeValue { ClaimId = claimId, AnimalTypeId = aniTypeIdToCopy.Value, Sequence = sequence } ;

                    this.Entity.ClaimPerSelectedAnimalTypeValues.Add(claimPerSelAniType);
                }
            }

            // No asynchronous work is done here; the await only satisfies the async signature.
            await Task.CompletedTask;
            return FunctionResponse.Ok();
        }
    }
}
