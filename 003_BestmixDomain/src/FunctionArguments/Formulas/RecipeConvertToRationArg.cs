/*
 * Names the working copy and the source entity by integer id for converting a recipe into a
 * ration; both ids stay settable.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
    public class RecipeConvertToRationArg : CustomFunctionArgument
    {
        public RecipeConvertToRationArg(
            int workingCopyId,
            int sourceEntityId)
        {
            WorkingCopyId = workingCopyId;
            SourceEntityId = sourceEntityId;
        }

        public int WorkingCopyId { get; set; }
        public int SourceEntityId { get; set; }
    }
}
