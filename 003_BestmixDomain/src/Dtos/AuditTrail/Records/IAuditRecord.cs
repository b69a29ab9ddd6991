/*
 * Describes one audit-trail entry: the entity and domain type changed, the user and time, insert
 * flag, optional copy source, change type, optional reason and the changes.
 */
using System;

namespace Bestmix.Domain.Dtos.AuditTrail.Records;

public interface IAuditRecord
{
    int Id { get; set; }
    string DomainTypeName { get; set; }
    int EntityId {  get; set; }
    string UserCode { get; set; }
    DateTime ModifiedOn { get; set; }
    bool IsInserted { get; set; }
    int? CopiedFromId { get; set; }
    DateTime? CopiedFromOn { get; set; }

    /// <summary>
    /// ChangeType has no setter here, so callers can read it through this interface but cannot
    /// assign it.
    /// </summary>
    AuditRecordChangeType ChangeType { get; }
    string? ReasonForChange { get; set; }
    IAuditChanges Changes { get; set; }
}
