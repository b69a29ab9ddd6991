/*
 * Read-only wizard configuration: title token, image, window setting, progress-bar user-setting
 * key, and flags for a single-page wizard and a resizable window.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.UserSettings.Controls;

namespace Norrorel.Framework.Frontend.Classes.Wizard
{
    public interface IWizardSettings
	{
        NorrorelTranslateToken DisplayToken { get; }
		NorrorelImage Image { get; }
		WindowUserSetting WindowUserSetting { get; }
		NorrorelUserSettingKey IsProgressBarCollapsedKey { get; }

		bool SinglePageWizard { get; }
		bool IsResizable { get; }
    }
}
