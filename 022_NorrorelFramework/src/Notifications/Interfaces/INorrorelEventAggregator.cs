/*
 * Publish/subscribe contract: each subscriber and each publish call supplies a marshal function
 * that receives the handler work as a Func<Task> and returns the task that runs it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Norrorel.Framework.Notifications.Interfaces;
public interface INorrorelEventAggregator
{
    bool HandlerExistsFor(Type messageType);
    Task PublishAsync(object message, Func<Func<Task>, Task> marshal, CancellationToken cancellationToken);
    void Subscribe(object subscriber, Func<Func<Task>, Task> marshal);
    void Unsubscribe(object subscriber);
}
