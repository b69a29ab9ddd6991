using System.Text.Json.Serialization;

namespace CalveTix.ApiClient.Contracts.V1.Requests.CaseStudies.Broiler;

/// <summary>
/// Phase-specific performance parameters for a broiler chicken case study.
/// </summary>
public sealed class BroilerParameterRequest
{
    /// <summary>
    /// Initializes a new instance of <see cref="BroilerParameterRequest"/>.
    /// </summary>
    public BroilerParameterRequest(
        double weightStartPhase,
        double weightEndPhase,
        double feedConversionRatio,
        double lengthPhase,
        double crudeProteinContentPhase,
        double pContentPhase)
    {
        // Values are stored exactly as given; no range or ordering check is made here, so units
        // and limits are whatever the service accepts.
        WeightStartPhase = weightStartPhase;
        WeightEndPhase = weightEndPhase;
        FeedConversionRatio = feedConversionRatio;
        LengthPhase = lengthPhase;
        CrudeProteinContentPhase = crudeProteinContentPhase;
        // Serialized under "P_content_phase" with a capital P, unlike the other snake_case keys;
        // keep that attribute if the property is renamed.
        PContentPhase = pContentPhase;
    }

    /// <summary>Weight at the start of the phase.</summary>
    [JsonPropertyName("weight_start_phase")]
    public double WeightStartPhase { get; private set; }

    /// <summary>Weight at the end of the phase.</summary>
    [JsonPropertyName("weight_end_phase")]
    public double WeightEndPhase { get; private set; }

    /// <summary>Feed conversion ratio for the phase.</summary>
    [JsonPropertyName("feed_conversion_ratio")]
    public double FeedConversionRatio { get; private set; }

    /// <summary>Length of the phase.</summary>
    [JsonPropertyName("length_phase")]
    public double LengthPhase { get; private set; }

    /// <summary>Crude protein content during the phase.</summary>
    [JsonPropertyName("crude_protein_content_phase")]
    public double CrudeProteinContentPhase { get; private set; }

    /// <summary>Phosphorus content during the phase.</summary>
    [JsonPropertyName("P_content_phase")]
    public double PContentPhase { get; private set; }
}
