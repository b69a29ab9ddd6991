/*
 * Replaces the claims of every selected animal type with copies of the claims of one source animal
 * type in the same claim set. All existing entries of the selected types are removed first. Each
 * target type then gets its own clones of the source entries, with only the animal type id
 * changed.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Business.SharedFunctionExecutors.ClaimSets
{
    [ExecutesSharedFunction(nameof(CopyClaimsToSelectedAnimalTypes))]
    public class CopyClaimsToSelectedAnimalTypes : BestmixSharedFunctionExecutor<ClaimSet>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            int? animalTypeId = args?.Int;
            List<int> selectedAnimalTypeIds = args?.IntListNonNullable;
            Ensure.NotNull(animalTypeId, $"SharedFunction CopyClaimsToSelectedAnimalTypes requires Animal Type ID");
            Ensure.NotNull(selectedAnimalTypeIds, $"SharedFunction CopyClaimsToSelectedAnimalTypes requires selected claim IDs");

            // The source entries are captured as a list before the removal. If the source type is
            // also selected, its entries are still copied even though the originals are removed.
            var claimPerSelectedAnimalTypeValue = this.Entity.ClaimPerSelectedAnimalTypeValues.Where(x => x.AnimalTypeId == animalTypeId).ToList();
            var claimPerSelectedAnimalTypeValuesToBeRemoved = this.Entity.ClaimPerSelectedAnimalTypeValues.Where(x => selectedAnimalTypeIds.Contains(x.AnimalTypeId)).ToList();

            // Deletes all the old claims of the selected animal types
            this.Entity.ClaimPerSelectedAnimalTypeValues.RemoveRange(claimPerSelectedAnimalTypeValuesToBeRemoved);

            // Copy the claims to the selected Animal Types
            foreach (int selectedAnimalTypeId in selectedAnimalTypeIds)
            {
                // Select is lazy, so new clones are made when the inner loop runs, and each target
                // type gets separate objects.
                var claimPerSelectedAnimalValue = claimPerSelectedAnimalTypeValue.Select(sourceAnimalTypeValue => NorrorelCloner.Clone(sourceAnimalTypeValue));

                foreach (var claimPerSelAniType in claimPerSelectedAnimalValue)
                {
                    // Only AnimalTypeId is changed; the sequence and every other cloned field keep
                    // the source values.
                    claimPerSelAniType.AnimalTypeId = selectedAnimalTypeId;
                    this.Entity.ClaimPerSelectedAnimalTypeValues.Add(claimPerSelAniType);
                }
            }

            await Task.CompletedTask;
            return FunctionResponse.Ok();
        }
    }
}
