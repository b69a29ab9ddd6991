/*
 * Extends the nutrient constraint change argument for multiblend formulas by attaching per-recipe
 * formula data. All base values go straight to the base constructor. Here the framework constraint
 * is a required parameter rather than an optional one.
 */
using System.Collections.Generic;
using Bestmix.Domain.Dtos.BatchProcessing;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing
{
    public class MultiblendSetConstraintValueChangeNutrientConstraintBatchProcessingArg : SetConstraintValueChangeNutrientConstraintBatchProcessingArg
    {
        /// <summary>
        /// A public field keyed by recipe id. The tuple element names exist only at compile time,
        /// so reflection-based serializers see Item1 to Item6.
        /// </summary>
        public Dictionary<int, (int portion, bool isMultiblendSubFormula, int? lotId, double? multiblendPercent, bool convertToRawMaterial, List<BatchProcessingChangeNutrientConstraintsRow.ChangeNutrientMaterialConstraint> materialConstraints)> FormulaDataFieldsByRecipeId;

        public MultiblendSetConstraintValueChangeNutrientConstraintBatchProcessingArg(List<RecipeNutrientWithFrameworkValueOverwritten> recipeNutrientsWithFrameworkValueOverwritten, string fieldName, double? newValue, bool showValuesOnEndProduct, Blobs.NutrientConstraint frameworkNutrientConstraint, Dictionary<int, (int portion, bool isMultiblendSubFormula, int? lotId, double? multiblendPercent, bool convertToRawMaterial, List<BatchProcessingChangeNutrientConstraintsRow.ChangeNutrientMaterialConstraint> materialConstraints)> formulaDataFieldsByRecipeId) : base(recipeNutrientsWithFrameworkValueOverwritten, fieldName, newValue, showValuesOnEndProduct, frameworkNutrientConstraint)
        {
            FormulaDataFieldsByRecipeId = formulaDataFieldsByRecipeId;
        }
    }
}
