/*
 * Event data naming, by id, the entity whose version changed.
 */
namespace Bestmix.Frontend.ViewModels.CommonEventArgs.Formulas;
public class VersionChangedEventArgs : EventArgs
{
    public int EntityId { get; }

    public VersionChangedEventArgs(int entityId)
    {
        EntityId = entityId;
    }
}
