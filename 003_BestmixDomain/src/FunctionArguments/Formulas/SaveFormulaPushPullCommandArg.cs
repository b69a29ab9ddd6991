/*
 * Wraps a single push-pull command, which stays null until it is set.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class SaveFormulaPushPullCommandArg : CustomFunctionArgument
	{
		public PushPullCommand Command { get; set; }
	}
}
