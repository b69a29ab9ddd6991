/*
 * Turns per-ingredient analysis values into two grid shapes without touching storage. The first
 * shape has one row per ingredient, holding a value for every listed nutrient. The second is a
 * flat list with one row per ingredient and nutrient pair. Both are filled in the same nested
 * pass, so they carry identical values, decimals and read-only flags.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Ingredients;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Business.Helpers.BatchProcessing.IngredientAnalysis;

public static class IngredientAnalysisRowBuilder
{
    /// <summary>
    ///     Builds both the grid rows (by ingredient, used by the overview screen) and
    ///     the flat analysis rows (by ingredient+nutrient, used by the analysis row detail grid -
    ///     which lets a nutrient be viewed+edited in the context of the nutrient group)
    ///     from pre-computed analysis value collections. No DB access.
    /// </summary>
    public static (List<IngredientAnalysisByNutrientRow>, List<IngredientAnalysisRow>) BuildRows(
        List<ListIngredient> ingredients,
        List<ListNutrient> nutrients,
        Dictionary<int, AnalysisValueCollection> analysisValuesByIngredient,
        Dictionary<int, NutrientDisplayFormatter> nutrientDisplayFormatters)
    {
        var allRows = new List<IngredientAnalysisByNutrientRow>();
        var allAnalysis = new List<IngredientAnalysisRow>();

        foreach (var ingredient in ingredients)
        {
            var ingredientRows = new List<IngredientAnalysisRow>();
            // Indexes the ingredient's analysis values by nutrient id for the per-nutrient lookups
            // below; ToDictionary throws if two values share a nutrient id.
            var nameValueDictionary = analysisValuesByIngredient.GetValueForKey(ingredient.Id).ToDictionary(a => a.NutrientId);
            var ingredientByNutrientRow = new IngredientAnalysisByNutrientRow();
            ingredientByNutrientRow.IngredientId = ingredient.Id;

            // Every ingredient gets an entry for every nutrient, in list order, so 3 ingredients
            // and 4 nutrients give 3 ingredient rows and 12 flat rows.
            foreach (var nutrient in nutrients)
            {
                var nutrientRow = new IngredientAnalysisRow();
                nutrientRow.IngredientId = ingredient.Id;

                // Sum nutrients are always read-only; ratio nutrients are read-only only when they
                // have no expression, so a ratio with an expression stays editable.
                var isReadOnly = nutrient.IsSum || (nutrient.IsRatio && !nutrient.HasExpression);
                var weightBaseNumberOfDecimals = nutrientDisplayFormatters.GetValueForKey(nutrient.Id).WeightBaseNumberOfDecimals;
                var analysisValue = nameValueDictionary.GetValueForKey(nutrient.Id);
                nutrientRow.NutrientId = nutrient.Id;
                // The null-conditional chain leaves the value null when there is no analysis value
                // or no display value.
                nutrientRow.ValueOnProduct = analysisValue?.DisplayValueOnProduct?.Value;
                nutrientRow.ValueOnDryMatter = analysisValue?.DisplayValueOnDryMatter?.Value;
                nutrientRow.NumberOfDecimals = weightBaseNumberOfDecimals;
                nutrientRow.IsReadOnly = isReadOnly;

                // The indexer overwrites, so a nutrient id listed twice keeps one entry here but
                // adds two flat rows.
                ingredientByNutrientRow.ValuesByNutrient[nutrient.Id] = new IngredientAnalysisNutrientValue
                {
                    ValueOnProduct = analysisValue?.DisplayValueOnProduct?.Value,
                    ValueOnDryMatter = analysisValue?.DisplayValueOnDryMatter?.Value,
                    NumberOfDecimals = weightBaseNumberOfDecimals,
                    IsReadOnly = isReadOnly
                };

                ingredientRows.Add(nutrientRow);
            }

            allRows.Add(ingredientByNutrientRow);
            allAnalysis.AddRange(ingredientRows);
        }

        return (allRows, allAnalysis);
    }
}
