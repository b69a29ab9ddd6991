/*
 * Read-only configuration of an extended wizard, with the same members as IWizardSettings: title
 * token, image, window setting, progress-bar key, and the single-page and resizable flags.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.UserSettings.Controls;

namespace Norrorel.Framework.Frontend.Classes.WizardEx
{
    public interface IWizardExSettings
	{
        NorrorelTranslateToken DisplayToken { get; }
		NorrorelImage Image { get; }
		WindowUserSetting WindowUserSetting { get; }
		NorrorelUserSettingKey IsProgressBarCollapsedKey { get; }

		bool SinglePageWizard { get; }
		bool IsResizable { get; }
    }
}
