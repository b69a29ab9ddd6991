/*
 * Shows a wrapped view model in a dialog. The constructor makes that model the conducted active
 * item and gives it a back-reference to this wrapper. It then builds the buttons through
 * ShowOnceDialogButtons. The title and window settings come from the wrapped model. CloseDialog
 * can be assigned after construction, because the buttons read it only when clicked.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Caliburn.Micro;
using Bestmix.Frontend.ViewModels.Interfaces.Dialog;

namespace Bestmix.Frontend.ViewModels.Wrappers;

/// <summary>
/// Hosts a message that can be hidden for good ("do not show again") in the modern dialog window;
/// the wrapped view model is the active item, the buttons follow the message box style.
/// </summary>
public sealed class ModernShowOnceDialogWrapperViewModel : ViewModelBase, IDialog, IShowOnceDialogWrapper
{
    private IShowHideableDialogWrappable _wrappedViewModel;
    private Func<bool, Task> _closeDialog;

    public List<DialogButton> DialogButtons { get; }

    public bool DialogResult { get; set; }

    public bool IsResizable { get; set; }

    public NorrorelImage Icon { get; set; } = NorrorelImage.BestmixLogo;

    public WindowUserSetting WindowUserSetting => WrappedViewModel?.WindowUserSetting;

    public IShowHideableDialogWrappable WrappedViewModel
    {
        get => _wrappedViewModel;
        set
        {
            _wrappedViewModel = value;
            // DisplayToken is read from the wrapped model, so replacing the model also changes the
            // title and must raise its notice.
            NotifyOfPropertyChange(() => DisplayToken);
            NotifyOfPropertyChange(() => WrappedViewModel);
        }
    }

    public Func<bool, Task> CloseDialog
    {
        get => _closeDialog;
        set
        {
            _closeDialog = value;
            NotifyOfPropertyChange(() => CloseDialog);
        }
    }

    /// <summary>
    /// Without a wrapped model the title falls back to MissingToken instead of null.
    /// </summary>
    public override NorrorelTranslateToken DisplayToken => WrappedViewModel?.DisplayToken ?? NorrorelTranslateToken.MissingToken;

    public ModernShowOnceDialogWrapperViewModel(IShowHideableDialogWrappable viewModel, MsgBoxButton buttons)
    {
        // ConductWith ties the wrapped model's activation and deactivation to this wrapper's.
        viewModel.ConductWith(this);
        WrappedViewModel = viewModel;
        viewModel.WrapperParent = this;
        ActiveItem = viewModel;
        // The lambda reads CloseDialog at click time. Passing the property's value here would
        // freeze the null it still holds during construction.
        DialogButtons = ShowOnceDialogButtons.Create(CommandBuilder, viewModel, buttons, () => CloseDialog);
    }
}
