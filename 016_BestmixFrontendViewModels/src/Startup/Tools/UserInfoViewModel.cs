/*
 * Dialog view model that holds a diagnostics form context and a permission-set view model. The
 * constructor sets up the window user setting and loads the client context's current permissions
 * into the permission view.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Bestmix.Domain;
using TranslateTokens = Bestmix.Domain.TranslateTokens;
using NorrorelEnums = Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Startup.Tools;

public class UserInfoViewModel : DialogViewModelBase
{
    public NorrorelFormContext<object> DiagnosticsContext
    {
        get => field;
        set
        {
            // An equal value returns early, so no change notification is raised.
            if (Equals(field, value)) return;
            field = value;
            OnPropertyChanged();
        }
    }

    public override NorrorelTranslateToken DisplayToken => TranslateTokens.BestmixToken.UiLabel_SystemFunctions;

    public PermissionSetViewModel PermissionSetViewModel
    {
        get => field;
        set
        {
            // Same guard as DiagnosticsContext: an equal value raises no change notification.
            if (Equals(field, value)) return;
            field = value;
            OnPropertyChanged();
        }
    }

    public UserInfoViewModel()
    {
        UseModernStyle = false;
        // Gets or creates the window setting under the NoSetting key, passing the two numbers as
        // its defaults.
        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(NorrorelEnums.NorrorelUserSettingKey.NoSetting, 1500, 1000);

        PermissionSetViewModel = new PermissionSetViewModel(this);
        // Permissions are loaded during construction, so ClientContext must already hold them when
        // the dialog is created.
        PermissionSetViewModel.SetPermissionSet(ClientContext.Permissions);
    }
}
