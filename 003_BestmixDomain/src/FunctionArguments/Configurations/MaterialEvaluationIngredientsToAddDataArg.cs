/*
 * Bundles the data for adding ingredients to a material evaluation: the ingredient ids, the
 * formula's optional ingredient pricelist, customer-specific material descriptions, visual price
 * data per ingredient, and a default constraint type name.
 */
using System.Collections.Generic;

using Norrorel.Framework.Core;

using Bestmix.Domain.Dtos.MaterialEvaluation;

using Newtonsoft.Json;

namespace Bestmix.Domain.FunctionArguments.Configurations
{
    public class MaterialEvaluationIngredientsToAddDataArg : CustomFunctionArgument
    {
        /// <summary>
        /// Marked as the constructor Newtonsoft.Json uses when deserializing. That matters because
        /// three of the properties are get-only and can be filled only through this constructor.
        /// </summary>
        [JsonConstructor]
        public MaterialEvaluationIngredientsToAddDataArg(List<int> ingredientsToAdd,
            int? formulaIngredientPricelistId, Dictionary<int, string> customerMaterialDescriptions,
            Dictionary<int, MaterialEvaluationVisualPriceData> ingredientPricesDictionary,
            string defaultConstraintTypeName)
        {
            IngredientIdsToAdd = ingredientsToAdd;
            FormulaIngredientPricelistId = formulaIngredientPricelistId;
            CustomerMaterialDescriptions = customerMaterialDescriptions;
            IngredientPricesDictionary = ingredientPricesDictionary;
            DefaultConstraintTypeName = defaultConstraintTypeName;
        }

        public List<int> IngredientIdsToAdd { get; set; }

        /// <summary>
        /// Get-only, as are IngredientPricesDictionary and DefaultConstraintTypeName, while
        /// IngredientIdsToAdd and CustomerMaterialDescriptions can still be replaced after
        /// construction.
        /// </summary>
        public int? FormulaIngredientPricelistId { get; }

        public Dictionary<int, string> CustomerMaterialDescriptions { get; set; }

        public Dictionary<int, MaterialEvaluationVisualPriceData> IngredientPricesDictionary { get; }

        public string DefaultConstraintTypeName { get; }
    }
}
