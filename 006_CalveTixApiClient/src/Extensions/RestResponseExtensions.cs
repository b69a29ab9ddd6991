using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Http;
using CalveTix.ApiClient.Exceptions;
using RestSharp;

namespace CalveTix.ApiClient.Extensions;

[SuppressMessage("ReSharper", "ExceptionNotDocumented")]
internal static class RestResponseExtensions
{
    /// <summary>
    ///     Throws an exception if an error has occurred.
    /// </summary>
    internal static void ThrowOnAnyError(this RestResponse response)
    {
        try
        {
            // The caught exception is wrapped so that callers also get the full RestResponse
            // through CalveTixApiException.
            response.ThrowIfError();
        }
        catch (Exception e)
        {
            throw new CalveTixApiException(e, response);
        }

        // 404 does not throw
        if (response.StatusCode == HttpStatusCode.NotFound)
        {
            // The response body becomes the message and the 404 status is kept on the inner
            // HttpRequestException.
            throw new CalveTixApiException(new HttpRequestException(response.Content, response.ErrorException, response.StatusCode), response);
        }
    }
}
