/*
 * Carries a feeding rate edit for a formula: the feeding rate type name and an optional visual
 * value.
 */
using Norrorel.Framework.Core;

using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Domain.FunctionArguments.EntityLocks
{
    public class FormulaSetFeedingRateArgs : CustomFunctionArgument
    {
        /// <summary>
        /// Leaves both properties null so they can be filled through their setters.
        /// </summary>
        public FormulaSetFeedingRateArgs()
        {
        }

        public FormulaSetFeedingRateArgs(BestmixFormulaFeedingRateType type, double? visualValue)
        {
            // Only the type's Name is stored, not the type object, so readers must look the type
            // up again by that name.
            BestmixFormulaFeedingRateTypeName = type.Name;
            VisualValue = visualValue;
        }

        public string BestmixFormulaFeedingRateTypeName { get; set; }
        public double? VisualValue { get; set; }
    }
}
