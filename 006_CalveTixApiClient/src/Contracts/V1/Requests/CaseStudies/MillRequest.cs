using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace CalveTix.ApiClient.Contracts.V1.Requests.CaseStudies;

/// <summary>
/// Feed mill section of a case study: the ingredient mix of each phase, linked to the farm phases
/// by phase name.
/// </summary>
public sealed class MillRequest
{
    public MillRequest(List<FeedCompositionValueRequest> feedComposition)
    {
        FeedComposition = feedComposition;
    }

    [JsonPropertyName("feed_composition")]
    public List<FeedCompositionValueRequest> FeedComposition { get; private set; }
}
