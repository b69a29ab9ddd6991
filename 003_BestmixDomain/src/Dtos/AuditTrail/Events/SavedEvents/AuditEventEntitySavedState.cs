/*
 * Implicit values New 0, Snapshot 1, Processed 2, so a default-initialized field reads New.
 */
namespace Bestmix.Domain.Dtos.AuditTrail.Events.SavedEvents
{
    public enum AuditEventEntitySavedState
    {
        New,
        Snapshot,
        Processed
    }
}
