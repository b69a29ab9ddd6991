/*
 * Times a block of work from construction to Dispose and sends one Application Insights event
 * named by the description delegate. The event carries the UTC start time, the category, any extra
 * properties, a JSON list of intermediate laps, and a Duration metric in milliseconds.
 * IntermediateResult records the time since the previous lap, or since construction, and restarts
 * the lap clock. The description is evaluated only at Dispose, so it can reflect state reached
 * during the timed work.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Tracking;

namespace Norrorel.Framework.Helpers
{
    public class StopWatchTimer : IDisposable
    {
        private const int MaximumDebugLogSuffixLength = 6;

        private readonly Func<string> _descriptionDelegate;

        private readonly string _categoryString;

        private readonly NorrorelTrackProperties _properties;

        private readonly DateTime _startTime;
        private readonly Stopwatch _totalStopwatch;
        private readonly Stopwatch _intermediateStopwatch;

        public long ElapsedMilliseconds => _totalStopwatch.ElapsedMilliseconds;

        public StopWatchTimer(string description,
            NorrorelTrackCategory overrideCategory = NorrorelTrackCategory.Timing, string extraInfo = null)
            : this(() => { return description; }, overrideCategory,
                new NorrorelTrackProperties { { "ExtraInfo", extraInfo } })
        {
        }

        private  readonly List<IntermediateTiming> _intermediateTimings = new List<IntermediateTiming>();
        public StopWatchTimer(Func<string> descriptionDelegate, NorrorelTrackCategory overrideCategory = NorrorelTrackCategory.Timing, NorrorelTrackProperties extraProperties = null)
        {
            Ensure.NotNull(descriptionDelegate,
                "A timer should always have a description delegate");
            _descriptionDelegate = descriptionDelegate;

            _categoryString = overrideCategory.ToString();
            _properties = extraProperties ?? new NorrorelTrackProperties();


            _startTime = NorrorelDateTime.UtcNow;
            _totalStopwatch = Stopwatch.StartNew();
            _intermediateStopwatch = Stopwatch.StartNew();
        }

        public void IntermediateResult(string message)
        {
            _intermediateTimings.Add(new IntermediateTiming(message, _intermediateStopwatch.ElapsedMilliseconds));
            _intermediateStopwatch.Restart();
        }

        public void Dispose()
        {
            // Stopping first keeps the delegate call and the telemetry building out of the
            // measured duration.
            _totalStopwatch.Stop();

            var description = _descriptionDelegate();

            _properties.Add("IntermediateTimings", _intermediateTimings.ToJson());
            
            var duration = _totalStopwatch.ElapsedMilliseconds;

            var metrics = new NorrorelTrackMetrics { { "Duration", duration } };

            var telemetry = new Microsoft.ApplicationInsights.DataContracts.EventTelemetry(description);
            // The timestamp is the start time, not the end time, so the event is placed at the
            // moment the work began.
            telemetry.Timestamp = _startTime;
            telemetry.Properties["Category"] = _categoryString;
            telemetry.AddProperties(_properties);
            telemetry.AddMetrics(metrics);

            NorrorelTracker.TelemetryClient.TrackEvent(telemetry);
        }

        [Conditional("DEBUG")]
        private void DebugLogStart()
        {
            var catString = _categoryString.Truncate(10);
            // Pads so that category plus marker fill 16 characters, with the category cut to 10 so
            // the pad width stays positive. For example, Timing (6 chars) pads " START" to 10,
            // adding four leading spaces.
            var prefix = " START".PadLeft(16 - catString.Length);
            NorrorelTracker.Debug.Log($"{catString}{prefix}", _descriptionDelegate());
        }

        [Conditional("DEBUG")]
        private void DebugLogIntermediate(string message)
        {
            var catString = _categoryString.Truncate(10);
            var prefix = " INTER".PadLeft(16 - catString.Length);
            NorrorelTracker.Debug.Log($"{catString}{prefix}", message, _totalStopwatch.ElapsedMilliseconds);
        }

        [Conditional("DEBUG")]
        private void DebugLogEnd(string description, long duration)
        {
            var catString = _categoryString.Truncate(10);
            var prefix = " END".PadLeft(16 - catString.Length);
            NorrorelTracker.Debug.Log($"{catString}{prefix}", description, duration);
        }

        private class IntermediateTiming
        {
            public string Message { get; }
            public long Duration { get; }

            public IntermediateTiming(string message,long duration)
            {
                Message = message;
                Duration = duration;
            }
        }
    }
}
