/*
 * Runs an asynchronous delegate to completion on the calling thread. It installs a private context
 * whose Post adds callbacks to a blocking queue, then drains that queue until the delegate signals
 * the end. RunSync<T> posts the delegate, pumps the queue, rethrows any captured exception with
 * its original stack and restores the earlier context in every case. The non-generic overload
 * wraps its delegate so it can use the same path.
 */
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;

namespace Norrorel.Framework.Helpers;

/// <summary>
/// Runs an asynchronous delegate to completion from synchronous code. Its continuations run on the calling thread,
/// through a synchronization context of its own, so a UI thread that waits here neither deadlocks nor loses its
/// thread affinity.
/// </summary>
public static class AsyncHelpers
{
    public static void RunSync(Func<Task> task) => RunSync(async () =>
    {
        await task();
        return true;
    });

    public static T RunSync<T>(Func<Task<T>> task)
    {
        var previous = SynchronizationContext.Current;
        var context = new ExclusiveSynchronizationContext();
        SynchronizationContext.SetSynchronizationContext(context);
        try
        {
            T result = default;
            // Posting the delegate, rather than calling it, starts it from the loop below with
            // this context current, so its awaits resume on this thread.
            context.Post(async _ =>
            {
                try
                {
                    result = await task();
                }
                catch (Exception e)
                {
                    context.Error = e;
                }
                finally
                {
                    // Completes the queue so RunMessageLoop returns; without it the calling thread
                    // would block forever.
                    context.EndMessageLoop();
                }
            }, null);
            context.RunMessageLoop();
            if (context.Error != null)
                ExceptionDispatchInfo.Capture(context.Error).Throw();
            return result;
        }
        finally
        {
            SynchronizationContext.SetSynchronizationContext(previous);
        }
    }

    private sealed class ExclusiveSynchronizationContext : SynchronizationContext
    {
        private readonly BlockingCollection<(SendOrPostCallback Callback, object State)> _items = new();

        public Exception Error { get; set; }

        public override void Send(SendOrPostCallback d, object state) => throw new NotSupportedException("Cannot send to the same thread.");

        public override void Post(SendOrPostCallback d, object state) => _items.Add((d, state));

        public void EndMessageLoop() => _items.CompleteAdding();

        public void RunMessageLoop()
        {
            foreach (var (callback, state) in _items.GetConsumingEnumerable())
                callback(state);
        }

        /// <summary>
        /// Returning the same instance keeps every captured continuation in this one queue.
        /// </summary>
        public override SynchronizationContext CreateCopy() => this;
    }
}
