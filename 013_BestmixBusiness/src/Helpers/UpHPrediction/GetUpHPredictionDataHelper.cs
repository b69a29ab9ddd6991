/*
 * Reads the prediction API key and connector URL from application settings once, when the type is
 * initialised. It packages them with a flag saying whether the URL is an absolute http or https
 * address.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.UpHPredictionData;

namespace Bestmix.Business.Helpers.UpHPrediction;

public static class GetUpHPredictionDataHelper
{
    private static readonly string s_ApiKey = ConfigurationAppSettings.Get("UpHPredictionApiKey");
    private static readonly string? s_devConnectorUrl = ConfigurationAppSettings.Get("UpHPredictionDevelopment_ConnectorURL");

    public static UpHPredictionData GetUpHPredictionData(string upHPredictionEnvironment)
    {
        string? connectorUrl = s_devConnectorUrl;

        // A missing, relative or non-web URL sets the flag to false, but the URL itself is still
        // returned unchanged.
        bool isConnectorUrlValid = connectorUrl is not null && Uri.TryCreate(connectorUrl, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);

        return new UpHPredictionData
        {
         ConnectorUrl = connectorUrl,
         ApiKey = s_ApiKey,
         IsConnectorUrlValid = isConnectorUrlValid
        };
    }
}
