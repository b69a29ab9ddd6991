/*
 * Holds an audit event's state and flags it dirty when a state already set is replaced by a
 * different one; the first assignment never marks it dirty.
 */
namespace Bestmix.Domain.Dtos.AuditTrail.Events.SavedEvents;

public abstract class AuditEventStateTrackingBase
{
    private AuditEventEntitySavedState? _eventState;

    public AuditEventEntitySavedState EventState
    {
        // Reading this before any value has been set throws InvalidOperationException, because the
        // nullable backing field has no value yet.
        get => _eventState.Value;
        set
        {
            if (_eventState.HasValue)
            {
                if (_eventState != value)
                {
                    EventStateIsDirty = true;
                }
            }

            _eventState = value;
        }
    }

    public bool EventStateIsDirty { get; private set; }
}
