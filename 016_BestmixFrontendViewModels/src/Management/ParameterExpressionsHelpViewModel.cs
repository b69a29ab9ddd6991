/*
 * Builds a fixed help text on the syntax of parameter expressions and exposes it, together with a
 * stored window setting, as bindable properties. The constructor fills both properties once. Their
 * setters raise change notifications only when the value actually differs. When the view is
 * deactivated with close set, the caller-supplied callback runs after the base handling.
 */
using System.Text;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Management
{
    public class ParameterExpressionsHelpViewModel : ViewModelBase
    {
        /// <summary>
        /// Invoked only on a closing deactivation; a null callback is tolerated because the call
        /// uses the null-conditional operator.
        /// </summary>
        private readonly Action _closeCallback;
        /// <summary>
        /// Marked null! because the constructor always assigns it through the property setter.
        /// </summary>
        private string _helpText = null!;
        private WindowUserSetting _windowSetting = null!;

        public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_ParameterExpressionsHelp;
        public override NorrorelImage Image => BestmixImage.Parameter;

        public ParameterExpressionsHelpViewModel(Action closeCallback)
        {
            _closeCallback = closeCallback;

            StringBuilder helpText = new();
            helpText.AppendLine("Only parameters type numeric, price and date can be used");
            helpText.AppendLine();
            helpText.AppendLine("Possible syntax:");
            helpText.AppendLine("Calculate difference between two dates as a number of days and save the result in a numeric parameter:");
            helpText.AppendLine("[\"NumParameterCode1\"] = [\"DateParameterCode1\"].Subtract([\"DateParameterCode2\"]).Days");
            helpText.AppendLine();
            helpText.AppendLine("Add 10 days to a date and save the result in a date parameter:");
            helpText.AppendLine("[\"DateParameterCode1\"] = [\"DateParameterCode2\"].AddDays(10)");

            HelpText = helpText.ToString();
            // Gets the user setting stored under this help window's key, creating it with the two
            // given numbers if none exists yet.
            WindowSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.Parameter_ExpressionsHelp_Window, 800, 600);
        }

        public string HelpText
        {
            get => _helpText;
            set
            {
                // Ordinal comparison means identical text raises no notification, while text
                // differing only in letter case counts as a change.
                if (string.Equals(_helpText, value, StringComparison.Ordinal))
                    return;

                _helpText = value;
                OnPropertyChanged(nameof(HelpText));
            }
        }

        public WindowUserSetting WindowSetting
        {
            get => _windowSetting;
            set
            {
                // Uses the setting type's own equality, so assigning an equal setting raises no
                // PropertyChanged.
                if (Equals(_windowSetting, value))
                    return;

                _windowSetting = value;
                OnPropertyChanged(nameof(WindowSetting));
            }
        }

        public override async Task OnDeactivated(bool close)
        {
            // Base deactivation completes first; the close callback fires only when close is true,
            // so deactivating without closing leaves the owner untouched.
            await base.OnDeactivated(close);

            if (close)
            {
                _closeCallback?.Invoke();
            }
        }
    }
}
