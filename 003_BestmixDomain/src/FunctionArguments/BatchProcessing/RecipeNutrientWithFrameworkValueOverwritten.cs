/*
 * Nutrient counterpart of the recipe material record: a nutrient typed id and recipe id, an
 * optional new value, an optional framework nutrient constraint and the overwritten flag. Only the
 * two ids can change after construction; the constructor fixes the rest.
 */
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Nutrients;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing
{
    public class RecipeNutrientWithFrameworkValueOverwritten
    {
        public RecipeNutrientWithFrameworkValueOverwritten(NutrientTypedId nutrientTypedId, int recipeId, bool isFrameworkValueOverwritten = false, double? newValue = null, NutrientConstraint frameworkNutrientConstraint = null)
        {
            NutrientTypedId = nutrientTypedId;
            RecipeId = recipeId;
            IsFrameworkValueOverwritten = isFrameworkValueOverwritten;
            NewValue = newValue;
            FrameworkNutrientConstraint = frameworkNutrientConstraint;
        }

        public NutrientTypedId NutrientTypedId { get; set; }
        public int RecipeId { get; set; }

        public double? NewValue { get; private set; }

        public NutrientConstraint FrameworkNutrientConstraint { get; private set; }

        public bool IsFrameworkValueOverwritten { get; private set; }
    }
}
