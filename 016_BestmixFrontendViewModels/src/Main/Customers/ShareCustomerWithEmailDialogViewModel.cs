/*
 * Asks for an email address and confirms only when it resolves to a user the customer may be
 * shared with. Confirm first checks the address format, and on failure marks the field and shows
 * an error. Otherwise it clears the field errors and resolves the email to a user id on the
 * server. It then checks that id against the server's list of possible share targets for the
 * customer. A successful confirm leaves the resolved id in UserId for the caller. Every refusal
 * shows a message against the parent view model and returns false.
 */
namespace Bestmix.Frontend.ViewModels.Main.Customers;

using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using System.ComponentModel;
using System.Threading.Tasks;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;

public class ShareCustomerWithEmailDialogViewModel : DialogViewModelBase, ICanConfirm
{
    private readonly Customer _customer;
    private readonly INorrorelViewModel _parent;

    private string _email;
    public string Email
    {
        get => _email;
        set
        {
            if (string.Equals(_email, value, StringComparison.Ordinal))
                return;
            _email = value;
            OnPropertyChanged(nameof(Email));
        }
    }

    private NorrorelFormContext<ShareCustomerWithEmailDialogViewModel>? _emailContext;
    public NorrorelFormContext<ShareCustomerWithEmailDialogViewModel>? EmailContext
    {
        get => _emailContext;
        private set
        {
            if (Equals(_emailContext, value))
                return;
            _emailContext = value;
            OnPropertyChanged(nameof(EmailContext));
        }
    }

    private int _userId;

    public int UserId
    {
        get => _userId;
        private set
        {
            if (_userId == value)
                return;
            _userId = value;
            OnPropertyChanged(nameof(UserId));
        }
    }

    public ShareCustomerWithEmailDialogViewModel(Customer customer, INorrorelViewModel parent)
    {
        _customer = customer;
        _parent = parent;
        // -1 means no user has been resolved yet.
        UserId = -1;

        UseModernStyle = false;
        // The window opens at 900 by 250 unless a stored size exists under this key.
        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.SharedCustomer_GetUserWithEmail_Dialog, defaultwidth: 900, defaultheight: 250);
        HideFooterBusySpinner = true;
    }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.UILabel_ShareCustomerWithUser.WithParams($"{_customer.Code} - {_customer.Description}");

    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        // The form's entity is the dialog itself, so the text field binds straight to the Email
        // property.
        var emailContext = new NorrorelFormContext<ShareCustomerWithEmailDialogViewModel>
        {
            Entity = this
        };
        emailContext.AddFieldText(BestmixToken.Field_UserEmail, x => x.Email, displayWidth: DisplayWidth.W600);
        EmailContext = emailContext;
    }

    public override async Task<bool> Confirm()
    {
        if (!ValidationHelper.IsEmailValid(Email))
        {
            NorrorelFieldErrors exceptions = new();
            exceptions.AddError(this, nameof(Email), BestmixToken.ErrMsg_InvalidEmail);
            // Pushes the error into the form so the email field itself is flagged, in addition to
            // the message box.
            EmailContext!.ProcessFieldErrors(exceptions);
            DialogProvider.ShowMessageBox(_parent, BestmixToken.ErrMsg_InvalidEmail, BestmixToken.UiLabel_ShareCustomer, MsgBoxButton.Ok, MsgBoxImage.Error);
            return false;
        }

        // An empty error set clears any flag left on the field by an earlier invalid attempt.
        EmailContext!.ProcessFieldErrors(new NorrorelFieldErrors());

        var result = await ExecuteFunction(ApiFunction.GetUserIdWithEmail, new User(), new FunctionArgument().WithString(Email));
        // A null Int means no user matched the email, which makes sharing impossible without the
        // second call.
        var userId = result.Result.Int;
        bool canShareCustomerWithUser = userId.HasValue;
        if (canShareCustomerWithUser)
        {
            // UserId is set before the share check, so after a refused confirm it can still hold
            // the id of a user who is not an allowed target.
            UserId = userId!.Value;
            result = await ExecuteFunction(ApiFunction.GetPossibleUsersToShareCustomerWith, _customer);
            // The customer can be shared only if the resolved id appears in the server's list; an
            // empty list refuses everyone.
            canShareCustomerWithUser = result.Result.IntListNonNullable.Contains(UserId);
        }

        if (!canShareCustomerWithUser)
        {
            DialogProvider.ShowMessageBox(_parent, BestmixToken.MsgBox_UnableToShareCustomer, BestmixToken.UiLabel_ShareCustomer, MsgBoxButton.Ok, MsgBoxImage.Stop);
        }

        // True only when the email was valid, matched a user, and that user is in the allowed
        // list.
        return canShareCustomerWithUser;
    }
}
