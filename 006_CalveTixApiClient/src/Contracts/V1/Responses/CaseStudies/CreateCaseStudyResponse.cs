using System;
using System.Text.Json.Serialization;

namespace CalveTix.ApiClient.Contracts.V1.Responses.CaseStudies;

/// <summary>
/// The created case study; its id is what CalculateCaseStudyResults and GetCaseStudyResults take.
/// </summary>
public sealed class CreateCaseStudyResponse(Guid caseStudyId, string caseStudyName)
{
    [JsonPropertyName("case_study_id")]
    public Guid CaseStudyId { get; set; } = caseStudyId;

    [JsonPropertyName("case_study_name")]
    public string CaseStudyName { get; set; } = caseStudyName;
}
