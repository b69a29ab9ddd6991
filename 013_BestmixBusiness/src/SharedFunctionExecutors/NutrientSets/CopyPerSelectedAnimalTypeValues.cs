/*
 * Duplicates the per-animal-type values named by the domain keys in args.StringList. Each copy
 * receives a fresh instance number within its own animal type and nutrient pair.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;
using System.Threading.Tasks;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.NutrientSets;

[ExecutesSharedFunction(nameof(SharedFunction.CopyPerSelectedAnimalTypeValues))]
public class CopyPerSelectedAnimalTypeValues : BestmixSharedFunctionExecutor<NutrientSet>
{
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        foreach (var domainKey in args.StringList)
        {
            var clone = NorrorelCloner.Clone(Entity.PerSelectedAnimalTypeValues.GetByDomainKey(domainKey));
            // The instance number is taken from the collection before the clone is added, so
            // copying the same key twice gives two different numbers.
            clone.AnimalTypeNutrientInstance = Entity.PerSelectedAnimalTypeValues.GetNextAnimalTypeNutrientInstance(clone.AnimalTypeId, clone.NutrientId);
            Entity.PerSelectedAnimalTypeValues.Add(clone);
        }

        return FunctionResponse.OkTask();
    }
}
