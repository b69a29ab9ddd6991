/*
 * Carries a parameter id together with an optional priority value for a livestock criterion.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Customers
{
    public class LivestockCriteriaPriorityArg : CustomFunctionArgument
    {
        public LivestockCriteriaPriorityArg(int parameterId, int? priorityValue)
        {
            ParameterId = parameterId;
            PriorityValue = priorityValue;
        }

        public int ParameterId { get; set; }

        /// <summary>
        /// Nullable, so the priority can be sent as no value instead of a number.
        /// </summary>
        public int? PriorityValue { get; set; }
    }
}
