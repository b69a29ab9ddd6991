/*
 * Request body for creating a pig case study that bundles a name and description with the phase
 * count, the FU value and nested mill, farm and slaughterhouse objects. The constructor copies all
 * seven arguments into properties with private setters, so the object cannot be changed through
 * its properties after construction. System.Text.Json writes each property under the key named in
 * its attribute.
 */
using System.Text.Json.Serialization;

namespace CalveTix.ApiClient.Contracts.V1.Requests.CaseStudies.Pig;

public sealed class CreatePigCaseStudyRequest
{
    public CreatePigCaseStudyRequest(string name, string description, int phasesNumber, double fu, MillRequest mill, PigFarmRequest farm, SlaughterhouseRequest slaughterhouse)
    {
        Name = name;
        Description = description;
        PhasesNumber = phasesNumber;
        FU = fu;
        Mill = mill;
        Farm = farm;
        Slaughterhouse = slaughterhouse;
    }

    [JsonPropertyName("name")]
    public string Name { get; private set; }
    
    [JsonPropertyName("description")]
    public string Description { get; private set; }
    
    [JsonPropertyName("phases_number")]
    public int PhasesNumber { get; private set; }
    
    [JsonPropertyName("FU")]
    public double FU { get; private set; }
    
    [JsonPropertyName("mill")]
    public MillRequest Mill { get; private set; }
    
    [JsonPropertyName("farm")]
    public PigFarmRequest Farm { get; private set; }
    
    [JsonPropertyName("slaughterhouse")]
    public SlaughterhouseRequest Slaughterhouse { get; private set; }
}
