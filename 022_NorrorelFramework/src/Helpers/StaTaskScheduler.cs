/*
 * Task scheduler that runs queued tasks on a fixed pool of background STA threads, all pulling
 * from one shared blocking queue. Across threads, tasks run in no guaranteed order. Inline
 * execution is allowed only when the caller is already an STA thread. Dispose stops new additions,
 * waits for every thread to drain the queue and exit, and then releases the queue.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Norrorel.Framework.Helpers
{
    public sealed class StaTaskScheduler : TaskScheduler, IDisposable
    {
        private BlockingCollection<Task> _tasks;
        private readonly List<Thread> _threads;

        public StaTaskScheduler(int numberOfThreads)
        {
            if (numberOfThreads < 1)
                throw new ArgumentOutOfRangeException(nameof(numberOfThreads));

            _tasks = new BlockingCollection<Task>();
            _threads = Enumerable
                .Range(0, numberOfThreads)
                .Select(i => new Thread(() =>
                {
                    foreach (var t in _tasks.GetConsumingEnumerable())
                    {
                        TryExecuteTask(t);
                    }
                })
                {
                    IsBackground = true
                })
                .ToList();

            _threads.ForEach(t =>
            {
                // The apartment state must be set before Start; SetApartmentState cannot change it
                // on a thread that has already started.
                t.SetApartmentState(ApartmentState.STA);
                t.Start();
            });
        }

        protected override void QueueTask(Task task)
        {
            _tasks.Add(task);
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            // Returns a point-in-time copy of the queue, which may already be stale when read.
            return _tasks.ToArray();
        }

        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            return Thread.CurrentThread.GetApartmentState() == ApartmentState.STA && TryExecuteTask(task);
        }

        public override int MaximumConcurrencyLevel => _threads.Count;

        public void Dispose()
        {
            if (_tasks != null)
            {
                _tasks.CompleteAdding();
                foreach (var thread in _threads)
                    thread.Join();
                _tasks.Dispose();
                _tasks = null;
            }
        }
    }
}
