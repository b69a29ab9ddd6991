/*
 * Debounces an async action on the WPF dispatcher. Each StartActionWithDelay call restarts a
 * one-shot DispatcherTimer, so only the last call in a burst fires. If the timer ticks while an
 * earlier run is still awaited, a flag queues exactly one rerun, which starts after that run ends
 * and uses the last stored delay. WaitForDelayedActionDone polls the busy flag so callers can
 * await the running action, giving up after 60 seconds.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Threading;
using Norrorel.Framework.Exceptions;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    internal class DelayHelper
    {
        private DispatcherTimer? _timer;
        private bool _delayedActionIsBusy;
        private bool _delayedActionNeedsToRunAgain;
        private readonly Func<Task> _delayedAction;
        private double _delay;

        public DelayHelper(Func<Task> delayedAction)
        {
            _delayedAction = delayedAction;
        }

        public void StopTimer()
        {
            if (_timer != null)
            {
                _timer.Stop();
                _timer.Tick -= OnTimerElapsed;
                _timer = null;
            }
        }

        public void StartActionWithDelay(double delay)
        {
            _delay = delay;
            StartActionWithDelay();
        }

        private void StartActionWithDelay()
        {
            StopTimer();
            _timer = new DispatcherTimer()
            {
                Interval = TimeSpan.FromMilliseconds(_delay),
            };
            _timer.Tick += OnTimerElapsed;
            _timer.Start();
        }

        private async void OnTimerElapsed(object? sender, EventArgs e)
        {
            // Stopping first makes the timer fire once, since a DispatcherTimer otherwise ticks
            // every interval.
            StopTimer();
            if (_delayedActionIsBusy)
            {
                // Any number of overlapping ticks collapse into this single pending rerun.
                _delayedActionNeedsToRunAgain = true;
                return;
            }
            _delayedActionIsBusy = true;
            try
            {
                await _delayedAction();
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
            finally
            {
                _delayedActionIsBusy = false;
            }

            if (_delayedActionNeedsToRunAgain)
            {
                _delayedActionNeedsToRunAgain = false;
                StartActionWithDelay();
            }
        }

        public async Task WaitForDelayedActionDone()
        {
            var timeout = TimeSpan.FromSeconds(60);
            var stopwatch = Stopwatch.StartNew();

            // Returns at once when no run is in progress, so a timer that is still counting down
            // is not waited for.
            while (_delayedActionIsBusy && stopwatch.Elapsed < timeout)
            {
                await Task.Delay(50);
            }
        }
    }
}
