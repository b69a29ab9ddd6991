using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.NutrientReferenceTable
{
    /// <summary>
    /// Removes reference values whose DomainKey is in the passed string list. Unmatched keys are
    /// ignored and an empty list removes nothing.
    /// </summary>
    [ExecutesSharedFunction("RemoveNutrientReferenceValues")]
    public class RemoveNutrientReferenceTable : BestmixSharedFunctionExecutor<Bestmix.Domain.DomainObjects.NutrientReferenceTable>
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
            // The matches are materialized first so RemoveRange does not change the collection
            // during enumeration.
            List<NutrientReferenceValue> valuesToRemove = Entity.NutrientReferenceValues
                .Where(x => domainKeys.Contains(x.DomainKey)).ToList();

            Entity.NutrientReferenceValues.RemoveRange(valuesToRemove);
            return FunctionResponse.OkTask();
        }
    }
}
