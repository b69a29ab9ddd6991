/*
 * Function argument with one flag: whether to schedule audit jobs.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments
{
    public class EnsurePeriodicJobsAreScheduledArg : CustomFunctionArgument
    {
        public bool ScheduleAuditJobs { get; set; }
    }
}
