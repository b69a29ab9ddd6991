namespace CalveTix.ApiClient.Contracts.V1.Requests.CaseStudies;

/// <summary>
/// Slaughterhouse section of a case study; the code gives it no values, so it is sent as an empty
/// object.
/// </summary>
public sealed class SlaughterhouseRequest
{
}
