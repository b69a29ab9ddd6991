/*
 * Gathers the DairySim settings and the current session's username into a DairySimData. It also
 * records whether each configured URL is an absolute http or https URI, so callers can check
 * configuration before sending any request.
 */
using Norrorel.Framework.Session;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Domain.Dtos.DairySim;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.Helpers.DairySim
{
    public static class GetDairySimDataHelper
    {
        /// <summary>
        /// The session is cast to NorrorelSessionBase, so a different session type throws an
        /// InvalidCastException.
        /// </summary>
        public static DairySimData GetDairySimData(ApplicationSettings applicationSettings, ISharedBusinessServices sharedServices)
        {
            var dairySimConnectorUrl = applicationSettings.DairySimURLConnector;
            var dairySimAuthenticatorUrl = applicationSettings.DairySimURLAuthenticator;
            var isConnectorUrlValid = dairySimConnectorUrl is not null &&
                Uri.TryCreate(dairySimConnectorUrl, UriKind.Absolute, out var connectorUri) &&
                (connectorUri.Scheme == Uri.UriSchemeHttp || connectorUri.Scheme == Uri.UriSchemeHttps);
            var isAuthenticatorUrlValid = dairySimAuthenticatorUrl is not null &&
                Uri.TryCreate(dairySimAuthenticatorUrl, UriKind.Absolute, out var authenticatorUri) &&
                (authenticatorUri.Scheme == Uri.UriSchemeHttp || authenticatorUri.Scheme == Uri.UriSchemeHttps);

            var dairySimData = new DairySimData
            {
                ConnectorUrl = dairySimConnectorUrl,
                AuthenticatorUrl = dairySimAuthenticatorUrl,
                ApiKey = applicationSettings.DairySimAPIKey,
                CompanyKey = applicationSettings.DairySimCompanyKey,
                ClientId = applicationSettings.DairySimClientId,
                ClientSecret = applicationSettings.DairySimClientSecret,
                UserId = ((NorrorelSessionBase)sharedServices.Context.Session).Username,
                IsConnectorUrlValid = isConnectorUrlValid,
                IsAuthenticatorUrlValid = isAuthenticatorUrlValid
            };

            return dairySimData;
        }
    }
}
