/*
 * Control setting that also carries a default window width and height, fixed at construction;
 * ControlUserSettingsVault supplies 500 and 300 when the caller gives none.
 */
using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.UserSettings.Controls {
    public class WindowUserSetting : ControlUserSetting {
        public WindowUserSetting(NorrorelUserSettingKey userSettingKey, double defaultwidth, double defaultheight,
            IUserSettingsVault userSettingsVault) : base(userSettingKey, userSettingsVault) {
            DefaultHeight = defaultheight;
            DefaultWidth = defaultwidth;
        }

        public double DefaultWidth { get; }
        public double DefaultHeight { get; }
    }
}
