/*
 * Holds a loss value for one nutrient as a fraction, with a percentage view for editing, and
 * answers security questions from the referenced nutrient list object. Each setter returns early
 * when nothing changes, then announces the properties derived from it.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using Norrorel.Framework.Attributes;

namespace Bestmix.Domain.Blobs;

public class NutrientLossValue : BlobValue, ISecurityItem
{
    private int _nutrientId;
    private double? _value;

    [JsonIgnore]
    public override string DomainKey => CreateDomainKey(NutrientId);
    
    [DatabaseField, RequiredField, JsonProperty("Id"),
     DomainKeyField(1)]
    public int NutrientId
    {
        get => _nutrientId;
        set
        {
            if (_nutrientId == value) return;
            _nutrientId = value;
            // The key, the nutrient list object and the security members all derive from the id,
            // so each is re-announced.
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(Nutrient));
            NotifyOfPropertyChange(nameof(BlockedBySecurity));
            NotifyOfPropertyChange(nameof(Permission));
            NotifyOfPropertyChange(nameof(HasReadPermission));
            NotifyOfPropertyChange(nameof(HasUpdatePermission));
            NotifyOfPropertyChange(nameof(HasDeletePermission));
            NotifyOfPropertyChange(nameof(NutrientId));
        }
    }

    [JsonIgnore]
    public ListNutrient Nutrient => GetListObject<ListNutrient>(NutrientId);

    
    [DatabaseField, JsonProperty("V")]
    public double? Value
    {
        get => _value;
        set
        {
            if (_value == value) return;
            _value = value;
            // VisualValue is computed from this value, so it is announced too.
            NotifyOfPropertyChange(nameof(VisualValue));
            NotifyOfPropertyChange(nameof(Value));
        }
    }

    [JsonIgnore]
    public double? VisualValue
    {
        // Percentage view of the stored fraction: Value 0.05 reads as 5, and setting 12.5 stores
        // 0.125; null passes through in both directions. It is excluded from JSON since it is
        // always derived.
        get => Value * 100.0;
        set
        {
            if (VisualValue == value) return;
            Value = value / 100.0;
            NotifyOfPropertyChange(nameof(VisualValue));
        }
    }
    
    #region ISecurityItem
    
    /// <summary>
    /// Writing the current value is a no-op; any other value throws NotSupportedException, since
    /// the flag is read from the nutrient.
    /// </summary>
    [JsonIgnore]
    public bool BlockedBySecurity
    {
        get => Nutrient.BlockedBySecurity;
        set
        {
            if (BlockedBySecurity == value) return;
            throw new NotSupportedException();
        }
    }

    [JsonIgnore]
    public EntityPermission Permission
    {
        get => Nutrient.Permission;
        set
        {
            if (Permission == value) return;
            throw new NotSupportedException();
        }
    }

    [JsonIgnore]
    public bool HasReadPermission => Nutrient.HasReadPermission;

    [JsonIgnore]
    public bool HasUpdatePermission => Nutrient.HasUpdatePermission;

    [JsonIgnore]
    public bool HasDeletePermission => Nutrient.HasDeletePermission;

    #endregion ISecurityItem
}
