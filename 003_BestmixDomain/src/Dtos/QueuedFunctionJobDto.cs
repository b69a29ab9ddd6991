/*
 * Plain data carrier for one queued function job: which function to run on which entity, domain
 * type and working copy, with its argument and server context, plus who created it and when, and
 * when it failed or finished. The failure text and a JSON result are held as strings.
 */
using System;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos
{
    public class QueuedFunctionJobDto
    {
        public int Id { get; set; }
        public Guid? JobId { get; set; }
        public int EntityId { get; set; }
        public string FunctionName { get; set; }
        public string DomainTypeName { get; set; }
        public FunctionArgument FunctionArgument { get; set; }
        public NorrorelServerContext ServerContext { get; set; }
        public int WorkingCopyId { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime? FailedOn { get; set; }
        public string Exception { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? FinishedOn { get; set; }
        public string ResultJson { get; set; }
    }
}
