/*
 * Holds a reference value for one nutrient, with a stored value, a separately stored visual value
 * and an optional unit system. It resolves the display formatter for that nutrient within the
 * chosen unit system.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using Norrorel.Framework.Attributes;

namespace Bestmix.Domain.Blobs;

public class NutrientReferenceValue : BlobValue
{
    private int _nutrientId;
    private double? _value;
    private double? _visualValue;
    private int? _unitSystemId;

    public override string DomainKey => CreateDomainKey(NutrientId);

    [ProtectedField, DomainKeyField(1), JsonProperty("Id"),
     RequiredField, DatabaseField, FieldToken("Field_Nutrient")]
    public int NutrientId
    {
        get => _nutrientId;
        set
        {
            if (_nutrientId == value) return;
            _nutrientId = value;
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(Nutrient));
            // The resolved formatter depends on the nutrient id as well as the unit system, so it
            // is re-announced here.
            NotifyOfPropertyChange(nameof(NutrientDisplayFormatter));
            NotifyOfPropertyChange(nameof(NutrientId));
        }
    }

    [JsonIgnore]
    public ListNutrient Nutrient => GetListObject<ListNutrient>(NutrientId);

    [JsonProperty("Val"), DatabaseField,
     FieldToken("Value")]
    public double? Value
    {
        get => _value;
        set
        {
            if (_value == value) return;
            _value = value;
            NotifyOfPropertyChange(nameof(Value));
        }
    }

    /// <summary>
    /// Stored and serialized on its own, not computed from Value, so this class does not keep the
    /// two in step; unlike Value it carries no DatabaseField attribute.
    /// </summary>
    [JsonProperty("ViVal")]
    public double? VisualValue
    {
        get => _visualValue;
        set
        {
            if (_visualValue == value) return;
            _visualValue = value;
            NotifyOfPropertyChange(nameof(VisualValue));
        }
    }

    
    [JsonProperty("USI")]
    public int? UnitSystemId
    {
        get => _unitSystemId;
        set
        {
            if (UnitSystemId == value) return;
            _unitSystemId = value;
            NotifyOfPropertyChange(nameof(NutrientDisplayFormatter));
            NotifyOfPropertyChange(nameof(UnitSystemId));
        }
    }

    /// <summary>
    /// Looks up the unit system list object for UnitSystemId and asks it for this nutrient's
    /// formatter; the null-conditional yields null when that lookup returns null.
    /// </summary>
    [JsonIgnore]
    public NutrientDisplayFormatter? NutrientDisplayFormatter => 
        GetListObject<ListUnitSystem>(UnitSystemId)?.GetFormatter(NutrientId);
}
