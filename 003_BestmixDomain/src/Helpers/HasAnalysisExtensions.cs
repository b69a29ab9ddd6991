/*
 * Keeps an analysis holder's stored dry-matter value in step with its analysis. UpdateAnalysis
 * overwrites the analysis values and then calls UpdateDryMatter, which rereads the dry-matter
 * nutrient.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Enums;

namespace Bestmix.Domain.Helpers;

public static class HasAnalysisExtensions
{
    public static void UpdateDryMatter(this IHasAnalysis hasAnalysis, int dryMatterNutrientId)
    {
        var dryMatterValue = (AnalysisValue?) hasAnalysis.Analysis.GetByNutrientId(dryMatterNutrientId);
        // A difference of at most 1e-06 counts as unchanged, so no change is flagged.
        if (!hasAnalysis.DryMatterValue.EqualsWithinTolerance(dryMatterValue?.CalculatedValue, 1e-06))
        {
            // Only Ingredient and IngredientOverlay get a change flag; other holders just receive
            // the new value.
            if (hasAnalysis is Ingredient ingredient)
            {
                ingredient.Changes.MakeDirty(IngredientChanges.DryMatterValue);
            }
            else
            {
                if (hasAnalysis is IngredientOverlay ingredientOverlay)
                {
                    ingredientOverlay.Changes.MakeDirty(IngredientOverlayChanges.DryMatterValue);
                }
            }
        }
        // Assigned even when within tolerance; null when no value is found for that nutrient.
        hasAnalysis.DryMatterValue = dryMatterValue?.CalculatedValue;
    }

    public static void UpdateAnalysis(this IHasAnalysis hasAnalysis, AnalysisValueCollection newAnalysis, int dryMatterNutrientId)
    {
        ((OverwritableCollection<int, AnalysisValue>) hasAnalysis.Analysis).OverwriteFrom(newAnalysis, false);
        // Runs after the overwrite so the dry matter is read from the new values.
        hasAnalysis.UpdateDryMatter(dryMatterNutrientId);
    }
}
