/*
 * Builds the button row from the message box style. A confirm button is always present. YesNo and
 * YesNoCancel add No, and OkCancel and YesNoCancel add Cancel. Each command first calls the
 * wrapped model and then closes through the function closeDialog returns at that moment: true for
 * confirm, false otherwise. While that function is null the dialog stays open. Each label is the
 * wrapped model's override token when it has one.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Bestmix.Frontend.ViewModels.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.Builders;

namespace Bestmix.Frontend.ViewModels.Wrappers;

/// <summary>
/// The button row of a show-once dialog: the buttons the message box style asks for, each
/// answering through the wrapped view model and then closing the dialog.
/// </summary>
internal static class ShowOnceDialogButtons
{
    public static List<DialogButton> Create(ICommandBuilder commandBuilder, IShowHideableDialogWrappable wrapped, MsgBoxButton buttons, Func<Func<bool, Task>> closeDialog)
    {
        // Decides both the confirm label and the No button: YesNo gives Yes and No, while OkCancel
        // gives Ok and Cancel.
        var yesNo = buttons is MsgBoxButton.YesNo or MsgBoxButton.YesNoCancel;
        var dialogButtons = new List<DialogButton>();

        // Confirm closes with true only when the wrapped view model accepts the confirmation.
        var confirmCommand = commandBuilder.CreateAsync(async o =>
        {
            // When Confirm returns false the dialog stays open, so the wrapped model can refuse
            // the confirmation.
            if (await wrapped.Confirm() && closeDialog() != null)
            {
                await closeDialog()(true);
            }
        }, o => wrapped.CanConfirm);
        dialogButtons.Add(new DialogButton(wrapped.ConfirmOverrideToken ?? (yesNo ? NorrorelTranslateToken.Yes : NorrorelTranslateToken.Ok), confirmCommand, ButtonColorStyle.Primary, false, true));

        if (yesNo)
        {
            var declineCommand = commandBuilder.CreateAsync(async o =>
            {
                // The dialog closes with false whatever Decline does, since its result is not
                // checked.
                wrapped.Decline();
                if (closeDialog() != null)
                {
                    await closeDialog()(false);
                }
            }, o => wrapped.CanDecline);
            dialogButtons.Add(new DialogButton(wrapped.DeclineOverrideToken ?? NorrorelTranslateToken.No, declineCommand));
        }

        // For YesNoCancel this adds a third button, giving Yes, No and Cancel in that order.
        if (buttons is MsgBoxButton.OkCancel or MsgBoxButton.YesNoCancel)
        {
            var cancelCommand = commandBuilder.CreateAsync(async o =>
            {
                wrapped.Cancel();
                if (closeDialog() != null)
                {
                    await closeDialog()(false);
                }
            }, o => wrapped.CanCancel);
            dialogButtons.Add(new DialogButton(wrapped.CancelOverrideToken ?? NorrorelTranslateToken.Cancel, cancelCommand, ButtonColorStyle.Secondary, true));
        }

        return dialogButtons;
    }
}
