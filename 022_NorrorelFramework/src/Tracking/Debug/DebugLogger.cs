/*
 * Builds fixed-width log lines with the local time, the milliseconds since the previous line, an
 * optional duration, a role letter and the category. It writes them to the console only when
 * console logging is on. _lastLogTime is shared across calls, so each gap is measured from the
 * previous line that was formatted.
 */
using System;
using Norrorel.Framework.Extensions;

namespace Norrorel.Framework.Tracking.Debug
{
    public class DebugLogger
    {
        public const int CategoryWidth = 16;
        private const int DifferenceWidth = 7;
        private const int DurationWidth = 6;

        private readonly bool _debugLoggingEnabled;
        private readonly string? _cloudRoleName;
        private readonly bool _consoleLoggingEnabled;

        private DateTime _lastLogTime = DateTime.UtcNow;

        public DebugLogger(bool debugLoggingEnabled, bool consoleLoggingEnabled, string? cloudRoleName)
        {
            _debugLoggingEnabled = debugLoggingEnabled;
            _consoleLoggingEnabled = consoleLoggingEnabled;
            _cloudRoleName = cloudRoleName;
        }

        /// <summary>
        /// This overload returns early when debug logging is off, even if console logging is on.
        /// The string overload runs when either flag is set.
        /// </summary>
        public void Log(NorrorelTrackCategory category, string message, long? duration = null)
        {
            if (!_debugLoggingEnabled)
                return;

            Log(category.ToString(), message, duration);
        }

        public void Log(string categoryString, string message, long? duration = null)
        {
            if (!_debugLoggingEnabled && !_consoleLoggingEnabled)
                return;

            // The gap is taken before _lastLogTime is reset, and the printed timestamp is the new
            // _lastLogTime shown in local time.
            var difference = DateTime.UtcNow - _lastLogTime;
            _lastLogTime = DateTime.UtcNow;

            // Any role name other than "Frontend", including null, shows as "B".
            var role = _cloudRoleName == "Frontend" ? "F" : "B";
            // "Timing" becomes "TIMING" plus ten spaces, filling the 16-wide column.
            categoryString = categoryString.ToUpper().PadRight(CategoryWidth).Truncate(CategoryWidth);
            var timestamp = $"{_lastLogTime.ToLocalTime():HH:mm:ss.fff}";
            // A 42.6 ms gap gives "+43ms", padded on the left to "  +43ms".
            var differenceString = $"+{difference.TotalMilliseconds:0}ms".PadLeft(DifferenceWidth);
            // A duration of 5 gives "   5ms", six characters wide. No duration gives six spaces,
            // so the columns still line up.
            var durationString = (duration.HasValue ? $"{duration,4}ms" : "").PadLeft(DurationWidth);
            
            string logString = $"| {timestamp} | {differenceString} | {durationString} | {role} | {categoryString} | {message}";

            if (_consoleLoggingEnabled)
            {
                Console.WriteLine(logString);
            }
        }
    }
 }
