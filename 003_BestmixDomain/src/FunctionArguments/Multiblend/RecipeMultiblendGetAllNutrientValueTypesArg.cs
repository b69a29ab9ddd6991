/*
 * Identifies, by typed id, the formula whose nutrient value types are requested; the id is fixed
 * at construction.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendGetAllNutrientValueTypesArg : CustomFunctionArgument
    {
        public RecipeMultiblendGetAllNutrientValueTypesArg(NorrorelTypedId formulaTypedId)
        {
            FormulaTypedId = formulaTypedId;
        }

        public NorrorelTypedId FormulaTypedId { get; }
    }
}
