using System.Text.Json.Serialization;

namespace CalveTix.ApiClient.Contracts.V1.Responses.CaseStudies;

/// <summary>
/// One impact result of a case study: the impact category, its value and unit.
/// </summary>
public sealed class LciaResultResponse(string impactCategory, double value, string unit)
{
    [JsonPropertyName("impact_category")]
    public string ImpactCategory { get; set; } = impactCategory;

    [JsonPropertyName("value")]
    public double Value { get; set; } = value;

    [JsonPropertyName("unit")]
    public string Unit { get; set; } = unit;
}
