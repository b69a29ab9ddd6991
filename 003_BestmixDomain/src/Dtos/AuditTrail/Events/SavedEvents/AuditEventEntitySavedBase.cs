/*
 * Abstract base for audit events about a saved entity; subclasses supply EntityId and DomainKey,
 * while id, change reason, time and user are settable here.
 */
using System;

namespace Bestmix.Domain.Dtos.AuditTrail.Events.SavedEvents;

public abstract class AuditEventEntitySavedBase : AuditEventStateTrackingBase, IAuditEvent
{
    public int Id { get; set; }
    public string ReasonForChange { get; set; }
    public abstract int EntityId { get; }
    public abstract string DomainKey { get; }
    public DateTime EventTime { get; set; }
    public string UserName { get; set; }
}
