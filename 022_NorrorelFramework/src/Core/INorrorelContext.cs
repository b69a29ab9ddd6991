/*
 * Declares the base context state: read-only permissions, session token and client-side flag, plus
 * a settable data language id, session and time zone id, and working dataset and local settings
 * dictionaries, each keyed by its own key type.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Security;
using Norrorel.Framework.Session;

namespace Norrorel.Framework.Core
{
  public interface INorrorelContext
  {
    PermissionSet Permissions { get; }

    string SessionToken { get; }

    int CurrentDataLanguageId { get; set; }
    NorrorelSession Session { get; set; }

    Dictionary<NorrorelWorkingDatasetKey, object> WorkingDataset { get; set; }

    Dictionary<NorrorelLocalSettingsKey, object> LocalSettings { get; set; }

    string CurrentTimeZoneId { get; set; }

    bool RunsOnClientSide { get; }
  }
}
