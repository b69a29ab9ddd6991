/*
 * Immutable pair of a finalize-products result and a minimum product id, both fixed by the
 * constructor.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class RecipePostProcessingResult : CustomFunctionArgument
	{
		public RecipePostProcessingResult(RecipeFinalizeProductsResult finalizeProductsResult, int minProductId)
		{
			FinalizeProductsResult = finalizeProductsResult;
			MinProductId = minProductId;
		}

		public RecipeFinalizeProductsResult FinalizeProductsResult { get; }

		/// <summary>
		/// Stored as given, with no range check.
		/// </summary>
		public int MinProductId { get; }
	}
}
