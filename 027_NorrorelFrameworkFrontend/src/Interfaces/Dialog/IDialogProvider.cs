/*
 * Shows UI to the user and also inherits the notification provider contract. Message boxes return
 * a nullable bool synchronously. Dialogs, wrappable content, wizards and windows are shown
 * asynchronously and report a bool result.
 */
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Notifications;

namespace Norrorel.Framework.Frontend.Interfaces.Dialog;

public interface IDialogProvider : INotificationProvider
{
    bool UseModernStyle { get; set; }
    /// <summary>
    /// The nullable result leaves room for an outcome that is neither true nor false.
    /// </summary>
    bool? ShowMessageBox(INorrorelViewModel owner, NorrorelTranslateToken message, NorrorelTranslateToken title = default, MsgBoxButton buttons = MsgBoxButton.Ok, MsgBoxImage image = MsgBoxImage.None, bool showAsPopup = false, bool disableOwner = false, MsgBoxResult defaultButton = MsgBoxResult.Yes);
    /// <summary>
    /// One overload takes a full dialog view model, the next takes wrappable content instead.
    /// </summary>
    Task<bool> ShowDialog(IDialog dialogViewmodel, INorrorelViewModel owner = null);
    Task<bool> ShowDialog(IDialogWrappable wrappableViewModel, INorrorelViewModel owner = null);
    Task<bool> ShowWizard(Classes.Wizard.IWizardContext wizard, INorrorelViewModel owner, bool showModal = true);
    Task<bool> ShowWizardExtended(Classes.WizardEx.IWizardExContext wizard, INorrorelViewModel owner, bool showModal = true);
    Task<bool> ShowWindow(INorrorelViewModel viewModel, bool isModal = false, INorrorelViewModel owner = null, INorrorelDialogWindowSettings windowSettings = null);
    /// <summary>
    /// Returns nothing, so callers cannot learn how the text dialog was closed.
    /// </summary>
    void ShowTextDialog(string contentText, string windowTitle = "");
}
