/*
 * Renews the current authentication client's token in the background on a fixed interval and then
 * reconnects the notification websocket. ScheduleAutomatedRefresh starts one polling loop that
 * wakes every second. The loop calls DoRefresh once the interval has passed since the start or
 * since the last refresh. CancelAutomatedRefresh stops the loop through the shared cancellation
 * token source. Only one schedule can be active at a time.
 */
using Norrorel.Framework;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Session;
using Norrorel.Framework.Tracking;
using System.IdentityModel.Tokens.Jwt;
using NorrorelEnums = Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Startup.Authentication;

public class AuthenticationRefreshTimer
{
    private readonly INorrorelClientContext _clientContext;
    private readonly INotificationApiClient _notificationApiClient;
    private Task _refreshTask;
    private CancellationTokenSource _refreshCancellationTokenSource;

    public AuthenticationRefreshTimer(INorrorelClientContext clientContext, INotificationApiClient notificationApiClient)
    {
        _clientContext = clientContext;
        _notificationApiClient = notificationApiClient;
    }

    public void ScheduleAutomatedRefresh(TimeSpan interval)
    {
        // A second call throws until CancelAutomatedRefresh has cleared the task.
        if (_refreshTask is not null)
        {
            throw new InvalidOperationException("Automated refresh was already scheduled");
        }
         _refreshCancellationTokenSource = new CancellationTokenSource();
        _refreshTask = RunRefreshTask(interval, _refreshCancellationTokenSource.Token);
    }

    public void CancelAutomatedRefresh()
    {
        // Must follow ScheduleAutomatedRefresh, because the token source is null until that method
        // creates it.
        _refreshCancellationTokenSource.Cancel();
        // Clearing both fields allows ScheduleAutomatedRefresh to be called again.
        _refreshTask = null;
        _refreshCancellationTokenSource = null;
    }

    private Task RunRefreshTask(TimeSpan interval, CancellationToken token)
    {
        return Task.Run(async () =>
        {
            // Example: with a 30-minute interval, the first refresh runs on the first one-second
            // tick at least 30 minutes after scheduling. Each later deadline is 30 minutes after
            // DoRefresh hands control back, not after the refresh has finished.
            var nextRefreshDateTime = DateTime.Now + interval;

            while (true)
            {
                // Cancellation ends the loop by throwing out of Delay or out of the check below,
                // so the returned task ends cancelled.
                await Task.Delay(TimeSpan.FromSeconds(1), token);
                token.ThrowIfCancellationRequested();

                if (DateTime.Now >= nextRefreshDateTime)
                {
                    // DoRefresh is async void, so the loop does not wait for the refresh to
                    // complete before it continues ticking.
                    DoRefresh();
                    nextRefreshDateTime = DateTime.Now + interval;
                }
            }
        }, token);
    }

    /// <summary>
    /// Every exception is caught and tracked here, because the caller of an async void method
    /// cannot observe its exceptions.
    /// </summary>
    private async void DoRefresh()
    {
        try
        {
            var authenticationClient = _clientContext.AuthenticationClient;
            await authenticationClient.RefreshAuthentication();
            // The refreshed bearer token is decoded only to read its exp claim for the log
            // message. If the claim is missing, expClaim is null, and the exception this causes
            // lands in the catch below.
            var jwt = new JwtSecurityToken(authenticationClient.BearerToken);
            var expClaim = jwt.Claims.FirstOrDefault(x => x.Type == "exp");
            // The exp value is in Unix seconds and is converted to a UTC DateTime.
            var expirationDateTime = DateTimeOffset.FromUnixTimeSeconds(long.Parse(expClaim.Value)).DateTime;

            // Also reset websocket connection.
            await _notificationApiClient.Connect(((NorrorelSessionBase)_clientContext.Session).ApiUrls[NorrorelEnums.NorrorelDomain.Notification.Name], _clientContext);
            NorrorelTracker.Debug.Log(NorrorelTrackCategory.Authentication, $"Authentication token successfully refreshed. New expiration is {expirationDateTime:g}(UTC).");
        }
        catch (Exception ex)
        {
            NorrorelTracker.TrackException(ex);
        }
    }
}
