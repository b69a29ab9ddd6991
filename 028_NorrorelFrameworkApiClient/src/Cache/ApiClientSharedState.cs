using Norrorel.Framework.DomainObjectInterfaces;
using System.Threading;

namespace Norrorel.Framework.ApiClient.Cache;

/// <summary>
/// Working copy state keyed by working copy id; the dictionaries are plain and unlocked, so callers
/// sharing an instance must serialise access themselves.
/// </summary>
public class ApiClientSharedState
{
    /// <summary>
    /// When you edit a sofware (WorkingCopy), the original entity is fetched first as it is, before any editting. 
    /// This is kept in OriginalWorkingCopies when the editor is opened.
    /// If someone else's PendingChanges arrive on an open entity, the patch is applied to both OriginalWorkingCopies and LatestWorkingCopies.
    /// In this way we have an original, an (updated) latest copy and a working copy.
    /// After saving a WorkingCopy the patch of changes (from the latest Working copy) is sent back.
    /// </summary>
    public IDictionary<int, IDomainObject> OriginalWorkingCopies { get; } = new Dictionary<int, IDomainObject>(); 
    /// <summary>
    /// When you edit a sofware (WorkingCopy), the 'latest' entity (who is kept in synch with the Backend through SignalR) is kept in this Dictionary.
    /// If someone else's PendingChanges arrive on an open entity, the patch is applied to this object. 
    /// In this way we have an original, an (updated) latest copy and a working copy.
    /// After saving a WorkingCopy the patch of changes (from the latest working copy) is sent back.
    /// </summary>
    public IDictionary<int, IDomainObject> LatestWorkingCopies { get; } = new Dictionary<int, IDomainObject>();
    /// <summary>
    /// When you edit a sofware (WorkingCopy), all pending changes are kept in checkpoints within this Dictionary.
    /// If someone else's PendingChanges arrive on an open entity, the patch is applied to this object. 
    /// In this way we have an original, an (updated) latest copy and a working copy.
    /// After saving a WorkingCopy the patch of changes (from the latest working copy) is sent back.
    /// </summary>
    public IDictionary<int, IDomainObject> PendingChangesCheckpoints { get; } = new Dictionary<int, IDomainObject>();
    /// <summary>
    /// Every entity (instance of type/id) is unique per App instance and could be fetched from the Backend from multiple sources.
    /// To ensure it is fetched only once (and simultaneously) a semaphore is used for each unique type/id entity.
    /// Therefore semaphores must be shared by everyone using this state, that is why they are kept in this Dictionary.
    /// </summary>
    public IDictionary<int, SemaphoreSlim> Semaphores { get; } = new Dictionary<int, SemaphoreSlim>();

    /// <summary>
    /// Removes every trace of one working copy; an id missing from a dictionary is skipped, so
    /// repeated calls do nothing.
    /// </summary>
    public void RemoveWorkingCopy(int wcId)
    {
        if (OriginalWorkingCopies.ContainsKey(wcId))
        {
            OriginalWorkingCopies.Remove(wcId);
        }
        if (LatestWorkingCopies.ContainsKey(wcId))
        {
            LatestWorkingCopies.Remove(wcId);
        }
        if (PendingChangesCheckpoints.ContainsKey(wcId))
        {
            PendingChangesCheckpoints.Remove(wcId);
        }
        // The semaphore is only dropped from the dictionary, not disposed; a caller still holding
        // it can keep using it, but later callers will get a different one.
        if (Semaphores.ContainsKey(wcId))
        {
            Semaphores.Remove(wcId);
        }
    }

}
