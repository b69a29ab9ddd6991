/*
 * Names the template to apply to a formula and whether the formula should be copied.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class FormulaSetTemplateArg : CustomFunctionArgument
	{
		public FormulaSetTemplateArg(int templateId, bool isCopyFormula)
		{
			TemplateId = templateId;
			IsCopyFormula = isCopyFormula;
		}

		public int TemplateId { get; set; }
		public bool IsCopyFormula { get; set; }
	}
}
