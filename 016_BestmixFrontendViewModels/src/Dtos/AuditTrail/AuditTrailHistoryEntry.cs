/*
 * Plain holder for one audit history entry: several timestamps, a description, the change type and
 * the id of the changed entity.
 */
using Bestmix.Domain.Dtos.AuditTrail.Records;

namespace Bestmix.Frontend.ViewModels.Dtos.AuditTrail;

public class AuditTrailHistoryEntry
{
    public DateTime AuditModifiedOn { get; set; }

    public DateTime AuditCopiedFromOn { get; set; }

    public string Description { get; set; }

    public DateTime Date { get; set; }

    public AuditRecordChangeType ChangeType { get; set; }

    public int EntityId { get; set; }
}
