/*
 * Returns the id of a push-pull command, which reads 0 until it is set.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class SaveFormulaPushPullCommandResult : CustomFunctionArgument
	{
		public int PushPullCommandId { get; set; }
	}
}
