/*
 * Stamps each Application Insights telemetry item with the current user session. It sets the user
 * id and session id on the item's context, and, when the item supports properties, adds tenant,
 * user name, session token and the on-premise flag. When there is no session, the item is left as
 * it is.
 */
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.Extensions.Configuration;

namespace Norrorel.Framework.Tracking.Initializers
{
	public class UserSessionTelemetryInitializer : ITelemetryInitializer
	{
		private readonly IUserSessionProvider _userSessionProvider;
		private readonly string _isOnPremise;

		public UserSessionTelemetryInitializer(IUserSessionProvider userSessionProvider, IConfiguration configuration)
		{
			_userSessionProvider = userSessionProvider;
			// Read once at construction and kept as a string. A missing setting gives "false".
			_isOnPremise = configuration["UseOnPremiseBackend"] ?? "false";
		}

		public void Initialize(ITelemetry telemetry)
		{
			var userSession = _userSessionProvider.UserSession;
			if (userSession != null)
			{
				telemetry.Context.User.Id = userSession.Username;
				telemetry.Context.Session.Id = userSession.SessionToken;

				if (telemetry is ISupportProperties)
				{
					ISupportProperties propertiesTelemetry = (ISupportProperties)telemetry;

					propertiesTelemetry.Properties["Tenant"] = userSession.Tenant;
					propertiesTelemetry.Properties["UserName"] = userSession.Username;
					propertiesTelemetry.Properties["SessionToken"] = userSession.SessionToken;
					propertiesTelemetry.Properties["IsOnPremise"] = _isOnPremise;
				}
			}
		}
	}
}
