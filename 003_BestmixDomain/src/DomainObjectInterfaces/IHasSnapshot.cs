/*
 * Two independently settable lists, nullable times and SnapshotData items; nothing in the contract
 * ties their counts together.
 */
using System;
using System.Collections.Generic;
using Bestmix.Domain.Dtos;

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasSnapshot
    {
        List<DateTime?> SnapshotTimes { get; set; }
        List<SnapshotData> Snapshots { get; set; }
    }
}
