/*
 * Shows message dialogs that the user can choose never to see again, and remembers the answer they
 * gave. Users without the do-not-show-again permission get a plain message box. For everyone else,
 * the message and location tokens are mapped to IDs, and those IDs key a JSON dictionary kept in
 * user settings. A stored entry returns its saved result without showing anything. Otherwise a
 * modern or classic dialog is shown on the UI dispatcher, and if the user ticks do-not-show-again,
 * the result is saved under that key.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.WpfControls.Behaviors;
using Norrorel.Framework.Frontend.WpfControls.Controls;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.Dtos;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Interfaces.Dialog;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.WindowsUI;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using static System.Windows.HorizontalAlignment;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Bestmix.Frontend.ViewModels.Wrappers;

namespace Bestmix.Frontend.ViewModels.Helpers;

public static class ShowHideableDialogProviderExtensions
{
    public static bool? ShowHideableDialog(this IDialogProvider dialogProvider, ViewModelBase owner,
        NorrorelTranslateToken location, NorrorelTranslateToken message, NorrorelTranslateToken? title = null,
        MsgBoxButton buttons = MsgBoxButton.Ok, MsgBoxImage image = MsgBoxImage.None)
    {
        // Without this permission nothing is looked up or saved, so the message always appears.
        if (!owner.Permissions.HasFunctionPermission(BestmixFunctionPermission.InformationMessages_DoNotShowAgain))
        {
            return dialogProvider.ShowMessageBox(owner, message, title, buttons, image);
        }

        // Every location and message token must be registered in `HiddenMessage`. An unknown token
        // throws here even if the message could otherwise be shown.
        if (!HiddenMessage.LocationTokenNameById.TryGetValue(location.Name, out var locationId))
        {
            throw new NotSupportedException($"Couldn't find ID for {location.Name}. Did You forget to add it to the {nameof(HiddenMessage.LocationTokenNameById)}?");
        }

        if (!HiddenMessage.MessageTokenNameById.TryGetValue(message.Name, out var messageId))
        {
            throw new NotSupportedException($"Couldn't find ID for {message.Name}. Did You forget to add it to the {nameof(HiddenMessage.MessageTokenNameById)}?");
        }

        var savedHiddenMessage = owner.UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_HiddenMessages.Name);
        // No saved setting means an empty dictionary, so the first hidden message creates the
        // store.
        var hiddenMessages = savedHiddenMessage == null
            ? new Dictionary<string, HiddenMessage>()
            : savedHiddenMessage.FromJson<Dictionary<string, HiddenMessage>>();

        // The key combines message and location, so the same message can be hidden in one place
        // and still shown in another.
        var hiddenMessageKey = OverwritableObject.CreateDomainKey(messageId, locationId);

        if (hiddenMessages.TryGetValue(hiddenMessageKey, out var hiddenMessage))
        {
            // A saved result may be null, meaning the user cancelled when they hid the message.
            // The caller receives that same null.
            return hiddenMessage.SavedResult;
        }

        var norrorelImage = GetImage(image);
        var wrappableViewModel = new ShowHideableDialogViewModel(message, title, norrorelImage);

        var dispatcher = Application.Current?.Dispatcher;
        // The view model's own style choice wins when it is non-null. Otherwise the provider's
        // setting decides. Without a current Application there is no dispatcher, and the result is
        // null.
        var dialogResult = wrappableViewModel.UseModernStyle ?? dialogProvider.UseModernStyle
            ? dispatcher?.Invoke(() => ShowModernDialog(wrappableViewModel, buttons))
            : dispatcher?.Invoke(() => ShowClassicDialog(dialogProvider, wrappableViewModel, buttons, owner));

        if (wrappableViewModel.DoNotShowAgain)
        {
            // A cancelled dialog is stored as null so that later calls also report it as
            // cancelled.
            bool? dialogResultForSaving = wrappableViewModel.Cancelled ? null : wrappableViewModel.DialogResult;
            var hiddenMessageToAdd = new HiddenMessage(messageId, locationId, dialogResultForSaving);
            // `Add` cannot collide here, because the key was just shown to be absent.
            hiddenMessages.Add(hiddenMessageKey, hiddenMessageToAdd);

            var hiddenMessagesToSave = hiddenMessages.ToJson();
            owner.UserSettingsService.Data.SetValueForKey(UserSettingKey.UserSettingsGeneral_HiddenMessages.Name, hiddenMessagesToSave, false);
        }

        return wrappableViewModel.Cancelled ? null : dialogResult;
    }

    /// <summary>
    /// The same close delegate is given to the wrapper and to the inner view model, so either one
    /// can close the window with a result.
    /// </summary>
    private static bool ShowModernDialog(IShowHideableDialogWrappable wrappableViewModel, MsgBoxButton buttons)
    {
        var viewModel = new ModernShowOnceDialogWrapperViewModel(wrappableViewModel, buttons);
        var dlg = new WinUIDialogWindow(wrappableViewModel.DisplayToken.TokenTranslatedValue ?? "");
        var norrorelContentControl = new NorrorelContentControl();
        viewModel.CloseDialog = wrappableViewModel.CloseDialog = result =>
        {
            // Sets `DialogResult` only when it differs, then closes the window.
            if (dlg.DialogResult != result)
            {
                dlg.DialogResult = result;
            }

            dlg.Close();
            return Task.CompletedTask;
        };
        norrorelContentControl.ViewModel = viewModel;

        // When the inner view model can zoom, the content's zoom factor is bound to its zoomer.
        if (wrappableViewModel is ICanZoom canZoom)
        {
            norrorelContentControl.BindTo(Zoom.ZoomFactorProperty, () => canZoom.Zoomer.ZoomFactor);
        }

        dlg.Content = norrorelContentControl;
        dlg.HorizontalContentAlignment = Stretch;
        // Activation completes synchronously before the blocking `ShowDialog` call. A null window
        // result is treated as false.
        AsyncHelpers.RunSync(() => wrappableViewModel.ActivateAsync(CancellationToken.None));
        return dlg.ShowDialog() ?? false;
    }

    private static bool ShowClassicDialog(IDialogProvider dialogProvider, IShowHideableDialogWrappable wrappableViewModel, MsgBoxButton buttons, INorrorelViewModel owner)
    {
        var dlg = new ClassicShowOnceDialogWrapperViewModel(wrappableViewModel, buttons);
        // Both view models share one closer that sets the result and then tries to close the
        // dialog.
        wrappableViewModel.CloseDialog = dlg.CloseDialog = result =>
        {
            dlg.DialogResult = result;
            return dlg.TryCloseAsync();
        };
        var dialogResult = AsyncHelpers.RunSync(() => dialogProvider.ShowDialog(dlg, owner));
        // Once the dialog has returned, the closers are cleared so neither view model keeps a
        // reference to the closed dialog.
        wrappableViewModel.CloseDialog = null;
        dlg.CloseDialog = null;

        return dialogResult;
    }

    /// <summary>
    /// Information and Exclamation get their own images. Every other value shows no image.
    /// </summary>
    private static NorrorelImage GetImage(MsgBoxImage image)
    {
        return (image) switch
        {
            MsgBoxImage.Information => BestmixImage.InfoLightBlue,
            MsgBoxImage.Exclamation => NorrorelImage.WarningColor,
            _ => NorrorelImage.None
        };
    }
}
