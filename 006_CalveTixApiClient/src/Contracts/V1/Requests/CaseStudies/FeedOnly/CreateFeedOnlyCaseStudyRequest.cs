/*
 * Request body for creating a feed-only case study from a name, a description, an FU number and
 * mill settings; the constructor copies each argument into a property with a private setter.
 */
using System.Text.Json.Serialization;

namespace CalveTix.ApiClient.Contracts.V1.Requests.CaseStudies.FeedOnly;

public sealed class CreateFeedOnlyCaseStudyRequest
{
    public CreateFeedOnlyCaseStudyRequest(string name, string description, double fu, MillRequest mill)
    {
        Name = name;
        Description = description;
        FU = fu;
        Mill = mill;
    }
    
    [JsonPropertyName("name")]
    public string Name { get; private set; }
    
    [JsonPropertyName("description")]
    public string Description { get; private set; }
    
    /// <summary>
    /// The key is upper-case "FU", unlike the snake_case of the other keys.
    /// </summary>
    [JsonPropertyName("FU")]
    public double FU { get; private set; }
    
    [JsonPropertyName("mill")]
    public MillRequest Mill { get; private set; }
}
