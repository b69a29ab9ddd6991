/*
 * Per-phase pig parameters: start and end weights, feed conversion ratio, phase length, crude
 * protein and P contents, and the feed given in the phase. Values are stored as given, with no
 * range or ordering checks, so an end weight below the start weight passes through unchanged.
 */
using System.Text.Json.Serialization;

namespace CalveTix.ApiClient.Contracts.V1.Requests.CaseStudies.Pig;

public sealed class PigParameterRequest
{
    public PigParameterRequest(double weightStartPhase, double weightEndPhase, double feedConversionRatio, double lengthPhase, double crudeProteinContentPhase, double pContentPhase, string feedGivenToDevPhase)
    {
        WeightStartPhase = weightStartPhase;
        WeightEndPhase = weightEndPhase;
        FeedConversionRatio = feedConversionRatio;
        LengthPhase = lengthPhase;
        CrudeProteinContentPhase = crudeProteinContentPhase;
        PContentPhase = pContentPhase;
        FeedGivenToDevPhase = feedGivenToDevPhase;
    }

    [JsonPropertyName("weight_start_phase")]
    public double WeightStartPhase { get; private set; }
    
    [JsonPropertyName("weight_end_phase")]
    public double WeightEndPhase { get; private set; }
    
    [JsonPropertyName("feed_conversion_ratio")]
    public double FeedConversionRatio { get; private set; }
    
    [JsonPropertyName("length_phase")]
    public double LengthPhase { get; private set; }
    
    [JsonPropertyName("crude_protein_content_phase")]
    public double CrudeProteinContentPhase { get; private set; }
    
    /// <summary>
    /// This key keeps an upper-case P, unlike the lower-case keys around it.
    /// </summary>
    [JsonPropertyName("P_content_phase")]
    public double PContentPhase { get; private set; }
    
    /// <summary>
    /// The only string-valued parameter; all others are doubles.
    /// </summary>
    [JsonPropertyName("feed_given_to_dev_phase")]
    public string FeedGivenToDevPhase { get; private set; }
}
