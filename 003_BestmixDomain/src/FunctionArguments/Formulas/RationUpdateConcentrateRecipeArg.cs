/*
 * Passes the reason for change and a read-only flag when a ration's concentrate recipe is updated;
 * both values are fixed at construction.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
    public class RationUpdateConcentrateRecipeArg : CustomFunctionArgument
    {
        public RationUpdateConcentrateRecipeArg(
            string reasonForChange,
            bool isReadonly)
        {
            ReasonForChange = reasonForChange;
            IsReadonly = isReadonly;
        }

        public string ReasonForChange { get; }
        public bool IsReadonly { get; }
    }
}
