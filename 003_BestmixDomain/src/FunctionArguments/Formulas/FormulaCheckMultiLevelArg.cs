/*
 * Holds the settings for a multi-level check: a copy-recipe-to-ration flag, a full-check flag and
 * a source id. The parameterless constructor leaves both flags false and the id 0.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class FormulaCheckMultiLevelArg : CustomFunctionArgument
	{
		public FormulaCheckMultiLevelArg()
		{
		}

		public FormulaCheckMultiLevelArg(bool isCopyRecipeToRation, bool fullCheck, int sourceId)
		{
			IsCopyRecipeToRation = isCopyRecipeToRation;
			FullCheck = fullCheck;
			SourceId = sourceId;
		}

		public bool IsCopyRecipeToRation { get; set; }
		public bool FullCheck { get; set; }
		public int SourceId { get; set; }
	}
}
