/*
 * Field attribute holding a queued function concurrency setting, which defaults to
 * UnlimitedRunningInstances when no argument is given.
 */
using Norrorel.Framework.Enums;

namespace Norrorel.Framework.Attributes.EnumFieldAttributes;

[AttributeUsage(AttributeTargets.Field)]
public class QueuedFunctionAttribute : Attribute
{
    public QueuedFunctionConcurrency Concurrency { get; }

    public QueuedFunctionAttribute(
        QueuedFunctionConcurrency concurrency = QueuedFunctionConcurrency.UnlimitedRunningInstances)
    {
        Concurrency = concurrency;
    }
}
