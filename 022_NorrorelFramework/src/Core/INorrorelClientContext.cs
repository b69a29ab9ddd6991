/*
 * Extends the base context with client-side state: per-domain API URLs, available data languages,
 * application settings keyed by string, the login server and authentication client, a notification
 * connection id and a refresh token. Every member except the ApiUrl method is a settable property.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Authentication;
using Norrorel.Framework.DomainObjects.Common;

namespace Norrorel.Framework.Core
{
    public interface INorrorelClientContext : INorrorelContext
    {
        string ApiUrl(NorrorelDomain domain);

        IEnumerable<IDataLanguage> AvailableDataLanguages { get; set; }
        Dictionary<string, IApplicationSetting> ApplicationSettings { get; set; }

        string LoginServerUrl { get; set; }
        ILoginServer LoginServer { get; set; }
        IAuthenticationClient AuthenticationClient { get; set; }

        string NotificationConnectionId { get; set; }

        string RefreshToken { get; set; }
    }
}
