/*
 * Sends progress updates for one running job through the notification proxy, throttling frequent
 * updates and attaching the seconds elapsed since its first update. The minimum gap between
 * updates is static and shared by every instance. Each instance keeps its own start time and
 * last-sent time. Once NotifyProgressFinished has run, the other notify methods return true
 * without sending.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Backend.Interfaces;
using Norrorel.Framework.Core;
using Newtonsoft.Json.Linq;
using System;

namespace Norrorel.Framework.Backend.Common
{
    public class ProgressNotifier
    {
        private readonly INotificationApiProxy _notificationApiProxy;
        private readonly INorrorelServerContext _serverContext;
        private DateTime? _previousNotificationTime = null;
        private DateTime? _startTime = null;
        private static int MinimumMillisecondsBetweenProgressNotifications { get; }
        private bool _isFinished = false;

        /// <summary>
        /// Defaults to 100 ms and replaces that only when the app setting parses as an int. For
        /// example, "250" gives 250 ms, while a missing or non-numeric value keeps 100. Being
        /// static, it is read once, when the type is first used.
        /// </summary>
        static ProgressNotifier()
        {
            MinimumMillisecondsBetweenProgressNotifications = 100;
            int valueFromConfig;
            string configured = ConfigurationAppSettings.Get("MinimumMillisecondsBetweenProgressNotifications");
            if (int.TryParse(configured, out valueFromConfig))
                MinimumMillisecondsBetweenProgressNotifications = valueFromConfig;
        }

        public ProgressNotifier(IBackendServices backendServices)
        {
            _notificationApiProxy = backendServices.NotificationApiProxy;
            _serverContext = backendServices.ServerContext;
        }

        /// <summary>
        /// Always throttled. When skipped, it returns true without calling the proxy. Amount and
        /// total are forwarded raw rather than as a percentage.
        /// </summary>
        public bool NotifyProgress(int amount, int total)
        {
            if (_isFinished)
                return true;

            var totalElapsed = CalculateTotalElasped(true);
            if (!totalElapsed.HasValue)
                return true;

            int progressPercentage = (int)(total == 0 ? 0 : ((double)amount / (double)total) * 100);
            return _notificationApiProxy.SendProgressNotification(_serverContext, amount, total, totalElapsed.Value);
        }

        public bool NotifyProgress(string message, int progressPercentage)
        {
            if (_isFinished)
                return true;

            // Throttling is dropped at 100 percent, so a final update is never swallowed. For
            // example, 40 percent arriving 50 ms after the last send is skipped, but 100 percent
            // at that moment goes out.
            var totalElapsed = CalculateTotalElasped((progressPercentage != 100));
            if (!totalElapsed.HasValue)
                return true;

            return _notificationApiProxy.SendProgressNotification(_serverContext, message, progressPercentage, totalElapsed.Value);
        }

        public bool NotifyProgressFinished(string message = "Finished")
        {
            _isFinished = true; // temporary fix for problem where the BEjob that started the job still goes on notifying for a very long time. This is a security for that.
            // Throttling is off here, so the helper returns a value and GetValueOrDefault only
            // unwraps it.
            var totalElapsed = CalculateTotalElasped(false).GetValueOrDefault();
            _notificationApiProxy.SendProgressNotification(_serverContext, message, 100, totalElapsed); // must always be sent!
            return true;
        }

        public bool NotifyQueuedFunctionProgress(NorrorelApiFunction apiFunction, object message, int progressPercentage)
        {
            if (_isFinished)
                return true;

            // Queued-function progress is not throttled, so every call made before finishing
            // reaches the proxy.
            var totalElapsed = CalculateTotalElasped(false).GetValueOrDefault();
            return _notificationApiProxy.SendQueuedFunctionProgress(apiFunction.Name, _serverContext, message, progressPercentage, totalElapsed);
        }

        // returns null if throttling limit is not exceeded yet... useThrottling should  not be set to false if sending final notification..
        private double? CalculateTotalElasped(bool useThrottling)
        {
            DateTime utcNow = NorrorelDateTime.UtcNow;
            if (_previousNotificationTime == null)
                _previousNotificationTime = NorrorelDateTime.UtcNow;
            if (_startTime == null)
                _startTime = NorrorelDateTime.UtcNow;

            // The gap is measured from the last update that was let through, because the previous
            // time advances only when a value is returned. With the 100 ms default, a call 60 ms
            // after a send is skipped and one 120 ms after goes through.
            if (useThrottling && (utcNow - _previousNotificationTime.Value).TotalMilliseconds < MinimumMillisecondsBetweenProgressNotifications)
                return null;

            // Seconds since this instance first computed elapsed time. For example, a call 2.5 s
            // after the first one returns 2.5.
            var totalElapsed = (utcNow - _startTime.Value).TotalSeconds;

            _previousNotificationTime = utcNow;

            return totalElapsed;
        }
    }
}
