/*
 * Holds a recipe as a JSON string, which this class stores unparsed and does not validate.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class RecipeVerifyLinkedProductMasterArg : CustomFunctionArgument
	{
		public RecipeVerifyLinkedProductMasterArg(string recipeJson)
		{
			RecipeJson = recipeJson;
		}

		public string RecipeJson { get; }
	}
}
