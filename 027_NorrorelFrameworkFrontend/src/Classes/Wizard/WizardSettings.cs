/*
 * Immutable set of options for a wizard window: display token, image, window user setting, a
 * user-setting key for the progress bar, and two layout flags. Every value is fixed by the
 * constructor.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.UserSettings.Controls;

namespace Norrorel.Framework.Frontend.Classes.Wizard
{
    public class WizardSettings : IWizardSettings
    {
        /// <summary>
        /// Shorthand that chains to the full constructor with singlePageWizard false and
        /// isResizable true.
        /// </summary>
        public WizardSettings(NorrorelTranslateToken displayToken, NorrorelImage image, WindowUserSetting windowUserSetting, NorrorelUserSettingKey isProgressBarCollapsedKey) : this(displayToken, image, windowUserSetting, isProgressBarCollapsedKey, false, true)
        { }

        public WizardSettings(NorrorelTranslateToken displayToken, NorrorelImage image, WindowUserSetting windowUserSetting, NorrorelUserSettingKey isProgressBarCollapsedKey, bool singlePageWizard, bool isResizable)
        {
            DisplayToken = displayToken;
            Image = image;
            WindowUserSetting = windowUserSetting;
            IsProgressBarCollapsedKey = isProgressBarCollapsedKey;
            IsResizable = isResizable;
            SinglePageWizard = singlePageWizard;
        }

        public NorrorelTranslateToken DisplayToken { get; }

        public NorrorelImage Image { get; }

        public WindowUserSetting WindowUserSetting { get; }

        public NorrorelUserSettingKey IsProgressBarCollapsedKey { get; }

        /// <summary>
        /// Get-only, so the value chosen at construction cannot change afterwards.
        /// </summary>
        public bool SinglePageWizard { get; }

        public bool IsResizable { get; }
    }
}
