using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;

namespace Bestmix.Domain.Dtos.QueryDefinitions.UsedInRecipe
{
    /// <summary>
    /// Results for one recipe; several partial results for the same recipe are combined with Merge.
    /// </summary>
    public class UsedInRecipeResult
    {
        public int RecipeId { get; set; }
        public List<NutrientValue> NutrientValues { get; set; }
        public List<MaterialValue> MaterialValues { get; set; }
        public List<MaterialValue> ConsolidatedIngredientValues { get; set; }

        [SuppressMessage("ReSharper", "CollectionNeverQueried.Local")]
        public void Merge(UsedInRecipeResult result)
        {
            // Merging values from a different recipe would mix unrelated rows, so a mismatched
            // RecipeId fails here.
            Ensure.That(result.RecipeId == RecipeId, $"Recipe is not the same");

            if (NutrientValues == null)
            {
                NutrientValues = result.NutrientValues;
            }
            else if (result.NutrientValues != null)
            {
                NutrientValues.AddRange(result.NutrientValues);
            }

            if (MaterialValues == null)
            {
                MaterialValues = result.MaterialValues;
            }
            else if (result.MaterialValues != null)
            {
                MaterialValues.AddRange(result.MaterialValues);
            }

            if (ConsolidatedIngredientValues == null)
            {
                ConsolidatedIngredientValues = result.ConsolidatedIngredientValues;
            }
            else if (result.ConsolidatedIngredientValues != null)
            {
                ConsolidatedIngredientValues.AddRange(result.ConsolidatedIngredientValues);
            }
        }
    }

    public class NutrientValue
    {
        public int NutrientId { get; set; }
        public double Value { get; set; }
        /// <summary>
        /// The type name of the value (LABEL_GROUPTOTAL etc)
        /// </summary>
        public string ValueTypeName { get; set; }
        /// <summary>
        /// The name of the requirement is used if different requirements with different names have been used in the final calculation. This includes both simple and iterative calculations.
        /// </summary>
        public string RequirementName { get; set; }
    }

    public class MaterialValue
    {
        public string MaterialTypeName { get; set; }
        public int MaterialId { get; set; }
        public double? Value { get; set; }
        /// <summary>
        /// The type name of the value (CONSOLIDATED_VALUE etc)
        /// </summary>
        public string ValueTypeName { get; set; }

        /// <summary>
        /// Null when the value does not belong to a parent product.
        /// </summary>
        public int? ParentProductId { get; set; }
    }
}
