/*
 * Carries ingredient pricelist ids and a price comparison row collection. There is no constructor,
 * so both stay null until set.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Formulas;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
    public class FormulaPriceComparisonRowsArg : CustomFunctionArgument
    {
        public List<int> IngredientPricelistIds {get; set;}

        public PriceComparisonCompositionRowCollection PriceComparisonCompositionRowCollection { get; set; }
    }
}
