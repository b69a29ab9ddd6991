/*
 * Drives the expression help window: it fills a fixed block of sample statements and loads the
 * window's stored size and position setting. When the window is closed, not merely deactivated, it
 * invokes the callback supplied by its creator, which lets the expression editor drop its
 * reference and build a fresh window on the next request.
 */
using System.Text;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Management
{
    public class ExpressionHelpViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// May be null; it is only called through a null-conditional invoke when the window closes.
        /// </summary>
        private readonly System.Action? _closeCallback;
        private string _helpText;
        private WindowUserSetting _windowSetting;

        #endregion

        #region Properties

        public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_ExpressionsHelp;
        public override NorrorelImage Image => BestmixImage.Expression;

        /// <summary>
        /// The help text
        /// </summary>
        public string HelpText
        {
            get => _helpText;
            set
            {
                if (string.Equals(_helpText, value)) return;
                _helpText = value;
                OnPropertyChanged(nameof(HelpText));
            }
        }

        /// <summary>
        /// Window settings for size and location
        /// </summary>
        public WindowUserSetting WindowSetting
        {
            get => _windowSetting;
            set
            {
                if (Equals(_windowSetting, value))
                {
                    return;
                }

                _windowSetting = value;
                OnPropertyChanged(nameof(WindowSetting));
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Instance of ExpressionHelpViewModel
        /// </summary>
        public ExpressionHelpViewModel(System.Action? closeCallback)
        {
            // store the callback
            _closeCallback = closeCallback;
            // get predetermined examples
            var exampleStringBuilder = new StringBuilder();

            // AppendLine puts each sample on its own line, and every sample reassigns Code.
            exampleStringBuilder.AppendLine("Possible syntax:");
            exampleStringBuilder.AppendLine("Code = \"00\" + Code;");
            exampleStringBuilder.AppendLine("Code = Code.TrimStart('0');");
            exampleStringBuilder.AppendLine("Code = \"Prefix-\" + Code;");
            exampleStringBuilder.AppendLine("Code = Code + \"-Suffix\";");
            exampleStringBuilder.AppendLine("Code = Code.Replace(\"-\", \"\");");
            // For example, "123456" becomes "1234".
            exampleStringBuilder.AppendLine("Code = Code.Substring(0, 4);");
            // For example, "123456" becomes "3456".
            exampleStringBuilder.AppendLine("Code = Code.Substring(Code.Length - 4);");
            // For example, "AB-12" becomes "AB", while "AB12" has no dash and stays unchanged.
            exampleStringBuilder.AppendLine("Code = Code.Contains('-') ? Code.Substring(0, Code.IndexOf('-')) : Code;");

            HelpText = exampleStringBuilder.ToString();
            // get settings
            WindowSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.Expression_ExpressionsHelp_Window, 800, 600);
        }

        #endregion

        #region Framework methods

        /// <summary>
        /// Save manual settings
        /// </summary>
        public override async Task OnDeactivated(bool close)
        {
            // The base deactivation completes before the callback fires.
            await base.OnDeactivated(close);
            // Call the callback to clean the viewmodel reference when being closed
            if (close)
            {
                // Called only on close, so an editor keeps its reference while the window is
                // merely deactivated and still open.
                _closeCallback?.Invoke();
            }
        }

        #endregion
    }
}
