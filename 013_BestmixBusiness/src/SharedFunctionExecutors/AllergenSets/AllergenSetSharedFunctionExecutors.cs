/*
 * Three shared-function executors, each bound by name through its attribute, edit the AllergenSet
 * entity's AllergenPerSelectedAnimalTypeValues list. One adds rows for an animal type and a list
 * of allergen ids. One removes rows by domain key. One copies one animal type's rows onto other
 * animal types, replacing theirs. Each reads its arguments with null-conditional access, checks
 * them with Ensure.NotNull and returns an OK task synchronously.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Business.SharedFunctionExecutors.AllergenSets;

[ExecutesSharedFunction("AddPerSelectedAnimalTypeValuesForAllergenSet")]
public class AddPerSelectedAnimalTypeValuesForAllergenSet : BestmixSharedFunctionExecutor<AllergenSet>
{
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // If args is null, both values come out null and fall to the Ensure checks below.
        var animalTypeId = args?.Int;
        var allergenIds = args?.IntListNonNullable;

        Ensure.NotNull(animalTypeId, "SharedFunction AddPerSelectedAnimalTypeValuesForAllergenSet requires Animal Type ID");
        Ensure.NotNull(allergenIds, "SharedFunction AddPerSelectedAnimalTypeValuesForAllergenSet requires allergen IDs");

        // Snapshot of the allergens already linked to this animal type; ids found here are not
        // added again.
        var existingAllergenIds = Entity.AllergenPerSelectedAnimalTypeValues
            .Where(x => x.AnimalTypeId == animalTypeId)
            .Select(x => x.AllergenId)
            .ToHashSet();

        foreach (int allergenId in allergenIds)
        {
            if (!existingAllergenIds.Contains(allergenId))
            {
                // Sequence is one past the highest value across rows of every animal type. It is
                // recomputed for each add, so new rows get consecutive numbers. Example: max 4
                // gives 5, then 6; an empty list starts at 0.
                int sequence = Entity.AllergenPerSelectedAnimalTypeValues.Any()
                    ? Entity.AllergenPerSelectedAnimalTypeValues.Max(x => x.Sequence) + 1
                    : 0;

                Entity.AllergenPerSelectedAnimalTypeValues.Add(new()
                {
                    AnimalTypeId = animalTypeId.Value,
                    AllergenId = allergenId,
                    Sequence = sequence
                });
            }
        }

        return FunctionResponse.OkTask();
    }
}

[ExecutesSharedFunction("RemovePerSelectedAnimalTypeValuesForAllergenSet")]
public class RemovePerSelectedAnimalTypeValuesForAllergenSet : BestmixSharedFunctionExecutor<AllergenSet>
{
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var domainKeys = args?.StringList;

        Ensure.NotNull(domainKeys, "SharedFunction RemovePerSelectedAnimalTypeValuesForAllergenSet requires domain keys");

        // ToList materializes the matches before RemoveRange, so the list is not changed while the
        // query is still reading it. Keys with no matching row are ignored.
        var animalTypeValues = Entity.AllergenPerSelectedAnimalTypeValues
            .Where(x => domainKeys.Contains(x.DomainKey))
            .ToList();

        Entity.AllergenPerSelectedAnimalTypeValues.RemoveRange(animalTypeValues);

        return FunctionResponse.OkTask();
    }
}

[ExecutesSharedFunction("CopyAllergensToSelectedAnimalTypes")]
public class CopyAllergensToSelectedAnimalTypes : BestmixSharedFunctionExecutor<AllergenSet>
{
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var animalTypeId = args?.Int;
        var selectedAnimalTypeIds = args?.IntListNonNullable;

        Ensure.NotNull(animalTypeId, "SharedFunction CopyAllergensToSelectedAnimalTypes requires Animal Type ID");
        Ensure.NotNull(selectedAnimalTypeIds, "SharedFunction CopyAllergensToSelectedAnimalTypes requires selected allergen IDs");

        // The source rows are captured before any removal. If animalTypeId is also among the
        // selected ids, the copies still come from its original rows.
        var sourceAnimalTypeValues = Entity.AllergenPerSelectedAnimalTypeValues
            .Where(x => x.AnimalTypeId == animalTypeId)
            .ToList();

        var targetAnimalTypeValues = Entity.AllergenPerSelectedAnimalTypeValues
            .Where(x => selectedAnimalTypeIds.Contains(x.AnimalTypeId))
            .ToList();

        // Existing target rows are removed first, so the copy replaces them rather than merging
        // into them.
        Entity.AllergenPerSelectedAnimalTypeValues.RemoveRange(targetAnimalTypeValues);

        foreach (var selectedAnimalTypeId in selectedAnimalTypeIds)
        {
            // The Select is deferred and enumerated inside the loop, so each target animal type
            // gets its own fresh clones.
            var newAnimalTypeValues = sourceAnimalTypeValues
                .Select(sourceAnimalTypeValue => NorrorelCloner.Clone(sourceAnimalTypeValue));

            foreach (var newAnimalTypeValue in newAnimalTypeValues)
            {
                newAnimalTypeValue.AnimalTypeId = selectedAnimalTypeId;
                Entity.AllergenPerSelectedAnimalTypeValues.Add(newAnimalTypeValue);
            }
        }


        return FunctionResponse.OkTask();
    }
}
