/*
 * Dialog content that an IShowOnceDialogWrapper holds. It has a do-not-show-again flag, an enable
 * flag and an action for each of confirm, decline and cancel, and a text override token per
 * button. Only Confirm is async and returns a bool.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Interfaces.Dialog;

namespace Bestmix.Frontend.ViewModels.Interfaces.Dialog;

public interface IShowHideableDialogWrappable : IDialogWrappable
{
    bool DoNotShowAgain { get; }

    bool CanConfirm { get; }

    bool CanDecline { get; }

    bool CanCancel { get; }

    Task<bool> Confirm();

    void Decline();

    void Cancel();

    NorrorelTranslateToken ConfirmOverrideToken { get; }

    NorrorelTranslateToken DeclineOverrideToken { get; }

    NorrorelTranslateToken CancelOverrideToken { get; }
}
