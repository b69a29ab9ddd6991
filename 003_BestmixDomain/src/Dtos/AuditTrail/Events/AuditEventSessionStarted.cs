/*
 * Audit event marking that a session started, carrying entity id, domain type name, time and user,
 * with event state tracked by its base class.
 */
using System;
using Bestmix.Domain.Dtos.AuditTrail.Events.SavedEvents;

namespace Bestmix.Domain.Dtos.AuditTrail.Events;

public class AuditEventSessionStarted : AuditEventStateTrackingBase, IAuditEvent
{
    public int Id { get; set; }
    public string DomainTypeName { get; set; }
    public int EntityId { get; set; }
    public DateTime EventTime { get; set; }
    public string UserName { get; set; }
}
