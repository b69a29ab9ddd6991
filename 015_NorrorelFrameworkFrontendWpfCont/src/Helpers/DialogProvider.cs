/*
 * Shows message boxes, modal dialogs, plain windows, wizards, toast notifications and a scrollable
 * text window for view models, choosing between DevExpress classic and WinUI-style variants
 * through a provider flag or a per-dialog override. The message box, IDialog, window and
 * notification calls run their work on the WPF dispatcher, and most of them wrap the visible call
 * in a tracking request built by StartRequest. Dialogs and windows are opened by a fresh
 * NorrorelWindowManager, which is given an ExpandoObject of window settings, while a modal owner
 * window is dimmed, blurred and disabled until the call finishes. Wizards and wrappable view
 * models are first turned into wrapper view models by the injected factory and then sent down the
 * same dialog or window paths. Toasts use one notification service configured in the constructor,
 * which also registers the nested activator class with COM.
 */
using System.Dynamic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Classes.WizardEx;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.WpfControls.Behaviors;
using Norrorel.Framework.Frontend.WpfControls.Controls;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Notifications;
using DevExpress.Data;
using DevExpress.Mvvm;
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.WindowsUI;
using System.Runtime.InteropServices;
using Norrorel.Framework.Tracking;
using System.Runtime.CompilerServices;


namespace Norrorel.Framework.Frontend.WpfControls.Helpers;

/// <summary>
/// Implements both the dialog and the notification provider interfaces, so one instance serves
/// modal UI and toasts; the only mutable state is UseModernStyle and the shared notification
/// service.
/// </summary>
public class DialogProvider : Norrorel.Framework.Frontend.Interfaces.Dialog.IDialogProvider, INotificationProvider
{
    private readonly IWaitCursor? _waitcursor;
    private readonly IViewModelFactory? _viewModelFactory;
    /// <summary>
    /// Created once per provider and reused by every ShowNotification call, so the application id
    /// and template set in the constructor apply to all toasts.
    /// </summary>
    private NotificationService _notificationService = new NotificationService();

    public DialogProvider(IWaitCursor? waitcursor = null, IViewModelFactory? viewModelFactory = null)
    {
        _waitcursor = waitcursor;
        _viewModelFactory = viewModelFactory;

        // Register your custom COM server
        ShellHelper.RegisterComServer(typeof(BestmixNotificationActivator));

        // The id and template must be in place before the first toast is created; each
        // notification is built from the LongHeaderAndShortText predefined template with a header
        // and a short text.
        _notificationService.ApplicationId = "Bestmix";
        _notificationService.UseWin8NotificationsIfAvailable = true; // Keep this setting
        _notificationService.PredefinedNotificationTemplate = NotificationTemplate.LongHeaderAndShortText;


    }

    /// <summary>
    /// Provider-wide default: false selects DXMessageBox and the window-manager dialog path, true
    /// selects WinUIMessageBox and WinUIDialogWindow. A wrappable view model can override it for
    /// ShowDialog.
    /// </summary>
    public bool UseModernStyle { get; set; } = false;

    /// <summary>
    /// A null title is replaced by NullToken before dispatch, so both variants always receive a
    /// token; the modern variant ignores showAsPopup and disableOwner.
    /// </summary>
    public bool? ShowMessageBox(INorrorelViewModel? owner, NorrorelTranslateToken message, NorrorelTranslateToken? title = null, MsgBoxButton buttons = MsgBoxButton.Ok, MsgBoxImage image = MsgBoxImage.None, bool showAsPopup = false, bool disableOwner = false, MsgBoxResult defaultButton = MsgBoxResult.Default)
    {
        if (UseModernStyle)
            return ShowModernMessageBox(owner, message, title ?? NorrorelTranslateToken.NullToken, buttons, image, defaultButton);

        return ShowClassicMessageBox(owner, message, title ?? NorrorelTranslateToken.NullToken, buttons, image, showAsPopup, disableOwner, defaultButton);
    }

    private bool? ShowClassicMessageBox(INorrorelViewModel? owner, NorrorelTranslateToken message, NorrorelTranslateToken title, MsgBoxButton buttons = MsgBoxButton.Ok, MsgBoxImage image = MsgBoxImage.None, bool showAsPopup = false, bool disableOwner = false, MsgBoxResult defaultButton = MsgBoxResult.Default)
    {
        var dxbuttons = GetDxButtons(buttons);
        var dximage = GetDxImage(image);

        // Invoke blocks until the box is closed, so the result mapping below always sees the final
        // button.
        MessageBoxResult result =
            Application.Current.Dispatcher.Invoke(() =>
            {
                _waitcursor?.ResetToNormalCursor();
                try
                {
                    // The owner is only disabled when a view exists and the caller asked for it;
                    // otherwise the box opens with whatever owner the view gives, possibly none.
                    var ownerWindow = owner?.View as FrameworkElement;

                    if (ownerWindow != null && disableOwner)
                        ownerWindow.IsEnabled = false;

                    using (StartRequest(message?.TokenName, nameof(ShowClassicMessageBox)))
                    {
                        // We disable all parent frameElements to ensure messageBox will stay on top
                        MessageBoxResult topResult;
                        try
                        {
                            topResult = DXMessageBox.Show(
                                ownerWindow!,
                                message ?? string.Empty,
                                title ?? string.Empty,
                                dxbuttons,
                                dximage,
                                GetDefaultButton(buttons, defaultButton),
                                (MessageBoxOptions)0,
                                showAsPopup ? FloatingMode.Popup : FloatingMode.Window
                            );
                        }
                        finally
                        {
                            // Re-enabling happens whether Show returns or throws; if it throws, the
                            // catch falls back to a plain MessageBox.
                            if (ownerWindow != null && disableOwner)
                                ownerWindow.IsEnabled = true;
                        }

                        return topResult;
                    }
                }
                catch
                {
                    // Any failure while showing falls back to a plain MessageBox with only an OK
                    // button, so the fallback result maps to true below.
                    return MessageBox.Show(message, title);
                }
            });

        // Maps the WPF result to the three-valued answer: None, or Cancel in a YesNoCancel box,
        // gives null; OK or Yes gives true; anything else gives false. For example, Cancel in an
        // OkCancel box gives false, but Cancel in a YesNoCancel box gives null.
        if (result == MessageBoxResult.None || (buttons == MsgBoxButton.YesNoCancel && result == MessageBoxResult.Cancel))
            return null;

        if (result == MessageBoxResult.OK || result == MessageBoxResult.Yes)
            return true;

        return false;
    }


    private bool? ShowModernMessageBox(INorrorelViewModel? owner, NorrorelTranslateToken message, NorrorelTranslateToken title, MsgBoxButton buttons = MsgBoxButton.Ok, MsgBoxImage image = MsgBoxImage.None, MsgBoxResult defaultButton = MsgBoxResult.Default)
    {
        var dxbuttons = GetDxButtons(buttons);
        var dximage = GetDxImage(image);

        MessageBoxResult result =
            Application.Current.Dispatcher.Invoke(() =>
            {
                _waitcursor?.ResetToNormalCursor();
                try
                {
                    // Without an owner view the main window is used, so the WinUI box always has a
                    // window to overlay.
                    FrameworkElement ownerWindow = owner?.View as FrameworkElement ?? Application.Current.MainWindow;

                    using (StartRequest(message?.TokenName, nameof(ShowModernMessageBox)))
                        return WinUIMessageBox.Show(ownerWindow, message ?? string.Empty, title ?? string.Empty, dxbuttons, dximage, GetDefaultButton(buttons, defaultButton));

                }
                catch
                {
                    return MessageBox.Show(message, title);
                }
            });

        // Same mapping as the classic variant, so callers get identical answers whichever style is
        // active.
        if (result == MessageBoxResult.None || (buttons == MsgBoxButton.YesNoCancel && result == MessageBoxResult.Cancel))
            return null;

        if (result == MessageBoxResult.OK || result == MessageBoxResult.Yes)
            return true;

        return false;
    }

    /// <summary>
    /// An explicit default is converted by numeric cast, so MsgBoxResult and MessageBoxResult must
    /// share underlying values. With Default, Ok and OkCancel focus OK and every other button set
    /// focuses Yes; YesNo with Default therefore gives Yes.
    /// </summary>
    private static MessageBoxResult GetDefaultButton(MsgBoxButton buttons, MsgBoxResult defaultButton)
    {
        if (defaultButton != MsgBoxResult.Default)
            return (MessageBoxResult)defaultButton;

        if (buttons == MsgBoxButton.Ok || buttons == MsgBoxButton.OkCancel)
            return MessageBoxResult.OK;

        return MessageBoxResult.Yes;
    }

    /// <summary>
    /// Values outside the listed cases fall back to the warning icon rather than to None.
    /// </summary>
    private MessageBoxImage GetDxImage(MsgBoxImage image)
    {
        return image switch
        {
            MsgBoxImage.Information => MessageBoxImage.Information,
            MsgBoxImage.Question => MessageBoxImage.Question,
            MsgBoxImage.Warning => MessageBoxImage.Warning,
            MsgBoxImage.Error => MessageBoxImage.Error,
            MsgBoxImage.Stop => MessageBoxImage.Stop,
            MsgBoxImage.Asterisk => MessageBoxImage.Asterisk,
            MsgBoxImage.Hand => MessageBoxImage.Hand,
            MsgBoxImage.None => MessageBoxImage.None,
            _ => MessageBoxImage.Warning,
        };
    }

    /// <summary>
    /// Unlisted button values fall back to YesNoCancel, which offers the most choices.
    /// </summary>
    private MessageBoxButton GetDxButtons(MsgBoxButton buttons)
    {
        return buttons switch
        {
            MsgBoxButton.YesNoCancel => MessageBoxButton.YesNoCancel,
            MsgBoxButton.YesNo => MessageBoxButton.YesNo,
            MsgBoxButton.OkCancel => MessageBoxButton.OKCancel,
            MsgBoxButton.Ok => MessageBoxButton.OK,
            _ => MessageBoxButton.YesNoCancel,
        };
    }


    public async Task<bool> ShowDialog(IDialogWrappable wrappableViewModel, INorrorelViewModel? owner = null)
    {
        bool showDialogResult = false;
        // The view model's own setting wins when it is non-null; null defers to the provider flag.
        // Only the classic path uses the owner argument.
        if (wrappableViewModel.UseModernStyle ?? UseModernStyle)
        {
            showDialogResult = await ShowModernDialog(wrappableViewModel);
            return showDialogResult;
        }

        showDialogResult = await ShowClassicDialog(wrappableViewModel, owner);
        return showDialogResult;
    }

    private async Task<bool> ShowModernDialog(IDialogWrappable wrappableViewModel)
    {
        // get the dialog wrapper
        var dialog = _viewModelFactory.CreateModernDialogWrapperViewModel(wrappableViewModel);

        // create the window
        var dlg = new WinUIDialogWindow(wrappableViewModel.DisplayToken.TokenTranslatedValue ?? "");
        var dialogHost = new NorrorelContentControl();
        // The same delegate is given to the wrapped view model and the wrapper, so either can
        // close the window. DialogResult is assigned only when it differs from the requested
        // value, and the window is then closed explicitly.
        wrappableViewModel.CloseDialog = dialog.CloseDialog = b => { if (dlg.DialogResult != b) dlg.DialogResult = b; dlg.Close(); return Task.CompletedTask; };
        dialogHost.ViewModel = dialog;

        // Zoomable view models drive the host's zoom factor through a binding, so later zoom
        // changes reach the dialog content.
        if (wrappableViewModel is ICanZoom zoom)
            dialogHost.BindTo(Zoom.ZoomFactorProperty, () => zoom.Zoomer.ZoomFactor);

        dlg.Content = dialogHost;

        // Activation is awaited before ShowDialog because ShowDialog blocks until the window
        // closes; a null dialog result counts as false.
        await wrappableViewModel.ActivateAsync();

        using (StartRequest(wrappableViewModel.GetType().NameWithGeneric(), nameof(ShowModernDialog)))
            return dlg.ShowDialog() ?? false;
    }

    private async Task<bool> ShowClassicDialog(IDialogWrappable wrappableViewModel, INorrorelViewModel? owner = null)
    {
        // The classic wrapper is shown through the IDialog overload below, so it gets the
        // window-manager settings, owner dimming and tracking.
        var dlg = _viewModelFactory.CreateDialogWrapperViewModel(wrappableViewModel);

        // Closing sets the wrapper's DialogResult first, because the IDialog overload reads it
        // after the window closes to produce the return value.
        wrappableViewModel.CloseDialog = dlg.CloseDialog = b =>
        {
            dlg.DialogResult = b;
            return dlg.TryCloseAsync();
        };

        var result = await ShowDialog(dlg, owner);
        // Both delegates are cleared once the dialog has returned, so a later CloseDialog call on
        // the view model cannot reach the closed wrapper.
        wrappableViewModel.CloseDialog = null;
        dlg.CloseDialog = null;
        return result;
    }

    public Task<bool> ShowDialog(IDialog dialogViewmodel, INorrorelViewModel? owner = null)
    {
        Task<bool> invokeResult;

        // Invoke runs the async lambda on the UI thread up to its first await and hands back the
        // Task, which completes only when the dialog closes.
        invokeResult = Application.Current.Dispatcher.Invoke(
        async () =>
        {
            NorrorelWindowManager winman = new NorrorelWindowManager();

            // The ExpandoObject carries window properties by name to the window manager; Owner and
            // CenterOwner are only added when the owner view sits in a WPF visual tree.
            dynamic dynamicSettings = new ExpandoObject();

            dynamicSettings.WindowStyle = WindowStyle.ThreeDBorderWindow;
            dynamicSettings.ResizeMode = dialogViewmodel.IsResizable ? ResizeMode.CanResizeWithGrip : ResizeMode.NoResize;
            dynamicSettings.ShowInTaskbar = true;
            dynamicSettings.ShowActivated = true;

            Window? ownerWindow = null;

            if (owner?.View is DependencyObject component)
            {
                ownerWindow = Window.GetWindow(component);

                dynamicSettings.Owner = ownerWindow;
                dynamicSettings.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }

            // With no stored user setting the dialog opens at 800 by 400.
            dynamicSettings.Width = dialogViewmodel.WindowUserSetting?.DefaultWidth ?? 800.0;
            dynamicSettings.Height = dialogViewmodel.WindowUserSetting?.DefaultHeight ?? 400.0;
            dynamicSettings.Icon = dialogViewmodel.Icon.ToImageSource(NorrorelImageSize.Image32);

            _waitcursor?.ResetToNormalCursor();
            // The owner is dimmed and disabled before showing and restored in finally, so it comes
            // back even when the dialog throws.
            DisableOwnerWindow(ownerWindow);

            try
            {
                using (StartRequest(dialogViewmodel.GetType().NameWithGeneric(), nameof(ShowDialog)))
                    await winman.ShowDialogAsync(dialogViewmodel, null, dynamicSettings);
            }
            finally
            {
                EnableOwnerWindow(ownerWindow);
            }

            // The result is read from the view model after the window closes; null, such as a
            // window closed without choosing, counts as false.
            bool? result = dialogViewmodel.DialogResult;
            return result ?? false;
        });

        return invokeResult;
    }

    public Task<bool> ShowWindow(INorrorelViewModel viewModel, bool isModal = false, INorrorelViewModel? owner = null, INorrorelDialogWindowSettings? windowSettings = null)
    {
        Task<bool> invokeResult;

        invokeResult = Application.Current.Dispatcher.Invoke(
        async () =>
        {
            NorrorelWindowManager winman = new NorrorelWindowManager();

            dynamic dynStartSettings = new ExpandoObject();

            dynStartSettings.WindowStyle = WindowStyle.ThreeDBorderWindow;
            // The ?? binds before ?:, so missing settings or a null CanResize give a resizable
            // window, and only an explicit false gives NoResize.
            dynStartSettings.ResizeMode = windowSettings?.CanResize ?? true ? ResizeMode.CanResizeWithGrip : ResizeMode.NoResize;
            dynStartSettings.ShowInTaskbar = true;
            dynStartSettings.ShowActivated = true;

            dynStartSettings.Icon = viewModel.Image.ToImageSource(NorrorelImageSize.Image32);

            Window? ownerWindow = null;

            // Only modal windows get an owner and centring; non-modal windows open without an
            // owner.
            if (isModal)
            {
                if (owner?.View is DependencyObject component)
                {
                    ownerWindow = Window.GetWindow(component);

                    dynStartSettings.Owner = ownerWindow;
                    dynStartSettings.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
            }

            bool? result = null;

            // Only the modal branch captures a result; the non-modal branch leaves it null, so a
            // non-modal ShowWindow always returns false.
            if (isModal)
            {
                DisableOwnerWindow(ownerWindow);

                try
                {
                    result = await winman.ShowDialogAsync(viewModel, null, dynStartSettings);
                }
                finally
                {
                    EnableOwnerWindow(ownerWindow);
                }
            }
            else
            {
                _waitcursor?.ResetToNormalCursor();
                await winman.ShowWindowAsync(viewModel, null, dynStartSettings);
            }

            return result ?? false;
        });

        return invokeResult;
    }

    public async Task<bool> ShowWizard(IWizardContext wizard, INorrorelViewModel owner, bool showModal = true)
    {
        // The wizard context is wrapped by the factory, and the wrapper is shown either as a
        // dialog or as a plain window.
        var wizardVm = _viewModelFactory.CreateWizardWrapperViewModel(wizard);

        if (showModal)
        {
            await ShowDialog(wizardVm, owner);
            // In modal mode the task from ShowDialog is awaited but its value is ignored; the
            // wrapper's own DialogResult is returned.
            return wizardVm.DialogResult;
        }
        else
        {
            await ShowWindow(wizardVm, false, owner, null);

            // The title binding is attached only if the wrapper's View is a Window once the
            // ShowWindow task has completed; the non-modal call always returns true.
            if (wizardVm.View is Window window)
            {
                // When the wizard changes the dialog.title, also change the window title
                window.BindTo(Window.TitleProperty, () => wizardVm.DisplayToken.TokenTranslatedValue);
            }
            return true;
        }
    }

    public async Task<bool> ShowWizardExtended(IWizardExContext wizard, INorrorelViewModel owner, bool showModal = true)
    {
        // Get the wizard dialog
        var wizardVm = _viewModelFactory.CreateWizardExWrapperViewModel(wizard);

        if (showModal)
        {
            await ShowDialog(wizardVm, owner);
            // As in ShowWizard, the wrapper's DialogResult is returned rather than the value from
            // ShowDialog.
            return wizardVm.DialogResult;
        }
        else
        {
            // Show the wizard
            await ShowWindow(wizardVm, false, owner, null);

            if (wizardVm.View is Window window)
            {
                // When the wizard changes the dialog.title, also change the window title
                window.BindTo(Window.TitleProperty, () => wizardVm.DisplayToken.TokenTranslatedValue);
            }

            // Done
            return true;
        }
    }

    public Task ShowNotification(string header, string text, NorrorelImage image, Func<Task>? onClick = null)
    {
        // The toast is created and awaited on the UI thread. Any exception while creating, showing
        // or running onClick is swallowed, so the returned task completes without faulting.
        Task result = Application.Current.Dispatcher.Invoke(
        async () =>
        {
            try
            {
                var notificationResult = await _notificationService.CreatePredefinedNotification(header, text, null, image.ToImageSource(NorrorelImageSize.Image32), null).ShowAsync();
                // onClick runs only when the user activated the toast; dismissal, timeout or a
                // null callback do nothing further.
                if (notificationResult == NotificationResult.Activated && onClick != null)
                    await onClick();
            }
            catch { }
        });

        return result;
    }

    /// <summary>
    /// The window is built and shown directly rather than through the dispatcher, so the caller
    /// must already be on the UI thread; ShowDialog blocks until the window is closed.
    /// </summary>
    public void ShowTextDialog(string content, string windowTitle = "")
    {
        var textwindow = new NorrorelWindow();

        textwindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        textwindow.Width = 1024;
        textwindow.Height = 768;
        textwindow.TranslateToken = windowTitle.AsToken();

        var text = new NorrorelTextBox();

        text.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
        text.VerticalContentAlignment = VerticalAlignment.Top;
        text.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;

        text.HorizontalContentAlignment = HorizontalAlignment.Left;
        text.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;

        // With wrapping off and both scrollbars on Auto, long lines scroll sideways instead of
        // reflowing inside the fixed 1024 by 768 window.
        text.TextWrapping = TextWrapping.NoWrap;
        text.Text = content;
        
        textwindow.Content = text;

        textwindow.ShowDialog();
    }

    /// <summary>
    /// A null owner is a no-op. Otherwise the owner is dimmed to 0.9 opacity, blurred with radius 1
    /// and disabled, so input goes only to the dialog; EnableOwnerWindow undoes each step.
    /// </summary>
    private void DisableOwnerWindow(Window? ownerWindow)
    {
        if (ownerWindow != null)
        {
            ownerWindow.Opacity = 0.9;
            ownerWindow.Effect = new BlurEffect() { Radius = 1 };
            ownerWindow.IsEnabled = false;
        }
    }

    /// <summary>
    /// Restores full opacity, removes the blur, re-enables the owner and gives it focus back after
    /// the dialog closes.
    /// </summary>
    private void EnableOwnerWindow(Window? ownerWindow)
    {
        if (ownerWindow != null)
        {
            ownerWindow.Opacity = 1;
            ownerWindow.Effect = null;
            ownerWindow.IsEnabled = true;
            ownerWindow.Focus();
        }
    }

    /// <summary>
    /// The COM activator registered in the constructor needs a fixed GUID and COM visibility. Its
    /// OnActivate does nothing; clicks reach callers only through the result of ShowAsync in
    /// ShowNotification.
    /// </summary>
    [GuidAttribute("5A430E6E-2E66-4A46-BBFA-A5CC432673A0")]
    [ComVisible(true)]
    public class BestmixNotificationActivator : ToastNotificationActivator
    {
        public override void OnActivate(string arguments, Dictionary<string, string> data)
        {
        }
    }

    /// <summary>
    /// Builds the tracking label from the runtime type, so a subclass reports its own name. For
    /// example, ShowDialog with a view model named MyVm gives "DialogProvider.ShowDialog (MyVm)",
    /// and with no extra text just "DialogProvider.ShowDialog". The caller disposes the returned
    /// handle to end the request.
    /// </summary>
    protected IDisposable StartRequest(string? extraDescription = null, [CallerMemberName] string? memberName = null)
    {
        var ownType = GetType();
        string description = extraDescription is null ? $"{ownType.NameWithGeneric()}.{memberName}" : $"{ownType.NameWithGeneric()}.{memberName} ({extraDescription})";

        return NorrorelTracker.StartRequest(description);
    }
}
