/*
 * Wraps one asynchronous operation with a description and bindable state, and raises
 * PropertyChanged only when the start time, task, running flag or description actually changes.
 * The operation arrives in one of two ways: as a delegate that Run invokes on demand, or as an
 * existing task that the constructor adopts at once. Both paths meet in OnMainTaskStart, which
 * records the task and start time, sets IsRunning and attaches a continuation that clears it. The
 * CS4014 suppression covers that continuation task, which is never awaited.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;

#pragma warning disable CS4014 // Ignore async functions not awaited

namespace Norrorel.Framework.Frontend.Classes {
    /// <summary>
    /// A task which can be run in the background, and may need to notify the user asynchronously about its progress.
    /// </summary>
    public class BackgroundTask : INotifyPropertyChanged {
        private readonly Func<Task> _runMainTask;
        private DateTime? _startedOn;
        private Task _mainTask;
        private bool _isRunning;
        private string _description;

        public BackgroundTask(string description, Func<Task> runMainTask) {
            _runMainTask = runMainTask;
            Description = description;
        }

        /// <summary>
        /// Adopts a task that is already running, so MainTask is set here and a later Run call does
        /// nothing.
        /// </summary>
        public BackgroundTask(string description, Task task) {
            Description = description;
            OnMainTaskStart(task);
        }

        /// <summary>
        /// Starts the delegate at most once. After MainTask is set, further calls return without
        /// invoking it again.
        /// </summary>
        public void Run() {
            if (MainTask == null) {
                var runTask = _runMainTask();
                OnMainTaskStart(runTask);
            }
        }

        private void OnMainTaskStart(Task task) {
            MainTask = task;
            StartedOn = DateTime.Now;
            IsRunning = true;
            // IsCompleted is true for success, fault and cancellation alike, so IsRunning drops to
            // false however the task ends. The change notification is raised on whichever thread
            // runs the continuation.
            task.ContinueWith(t => { if (t.IsCompleted) IsRunning = false; });
        }

        public DateTime? StartedOn {
            get => _startedOn;
            private set {
                if (Nullable.Equals(_startedOn, value)) return;
                _startedOn = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(StartedOn)));
            }
        }

        public Task MainTask {
            get => _mainTask;
            private set {
                if (Equals(_mainTask, value)) return;
                _mainTask = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MainTask)));
            }
        }

        public bool IsRunning {
            get => _isRunning;
            private set {
                if (_isRunning == value) return;
                _isRunning = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsRunning)));
            }
        }

        public string Description {
            get => _description;
            private set {
                if (string.Equals(_description, value, StringComparison.Ordinal)) return;
                _description = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Description)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs) {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
