/*
 * Describes a forecast value replacement: an option chosen by name, an optional new value, an
 * optional old value and the formulas to apply it to, all fixed at construction.
 */
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.Stocklists
{
	public class ReplaceForecastValuesArg : CustomFunctionArgument
	{
		public ReplaceForecastValuesArg(string selectedReplaceOptionName, double? numericDoubleInput, double? numericDoubleOldValue, List<NorrorelTypedId> formulaTypedIds)
		{
			SelectedReplaceOptionName = selectedReplaceOptionName;
			NumericDoubleInput = numericDoubleInput;
			NumericDoubleOldValue = numericDoubleOldValue;
			FormulaTypedIds = formulaTypedIds;
		}

		/// <summary>
		/// Held as the option's name in a plain string, and nothing here checks that it matches a
		/// known option.
		/// </summary>
		public string SelectedReplaceOptionName { get; }

		public double? NumericDoubleInput { get; }

		public double? NumericDoubleOldValue { get; }

		public List<NorrorelTypedId> FormulaTypedIds { get; }
	}
}
