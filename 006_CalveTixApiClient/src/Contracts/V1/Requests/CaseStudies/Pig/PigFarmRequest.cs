using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace CalveTix.ApiClient.Contracts.V1.Requests.CaseStudies.Pig;

/// <summary>
/// Pig farm section of a case study: the performance of each phase, the offspring efficiency and
/// the manure management system (a <see cref="ManureManagementSystems" /> value).
/// </summary>
public sealed class PigFarmRequest
{
    public PigFarmRequest(List<PigPhasePerformanceRequest> phasesPerformance, OffspringRequest offspring, string manureManagementSystem)
    {
        PhasesPerformance = phasesPerformance;
        Offspring = offspring;
        ManureManagementSystem = manureManagementSystem;
    }

    [JsonPropertyName("phases_performance")]
    public List<PigPhasePerformanceRequest> PhasesPerformance { get; private set; }

    [JsonPropertyName("offspring")]
    public OffspringRequest Offspring { get; private set; }

    [JsonPropertyName("manure_management_system")]
    public string ManureManagementSystem { get; private set; }
}
