/*
 * Holds optional extra inputs for running an equation: project ingredient prices for a formula and
 * whether the ingredient site option is selected. Unlike most of the arguments here, it does not
 * derive from CustomFunctionArgument.
 */
using Bestmix.Domain.DomainObjects;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.Equations
{
    public class ExecuteEquationExtraArgs
    {
        /// <summary>
        /// Both parameters are optional. Omitting them leaves the price list null and the flag
        /// false.
        /// </summary>
        public ExecuteEquationExtraArgs(List<FormulaProjectIngredientPrice> formulaProjectIngredientPrices = null,
            bool isIngredientSiteOvlSelected = false)
        {
            FormulaProjectIngredientPrices = formulaProjectIngredientPrices;
            IsIngredientSiteOvlSelected = isIngredientSiteOvlSelected;
        }

        public List<FormulaProjectIngredientPrice> FormulaProjectIngredientPrices { get; }

        public bool IsIngredientSiteOvlSelected { get; }
    }
}
