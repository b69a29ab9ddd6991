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
    /// Adds a loss value for each passed nutrient id that the table does not already hold. Ids
    /// already present are left untouched.
    /// </summary>
    [ExecutesSharedFunction(nameof(AddNutrientLossValues))]
    public class AddNutrientLossValues : BestmixSharedFunctionExecutor<NutrientLossTable>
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

            // The existing ids are captured once before the loop. Duplicates within the passed
            // list are not filtered against each other and would each be added.
            var existingNutrientIds = Entity.NutrientLossValues.Select(x => x.NutrientId).ToHashSet();

            // New entries get only NutrientId set; all other fields keep their defaults.
            foreach (var nutrientId in nutrientIds.Where(id => !existingNutrientIds.Contains(id)))
            {
                Entity.NutrientLossValues.Add(new NutrientLossValue { NutrientId = nutrientId });
            }

            return FunctionResponse.OkTask();
        }
    }
}
