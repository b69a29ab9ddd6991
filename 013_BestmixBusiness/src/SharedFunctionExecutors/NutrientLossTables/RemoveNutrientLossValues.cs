using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Extensions;

namespace Bestmix.Business.SharedFunctionExecutors.NutrientLossTables
{
    /// <summary>
    /// Removes loss values by NutrientId rather than by DomainKey, unlike the reference-table
    /// removal.
    /// </summary>
    [ExecutesSharedFunction(nameof(RemoveNutrientLossValues))]
    public class RemoveNutrientLossValues : BestmixSharedFunctionExecutor<NutrientLossTable>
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
            var nutrientIds = args?.IntListNonNullable;
            Ensure.NotNull(nutrientIds, "Missing nutrientIds argument for the function executor!");

            // Every entry with a listed nutrient id is removed, including duplicates. The matches
            // are listed first so removal does not disturb the query.
            var nutrientLossValuesToRemove = Entity.NutrientLossValues.Where(x => nutrientIds.Contains(x.NutrientId)).ToList();

            Entity.NutrientLossValues.RemoveRange(nutrientLossValuesToRemove);
            return FunctionResponse.OkTask();
        }
    }
}
