/*
 * Collects notification messages queued from any thread and passes them in batches to a handler
 * delegate on the UI thread, one call per source session. StartHandlingMessages creates the queue
 * and runs a polling loop until Stop is called and the queue has drained; then the queue is
 * disposed and cleared. QueueMessage, QueueMessages and Stop use the queue without a null check,
 * so they need StartHandlingMessages to have run first.
 */
using System.Collections.Concurrent;

using Norrorel.Framework.Helpers;
using Norrorel.Framework.Notifications;
using Norrorel.Framework.Tracking;

namespace Norrorel.Framework.ApiClient.ApiClients;

public class NotificationMessageHandler<T> where T : NotificationBase
{
    private readonly IUiThreadInvoker _uiThreadInvoker;
    private readonly Func<List<T>, Task> _messageHandler;
    /// <summary>
    /// Null whenever no loop is running; IsRunning reports exactly this.
    /// </summary>
    private BlockingCollection<T>? _messageQueue;

    public NotificationMessageHandler(IUiThreadInvoker uiThreadInvoker, Func<List<T>, Task> messageHandler)
    {
        _uiThreadInvoker = uiThreadInvoker;
        _messageHandler = messageHandler;
    }

    public bool IsRunning => _messageQueue != null;

    /// <summary>
    /// The finally block clears the queue whether the loop ends by Stop or by an exception, so
    /// IsRunning turns false in both cases.
    /// </summary>
    public async void StartHandlingMessages()
    {
        try
        {
            _messageQueue = new BlockingCollection<T>();

            await HandleMessages();
        }
        catch (Exception e)
        {
            throw new Exception("Exception when handling notification messages. New messages will not be handled anymore!", e);
        }
        finally
        {
            _messageQueue!.Dispose();
            _messageQueue = null;
        }
    }

    public void Stop() => _messageQueue!.CompleteAdding();

    public void QueueMessage(T message) => _messageQueue!.TryAdd(message);

    public void QueueMessages(IEnumerable<T> messages)
    {
        foreach (var msg in messages)
        {
            _messageQueue!.TryAdd(msg);
        }
    }

    private async Task HandleMessages()
    {
        var messages = new List<T>();

        // IsCompleted becomes true only after Stop and once every queued item has been taken, so
        // messages queued before Stop are still handled.
        while (!_messageQueue!.IsCompleted)
        {
            messages.Clear();

            while (_messageQueue.TryTake(out var message))
            {
                messages.Add(message);
            }

            if (messages.Any())
            {
                Task? handleTask = null;
                // Relies on Invoke running the callback before it returns; otherwise handleTask
                // would still be null when awaited.
                _uiThreadInvoker.Invoke(() => handleTask = HandleMessagesOnUiThread(messages));
                // Awaiting here means the next batch is collected only after this one is fully
                // handled, so batches never overlap.
                await handleTask!;
            }
            else
            {
                // With an empty queue the loop polls every 100 ms instead of blocking.
                await Task.Delay(100);
            }
        }
    }

    // This is to handle concurrent session changes
    private async Task HandleMessagesOnUiThread(List<T> messages)
    {
        // Messages from sessions A, B, A give two calls in first-seen order: A with two messages,
        // then B with one.
        foreach (var group in messages.GroupBy(x => x.SourceSessionToken))
        {
            var sessionToken = group.Key;
            var messagesInSessionScope = group.ToList();
            // Only the first message's CreatedBy is used, and only in the trace text.
            var createdBy = messagesInSessionScope[0].CreatedBy;
            await HandleMessagesOnUiThread(sessionToken, createdBy, messagesInSessionScope);
        }
    }

    private async Task HandleMessagesOnUiThread(string createdBySession, string createdBy, List<T> messages)
    {
        NorrorelTracker.TrackTrace(NorrorelTrackCategory.Notification, $"Handle {messages.Count} {typeof(T).Name} message(s) for session '{createdBySession}' ({createdBy}).");

        var sw = System.Diagnostics.Stopwatch.StartNew();

        try
        {
            await _messageHandler(messages);

        }
        catch (Exception e)
        {
            // Handler exceptions are tracked and swallowed so the loop keeps running.
            NorrorelTracker.TrackException(e);
        }

        var duration = sw.Elapsed;
        // A batch that takes more than 10 seconds is logged as a warning.
        var logLevel = sw.Elapsed > TimeSpan.FromSeconds(10) ? NorrorelTrackSeverity.Warning : NorrorelTrackSeverity.Information;
        NorrorelTracker.TrackTrace(NorrorelTrackCategory.Notification, $"Handled {messages.Count} {typeof(T).Name} message(s) in {duration.TotalSeconds:F2} seconds.", logLevel);
    }
}
