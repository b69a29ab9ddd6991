using System.Text.Json.Serialization;

namespace CalveTix.ApiClient.Contracts.V1.Requests.CaseStudies.Broiler;

/// <summary>
/// Performance data for one feeding phase of a broiler chicken.
/// </summary>
public sealed class BroilerPhasePerformanceRequest
{
    /// <summary>
    /// Initializes a new instance of <see cref="BroilerPhasePerformanceRequest"/>.
    /// </summary>
    /// <param name="phaseName">Phase identifier.</param>
    /// <param name="parameters">Zootechnical parameters for this phase.</param>
    public BroilerPhasePerformanceRequest(string phaseName, BroilerParameterRequest parameters)
    {
        // Neither argument is checked for null, and a null value reaches the payload as is.
        PhaseName = phaseName;
        // The parameter object is held by reference, so later changes to it would show up in what
        // gets serialized.
        Parameters = parameters;
    }

    /// <summary>Phase label.</summary>
    [JsonPropertyName("phase_name")]
    public string PhaseName { get; private set; }

    /// <summary>Zootechnical parameters for this phase.</summary>
    [JsonPropertyName("parameters")]
    public BroilerParameterRequest Parameters { get; private set; }
}
