/*
 * Routes unhandled exceptions to reactions for the user. HandleException matches each exception by
 * its code or type, then shows a message box, exits the application, writes a log file, or falls
 * back to a generic exception dialog. Separately, it listens to the API proxy for responses whose
 * client and server versions differ and collects their timestamps. It warns the user only after 20
 * minutes have passed since the first collected mismatch. The generic fallback also shows that
 * warning at once when the proxy holds a mismatch, and any shown warning resets the collected
 * timestamps.
 */
using System.Collections.Concurrent;
using Norrorel.Framework;
using Norrorel.Framework.ApiClient.ProxyInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Tracking;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos;
using System.IO;
using NorrorelEnums = Norrorel.Framework.NorrorelEnums;
using NorrorelToken = Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken;

namespace Bestmix.Frontend.ViewModels.Startup;
#nullable enable
public class FrontendExceptionHandler
{
    private readonly INorrorelApiEntityProxy _apiEntityProxy;
    private readonly IDialogProvider _dialogProvider;
    private readonly ApplicationViewModel _applicationViewModel;
    private readonly INorrorelClientContext _clientContext;

    /// <summary>
    /// UTC timestamps of mismatch responses received since the last version warning. The bag is
    /// replaced with a new one, not cleared, whenever the warning is shown, and its earliest entry
    /// starts the 20-minute delay.
    /// </summary>
    private ConcurrentBag<DateTime> _unnotifiedMismatches = new();
    /// <summary>
    /// Set by OnApplicationClosing and read only by the mismatch event handler. No path in this
    /// class resets it to false.
    /// </summary>
    private bool _applicationClosing;

    public FrontendExceptionHandler(INorrorelApiEntityProxy apiEntityProxy, IDialogProvider dialogProvider, ApplicationViewModel applicationViewModel, INorrorelClientContext clientContext)
    {
        _apiEntityProxy = apiEntityProxy;
        _dialogProvider = dialogProvider;
        _applicationViewModel = applicationViewModel;

        // From here on, each mismatch response reported by the proxy adds a timestamp to
        // _unnotifiedMismatches through the handler below.
        _apiEntityProxy.ResponseWithMismatchingVersionReceived += OnResponseWithMismatchingVersionReceived;
        _clientContext = clientContext;
    }

    /// <summary>
    /// Because this is async void, callers cannot await it or observe its failures. Every error
    /// raised while handling, including from awaited dialogs, lands in the catch below. Cases are
    /// tested in order, and NorrorelExceptions whose codes are not listed fall through to the
    /// generic dialog.
    /// </summary>
    public async void HandleException(Exception ex)
    {
        try
        {
            switch (ex)
            {
                case NorrorelException e when e.Code == NorrorelEnums.NorrorelExceptionCode.SessionExpired:
                    await HandleSessionExpired();
                    break;

                case NorrorelException e when e.Code == NorrorelEnums.NorrorelExceptionCode.NoConnection:
                    HandleConnectionLost();
                    break;

                case NorrorelException e when e.Code == NorrorelEnums.NorrorelExceptionCode.SubscriptionManagerUnavailable:
                    HandleSubscriptionManagerUnavailable();
                    break;

                case NorrorelException e when e.Code == NorrorelEnums.NorrorelExceptionCode.LinkWithInvalidStructure:
                    HandleLinkWithInvalidStructure();
                    break;

                case NorrorelException e when e.Code == NorrorelEnums.NorrorelExceptionCode.DatabaseReadOnly:
                    await HandleDatabaseReadOnly();
                    break;

                case NorrorelException e when e.Code == NorrorelEnums.NorrorelExceptionCode.GurobiOptimization:
                    HandleGurobiOptimizationError(e);
                    break;

                case NorrorelException e when e.Code == Bestmix.Domain.NorrorelEnums.BestmixExceptionCode.PublicApiConnectionError:
                    HandlePublicApiException(e);
                    break;

                // Only IOExceptions with exactly this HResult get the short message box, showing
                // their own message wrapped as a token. Others go to the generic dialog.
                case IOException { HResult: -2147024864 } e:
                    HandleIOExceptionException(e);
                    break;

                default:
                    await HandleOtherExceptions(ex);
                    break;
            }
        }
        catch (Exception exception)
        {
            NorrorelTracker.TrackException(exception);
            // When handling fails with a different exception, the application is closed rather
            // than handling that one as well. If the same exception object surfaces again, it is
            // only tracked.
            if (ex != exception)
            {
                // avoid recursive exception handling
                await _applicationViewModel.TryCloseAsync();
            }
        }
    }

    public void OnApplicationClosing()
    {
        _applicationClosing = true;
    }

    private async Task HandleSessionExpired()
    {
        // The application exits only when the dialog returns true, and the trace is recorded
        // either way.
        if (_dialogProvider.ShowMessageBox(_applicationViewModel, BestmixToken.MsgBox_SessionExpired, null, MsgBoxButton.OKOnly, MsgBoxImage.Warning) == true)
        {
            await _applicationViewModel.Exit();
        }

        NorrorelTracker.TrackTrace(NorrorelTrackCategory.Exception, "Session expired");
    }

    private void HandleConnectionLost()
    {
        _dialogProvider.ShowMessageBox(_applicationViewModel, NorrorelToken.UILabel_ConnectionWithServerLost, NorrorelToken.UILabel_ConnectionLost, MsgBoxButton.OKOnly, MsgBoxImage.Information, false, true);

        NorrorelTracker.TrackTrace(NorrorelTrackCategory.Exception, "Connection lost");
    }

    private void HandleSubscriptionManagerUnavailable()
    {
        _dialogProvider.ShowMessageBox(_applicationViewModel, NorrorelEnums.NorrorelExceptionCode.SubscriptionManagerUnavailable.TranslateToken, null, MsgBoxButton.OKOnly, MsgBoxImage.Information, false, true);
    }

    private void HandleLinkWithInvalidStructure()
    {
        _dialogProvider.ShowMessageBox(_applicationViewModel, NorrorelEnums.NorrorelExceptionCode.LinkWithInvalidStructure.TranslateToken, BestmixToken.Field_Link, MsgBoxButton.OKOnly, MsgBoxImage.Warning);
    }

    private async Task HandleDatabaseReadOnly()
    {
        NorrorelTracker.TrackTrace(NorrorelTrackCategory.Exception, "Database read-only exception detected (maintenance mode) - forcing application exit");

        await _applicationViewModel.ForceMaintenanceModeExit();
    }

    private void HandleGurobiOptimizationError(NorrorelException e)
    {
        // A new ApplicationSettings is built from the client context on each call. Its on-premise
        // flag picks which of the two Gurobi messages is shown.
        var settings = new ApplicationSettings(_clientContext);
        var message = settings.IsActiveGurobiOnPremise ? BestmixToken.ErrMsg_OptimizeGurobiOnPremise : BestmixToken.ErrMsg_OptimizeGurobi;
        _dialogProvider.ShowMessageBox(_applicationViewModel, message, BestmixToken.ErrMsg_OptimizeNotPossible, MsgBoxButton.OKOnly, MsgBoxImage.Warning, false, true);

        // Only the inner exception's message is traced. It is null when there is no inner
        // exception.
        NorrorelTracker.TrackTrace(NorrorelTrackCategory.Exception, e.InnerException?.Message);
    }

    private void HandlePublicApiException(NorrorelException e)
    {
        // The exception message is parsed as JSON problem details, not treated as plain text.
        var problemData = e.Message.FromJson<PublicApiProblemDetails>()!;
        // Only statuses 400, 401 and 403 produce a log file and a dialog. Any other status returns
        // without showing or tracking anything.
        if (problemData.Status == 400 || problemData.Status == 401 || problemData.Status == 403)
        {
            var currentDate = NorrorelDateTime.UtcNow.ToLocalTime();
            var finalLogFilePath = LogFileHelper.GetLogFilePath("PublicApiError", currentDate);

            // The raw JSON message is written, replacing any existing content at the returned
            // path.
            File.WriteAllText(finalLogFilePath, e.Message);

            if (_dialogProvider.ShowMessageBox(_applicationViewModel, BestmixToken.ErrMsg_PublicApiException, BestmixToken.ErrMsg_PublicApiExceptionTitle, MsgBoxButton.OKOnly, MsgBoxImage.Warning) == true)
            {
                // The log file is opened only when the dialog returns true.
                NorrorelProcess.Start(finalLogFilePath);
            }
        }
    }

    private void HandleIOExceptionException(IOException e)
    {
        _dialogProvider.ShowMessageBox(_applicationViewModel, NorrorelEnums.TokenExtensions.AsToken(e.Message), NorrorelToken.Errors_AnErrorOccurred, MsgBoxButton.OKOnly, MsgBoxImage.Warning);
    }

    private async Task HandleOtherExceptions(Exception ex)
    {
        // A pending mismatch is announced immediately here, skipping both the 20-minute wait and
        // the closing check. Showing it also resets the timestamp bag.
        if (_apiEntityProxy.MismatchingVersions != null)
        {
            ShowVersionMismatchDialog(_apiEntityProxy.MismatchingVersions.Value);
        }

        NorrorelTracker.TrackException(ex);
        // The full ex.ToString() text, stack trace included, is shown as the error message.
        await _dialogProvider.ShowDialog(new ExceptionDialogViewModel(ex)
        {
            DisplayName = "Oops ...",
            ErrorMessage = ex.ToString()
        });
    }

    private void OnResponseWithMismatchingVersionReceived((string ClientVersion, string ServerVersion) mismatchingVersions)
    {
        // Example: mismatches at 10:00 and 10:15 are both measured against 10:00, so the handler
        // returns after 15 minutes. A mismatch at 10:21 is 21 minutes past 10:00, so the warning
        // is shown. Min always has the entry just added to work on.
        _unnotifiedMismatches.Add(DateTime.UtcNow);

        // Only proceed with version incompatibility notification if at least 20 minutes have passed since the first mismatch was detected.
        if ((DateTime.UtcNow - _unnotifiedMismatches.Min()).TotalMinutes < 20)
        {
            return;
        }

        if (_applicationClosing)
        {
            // Avoid showing dialog after application closing.
            return;
        }

        ShowVersionMismatchDialog(mismatchingVersions);
    }

    private void ShowVersionMismatchDialog((string ClientVersion, string ServerVersion) mismatchingVersions)
    {
        // Replacing the bag restarts the window, so the next event-driven warning needs another 20
        // minutes of mismatches.
        _unnotifiedMismatches = new();

        NorrorelTracker.TrackTrace(NorrorelTrackCategory.WebSocket, $"Version mismatch. Client version = '{mismatchingVersions.ClientVersion}'. Server version = '{mismatchingVersions.ServerVersion}'.", NorrorelTrackSeverity.Error);

        // The client and server versions are passed as token parameters, in that order.
        var message = NorrorelToken.UILabel_VersionIsNoLongerUpToDate.WithParams(mismatchingVersions.ClientVersion, mismatchingVersions.ServerVersion);
        _dialogProvider.ShowMessageBox(_applicationViewModel, message, null, MsgBoxButton.OKOnly, MsgBoxImage.Information, false, true);
    }
}
