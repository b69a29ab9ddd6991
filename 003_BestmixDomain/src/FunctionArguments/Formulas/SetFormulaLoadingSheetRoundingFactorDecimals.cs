/*
 * Carries a domain key, a field name and a visual value as strings, plus a count of decimals.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class SetFormulaLoadingSheetRoundingFactorDecimals : CustomFunctionArgument
	{
		public SetFormulaLoadingSheetRoundingFactorDecimals(
			string domainKey, 
			string fieldName, 
			string visualValue, 
			int? compositionDecimals = 4)
		{
			DomainKey = domainKey;
			FieldName = fieldName;
			VisualValue = visualValue;
			CompostionDecimals = compositionDecimals;
		}

		public string DomainKey { get; set; }
		public string FieldName { get; set; }
		public string VisualValue { get; set; }
		public int? CompostionDecimals { get; set; }
	}
}
