/*
 * Plain data carrier tying a staging JSON payload and a batch size to a job's Guid.
 */
using System;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos
{
    public class QueuedFunctionStagingDto
    {
        public int Id { get; set; }
        public Guid JobId { get; set; }
        public string StagingJson { get; set; }
        public int BatchSize { get; set; }
    }
}
