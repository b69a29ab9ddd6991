/*
 * Identifies one nutritional raise cell of an enzyme inclusion rate by nutrient, step and
 * ingredient, together with an absolute flag and the new value.
 */
using Norrorel.Framework.Core;

using Newtonsoft.Json;

namespace Bestmix.Domain.FunctionArguments.EnzymeModels
{
    public class SetEnzymeInclusionRateNutritionalRaiseArg : CustomFunctionArgument
    {
        /// <summary>
        /// The parameters come in the order nutrientId, then stepId, which differs from the order
        /// the properties are assigned. Positional callers must pass the nutrient id first.
        /// </summary>
        public SetEnzymeInclusionRateNutritionalRaiseArg(int nutrientId, int stepId, int ingredientId, bool isAbsolute, double? editValue)
        {
            StepId = stepId;
            NutrientId = nutrientId;
            IngredientId = ingredientId;
            IsAbsolute = isAbsolute;
            EditValue = editValue;
        }

        public int StepId { get; private set; }

        public int NutrientId { get; private set; }

        public int IngredientId { get; private set; }

        public bool IsAbsolute { get; private set; }

        /// <summary>
        /// Nullable, so the edit can clear the value. The private setters keep all five values
        /// fixed after construction.
        /// </summary>
        public double? EditValue { get; private set; }
    }
}
