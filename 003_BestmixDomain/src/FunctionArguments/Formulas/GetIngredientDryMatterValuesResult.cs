/*
 * Returns dry matter values keyed by ingredient id.
 */
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class GetIngredientDryMatterValuesResult : CustomFunctionArgument
	{
		public GetIngredientDryMatterValuesResult(Dictionary<int, double?> dryMatterValues)
		{
			DryMatterValues = dryMatterValues;
		}

		/// <summary>
		/// The values are nullable, so an ingredient can be present as a key with a null value.
		/// </summary>
		public Dictionary<int, double?> DryMatterValues { get; set; }
	}
}
