/*
 * Groups the settings for two separate web APIs, one for authentication and one for evaluation,
 * each with its own key and URL, plus an email and a license key. All are plain strings with no
 * checks.
 */
namespace Bestmix.Domain.Dtos.AMTS
{
    public sealed class CNCPSConnectorAMTSData
    {
        public string AuthenticationAPIKey { get; set; }
        public string EvaluationAPIKey { get; set; }
        public string AuthenticationAPIUrl { get; set; }
        public string EvaluationAPIUrl { get; set; }
        public string Email { get; set; }
        public string LicenseKey { get; set; }
    }
}
