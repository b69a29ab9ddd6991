/*
 * Reports the outcome of checking whether a cluster can be copied onto an existing one. It holds
 * two nested maps of unavailable recipes, one for each direction of the copy, and three blocking
 * flags. ValidationFailed combines all of them into a single answer.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects.Formulas;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class FormulaValidateCopyClusterToExistingResult : CustomFunctionArgument
	{
		/// <summary>
		/// Leaves both dictionaries null, and ValidationFailed needs them to be non-null whenever
		/// none of the three flags is true.
		/// </summary>
		public FormulaValidateCopyClusterToExistingResult() { }

		public FormulaValidateCopyClusterToExistingResult(
			Dictionary<int, Dictionary<int, List<Recipe>>> unavailableTargetRecipesBySourceRecipeIdByDimension,
			Dictionary<int, Dictionary<int, List<Recipe>>> unavailableSourceRecipesByTargetRecipeIdByDimension,
			bool containsActiveProduct,
			bool containsCustomerSpecificIngredient,
			bool dimensionsNotEqual)
		{
			UnavailableTargetRecipesBySourceRecipeIdByDimension = unavailableTargetRecipesBySourceRecipeIdByDimension;
			UnavailableSourceRecipesByTargetRecipeIdByDimension = unavailableSourceRecipesByTargetRecipeIdByDimension;
			ContainsActiveProduct = containsActiveProduct;
			ContainsCustomerSpecificIngredient = containsCustomerSpecificIngredient;
			DimensionsNotEqual = dimensionsNotEqual;
		}

		public Dictionary<int, Dictionary<int, List<Recipe>>> UnavailableTargetRecipesBySourceRecipeIdByDimension { get; set; }

		public Dictionary<int, Dictionary<int, List<Recipe>>> UnavailableSourceRecipesByTargetRecipeIdByDimension { get; set; }

		public bool ContainsActiveProduct { get; set; }

		public bool ContainsCustomerSpecificIngredient { get; set; }

		public bool DimensionsNotEqual { get; set; }

		/// <summary>
		/// Keeps the derived value out of JSON serialization.
		/// </summary>
		[JsonIgnore]
		public bool ValidationFailed
		{
			get
			{
				// The checks short-circuit from left to right. SelectMany flattens the inner
				// dictionaries, so one inner entry is enough even if its list is empty: with all
				// flags false and the target map {1: {5: []}}, the flattening yields one pair and
				// the result is true.
				return ContainsActiveProduct || ContainsCustomerSpecificIngredient || DimensionsNotEqual ||
					   UnavailableTargetRecipesBySourceRecipeIdByDimension.SelectMany(x => x.Value).Any() ||
					   UnavailableSourceRecipesByTargetRecipeIdByDimension.SelectMany(x => x.Value).Any();
			}
		}
	}
}
