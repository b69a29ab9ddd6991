using System.Text.Json.Serialization;

namespace CalveTix.ApiClient.Contracts.V1.Requests.CaseStudies.Broiler;

/// <summary>
/// Payload for creating a broiler chicken case study through the API.
/// </summary>
public sealed class CreateBroilerCaseStudyRequest
{
    /// <summary>
    /// Initializes a new instance of <see cref="CreateBroilerCaseStudyRequest"/>.
    /// </summary>
    public CreateBroilerCaseStudyRequest(
        string name,
        string description,
        int phasesNumber,
        double fu,
        MillRequest mill,
        BroilerFarmRequest farm,
        SlaughterhouseRequest slaughterhouse)
    {
        // No check ties PhasesNumber to the phases carried in the farm data; any mismatch is left
        // for the service to judge.
        Name = name;
        Description = description;
        PhasesNumber = phasesNumber;
        // Serialized under the upper-case key "FU", so the JSON name must keep that exact casing.
        FU = fu;
        Mill = mill;
        Farm = farm;
        // The mill, farm and slaughterhouse sections are stored without null checks and serialize
        // as nested objects.
        Slaughterhouse = slaughterhouse;
    }

    /// <summary>Display name of the case study.</summary>
    [JsonPropertyName("name")]
    public string Name { get; private set; }

    /// <summary>Free-text description of the case study.</summary>
    [JsonPropertyName("description")]
    public string Description { get; private set; }

    /// <summary>Number of feeding phases modelled.</summary>
    [JsonPropertyName("phases_number")]
    public int PhasesNumber { get; private set; }

    /// <summary>Functional unit.</summary>
    [JsonPropertyName("FU")]
    public double FU { get; private set; }

    /// <summary>Feed mill inputs.</summary>
    [JsonPropertyName("mill")]
    public MillRequest Mill { get; private set; }

    /// <summary>Broiler farm inputs.</summary>
    [JsonPropertyName("farm")]
    public BroilerFarmRequest Farm { get; private set; }

    /// <summary>Slaughterhouse inputs.</summary>
    [JsonPropertyName("slaughterhouse")]
    public SlaughterhouseRequest Slaughterhouse { get; private set; }
}
