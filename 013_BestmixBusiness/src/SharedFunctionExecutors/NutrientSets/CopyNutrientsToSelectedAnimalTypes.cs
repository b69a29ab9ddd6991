/*
 * Replaces the values of every selected animal type with copies of the values held by the base
 * animal type given in args.Int. Values of the selected types are removed first, then each base
 * value is cloned once per selected type and relabelled with that type's id.
 */
using Norrorel.Framework.Attributes;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.NutrientSets;

[ExecutesSharedFunction(nameof(SharedFunction.CopyNutrientsToSelectedAnimalTypes))]
public class CopyNutrientsToSelectedAnimalTypes : BestmixSharedFunctionExecutor<NutrientSet>
{
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // Only the base animal type id is checked; an empty selection list removes and adds
        // nothing.
        RequireCondition(args.Int.HasValue, "Animal type id cannot be null");

        var selectedAnimalTypesIds = args.IntListNonNullable;

        // ToList fixes the base values now, before RemoveRange changes the collection that the
        // lazy query would otherwise enumerate. If the base type is also among the selected ids,
        // its values are removed and come back as clones.
        var currentAnimalTypeValues = Entity.PerSelectedAnimalTypeValues.Where(x => x.AnimalTypeId == args.Int!.Value).ToList();

        var notBaseAnimalTypeValues = Entity.PerSelectedAnimalTypeValues.Where(x => selectedAnimalTypesIds.Contains(x.AnimalTypeId)).ToList();

        Entity.PerSelectedAnimalTypeValues.RemoveRange(notBaseAnimalTypeValues);

        AddNewValuesToEntity(selectedAnimalTypesIds, currentAnimalTypeValues);

        return FunctionResponse.OkTask();
    }
    
    /// <summary>
    /// Adds selected types times base values rows. For example, 2 types and 3 values give 6 clones,
    /// and only AnimalTypeId is changed on each clone.
    /// </summary>
    private void AddNewValuesToEntity(List<int> selectedAnimalTypesIds, List<PerSelectedAnimalTypeValue> currentAnimalTypeValues)
    {
        foreach (var selectedAnimalTypeId in selectedAnimalTypesIds)
        {
            foreach (var existingValue in currentAnimalTypeValues)
            {
                var clone = NorrorelCloner.Clone(existingValue);
                clone.AnimalTypeId = selectedAnimalTypeId;
                Entity.PerSelectedAnimalTypeValues.Add(clone);
            }
        }
    }
}
