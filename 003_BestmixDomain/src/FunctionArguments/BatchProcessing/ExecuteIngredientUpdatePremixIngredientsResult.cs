/*
 * Returns the entity creation log from a premix ingredient update; it is null until set.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.FunctionArguments.PostProcessing;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing
{
    public class ExecuteIngredientUpdatePremixIngredientsResult : CustomFunctionArgument
    {
        public EntityCreationLog EntityCreationLog { get; set; }
    }
}
