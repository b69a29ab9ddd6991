/*
 * Represents one animal's row in a customer's livestock data, identified by animal code and
 * identifier. It holds the animal's current and optional previous livestock stage, its parameter
 * values plus a separate copy of the original values, when and by whom it was last changed, and
 * display data such as row colours and a connection status. Security and permission members take
 * their values from the list object that the current stage id resolves to. Each setter returns
 * early when the value is unchanged. It then stores the value and raises notifications for itself
 * and for every member derived from it, so bound views of those derived members refresh too.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Domain.Blobs.Customer
{
public class LivestockAnimalParameterValue : Norrorel.Framework.Blobs.BlobValue, Norrorel.Framework.DomainObjectInterfaces.IHasCustomRowColor, Norrorel.Framework.DomainObjectInterfaces.ISecurityItem, Norrorel.Framework.DomainObjectInterfaces.ICanBeBlockedBySecurity
{
    private string animalCode;
    private string animalIdentifier;
    private int currentLivestockStageId;
    private int? previousLivestockStageId;
    private Bestmix.Domain.Blobs.ParameterValueCollection parameterValues;
    private Bestmix.Domain.Blobs.ParameterValueCollection originalParameterValues;
    private System.DateTime? modifiedOn;
    private string modifiedBy;
    private System.Collections.Generic.List<int> parameterIdsWithBoundaryApplied;
    private System.Collections.Generic.List<Bestmix.Domain.Blobs.Customer.LivestockAnimalParameterValue> animalValuesForLiveStock;
    private string livestockConnectionStatusName;
    private string rowColorName;
    private string alternateRowColorName;

    /// <summary>
    /// Newtonsoft uses this constructor and then overwrites properties from the JSON, so the three
    /// collections are never null after loading unless the JSON sets them to null;
    /// OriginalParameterValues is not created here and stays null until it is assigned.
    /// </summary>
    [Newtonsoft.Json.JsonConstructor]
    public LivestockAnimalParameterValue()
        : base()
    {
        ParameterValues = new Bestmix.Domain.Blobs.ParameterValueCollection();
        ParameterIdsWithBoundaryApplied = new System.Collections.Generic.List<int>();
        AnimalValuesForLiveStock = new System.Collections.Generic.List<Bestmix.Domain.Blobs.Customer.LivestockAnimalParameterValue>();
    }

    /// <summary>
    /// Chaining to this() creates the collections before the key fields are set.
    /// </summary>
    public LivestockAnimalParameterValue(string animalCode, string animalIdentifier)
        : this()
    {
        AnimalCode = animalCode;
        AnimalIdentifier = animalIdentifier;
    }

    [Norrorel.Framework.Attributes.DatabaseField]
    [Newtonsoft.Json.JsonProperty("AC")]
    [Norrorel.Framework.Attributes.DomainPropertyAttributes.DomainKeyField(1)]
    public string AnimalCode
    {
        get { return animalCode; }
        set
        {
            // The comparison ignores case, so changing "a1" to "A1" is treated as no change and
            // the stored casing stays "a1".
            if (string.Equals(animalCode, value, System.StringComparison.OrdinalIgnoreCase))
                return;

            animalCode = value;
            // DomainKey is built from AnimalCode and AnimalIdentifier, so it is raised before the
            // property's own notification.
            NotifyOfPropertyChange(() => DomainKey);
            NotifyOfPropertyChange();
        }
    }

    [Norrorel.Framework.Attributes.DatabaseField]
    [Newtonsoft.Json.JsonProperty("AID")]
    [Norrorel.Framework.Attributes.DomainPropertyAttributes.DomainKeyField(2)]
    public string AnimalIdentifier
    {
        get { return animalIdentifier; }
        set
        {
            if (string.Equals(animalIdentifier, value, System.StringComparison.OrdinalIgnoreCase))
                return;

            animalIdentifier = value;
            NotifyOfPropertyChange(() => DomainKey);
            NotifyOfPropertyChange();
        }
    }

    [Norrorel.Framework.Attributes.DatabaseField]
    [Newtonsoft.Json.JsonProperty("CLID")]
    public int CurrentLivestockStageId
    {
        get { return currentLivestockStageId; }
        set
        {
            // Every member computed from the current stage is notified below: the stage lookup,
            // the security and permission members, and DomainKeyForLivestock.
            if (currentLivestockStageId == value)
                return;

            currentLivestockStageId = value;
            NotifyOfPropertyChange(() => CurrentLivestockStage);
            NotifyOfPropertyChange(() => BlockedBySecurity);
            NotifyOfPropertyChange(() => Permission);
            NotifyOfPropertyChange(() => HasReadPermission);
            NotifyOfPropertyChange(() => HasUpdatePermission);
            NotifyOfPropertyChange(() => HasDeletePermission);
            NotifyOfPropertyChange(() => DomainKeyForLivestock);
            NotifyOfPropertyChange();
        }
    }

    [Newtonsoft.Json.JsonIgnore]
    public Bestmix.Domain.ListObjects.ListLivestockStage CurrentLivestockStage { get { return GetListObject<Bestmix.Domain.ListObjects.ListLivestockStage>(CurrentLivestockStageId, true); } }

    [Norrorel.Framework.Attributes.DatabaseField]
    [Newtonsoft.Json.JsonProperty("PLID")]
    public int? PreviousLivestockStageId
    {
        get { return previousLivestockStageId; }
        set
        {
            // Nullable.Equals treats two nulls as equal, so setting null over null raises nothing.
            if (System.Nullable.Equals(previousLivestockStageId, value))
                return;

            previousLivestockStageId = value;
            NotifyOfPropertyChange(() => PreviousLivestockStage);
            NotifyOfPropertyChange();
        }
    }

    [Newtonsoft.Json.JsonIgnore]
    public Bestmix.Domain.ListObjects.ListLivestockStage PreviousLivestockStage { get { return GetListObject<Bestmix.Domain.ListObjects.ListLivestockStage>(PreviousLivestockStageId, true); } }

    [Norrorel.Framework.Attributes.DatabaseField]
    [Newtonsoft.Json.JsonProperty("PV")]
    public Bestmix.Domain.Blobs.ParameterValueCollection ParameterValues
    {
        get { return parameterValues; }
        set
        {
            if (object.Equals(parameterValues, value))
                return;

            parameterValues = value;
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// OriginalParameterValues carries a JSON name but no DatabaseField attribute, unlike
    /// ParameterValues.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("OGPV")]
    public Bestmix.Domain.Blobs.ParameterValueCollection OriginalParameterValues
    {
        get { return originalParameterValues; }
        set
        {
            if (object.Equals(originalParameterValues, value))
                return;

            originalParameterValues = value;
            NotifyOfPropertyChange();
        }
    }

    [Norrorel.Framework.Attributes.DatabaseField]
    [Newtonsoft.Json.JsonProperty("MOD")]
    public System.DateTime? ModifiedOn
    {
        get { return modifiedOn; }
        set
        {
            if (System.Nullable.Equals(modifiedOn, value))
                return;

            modifiedOn = value;
            NotifyOfPropertyChange(() => ModifiedOnLocalTime);
            NotifyOfPropertyChange();
        }
    }

    [Newtonsoft.Json.JsonIgnore]
    public System.DateTime? ModifiedOnLocalTime { get { return ModifiedOn?.ToLocalTime(); } }

    [Norrorel.Framework.Attributes.DatabaseField]
    [Newtonsoft.Json.JsonProperty("MB")]
    [Norrorel.Framework.Attributes.DomainPropertyAttributes.DomainKeyField(1)]
    public string ModifiedBy
    {
        get { return modifiedBy; }
        set
        {
            if (string.Equals(modifiedBy, value, System.StringComparison.OrdinalIgnoreCase))
                return;

            modifiedBy = value;
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Two rows with the same code and identifier produce the same key, whatever their stage or
    /// values.
    /// </summary>
    public override string DomainKey { get { return Norrorel.Framework.Core.OverwritableObject.CreateDomainKey(AnimalCode, AnimalIdentifier); } }

    [Newtonsoft.Json.JsonIgnore]
    public string DomainKeyForLivestock { get { return Norrorel.Framework.Core.OverwritableObject.CreateDomainKey(CurrentLivestockStageId); } }

    /// <summary>
    /// Only assigning a different list instance raises a notification; adding or removing ids in
    /// the existing list raises none.
    /// </summary>
    public System.Collections.Generic.List<int> ParameterIdsWithBoundaryApplied
    {
        get { return parameterIdsWithBoundaryApplied; }
        set
        {
            if (object.Equals(parameterIdsWithBoundaryApplied, value))
                return;

            parameterIdsWithBoundaryApplied = value;
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Same reference-based check as above; changes to the list's contents are not notified.
    /// </summary>
    public System.Collections.Generic.List<Bestmix.Domain.Blobs.Customer.LivestockAnimalParameterValue> AnimalValuesForLiveStock
    {
        get { return animalValuesForLiveStock; }
        set
        {
            if (object.Equals(animalValuesForLiveStock, value))
                return;

            animalValuesForLiveStock = value;
            NotifyOfPropertyChange();
        }
    }

    [Newtonsoft.Json.JsonIgnore]
    public Bestmix.Domain.NorrorelEnums.CustomerAnimalLivestockStageConnectionStatus LivestockConnectionStatus { get { return Bestmix.Domain.NorrorelEnums.CustomerAnimalLivestockStageConnectionStatus.GetByName(LivestockConnectionStatusName); } }

    public string LivestockConnectionStatusName
    {
        get { return livestockConnectionStatusName; }
        set
        {
            if (string.Equals(livestockConnectionStatusName, value, System.StringComparison.OrdinalIgnoreCase))
                return;

            livestockConnectionStatusName = value;
            NotifyOfPropertyChange(() => LivestockConnectionStatus);
            NotifyOfPropertyChange(() => ConnectionStatusImage);
            NotifyOfPropertyChange();
        }
    }

    [Newtonsoft.Json.JsonIgnore]
    public Norrorel.Framework.NorrorelEnums.NorrorelImage ConnectionStatusImage
    {
        get
        {
            // Matching here is exact and case-sensitive, unlike the case-insensitive check in the
            // name setter, so "multiplestages" falls through to None.
            switch(LivestockConnectionStatusName)
            {
                // MultipleStages maps to Warning and NoStages to Cancel; any other name, including
                // null, gives None.
                case "MultipleStages": return NorrorelImage.Warning;
                case "NoStages": return NorrorelImage.Cancel;
            }
            return NorrorelImage.None;
        }
    }

    public string RowColorName
    {
        get { return rowColorName; }
        set
        {
            if (string.Equals(rowColorName, value, System.StringComparison.OrdinalIgnoreCase))
                return;

            rowColorName = value;
            NotifyOfPropertyChange(() => RowColor);
            NotifyOfPropertyChange();
        }
    }

    public string AlternateRowColorName
    {
        get { return alternateRowColorName; }
        set
        {
            if (string.Equals(alternateRowColorName, value, System.StringComparison.OrdinalIgnoreCase))
                return;

            alternateRowColorName = value;
            NotifyOfPropertyChange(() => AlternateRowColor);
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// The colour is held only as its name. The setter writes the name through RowColorName, which
    /// already notifies RowColor, and then raises the notification once more.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public Norrorel.Framework.NorrorelEnums.NorrorelColor RowColor
    {
        get { return Norrorel.Framework.NorrorelEnums.NorrorelColor.GetByName(RowColorName); }
        set
        {
            if (object.Equals(RowColor, value))
                return;

            // A null colour stores a null name.
            RowColorName = value?.Name;
            NotifyOfPropertyChange();
        }
    }

    [Newtonsoft.Json.JsonIgnore]
    public Norrorel.Framework.NorrorelEnums.NorrorelColor AlternateRowColor
    {
        get { return Norrorel.Framework.NorrorelEnums.NorrorelColor.GetByName(AlternateRowColorName); }
        set
        {
            if (object.Equals(AlternateRowColor, value))
                return;

            AlternateRowColorName = value?.Name;
            NotifyOfPropertyChange();
        }
    }

    [Newtonsoft.Json.JsonIgnore]
    public bool BlockedBySecurity
    {
        // Reports not blocked when no current stage resolves.
        get { return CurrentLivestockStage?.BlockedBySecurity ?? false; }
        set
        {
            // The setter exists only for the interface: assigning the current value is ignored and
            // any other value throws NotSupportedException.
            if (BlockedBySecurity == value)
                return;

            throw new System.NotSupportedException();
        }
    }

    [Newtonsoft.Json.JsonIgnore]
    public Norrorel.Framework.Enums.EntityPermission Permission
    {
        // Falls back to the default permission when no current stage resolves.
        get { return CurrentLivestockStage?.Permission ?? default(Norrorel.Framework.Enums.EntityPermission); }
        set
        {
            if (Permission == value)
                return;

            throw new System.NotSupportedException();
        }
    }
    
    [Newtonsoft.Json.JsonIgnore]
    public bool HasReadPermission { get { return CurrentLivestockStage?.HasReadPermission ?? true; } }

    [Newtonsoft.Json.JsonIgnore]
    public bool HasUpdatePermission { get { return CurrentLivestockStage?.HasUpdatePermission ?? true; } }

    [Newtonsoft.Json.JsonIgnore]
    public bool HasDeletePermission { get { return CurrentLivestockStage?.HasDeletePermission ?? true; } }
}
}
