/*
 * Request body carrying a single offspring efficiency value, serialized under the
 * offspring_efficiency JSON key.
 */
using System.Text.Json.Serialization;

namespace CalveTix.ApiClient.Contracts.V1.Requests.CaseStudies;

public sealed class OffspringRequest
{
    public OffspringRequest(double offspringEfficiency)
    {
        OffspringEfficiency = offspringEfficiency;
    }

    [JsonPropertyName("offspring_efficiency")]
    public double OffspringEfficiency { get; private set; }
}
