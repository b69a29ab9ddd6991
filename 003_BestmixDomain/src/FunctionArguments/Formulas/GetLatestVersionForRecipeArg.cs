/*
 * Identifies a recipe by code, site and customer so its latest version can be looked up, singly or
 * as a batch.
 */
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class GetLatestVersionForRecipeArg : CustomFunctionArgument
	{
		public string Code { get; set; }
		public int SiteId { get; set; }
		public int CustomerId { get; set; }
	}

	/// <summary>
	/// The batch form is just a list of single requests, and it is null until assigned.
	/// </summary>
	public class GetLatestVersionForRecipesArg : CustomFunctionArgument
	{
		public List<GetLatestVersionForRecipeArg> GetLatestVersionForRecipeArgs { get; set; }
	}
}
