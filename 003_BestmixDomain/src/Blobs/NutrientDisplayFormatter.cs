/*
 * Holds per-nutrient display settings: a unit plus decimal counts for weight-based, volume-based
 * and absolute values, each with a separate count for reports. Volume settings are optional
 * overrides kept in nullable fields; while unset they read through to the weight settings, so the
 * weight setters also announce the matching volume properties. OptionUnit picks one of the three
 * units from AnalysisBaseName. Security questions are answered by the referenced nutrient list
 * object. Every setter returns early on an unchanged value before raising change notifications for
 * dependent properties and then for itself.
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

public class NutrientDisplayFormatter : BlobValue, ISecurityItem
{
    private int _nutrientId;
    private int _weightBaseUnitId;
    private int _weightBaseNumberOfDecimals;
    private int _weightBaseNumberOfDecimalsOnReport;
    /// <summary>
    /// Double-underscore fields hold the raw volume overrides, where null means follow the weight
    /// setting; they are written only through the private nullable wrapper properties below.
    /// </summary>
    private int? __volumeBaseUnitId;
    private int? __volumeBaseNumberOfDecimals;
    private int? __volumeBaseNumberOfDecimalsOnReport;
    private int _absoluteUnitId;
    private int _absoluteNumberOfDecimals;
    private int _absoluteNumberOfDecimalsOnReport;
    private string _analysisBaseName;
    private bool _isDefault;

    /// <summary>
    /// Identity comes from NutrientId alone, which is also the key the owning collection indexes
    /// entries by.
    /// </summary>
    [JsonIgnore]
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
            // The key, the nutrient list object and every security member read through NutrientId,
            // so each is re-announced when it changes.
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


    [ProtectedField, JsonProperty("WeightUnitId"), RequiredField,
     DatabaseField, FieldToken("Field_Unit")]
    public int WeightBaseUnitId {
        get => _weightBaseUnitId;
        set
        {
            if (_weightBaseUnitId == value) return;
            _weightBaseUnitId = value;
            NotifyOfPropertyChange(nameof(WeightBaseUnit));
            NotifyOfPropertyChange(nameof(OptionUnit));
            // VolumeBaseUnitId and VolumeBaseUnit are announced because they fall back to this id
            // while no volume override is stored; IsNotEmptyOrDefault is announced because it
            // tests this id.
            NotifyOfPropertyChange(nameof(VolumeBaseUnitId));
            NotifyOfPropertyChange(nameof(VolumeBaseUnit));
            NotifyOfPropertyChange(nameof(IsNotEmptyOrDefault));
            NotifyOfPropertyChange(nameof(WeightBaseUnitId));
        }
    }

    [JsonIgnore]
    public ListUnit WeightBaseUnit => GetListObject<ListUnit>(WeightBaseUnitId);

    [JsonProperty("WeightNrOfDec"),
     DatabaseField, FieldToken("Field_DecimalsOnWeightBase")]
    public int WeightBaseNumberOfDecimals
    {
        get => _weightBaseNumberOfDecimals;
        set
        {
            if (_weightBaseNumberOfDecimals == value) return;
            _weightBaseNumberOfDecimals = value;
            // Announced for the same fallback reason as the unit id: the volume decimals read this
            // value while no override is stored.
            NotifyOfPropertyChange(nameof(VolumeBaseNumberOfDecimals));
            NotifyOfPropertyChange(nameof(WeightBaseNumberOfDecimals));
        }
    }

    [JsonProperty("WeightNrOfDecRep"),
     DatabaseField, FieldToken("Field_DecimalsOnWeightBaseOnReport"), ]
    public int WeightBaseNumberOfDecimalsOnReport
    {
        get => _weightBaseNumberOfDecimalsOnReport;
        set
        {
            if(_weightBaseNumberOfDecimalsOnReport == value) return;
            _weightBaseNumberOfDecimalsOnReport = value;
            NotifyOfPropertyChange(nameof(VolumeBaseNumberOfDecimalsOnReport));
            NotifyOfPropertyChange(nameof(WeightBaseNumberOfDecimalsOnReport));
        }
    }

    /// <summary>
    /// Private wrapper over the raw override that raises notifications only when the stored
    /// nullable value itself changes, including its own name.
    /// </summary>
    private int? _volumeBaseUnitId
    {
        get => __volumeBaseUnitId;
        set
        {
            if (__volumeBaseUnitId == value) return;
            __volumeBaseUnitId = value;
            NotifyOfPropertyChange(nameof(VolumeBaseUnitId));
            NotifyOfPropertyChange(nameof(VolumeBaseUnit));
            NotifyOfPropertyChange(nameof(OptionUnit));
            NotifyOfPropertyChange(nameof(_volumeBaseUnitId));
        }
    }

    [ProtectedField, JsonProperty("VolumeUnitId"), RequiredField,
     DatabaseField, FieldToken("Field_Unit")]
    public int VolumeBaseUnitId
    {
        // Falls back to the weight unit while no override is stored.
        get => _volumeBaseUnitId ?? WeightBaseUnitId;
        set
        {
            // Compares against the effective value, so assigning what the fallback already gives
            // stores nothing. With WeightBaseUnitId 5 and no override, setting 5 leaves the
            // override null and the volume unit keeps following later weight changes; setting 6
            // stores 6, after which weight changes no longer affect it. This int setter offers no
            // way back to null.
            if (VolumeBaseUnitId == value) return;
            _volumeBaseUnitId = value;
            NotifyOfPropertyChange(nameof(VolumeBaseUnit));
            NotifyOfPropertyChange(nameof(OptionUnit));
            NotifyOfPropertyChange(nameof(VolumeBaseUnitId));
        }
    }

    [JsonIgnore]
    public ListUnit VolumeBaseUnit => GetListObject<ListUnit>(VolumeBaseUnitId);

    private int? _volumeBaseNumberOfDecimals
    {
        get => __volumeBaseNumberOfDecimals;
        set
        {
            if (__volumeBaseNumberOfDecimals == value) return;
            __volumeBaseNumberOfDecimals = value;
            NotifyOfPropertyChange(nameof(VolumeBaseNumberOfDecimals));
            NotifyOfPropertyChange(nameof(_volumeBaseNumberOfDecimals));
        }
    }

    [JsonProperty("VolumeNrOfDec"),
     DatabaseField, FieldToken("Field_DecimalsOnVolumeBase")]
    public int VolumeBaseNumberOfDecimals
    {
        // Same fallback and compare-against-effective-value rule as VolumeBaseUnitId, applied to
        // the decimal count.
        get => _volumeBaseNumberOfDecimals ?? WeightBaseNumberOfDecimals;
        set
        {
            if (VolumeBaseNumberOfDecimals == value) return;
            _volumeBaseNumberOfDecimals = value;
            NotifyOfPropertyChange(nameof(VolumeBaseNumberOfDecimals));
        }
    }

    private int? _volumeBaseNumberOfDecimalsOnReport
    {
        get => __volumeBaseNumberOfDecimalsOnReport;
        set
        {
            if(__volumeBaseNumberOfDecimalsOnReport == value) return;
            __volumeBaseNumberOfDecimalsOnReport = value;
            NotifyOfPropertyChange(nameof(VolumeBaseNumberOfDecimalsOnReport));
            NotifyOfPropertyChange(nameof(_volumeBaseNumberOfDecimalsOnReport));
        }
    }

    [JsonProperty("VolumeNrOfDecRep"),
     DatabaseField, FieldToken("Field_DecimalsOnVolumeBaseOnReport")]
    public int VolumeBaseNumberOfDecimalsOnReport
    {
        // Report decimals fall back to the weight report decimals.
        get => _volumeBaseNumberOfDecimalsOnReport ?? WeightBaseNumberOfDecimalsOnReport;
        set
        {
            if(VolumeBaseNumberOfDecimalsOnReport == value) return;
            _volumeBaseNumberOfDecimalsOnReport = value;
            NotifyOfPropertyChange(nameof(VolumeBaseNumberOfDecimalsOnReport));
        }
    }

    [ProtectedField, JsonProperty("AbsUnitId"), RequiredField,
     DatabaseField, FieldToken("Field_Unit")]
    public int AbsoluteUnitId
    {
        get => _absoluteUnitId;
        set
        {
            if (_absoluteUnitId == value) return;
            _absoluteUnitId = value;
            NotifyOfPropertyChange(nameof(AbsoluteUnit));
            NotifyOfPropertyChange(nameof(OptionUnit));
            NotifyOfPropertyChange(nameof(IsNotEmptyOrDefault));
            NotifyOfPropertyChange(nameof(AbsoluteUnitId));
        }
    }

    [JsonIgnore]
    public ListUnit AbsoluteUnit => GetListObject<ListUnit>(AbsoluteUnitId);

    [JsonProperty("AbsNrOfDec"),
     DatabaseField, FieldToken("Field_DecimalsOnAbsolute")]
    public int AbsoluteNumberOfDecimals
    {
        get => _absoluteNumberOfDecimals;
        set
        {
            if(_absoluteNumberOfDecimals == value) return;
            _absoluteNumberOfDecimals = value;
            NotifyOfPropertyChange(nameof(AbsoluteNumberOfDecimals));
        }
    }

    [JsonProperty("AbsNrOfDecRep"),
     DatabaseField, FieldToken("Field_DecimalsOnAbsoluteOnReport")]
    public int AbsoluteNumberOfDecimalsOnReport
    {
        get => _absoluteNumberOfDecimalsOnReport;
        set
        {
            if(_absoluteNumberOfDecimalsOnReport == value) return;
            _absoluteNumberOfDecimalsOnReport = value;
            NotifyOfPropertyChange(nameof(AbsoluteNumberOfDecimalsOnReport));
        }
    }

    public string AnalysisBaseName 
    {
        get => _analysisBaseName;
        set
        {
            // string.Equals is ordinal and accepts null, so switching between null and a name
            // still notifies.
            if (string.Equals(_analysisBaseName, value)) return;
            _analysisBaseName = value;
            // OptionUnit is chosen from this name.
            NotifyOfPropertyChange(nameof(OptionUnit));
            NotifyOfPropertyChange(nameof(AnalysisBaseName));
        }
    }

    [JsonIgnore]
    public ListUnit OptionUnit
    {
        get
        {
            // Matching is by exact name of the two enum entries; any other name, including null,
            // selects the weight unit. For example a name equal to OnVolume's name returns
            // VolumeBaseUnit, which may itself be the weight unit through the fallback.
            if (AnalysisBaseName == BestmixFormulaNutrientValueType.Absolute.Name)
                return AbsoluteUnit;
            if (AnalysisBaseName == BestmixFormulaNutrientValueType.OnVolume.Name)
                return VolumeBaseUnit;
            return WeightBaseUnit;
        }
    }

    [JsonProperty("IDF")]
    public bool IsDefault
    {
        get => _isDefault;
        set
        {
            if (_isDefault == value) return;
            _isDefault = value;
            NotifyOfPropertyChange(nameof(IsNotEmptyOrDefault));
            NotifyOfPropertyChange(nameof(IsDefault));
        }
    }

    /// <summary>
    /// False for a default entry; otherwise true when either the absolute or the weight unit id is
    /// set, e.g. IsDefault false, AbsoluteUnitId 0, WeightBaseUnitId 3 gives true. Volume settings
    /// are not consulted. The collection's WithoutEmpty keeps only entries where this is true.
    /// </summary>
    [JsonIgnore]
    public bool IsNotEmptyOrDefault => !IsDefault && (AbsoluteUnitId != 0 || WeightBaseUnitId != 0);
    
    #region ISecurityItem

    /// <summary>
    /// Security members delegate to the nutrient list object; writing the current value is a no-op,
    /// and any other value throws NotSupportedException.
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
