/*
 * Carries one previewed nutrient value of an ingredient import as plain auto-properties with no
 * change notification. Each row names the ingredient, its overlay descriptions, and the nutrient
 * with its unit. OldValue and NewValue feed two computed comparisons that are left out of JSON.
 */
using Newtonsoft.Json;
namespace Bestmix.Domain.Dtos.ImportExport;
public class ImportIngredientPreviewRow
{
    public string IngredientCode { get; set; }
    public string IngredientDescription { get; set; }
    public string IngredientExtendedDescription { get; set; }

    public string CustomerDescription { get; set; }
    public string SiteOverlayDescription { get; set; }
    public string CustomerOverlayDescription { get; set; }

    public int NutrientId { get; set; }
    public string NutrientDescription { get; set; }
    public string Unit { get; set; }

    public double? OldValue { get; set; }
    public double? NewValue { get; set; }

    [JsonIgnore]
    public double? Difference => NewValue != null || OldValue != null ? NewValue.GetValueOrDefault() - OldValue.GetValueOrDefault() : (double?)null;
    [JsonIgnore]
    public double? DiffPercent => Bestmix.Domain.Helpers.ValueComparisonHelper.CalculateDifferencePercentage(OldValue, NewValue);
    public int NumberOfDecimals { get; set; }
}
