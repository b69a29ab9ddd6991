using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.DomainObjects;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Extensions;

namespace Bestmix.Business.SharedFunctionExecutors.NutrientReferenceTable
{
    /// <summary>
    /// Adds a reference value for each passed nutrient id not yet in the table, then stamps every
    /// value in the table with the working data set's unit system.
    /// </summary>
    [ExecutesSharedFunction(nameof(AddNutrientReferenceValues))]
    public class AddNutrientReferenceValues : BestmixSharedFunctionExecutor<Bestmix.Domain.DomainObjects.NutrientReferenceTable>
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
            var nutrientIds = args.IntListNonNullable;
            var wds = new WorkingDataSet(Context);

            RequireCondition(nutrientIds != null || nutrientIds.Count > 0, "No nutrientIds provided");

            // Create a dictionary of existing NutrientReferenceValues keyed by NutrientId
            var existingValues = Entity.NutrientReferenceValues.GroupBy(x => x.NutrientId).ToDictionary(g => g.Key, g => g.First());

            foreach (var nutrientId in nutrientIds)
            {
                // Values added in this loop are recorded as well, so a nutrient
                // id passed twice is added only once.
                if (!existingValues.ContainsKey(nutrientId))
                {
                    // Create a new NutrientReferenceValue if it doesn't exist
                    var newReferenceValue = new NutrientReferenceValue
                    {
                        NutrientId = nutrientId
                    };
                    Entity.NutrientReferenceValues.Add(newReferenceValue);
                    existingValues[nutrientId] = newReferenceValue;
                }
            }

            // This runs over all values, old and new, so existing entries also take on the current
            // unit system.
            Entity.NutrientReferenceValues.ForEach(x => x.UnitSystemId = wds.UnitSystemId);

            return FunctionResponse.OkTask();
        }
    }
}
