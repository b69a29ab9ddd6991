using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.NutrientSets
{
    /// <summary>
    /// Removes the per-animal-type values whose DomainKey appears in the passed string list; keys
    /// that match nothing are ignored.
    /// </summary>
    [ExecutesSharedFunction(nameof(RemovePerSelectedAnimalTypeValues))]
    public class RemovePerSelectedAnimalTypeValues : BestmixSharedFunctionExecutor<NutrientSet>
    {
        /// <summary>
        /// Executes the function executor
        /// </summary>
        /// <param name="args">Hint that some values are passed as KeyValue. e.g. {Domainkey:Value}, but the key is always "Domainkey". 
        /// If {MyValue:5} is passed, it is because in the FunctionArgument.FunctionArgumentType was set to FunctionArgumentType.Object, because the accompanying argument was wrong typed (Using the attribute DynamicObject(FunctionArgumentType.String)
        /// will make it a string!
        /// Args will also contain WorkingArgs (if defined on the function argument definition).</param>
        /// <returns>FunctionResult indicating if execution went ok</returns>        
        public override Task<FunctionResponse> Execute(FunctionArgument args)
        {
            List<string> domainKeys = args.StringList;
            // The matches are copied with ToList before removal so the collection is not changed
            // while the query still reads it. An empty key list removes nothing.
            List<PerSelectedAnimalTypeValue> perSelectedAnimalTypeValuesToRemove = Entity.PerSelectedAnimalTypeValues
                .Where(x => domainKeys.Contains(x.DomainKey)).ToList();

            Entity.PerSelectedAnimalTypeValues.RemoveRange(perSelectedAnimalTypeValuesToRemove);

            return FunctionResponse.OkTask();
        }
    }
}
