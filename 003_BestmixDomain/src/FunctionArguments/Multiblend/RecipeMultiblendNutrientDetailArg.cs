/*
 * Identifies one nutrient detail request by nutrient id, constraint type name and an optional
 * nutrient selection table id. All three are fixed at construction and stored without validation,
 * so a null type name or table id passes through.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendNutrientDetailArg:CustomFunctionArgument
    {
        public RecipeMultiblendNutrientDetailArg(int nutrientId, string constraintTypeName, int? nutrientSelectionTableId)
        {
            NutrientId = nutrientId;
            ConstraintTypeName = constraintTypeName;
            NutrientSelectionTableId = nutrientSelectionTableId;
        }

        public int NutrientId { get; }
        public string ConstraintTypeName { get; }
        public int? NutrientSelectionTableId { get; }
    }
}
