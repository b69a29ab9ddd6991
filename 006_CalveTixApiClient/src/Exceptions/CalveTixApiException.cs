using RestSharp;

namespace CalveTix.ApiClient.Exceptions;

/// <summary>
///     Base exception for CalveTix API responses that indicate invalid responses (e.g. non 200 or 404 status codes).
/// </summary>
public sealed class CalveTixApiException(Exception innerException, RestResponse response)
    : Exception(innerException.Message, innerException)
{
    /// <summary>
    /// Kept for inspecting the status, headers and body of the failed call.
    /// </summary>
    public RestResponse Response { get; private set; } = response;
}
