/*
 * Hosts a wrappable view model as a dialog, conducting it as the active item and building the
 * button row from what the child can do. Construction lists the child's custom buttons first, then
 * Ok and Cancel buttons for the confirm and cancel interfaces the child implements. The buttons
 * close the dialog through the externally supplied CloseDialog function, passing true after a
 * successful confirm and false after an allowed cancel. Title, automation id and window settings
 * are read from the wrapped view model.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.UserSettings.Controls;
using Caliburn.Micro;
using AutomationIdHelper = Norrorel.Framework.Helpers.AutomationIdHelper;

namespace Norrorel.Framework.Frontend.ViewModels.Wrappers;

public sealed class ModernDialogWrapperViewModel : ViewModelBase, IDialog, IDialogWrapper
{
    private List<DialogButton> _dialogButtons;
    private bool _dialogResult;
    private bool _isResizable = true;
    private IDialogWrappable _viewModel;
    private Func<bool, Task> _closeDialog;
    private NorrorelImage _icon;

    public List<DialogButton> DialogButtons
    {
        get => _dialogButtons;
        set
        {
            _dialogButtons = value;
            NotifyOfPropertyChange(() => DialogButtons);
        }
    }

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

    /// <summary>
    /// Wrapped viewmodel.
    /// </summary>
    public IDialogWrappable WrappedViewModel
    {
        get => _viewModel;
        set
        {
            _viewModel = value;
            // The three derived properties below are computed from the wrapped view model, so they
            // are refreshed whenever it changes.
            NotifyOfPropertyChange(() => WindowUserSetting);
            NotifyOfPropertyChange(() => DisplayToken);
            NotifyOfPropertyChange(() => AutomationId);
            NotifyOfPropertyChange(() => WrappedViewModel);
        }
    }

    /// <summary>
    /// Function to close dialog async.
    /// </summary>
    public Func<bool, Task> CloseDialog
    {
        // Must be set by the code that opens the dialog before a standard button runs, since both
        // button commands invoke it directly.
        get => _closeDialog;
        set
        {
            _closeDialog = value;
            NotifyOfPropertyChange(() => CloseDialog);
        }
    }

    /// <summary>
    /// Icon to show in the dialog.
    /// </summary>      
    public NorrorelImage Icon
    {
        get => _icon;
        set
        {
            _icon = value;
            NotifyOfPropertyChange(() => Icon);
        }
    }

    public WindowUserSetting WindowUserSetting => ((IHasWindowUserSetting)WrappedViewModel)?.WindowUserSetting;

    /// <summary>
    /// Falls back to MissingToken when nothing is wrapped, which keeps the automation id below
    /// computable.
    /// </summary>
    public override NorrorelTranslateToken DisplayToken => ((IHasDisplayToken)WrappedViewModel)?.DisplayToken ?? NorrorelTranslateToken.MissingToken;

    public override string AutomationId => AutomationIdHelper.GetAutomationIdForDialog(DisplayToken);

    /// <summary>
    /// Wrap any ViewModel in the DialogViewModel. This viewmodel will set the wrapped viewmodel as active.
    /// Open wrapped viewmodel as a dialog with <see cref="IWindowManager.ShowDialogAsync" />
    /// </summary>
    /// <param name="viewModel">Dialog to wrap</param>
    /// <exception cref="NorrorelFatalException"></exception>
    public ModernDialogWrapperViewModel(IDialogWrappable viewModel)
    {
        Ensure.NotNull(viewModel, "Wrapped Dialog cannot wrap null");

        // Caliburn's ConductWith ties the child's activation and deactivation to this wrapper's
        // lifecycle.
        viewModel.ConductWith(this);
        WrappedViewModel = viewModel;
        viewModel.WrapperParent = this;
        // ActiveItem must be set before CreateStandardButtons runs, because that method tests
        // ActiveItem for the confirm and cancel interfaces.
        ActiveItem = viewModel;

        // A child with two custom buttons that also supports confirm and cancel yields four
        // buttons: its two, then Ok, then Cancel.
        DialogButtons = new List<DialogButton>();
        if (viewModel.CustomButtons != null)
        {
            DialogButtons.AddRange(viewModel.CustomButtons);
        }

        DialogButtons.AddRange(CreateStandardButtons());
    }

    public override async Task OnInitialized()             
    {
        await Task.FromResult(true);
    }

    public override async Task OnActivated()
    {
        await Task.FromResult(true);
        // Copies the wrapped view model's name into this dialog's DisplayName on each activation.
        DisplayName = WrappedViewModel.DisplayName;
    }

    /// <summary>
    /// Creates standard buttons based on the possible capabilities of the wrapped viewmodel
    /// </summary>
    private IList<DialogButton> CreateStandardButtons()
    {
        var buttons = new List<DialogButton>();

        if (ActiveItem is ICanConfirm confirm)
        {
            // The dialog closes with true only when Confirm returns true; a false result leaves it
            // open. The button is enabled while CanConfirm holds.
            var okCommand = CommandBuilder.CreateAsync(async o =>
            {
                if (await confirm.Confirm())
                {
                    await CloseDialog(true);
                }
            },
           canExecute: o => confirm.CanConfirm);
            // Uses ConfirmOverrideToken when the wrapped view model is a DialogViewModelBase with
            // a non-null override, otherwise Ok.
            var button = new DialogButton(((WrappedViewModel as DialogViewModelBase)?.ConfirmOverrideToken ?? NorrorelTranslateToken.Ok), command: okCommand, colorStyle: ButtonColorStyle.Primary);
            buttons.Add(button);
        }

        if (ActiveItem is ICanCancel cancel)
        {
            // Cancel runs first. The wrapped view model's CanCloseAsync guard then decides, and
            // the dialog closes with false only when closing is allowed.
            var cancelCommand = CommandBuilder.CreateAsync(async o =>
            {
                cancel.Cancel();
                if (await WrappedViewModel.CanCloseAsync(CancellationToken.None))
                {
                    await CloseDialog(false);
                }
            },
            canExecute: o => cancel.CanCancel);
            var button = new DialogButton(((WrappedViewModel as DialogViewModelBase)?.CancelOverrideToken ?? NorrorelTranslateToken.Cancel), command: cancelCommand, isCancel: true);
            buttons.Add(button);                   
        }

        return buttons;
    }
}
