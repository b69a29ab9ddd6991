/*
 * Exposes the window user settings object that belongs to this view model.
 */
using Norrorel.Framework.UserSettings.Controls;

namespace Norrorel.Framework.Frontend.Interfaces.ViewModels;

public interface IHasWindowUserSetting
{
    WindowUserSetting WindowUserSetting { get; }
}
