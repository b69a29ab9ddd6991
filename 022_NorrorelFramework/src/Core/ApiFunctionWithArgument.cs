/*
 * Pairs an API function with the argument to call it with, both fixed at construction.
 */
using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.Core
{
    public class ApiFunctionWithArgument
    {
        public ApiFunctionWithArgument(NorrorelApiFunction function, FunctionArgument argument)
        {
            Function = function;
            Argument = argument;
        }

        public NorrorelApiFunction Function { get; }
        public FunctionArgument Argument { get; }
    }
}
