/*
 * Carries the inputs for a material evaluation with the formula stored as JSON text together with
 * its material type name. Because the formula is turned into a string at construction, later
 * changes to the formula object do not show up here. All other inputs match the evaluate-materials
 * argument, and both overrides default to null.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Enums;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
    public class FormulaExecuteMaterialEvaluationArg : CustomFunctionArgument
    {
        /// <summary>
        /// Marked as the JSON constructor, so deserialization starts from an empty object and fills
        /// each property through its public setter.
        /// </summary>
        [JsonConstructor]
        public FormulaExecuteMaterialEvaluationArg() { }

        public FormulaExecuteMaterialEvaluationArg(
            Formula formula,
            SubOptimal subOptimal,
            List<IngredientEvaluationInputRow> ingredientsToAdd,
            OptimizationType optimizationType,
            int? overrideCurrencyId = null,
            int? overridePriceWeightUnitId = null)
        {
            // Serializes the formula at once with ToJson. This constructor reads the formula's
            // members directly, so a null formula throws here.
            FormulaJson = formula.ToJson();
            // The material type name is stored next to the JSON text.
            FormulaTypeName = formula.MaterialTypeName;
            SubOptimal = subOptimal;
            IngredientsToAdd = ingredientsToAdd;
            OptimizationType = optimizationType;
            OverrideCurrencyId = overrideCurrencyId;
            OverridePriceWeightUnitId = overridePriceWeightUnitId;
        }

        public string FormulaJson { get; set; }

        public string FormulaTypeName { get; set; }

        public SubOptimal SubOptimal { get; set; }

        public List<IngredientEvaluationInputRow> IngredientsToAdd { get; set; }

        public OptimizationType OptimizationType { get; set; }

        public int? OverrideCurrencyId { get; set; }

        public int? OverridePriceWeightUnitId { get; set; }
    }
}
