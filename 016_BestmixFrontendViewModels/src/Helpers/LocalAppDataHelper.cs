/*
 * Serializes every key/value pair of the local application settings to JSON and overwrites the
 * user settings file with it.
 */
using Norrorel.Framework.Extensions;
using Norrorel.Framework.UserSettings;
using Jaldatia.Launcher.Shared;
using System.IO;

namespace Bestmix.Frontend.ViewModels.Helpers;

public static class LocalAppDataHelper
{
    public static void FlushLocalApplicationSettings(IUserSettingsService userSettingsService)
    {
        var appSettingsJson = userSettingsService.LocalApplication.GetAllKeyValues().ToJson();
        File.WriteAllText(ApplicationPaths.UserSettingsFilePath, appSettingsJson);
    }
}
