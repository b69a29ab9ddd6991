/*
 * Groups three settings vaults and exposes load, save and delete as settable async delegates, so
 * those operations can be swapped at run time.
 */
using Norrorel.Framework.UserSettings.Controls;
using Norrorel.Framework.UserSettings.Data;

namespace Norrorel.Framework.UserSettings;

public interface IUserSettingsService
{
    IControlUserSettingsVault Controls { get; }
    IDataUserSettingsVault Data { get; }
    IDataUserSettingsVault LocalApplication { get; }
    Func<Task> LoadUserSettings { get; set; }
    Func<Task> SaveUserSettings { get; set; }
    Func<Task> DeleteUserSettings { get; set; }
}
