/*
 * Shows a fixed help text on the syntax of nutrient expressions in a window whose size setting is
 * loaded or created per user. It calls a caller-supplied callback when the view is closed. The
 * constructor sets both bindable properties once.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.Dtos.IngredientPricelists;

namespace Bestmix.Frontend.ViewModels.Main;

public class NutrientExpressionsHelpViewModel : ViewModelBase
{
    /// <summary>
    /// Supplied by the creator and may be null, in which case closing does nothing extra.
    /// </summary>
    private readonly Action _closeCallback;

    /// <inheritdoc />
    public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_NutrientExpressionsHelp;

    /// <inheritdoc />
    public override NorrorelImage Image => BestmixImage.Nutrient;

    /// <summary>
    /// Konstruktor der ViewModel-KLasse
    /// </summary>
    public NutrientExpressionsHelpViewModel(Action closeCallback)
    {
        _closeCallback = closeCallback;

        var sb = new StringBuilder();
        sb.AppendLine("Possible syntax:");
        sb.AppendLine("[\"NutrCode1\"] = [\"NutrCode2\"] / [\"NutrCode3\"] * 100");
        HelpText = sb.ToString();

        // Looks up the stored window setting under this dialog's own key, creating it from the two
        // default numbers on first use.
        WindowSetting = UserSettingsService.Controls
            .GetOrCreateUserSettingForWindow(UserSettingKey.Nutrient_ExpressionsHelp_Window, 800, 600);
    }

    private string _helpText;

    public string HelpText
    {
        get { return _helpText; }
        set
        {
            // The ordinal comparison skips the change notification when the text is identical, so
            // bindings are not refreshed needlessly.
            if (string.Equals(_helpText, value, StringComparison.Ordinal))
                return;

            _helpText = value;
            OnPropertyChanged(nameof(HelpText));
        }
    }

    private WindowUserSetting _windowSetting;

    public WindowUserSetting WindowSetting
    {
        get { return _windowSetting; }
        set
        {
            if (Equals(_windowSetting, value))
                return;
            _windowSetting = value;
            OnPropertyChanged(nameof(WindowSetting));
        }
    }

    #region public override async Task OnDeactivated(bool close)

    /// <inheritdoc />
    public override async Task OnDeactivated(bool close)
    {
        await base.OnDeactivated(close);

        // The base deactivation runs first, and the callback fires only when the view is really
        // closing rather than merely losing focus.
        if (close)
            _closeCallback?.Invoke();
    }

    #endregion
}
