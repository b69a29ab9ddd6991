/*
 * Carries the data for updating a formula's included recipes and products. It combines the current
 * prices, the prices to remove, the included recipes and products, and flags for running the
 * evaluation and financial equations afterwards.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class FormulaUpdateIncludedFormulasArg : CustomFunctionArgument
	{
		/// <summary>
		/// Every argument is stored as passed, with no null checks, and the lists are kept by
		/// reference.
		/// </summary>
		public FormulaUpdateIncludedFormulasArg(OverwritableCollection<PriceData> prices, List<PriceData> removedPrices, List<Recipe> includedRecipes, List<Product> includedProducts, bool automaticRunEvaluationEquation, bool automaticRunFinancialEquation)
		{
			Prices = prices;
			RemovedPrices = removedPrices;
			IncludedRecipes = includedRecipes;
			IncludedProducts = includedProducts;
			AutomaticRunEvaluationEquation = automaticRunEvaluationEquation;
			AutomaticRunFinancialEquation = automaticRunFinancialEquation;
		}

		public OverwritableCollection<PriceData> Prices { get; set; }
		public List<PriceData> RemovedPrices { get; set; }
		public List<Recipe> IncludedRecipes { get; set; }
		public List<Product> IncludedProducts { get; set; }
		public bool AutomaticRunEvaluationEquation { get; set; }
		public bool AutomaticRunFinancialEquation { get; set; }
	}
}
