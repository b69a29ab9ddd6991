/*
 * Holds a function name, an exception message and stack trace, and a job identifier, all passed
 * together as a function argument.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Notifications
{
    public class SendFaultedQueuedBackendNotificationArg: FunctionArgument
    {
        public string FunctionName { get; set; }
        public string ExceptionMessage { get; set; }
        public string ExceptionStackTrace { get; set; }
        public string JobId { get; set; }
    }
}
