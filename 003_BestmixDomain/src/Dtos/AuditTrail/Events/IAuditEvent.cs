/*
 * Audit event with a settable time, user name and saved state, plus a get-only entity id and a
 * get-only dirty flag for the state.
 */
using Bestmix.Domain.Dtos.AuditTrail.Events.SavedEvents;
using System;

namespace Bestmix.Domain.Dtos.AuditTrail.Events
{
    public interface IAuditEvent
    {
        DateTime EventTime { get; set; }
        string UserName { get; set; }

        int EntityId { get; }

        AuditEventEntitySavedState EventState { get; set; }

        bool EventStateIsDirty { get; }

    }
}
