/*
 * Dialog that sets a password on an equation. OnInitialized builds a form bound to this view
 * model's own password properties, asking for the old password only when the equation already has
 * one. Confirm refuses to proceed while the new and confirmation entries differ. Otherwise it
 * sends the old and new password to the EquationSetPassword API function and returns its success.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Management;

public class SetPasswordDialogViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
{
    private NorrorelFormContext<SetPasswordDialogViewModel> _passwordContext;

    public NorrorelFormContext<SetPasswordDialogViewModel> PasswordContext
    {
        get => _passwordContext;
        set
        {
            if (object.Equals(_passwordContext, value))
                return;
            _passwordContext = value;
            OnPropertyChanged(nameof(PasswordContext));
        }
    }

    private readonly Equation _equation;

    private string _oldPassword;

    [MaxLength(60)]
    public string OldPassword
    {
        get => _oldPassword;
        set
        {
            if (string.Equals(_oldPassword, value, StringComparison.Ordinal))
                return;
            _oldPassword = value;
            OnPropertyChanged(nameof(OldPassword));
        }
    }

    private string _newPassword;

    [MaxLength(60)]
    public string NewPassword
    {
        get => _newPassword;
        set
        {
            if (string.Equals(_newPassword, value, StringComparison.Ordinal))
                return;
            _newPassword = value;
            // HasValidationErrors depends on this value and on ConfirmPassword, so its change is
            // announced too and bound views re-evaluate the mismatch.
            OnPropertyChanged(nameof(HasValidationErrors));
            OnPropertyChanged(nameof(NewPassword));
        }
    }

    private string _confirmPassword;

    [MaxLength(60)]
    public string ConfirmPassword
    {
        get => _confirmPassword;
        set
        {
            if (string.Equals(_confirmPassword, value, StringComparison.Ordinal))
                return;
            _confirmPassword = value;
            OnPropertyChanged(nameof(HasValidationErrors));
            OnPropertyChanged(nameof(ConfirmPassword));
        }
    }

    public override NorrorelImage Image { get; } = BestmixImage.ResetPassword;

    public SetPasswordDialogViewModel(Equation equation)
    {
        UseModernStyle = false;
        _equation = equation;
        // Window settings are read or created under this key, with 800 and 250 as the defaults
        // passed in.
        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.Equation_SetPassword_Dialog, 800d, 250d);
        HideFooterBusySpinner = true;
        // Runs at construction; the footer warning does not follow later caps-lock changes unless
        // CheckCapsLockState is called again.
        CheckCapsLockState();
    }

    public override NorrorelTranslateToken DisplayToken
    {
        get { return BestmixToken.UiLabel_EquationSetPassword.WithParams(_equation.DisplayValue); }
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        var context = new NorrorelFormContext<SetPasswordDialogViewModel>();
        // The form edits this dialog instance itself, so its fields write straight into the
        // password properties.
        context.Entity = this;

        if (_equation.HasPassword)
            context.AddFieldPassword(BestmixToken.Field_OldPassword, x => x.OldPassword, DisplayWidth.NormalTextBox, null);

        context.AddFieldPassword(BestmixToken.Field_NewPassword, x => x.NewPassword, DisplayWidth.NormalTextBox, null);
        context.AddFieldPassword(BestmixToken.Field_ConfirmPassword, x => x.ConfirmPassword, DisplayWidth.NormalTextBox, null);

        PasswordContext = context;
        // Focus starts on the first field actually shown: the old password if the equation has
        // one, otherwise the new password.
        PasswordContext.SetDefaultFocus(x => _equation.HasPassword ? x.OldPassword : x.NewPassword);
    }

    public override bool HasValidationErrors
    {
        // Plain string inequality: both unset (null) counts as valid, while null against an empty
        // string counts as a mismatch.
        get { return NewPassword != ConfirmPassword; }
    }

    public override async Task<bool> Confirm()
    {
        if (HasValidationErrors)
        {
            DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_EquationPasswordsNoMatch);
            return false;
        }
        
        // OldPassword stays null when the equation had no password, since no field for it was
        // added; the list is always old then new.
        FunctionResponse result = await ExecuteFunction(ApiFunction.EquationSetPassword, _equation, new FunctionArgument() .WithStringList(new List<string> {OldPassword, NewPassword}));
        return result.Success;
    }

    public void CheckCapsLockState()
    {
        // Shows the translated caps-lock warning as footer text, or clears the footer when caps
        // lock is off.
        FooterText = UiThreadInvoker.IsCapsLockToggled() ? NorrorelTranslateToken.UILabel_CapsLockWarningTitle.TokenTranslatedValue : null;
    }
}
