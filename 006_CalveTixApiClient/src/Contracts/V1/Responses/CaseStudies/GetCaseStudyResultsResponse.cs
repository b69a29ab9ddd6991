/*
 * Describes the JSON returned with a case study's results: when they were produced, the case
 * study's id, name and module, the owning organisation and user, and an array of
 * LciaResultResponse entries.
 */
using System;
using System.Text.Json.Serialization;

namespace CalveTix.ApiClient.Contracts.V1.Responses.CaseStudies;

public sealed class GetCaseStudyResultsResponse(
    DateTime timestamp,
    Guid caseStudyId,
    string caseStudyName,
    string module,
    Guid organizationId,
    Guid userId,
    LciaResultResponse[] lciaResults)
{
    [JsonPropertyName("timestamp")]
    public DateTime Timestamp { get; set; } = timestamp;

    [JsonPropertyName("case_study_id")]
    public Guid CaseStudyId { get; set; } = caseStudyId;

    [JsonPropertyName("case_study_name")]
    public string CaseStudyName { get; set; } = caseStudyName;

    [JsonPropertyName("module")]
    public string Module { get; set; } = module;

    /// <summary>
    /// The JSON key is spelled organisation_id although the property says Organization, so the
    /// attribute, not the property name, must match the server.
    /// </summary>
    [JsonPropertyName("organisation_id")]
    public Guid OrganizationId { get; set; } = organizationId;

    [JsonPropertyName("user_id")]
    public Guid UserId { get; set; } = userId;
    [JsonPropertyName("lcia_results")]
    public LciaResultResponse[] LciaResults { get; set; } = lciaResults;
}
