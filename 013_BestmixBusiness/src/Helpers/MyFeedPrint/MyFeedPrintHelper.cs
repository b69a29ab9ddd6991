/*
 * Sends one synchronous GET to the configured connector URL with the given query parameters and a
 * subscription-key header, and returns the response's total field as a string.
 */
using Bestmix.Domain.Dtos.MyFeedPrint;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Bestmix.Business.Helpers.MyFeedPrint
{
    public class MyFeedPrintHelper : IMyFeedPrintHelper
    {
        public string CallAPI(MyFeedPrintData myFeedPrintData, MyFeedPrintQueryParameters queryParameters)
        {
            var builder = new UriBuilder(myFeedPrintData.ConnectorUrl);
            // Setting Query replaces any query string already present in ConnectorUrl.
            builder.Query = queryParameters.ToString();
            using var client = new HttpClient();
            using var request = new HttpRequestMessage(new HttpMethod("GET"), builder.Uri);

            var KeyWordHeader = "Ocp-Apim-Subscription-Key";

            // A null API key is sent as an empty header value, not left out.
            request.Headers.Add(KeyWordHeader, myFeedPrintData.ApiKey ?? "");

            var response = client.Send(request);
            response.EnsureSuccessStatusCode();

            using var reader = response.Content.ReadAsStream();
            using var sr = new StreamReader(reader);
            using var jsonReader = new JsonTextReader(sr);
            var jsonObject = JObject.Load(jsonReader);

            // Gives null when the JSON has no total property; a non-success status has already
            // thrown above.
            return jsonObject["total"]?.ToString();
        }
    }
}
