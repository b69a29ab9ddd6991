using System;
using System.Text.Json.Serialization;

namespace CalveTix.ApiClient.Contracts.V1.Responses.CaseStudies;

/// <summary>
/// Answer to starting a calculation; the results themselves come from GetCaseStudyResults.
/// </summary>
public sealed class CalculateCaseStudyResultsResponse(Guid caseStudyId)
{
    [JsonPropertyName("case_study_id")]
    public Guid CaseStudyId { get; set; } = caseStudyId;
}
