/*
 * Defines HTTP header names as compile-time string constants, so code that sets or reads API
 * headers can refer to one shared spelling per header.
 */
namespace Norrorel.Framework.Enums
{
    public class ApiHeader
    {
        public const string AcceptEncoding = "Accept-Encoding";
        public const string AcceptLanguage = "Accept-Language";
        public const string SessionToken = "SessionToken";
        public const string WorkingCopyId = "WorkingCopyId";
        public const string Domain = "Domain";
        public const string Application = "Application";
        public const string ApplicationVersion = "ApplicationVersion";
        /// <summary>
        /// The constant's name differs from its value: the header is sent as plain "Environment",
        /// while EnvironmentCode is a separate header with its own name.
        /// </summary>
        public const string LegacyEnvironment = "Environment";
        public const string EnvironmentCode = "EnvironmentCode";
        public const string Tenant = "Tenant";
        public const string Username = "Username";
        public const string LongRunningTaskId = "LongRunningTaskId";
        public const string LanguageId = "LanguageId";
        public const string EntityPassword = "EntityPassword";
        public const string Authorization = "Authorization";
        public const string IdentityProvider = "IdentityProvider";
        public const string TimeZoneId = "TimeZoneId";
        public const string Version = "Version";
        /// <summary>
        /// ApiKey and Traceparent use lowercase header names; traceparent is the W3C Trace Context
        /// header used for distributed tracing.
        /// </summary>
        public const string ApiKey = "x-api-key";
        public const string Traceparent = "traceparent"; 
    }
}
