/*
 * Carries one settable flag, which stays false until a caller sets it.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.ForecastLists
{
	public class RecipeMultiblendSaveForecastListResult : CustomFunctionArgument
	{
		public bool SkippedConsolidatedForecastLists { get; set; }
	}
}
