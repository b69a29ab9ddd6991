/*
 * Backs a dialog that asks for the password of one protected object and shows that object in its
 * title. The constructor stores the object, loads or creates the saved window size and sets a Caps
 * Lock warning in the footer. OnInitialized then builds a one-field form bound to this view
 * model's Password property and focuses that field. Confirm and cancel handling come from the base
 * class and the two interfaces.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings.Controls;

// ReSharper disable once CheckNamespace
namespace Norrorel.Framework.Frontend.ViewModels.CommonDialogs;

public class AskPasswordDialogViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
{
    #region Ctors

    public AskPasswordDialogViewModel(IListObject passwordProtectedEntity)
    {
        UseModernStyle = false;
        _passwordProtectedEntity = passwordProtectedEntity;
        // Reuses the stored setting for this dialog key if one exists, otherwise creates one with
        // a default size of 800 by 250.
        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(NorrorelUserSettingKey.AskPassword_Dialog, 800, 250);
        // The Caps Lock state is read once here; CheckCapsLockState is public so it can be called
        // again to refresh the footer.
        CheckCapsLockState();
    }

    #endregion

    #region Params, Id

    private NorrorelFormContext<AskPasswordDialogViewModel> _passwordContext;

    public NorrorelFormContext<AskPasswordDialogViewModel> PasswordContext
    {
        get { return _passwordContext; }
        set
        {
            _passwordContext = value;
            this.OnPropertyChanged(_ => PasswordContext);
        }
    }

    public override NorrorelTranslateToken DisplayToken
    {
        get
        {
            // Without a protected object the title token is null; otherwise the label gets the
            // object's mapped domain type and display value as parameters.
            if (_passwordProtectedEntity != null)
            {
                return NorrorelTranslateToken.UiLabel_AskPassword.WithParams(_passwordProtectedEntity.GetMappedDomainType(), _passwordProtectedEntity.DisplayValue);
            }
            return null;
        }
    }

    private IListObject _passwordProtectedEntity;

    #endregion

    #region Properties

    private WindowUserSetting _windowSetting;

    public WindowUserSetting WindowSetting
    {
        get
        {
            return _windowSetting;
        }
        set
        {
            _windowSetting = value;
            this.OnPropertyChanged(_ => WindowSetting);
        }
    }
    #endregion

    #region(Editable) Properties

    private string _password;
    /// <summary>
    /// Limits the typed password to 60 characters.
    /// </summary>
    [MaxLength(60)]
    public string Password
    {
        get
        {
            return _password;
        }
        set
        {
            _password = value;
            this.OnPropertyChanged(_ => Password);
        }
    }

    #endregion
    #region Initialize
    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        // The form's entity is this view model, so the field expression x => x.Password reads and
        // writes the Password property below.
        var passwordContext = new NorrorelFormContext<AskPasswordDialogViewModel>()
        {
            Entity = this,
        };
        passwordContext.AddFieldPassword(NorrorelTranslateToken.Field_Password, x => x.Password, DisplayWidth.Width300);
        PasswordContext = passwordContext;

        // Focus is set only after PasswordContext holds the new form, so it applies to the form
        // being shown.
        PasswordContext.SetDefaultFocus(x => x.Password);
    }
    #endregion
    #region Business Logic

    public void CheckCapsLockState()
    {
        // The footer shows the translated warning while Caps Lock is on and is cleared to null
        // when it is off.
        FooterText = UiThreadInvoker.IsCapsLockToggled() ? NorrorelTranslateToken.UILabel_CapsLockWarningTitle.TokenTranslatedValue : null;
    }

    #endregion
}
