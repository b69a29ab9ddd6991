/*
 * Event data for a change to a version collection: an optional new entity id and the ids that were
 * removed.
 */
namespace Bestmix.Frontend.ViewModels.CommonEventArgs.Formulas;
public class VersionCollectionChangedEventArgs : EventArgs
{
    public int? NewEntityId { get; }
    public List<int> RemovedEntityIds { get; }

    public VersionCollectionChangedEventArgs(int? newEntityId, List<int> removedEntityIds)
    {
        NewEntityId = newEntityId;
        RemovedEntityIds = removedEntityIds;
    }
}
