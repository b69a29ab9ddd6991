/*
 * Carries a push-pull command id, its push-pull settings and a reason for change, all as public
 * settable properties with no constructor checks.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.PushPull;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
    public class FormulaPushFrameworkArg : CustomFunctionArgument
    {
        public int PushPullCommandId { get; set; }
        
        public FormulaPushPullSettings FormulaPushPullFrameworkSettings { get; set; }
        public string ReasonForChange { get; set; }
    }
}
