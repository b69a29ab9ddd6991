/*
 * Holds the show-mini-buttons preference as a bool user setting. GetInstance creates one instance
 * per settings service on first request and returns that same instance afterwards, so changes and
 * their notices reach every holder.
 */
using System.Runtime.CompilerServices;
using Norrorel.Framework.Core;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.UserSettings.Data;

namespace Norrorel.Framework.Frontend.ViewModels.Helpers
{
    /// <summary>
    /// The user's button bar preferences, kept in the user settings; one shared instance per
    /// settings service, so every screen sees the same values.
    /// </summary>
    public class NorrorelButtonBarSettings : OverwritableObject
    {
        /// <summary>
        /// ConditionalWeakTable compares keys by reference and does not keep a service alive, so an
        /// entry goes away with its service.
        /// </summary>
        private static readonly ConditionalWeakTable<IUserSettingsService, NorrorelButtonBarSettings> Instances = new();

        private readonly DataUserSetting _showMiniButtons;

        private NorrorelButtonBarSettings(IUserSettingsService userSettingsService)
        {
            _showMiniButtons = userSettingsService.Data.CreateDataUserSetting(NorrorelUserSettingKey.ButtonBar_ShowMiniButtons, NorrorelDataType.Bool);
        }

        public static NorrorelButtonBarSettings GetInstance(IUserSettingsService userSettingsService)
        {
            return Instances.GetValue(userSettingsService, service => new NorrorelButtonBarSettings(service));
        }

        public bool ShowMiniButtons
        {
            // A stored null, or a value that is not a bool, reads as false.
            get => _showMiniButtons.Data as bool? ?? false;
            set
            {
                // Setting the current value writes nothing and raises no notice.
                if (ShowMiniButtons == value) return;
                _showMiniButtons.Data = value;
                NotifyOfPropertyChange(() => ShowMiniButtons);
            }
        }
    }
}
