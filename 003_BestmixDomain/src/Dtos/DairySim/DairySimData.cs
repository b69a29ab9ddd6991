/*
 * Connection settings and credentials for the DairySim service, plus a validity flag for each of
 * the two URLs.
 */
namespace Bestmix.Domain.Dtos.DairySim
{
    public sealed class DairySimData
    {
        public string ConnectorUrl { get; set; }

        public string AuthenticatorUrl { get; set; }

        public string ApiKey { get; set; }

        public string CompanyKey { get; set; }

        public string ClientId { get; set; }

        public string ClientSecret { get; set; }

        public string UserId { get; set; }

        /// <summary>
        /// These flags are plain stored values; nothing in this class checks either URL.
        /// </summary>
        public bool IsConnectorUrlValid { get; set; }

        public bool IsAuthenticatorUrlValid { get; set; }
    }
}
