/*
 * Wraps a hideable dialog view model so it can be shown in the classic dialog window. The
 * constructor has this wrapper conduct the wrapped model, links the model back through
 * WrapperParent, activates it and builds the buttons through ShowOnceDialogButtons. The title,
 * window setting and automation id are read through from the wrapped model. OnCleanup breaks the
 * two-way link and drops the close callback.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Frontend.ViewModels.Interfaces.Dialog;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Wrappers;

/// <summary>
/// Hosts a message that can be hidden for good ("do not show again") in the classic dialog window;
/// the wrapped view model is the active item, the buttons follow the message box style.
/// </summary>
public sealed class ClassicShowOnceDialogWrapperViewModel : ViewModelBase, IDialog, IShowOnceDialogWrapper
{
    private IShowHideableDialogWrappable _wrappedViewModel;
    private Func<bool, Task> _closeDialog;
    private bool _dialogResult;
    private bool _isResizable;
    private NorrorelImage _icon = NorrorelImage.BestmixLogo;

    public List<DialogButton> DialogButtons { get; }

    public bool DialogResult
    {
        get => _dialogResult;
        set
        {
            _dialogResult = value;
            NotifyOfPropertyChange(() => DialogResult);
        }
    }

    public bool IsResizable
    {
        get => _isResizable;
        set
        {
            _isResizable = value;
            NotifyOfPropertyChange(() => IsResizable);
        }
    }

    public NorrorelImage Icon
    {
        get => _icon;
        set
        {
            _icon = value;
            NotifyOfPropertyChange(() => Icon);
        }
    }

    public IShowHideableDialogWrappable WrappedViewModel
    {
        get => _wrappedViewModel;
        set
        {
            _wrappedViewModel = value;
            // WindowUserSetting, DisplayToken and AutomationId are all computed from the wrapped
            // model, so replacing it must raise their notifications as well. AutomationId in turn
            // derives from DisplayToken.
            NotifyOfPropertyChange(() => WindowUserSetting);
            NotifyOfPropertyChange(() => DisplayToken);
            NotifyOfPropertyChange(() => AutomationId);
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

    public WindowUserSetting WindowUserSetting => WrappedViewModel?.WindowUserSetting;

    /// <summary>
    /// With no wrapped model the title falls back to MissingToken, and AutomationId is then built
    /// from that token.
    /// </summary>
    public override NorrorelTranslateToken DisplayToken => WrappedViewModel?.DisplayToken ?? NorrorelTranslateToken.MissingToken;

    public override string AutomationId => AutomationIdHelper.GetAutomationIdForDialog(DisplayToken);

    public ClassicShowOnceDialogWrapperViewModel(IShowHideableDialogWrappable viewModel, MsgBoxButton buttons)
    {
        viewModel.ConductWith(this);
        WrappedViewModel = viewModel;
        viewModel.WrapperParent = this;
        ActiveItem = viewModel;
        // The icon keeps the BestmixLogo default unless the wrapped model supplies an image that
        // is neither null nor NotSet.
        if (viewModel.Image != null && viewModel.Image != NorrorelImage.NotSet) Icon = viewModel.Image;
        // The buttons receive a lambda that reads CloseDialog when it runs, not the property's
        // current value. A callback assigned after construction is therefore the one the buttons
        // use.
        DialogButtons = ShowOnceDialogButtons.Create(CommandBuilder, viewModel, buttons, () => CloseDialog);
    }

    protected override Task OnCleanup()
    {
        if (WrappedViewModel != null)
        {
            // Clearing WrapperParent removes the wrapped model's reference back to this wrapper.
            // Setting WrappedViewModel to null next also raises the dependent title, window
            // setting and automation id notifications.
            WrappedViewModel.WrapperParent = null;
        }
        WrappedViewModel = null;
        CloseDialog = null;
        return base.OnCleanup();
    }
}
