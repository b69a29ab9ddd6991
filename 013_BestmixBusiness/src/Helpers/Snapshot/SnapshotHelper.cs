/*
 * Captures and lists snapshots of entities that implement IHasSnapshot. SetSnapShot serializes the
 * entity without its related data or its own snapshot list, compresses the JSON and appends it as
 * SnapshotData to that list. GetSnapshotInformation reads the list back as creation time mapped to
 * the user flag and description.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.FunctionArguments.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Business.Helpers.Snapshot;

public class SnapshotHelper
{
    /// <summary>
    /// Convenience overload with no prepare callback and a new FormulaSetSnapshotArg built from
    /// initialSnapshot.
    /// </summary>
    public void SetSnapShot(IHasSnapshot hasSnapshot, bool initialSnapshot = false)
    {
        var formulaSetSnapshotArg = new FormulaSetSnapshotArg(initialSnapshot, false);
        SetSnapShot(hasSnapshot, null, formulaSetSnapshotArg);
    }
    
    public void SetSnapShot(IHasSnapshot hasSnapshot, Action<DomainObject>? prepareEntityForSave, FormulaSetSnapshotArg formulaSetSnapshotArg)
    {
        // The cast throws if the entity is not a DomainObject.
        var formulaEntity = (DomainObject)hasSnapshot;
        
        // The callback runs before serialization, so its changes are part of the stored JSON.
        prepareEntityForSave?.Invoke(formulaEntity);
        
        // decouple entity from snapshots to prevent infinite recursion
        var snapshots = hasSnapshot.Snapshots;
        hasSnapshot.Snapshots = null!;
            
        var json = hasSnapshot.ToJsonWithoutRelatedData();
            
        // Restoring the original list lets the new snapshot be appended to the entity's own
        // collection.
        hasSnapshot.Snapshots = snapshots;
        
        // CreatedOn is UTC, while the default description uses the local clock as HH:mm:ss.
        var snapshotData = new SnapshotData
        {
            DomainTypeName = formulaEntity.GetMappedDomainType().Name,
            UserSnapShot = formulaSetSnapshotArg.SnapshotByUser,
            Value = json.Zip(),
            CreatedOn = NorrorelDateTime.UtcNow,
            Description = string.IsNullOrEmpty(formulaSetSnapshotArg.Description) ? DateTime.Now.ToString("HH:mm:ss") : formulaSetSnapshotArg.Description
        };
            
        hasSnapshot.Snapshots.Add(snapshotData);
    }

    public Dictionary<DateTime, (bool userSnapShot, string Description)> GetSnapshotInformation(IHasSnapshot hasSnapshot)
    {
        // ToDictionary throws ArgumentException if two snapshots share the same CreatedOn.
        return hasSnapshot.Snapshots.ToDictionary(x => x.CreatedOn, x => (x.UserSnapShot,x.Description));
    }
}
