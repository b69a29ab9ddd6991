/*
 * Argument for changing one nutrient constraint field across many recipe nutrients: the nutrient
 * list, field name, new value, a flag for showing values on the end product and an optional
 * framework constraint that defaults to null. Field name, value and constraint are fixed after
 * construction, while the list and flag stay settable. The multiblend argument derives from this
 * class.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing
{
    public class SetConstraintValueChangeNutrientConstraintBatchProcessingArg : CustomFunctionArgument
    {
        public SetConstraintValueChangeNutrientConstraintBatchProcessingArg(List<RecipeNutrientWithFrameworkValueOverwritten> recipeNutrientsWithFrameworkValueOverwritten, string fieldName, double? newValue, bool showValuesOnEndProduct, NutrientConstraint frameworkNutrientConstraint = null)
        {
            RecipeNutrientsWithFrameworkValueOverwritten = recipeNutrientsWithFrameworkValueOverwritten;
            FieldName = fieldName;
            NewValue = newValue;
            ShowValuesOnEndProduct = showValuesOnEndProduct;
            FrameworkNutrientConstraint = frameworkNutrientConstraint;
        }

        public List<RecipeNutrientWithFrameworkValueOverwritten> RecipeNutrientsWithFrameworkValueOverwritten { get; set; }
        public string FieldName { get; private set; }
        public double? NewValue { get; private set; }
        public bool ShowValuesOnEndProduct { get; set; }

        public NutrientConstraint FrameworkNutrientConstraint { get; private set; }
    }
}
