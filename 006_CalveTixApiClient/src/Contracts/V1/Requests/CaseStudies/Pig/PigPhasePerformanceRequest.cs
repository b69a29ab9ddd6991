/*
 * Pairs a phase name with its PigParameterRequest to form one named phase entry, whose parameters
 * serialize as a nested JSON object under the parameters key.
 */
using System.Text.Json.Serialization;

namespace CalveTix.ApiClient.Contracts.V1.Requests.CaseStudies.Pig;

public sealed class PigPhasePerformanceRequest
{
    public PigPhasePerformanceRequest(string phaseName, PigParameterRequest parameters)
    {
        PhaseName = phaseName;
        Parameters = parameters;
    }
    
    [JsonPropertyName("phase_name")]
    public string PhaseName { get; private set; }
    
    [JsonPropertyName("parameters")]
    public PigParameterRequest Parameters { get; private set; }
}
