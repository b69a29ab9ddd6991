/*
 * Stores the minimum and maximum bounds for one parameter at one livestock stage, keyed by the
 * pair of parameter id and stage id. The persisted bounds carry DatabaseField attributes. The
 * visual bounds have JSON names only, and the row colours are excluded from JSON. Security and
 * permission members delegate to the parameter list object that ParameterId resolves to. Setters
 * return early on unchanged values and notify every member derived from the changed one.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;

namespace Bestmix.Domain.Blobs.Customer
{
public class LivestockBoundaryParameterValue : Norrorel.Framework.Blobs.BlobValue, Norrorel.Framework.DomainObjectInterfaces.IHasCustomRowColor, Norrorel.Framework.DomainObjectInterfaces.ISecurityItem, Norrorel.Framework.DomainObjectInterfaces.ICanBeBlockedBySecurity
{
    private int parameterId;
    private int livestockStageId;
    private double? minimum;
    private double? maximum;
    private double? visualMinimum;
    private double? visualMaximum;
    private string rowColorName;
    private string alternateRowColorName;

    [Norrorel.Framework.Attributes.DatabaseField]
    [Norrorel.Framework.Attributes.DomainPropertyAttributes.DomainKeyField(1)]
    [Newtonsoft.Json.JsonProperty("PId")]
    public int ParameterId
    {
        get { return parameterId; }
        set
        {
            // A changed parameter id changes the lookup, every security and permission member, and
            // the domain key, so all are notified.
            if (parameterId == value)
                return;

            parameterId = value;
            NotifyOfPropertyChange(() => Parameter);
            NotifyOfPropertyChange(() => BlockedBySecurity);
            NotifyOfPropertyChange(() => Permission);
            NotifyOfPropertyChange(() => HasReadPermission);
            NotifyOfPropertyChange(() => HasUpdatePermission);
            NotifyOfPropertyChange(() => HasDeletePermission);
            NotifyOfPropertyChange(() => DomainKey);
            NotifyOfPropertyChange();
        }
    }

    [Newtonsoft.Json.JsonIgnore]
    public Bestmix.Domain.ListObjects.ListParameter Parameter { get { return GetListObject<Bestmix.Domain.ListObjects.ListParameter>(ParameterId, true); } }

    [Norrorel.Framework.Attributes.DatabaseField]
    [Norrorel.Framework.Attributes.DomainPropertyAttributes.DomainKeyField(2)]
    [Newtonsoft.Json.JsonProperty("LId")]
    public int LivestockStageId
    {
        get { return livestockStageId; }
        set
        {
            if (livestockStageId == value)
                return;

            // Only the stage lookup and the domain key depend on the stage id.
            livestockStageId = value;
            NotifyOfPropertyChange(() => LivestockStage);
            NotifyOfPropertyChange(() => DomainKey);
            NotifyOfPropertyChange();
        }
    }

    [Newtonsoft.Json.JsonIgnore]
    public Bestmix.Domain.ListObjects.ListLivestockStage LivestockStage { get { return GetListObject<Bestmix.Domain.ListObjects.ListLivestockStage>(LivestockStageId, true); } }

    [Norrorel.Framework.Attributes.DatabaseField]
    [Newtonsoft.Json.JsonProperty("Min")]
    public double? Minimum
    {
        get { return minimum; }
        set
        {
            if (System.Nullable.Equals(minimum, value))
                return;

            minimum = value;
            // HasValue depends on both bounds, so either bound's setter notifies it.
            NotifyOfPropertyChange(() => HasValue);
            NotifyOfPropertyChange();
        }
    }

    [Norrorel.Framework.Attributes.DatabaseField]
    [Newtonsoft.Json.JsonProperty("Max")]
    public double? Maximum
    {
        get { return maximum; }
        set
        {
            if (System.Nullable.Equals(maximum, value))
                return;

            maximum = value;
            NotifyOfPropertyChange(() => HasValue);
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// The visual bounds carry no DatabaseField attribute and do not affect HasValue.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("VMin")]
    public double? VisualMinimum
    {
        get { return visualMinimum; }
        set
        {
            if (System.Nullable.Equals(visualMinimum, value))
                return;

            visualMinimum = value;
            NotifyOfPropertyChange();
        }
    }

    [Newtonsoft.Json.JsonProperty("VMax")]
    public double? VisualMaximum
    {
        get { return visualMaximum; }
        set
        {
            if (System.Nullable.Equals(visualMaximum, value))
                return;

            visualMaximum = value;
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// For example, parameter 12 in stage 3 yields CreateDomainKey(12, 3), so there is one key per
    /// parameter and stage pair.
    /// </summary>
    public override string DomainKey { get { return Norrorel.Framework.Core.OverwritableObject.CreateDomainKey(ParameterId, LivestockStageId); } }

    [Newtonsoft.Json.JsonIgnore]
    public bool HasValue { get { return Minimum != null || Maximum != null; } }

    /// <summary>
    /// Unlike the animal row, the colour names here are JsonIgnore, so they are not written to
    /// JSON.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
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

    [Newtonsoft.Json.JsonIgnore]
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

    [Newtonsoft.Json.JsonIgnore]
    public Norrorel.Framework.NorrorelEnums.NorrorelColor RowColor
    {
        get { return Norrorel.Framework.NorrorelEnums.NorrorelColor.GetByName(RowColorName); }
        set
        {
            if (object.Equals(RowColor, value))
                return;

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
        // There is no null fallback here, so these members need ParameterId to resolve to a
        // parameter list object before they are read.
        get { return Parameter.BlockedBySecurity; }
        set
        {
            // Assigning the current value is ignored; any other value throws, so the flag is
            // read-only in practice.
            if (BlockedBySecurity == value)
                return;

            throw new System.NotSupportedException();
        }
    }

    [Newtonsoft.Json.JsonIgnore]
    public Norrorel.Framework.Enums.EntityPermission Permission
    {
        get { return Parameter.Permission; }
        set
        {
            if (Permission == value)
                return;

            throw new System.NotSupportedException();
        }
    }

    [Newtonsoft.Json.JsonIgnore]
    public bool HasReadPermission { get { return Parameter.HasReadPermission; } }

    [Newtonsoft.Json.JsonIgnore]
    public bool HasUpdatePermission { get { return Parameter.HasUpdatePermission; } }

    [Newtonsoft.Json.JsonIgnore]
    public bool HasDeletePermission { get { return Parameter.HasDeletePermission; } }
}
}
