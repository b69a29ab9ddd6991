/*
 * Holds per-material production settings as a blob value keyed by material id, material type name
 * and the concentrate flag. The settings are a rounding factor, threshold and capacity with
 * display counterparts, plus a composition unit and an ingredient description overlay. Each setter
 * returns early on an unchanged value, then raises change notifications for every derived member
 * that reads that field, so bound views refresh computed values such as Material, Status or the
 * permission flags. Derived members resolve the material on each read through GetListObject and
 * store nothing. The security and permission members delegate to that resolved list object.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs;

public class MaterialProductionProperties : BlobValue, IHasIngredientOverlayDescription, ISecurityItem, ICanBeBlockedBySecurity
{
    public MaterialProductionProperties()
    {
        
    }
    
    /// <summary>
    /// Sets the three key fields through their setters, so notifications fire for any that differ
    /// from the defaults.
    /// </summary>
    public MaterialProductionProperties(int id, string materialTypeName, bool isConcentrate)
    {
        Id = id;
        MaterialTypeName = materialTypeName;
        IsConcentrate = isConcentrate;
    }
    
    /// <summary>
    /// Splits a typed id into its numeric id and domain type name; the collection's Find uses this
    /// to rebuild a key for lookup.
    /// </summary>
    public MaterialProductionProperties(NorrorelTypedId materialTypedId, bool isConcentrate) : this(materialTypedId.Id, materialTypedId.DomainTypeName, isConcentrate)
    {
    }
    
    /// <summary>
    /// The key combines Id, MaterialTypeName and IsConcentrate in DomainKeyField order 1 to 3, so
    /// one material can hold two entries, one with IsConcentrate true and one with it false.
    /// </summary>
    [JsonIgnore]
    public override string DomainKey => CreateDomainKey(Id, MaterialTypeName, IsConcentrate);

    /// <summary>
    /// Exposes MaterialType under the interface's name; the MaterialTypeName setter notifies both.
    /// </summary>
    [JsonIgnore]
    public NorrorelDomainType DomainType => MaterialType;

    private int _id;
    [DomainKeyField(1), ProtectedField, DatabaseField]
    [JsonProperty(PropertyName = "Id")]
    public int Id
    {
        get => _id;
        set
        {
            // Returning on an unchanged value avoids a burst of notifications for every dependent
            // member.
            if (_id == value)
            {
                return;
            }
            
            _id = value;
            
            // Each member computed from Id recomputes on read, so each is notified here; Id itself
            // is raised last.
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(MaterialTypedId));
            NotifyOfPropertyChange(nameof(Material));
            NotifyOfPropertyChange(nameof(Customer));
            NotifyOfPropertyChange(nameof(Status));
            NotifyOfPropertyChange(nameof(MaterialDescription));
            NotifyOfPropertyChange(nameof(Version));
            NotifyOfPropertyChange(nameof(ListMaterial));
            NotifyOfPropertyChange(nameof(BlockedBySecurity));
            NotifyOfPropertyChange(nameof(Permission));
            NotifyOfPropertyChange(nameof(HasReadPermission));
            NotifyOfPropertyChange(nameof(HasUpdatePermission));
            NotifyOfPropertyChange(nameof(HasDeletePermission));
            NotifyOfPropertyChange(nameof(IngredientId));
            
            NotifyOfPropertyChange(nameof(Id));
        }
    }

    private string _materialTypeName;
    [RequiredField, DomainKeyField(2), ProtectedField, DatabaseField, FieldToken("Field_MaterialType")]
    [JsonProperty(PropertyName = "MTN")]
    [EnumNameField(nameof(MaterialType))]
    public string MaterialTypeName
    {
        get => _materialTypeName;
        set
        {
            // Ordinal comparison means type names that differ only by case count as a change.
            if (string.Equals(_materialTypeName, value, StringComparison.Ordinal))
            {
                return;
            }
            
            _materialTypeName = value;

            // Besides the Id dependents, the members derived from the type name (MaterialType,
            // DomainType, IsIngredient, IsRecipeBase) change here as well.
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(MaterialType));
            NotifyOfPropertyChange(nameof(DomainType));
            NotifyOfPropertyChange(nameof(Material));
            NotifyOfPropertyChange(nameof(Customer));
            NotifyOfPropertyChange(nameof(Status));
            NotifyOfPropertyChange(nameof(MaterialDescription));
            NotifyOfPropertyChange(nameof(Version));
            NotifyOfPropertyChange(nameof(ListMaterial));
            NotifyOfPropertyChange(nameof(BlockedBySecurity));
            NotifyOfPropertyChange(nameof(Permission));
            NotifyOfPropertyChange(nameof(HasReadPermission));
            NotifyOfPropertyChange(nameof(HasUpdatePermission));
            NotifyOfPropertyChange(nameof(HasDeletePermission));
            NotifyOfPropertyChange(nameof(MaterialTypedId));
            NotifyOfPropertyChange(nameof(IsIngredient));
            NotifyOfPropertyChange(nameof(IsRecipeBase));
            NotifyOfPropertyChange(nameof(IngredientId));
            
            NotifyOfPropertyChange(nameof(MaterialTypeName));
        }
    }

    private bool _isConcentrate;
    [RequiredField, DomainKeyField(3), ProtectedField, DatabaseField, FieldToken("Field_Concentrate")]
    [JsonProperty(PropertyName = "IC")]
    public bool IsConcentrate
    {
        get => _isConcentrate;
        set
        {
            if (_isConcentrate == value)
            {
                return;
            }

            _isConcentrate = value;
            
            // Only the key depends on the concentrate flag, so no material-derived members are
            // notified.
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(IsConcentrate));
        }
    }

    [JsonIgnore]
    public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);
    
    [JsonIgnore]
    public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, Id);

    [JsonIgnore]
    public bool IsIngredient => MaterialTypeName.IsIngredient();
    
    [JsonIgnore]
    public bool IsRecipeBase => MaterialTypeName.IsRecipeBase();

    /// <summary>
    /// Looks the material up by type and id on each access; the as-cast yields null when the found
    /// object is not an IMaterial.
    /// </summary>
    [JsonIgnore]
    public IMaterial Material => GetListObject(MaterialType, Id) as IMaterial;

    /// <summary>
    /// Null when the material does not implement IHasCustomer.
    /// </summary>
    [JsonIgnore]
    public ListCustomer Customer => Material is IHasCustomer { } hasCustomer ? hasCustomer.Customer : null;

    /// <summary>
    /// Null when the material has no status interface or its status is null; otherwise the status
    /// description text.
    /// </summary>
    [JsonIgnore]
    public string Status => Material is IHasStatus { } hasStatus ? hasStatus.Status?.DescriptionOrNoDescription : null;

    /// <summary>
    /// Serialised to JSON only, with no DatabaseField attribute, unlike RoundingFactor, Threshold
    /// and Capacity.
    /// </summary>
    private int? _compositionUnitId;
    [JsonProperty(PropertyName = "CUId")]
    public int? CompositionUnitId
    {
        get => _compositionUnitId;
        set
        {
            if (_compositionUnitId == value)
            {
                return;
            }
            
            _compositionUnitId = value;
            
            NotifyOfPropertyChange(nameof(CompositionUnit));
            NotifyOfPropertyChange(nameof(CompositionUnitId));
        }
    }
    
    /// <summary>
    /// Re-resolved from CompositionUnitId on every read, which is why the id setter notifies this
    /// member.
    /// </summary>
    [JsonIgnore]
    public ListUnit CompositionUnit => GetListObject<ListUnit>(CompositionUnitId, true);

    /// <summary>
    /// Stored as a string; HasValue treats an empty string the same as null.
    /// </summary>
    private string _roundingFactor;
    [JsonProperty(PropertyName = "RF"), DatabaseField]
    public string RoundingFactor
    {
        get => _roundingFactor;
        set
        {
            if (string.Equals(_roundingFactor, value, StringComparison.Ordinal))
            {
                return;
            }
            
            _roundingFactor = value;
            
            // RoundingFactor, Threshold and Capacity feed HasValue, so each of their setters
            // notifies it; the visual counterparts do not.
            NotifyOfPropertyChange(nameof(HasValue));
            NotifyOfPropertyChange(nameof(RoundingFactor));
        }
    }
    
    /// <summary>
    /// Display copy of the rounding factor; it is serialised, is not marked as a database field and
    /// does not affect HasValue.
    /// </summary>
    string _visualRoundingFactor;
    [JsonProperty(PropertyName = "VRF")]
    public string VisualRoundingFactor
    {
        get => _visualRoundingFactor;
        set
        {
            if (string.Equals(_visualRoundingFactor, value, StringComparison.Ordinal))
            {
                return;
            }
            
            _visualRoundingFactor = value;
            
            NotifyOfPropertyChange(nameof(VisualRoundingFactor));
        }
    }

    private double? _threshold;
    [JsonProperty(PropertyName = "T"), DatabaseField]
    public double? Threshold
    {
        get => _threshold;
        set
        {
            // Nullable comparison: null equals null and never equals a number, so both clearing a
            // value and setting a first one count as a change.
            if (_threshold == value)
            {
                return;
            }
            
            _threshold = value;
            
            NotifyOfPropertyChange(nameof(HasValue));
            NotifyOfPropertyChange(nameof(Threshold));
        }
    }
    
    private double? _visualThreshold;
    [JsonProperty(PropertyName = "VT")]
    public double? VisualThreshold
    {
        get => _visualThreshold;
        set
        {
            if (_visualThreshold == value)
            {
                return;
            }
            
            _visualThreshold = value;
            
            NotifyOfPropertyChange(nameof(VisualThreshold));
        }
    }

    private double? _capacity;
    [JsonProperty(PropertyName = "C"), DatabaseField]
    public double? Capacity
    {
        get => _capacity;
        set
        {
            if (_capacity == value)
            {
                return;
            }

            _capacity = value;
            
            NotifyOfPropertyChange(nameof(HasValue));
            NotifyOfPropertyChange(nameof(Capacity));
        }
    }
    
    private double? _visualCapacity;
    [JsonProperty(PropertyName = "VC")]
    public double? VisualCapacity
    {
        get => _visualCapacity;
        set
        {
            if (_visualCapacity == value)
            {
                return;
            }

            _visualCapacity = value;
            
            NotifyOfPropertyChange(nameof(VisualCapacity));
        }
    }

    /// <summary>
    /// Decides whether the entry carries data; the collection's WithoutEmpty drops entries where
    /// this is false. Example: Threshold 0.5 with the other two unset gives true, while only
    /// VisualThreshold 0.5 with the rest unset gives false.
    /// </summary>
    [JsonIgnore]
    public bool HasValue
    {
        get
        {
            if (RoundingFactor.IsNullOrEmpty() &&
                Threshold is null &&
                Capacity is null)
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Returns Id for ingredient entries; any other material type yields int.MinValue as a marker
    /// value.
    /// </summary>
    [JsonIgnore]
    public int IngredientId => MaterialTypeName == BestmixDomainType.Ingredient.Name ? Id : int.MinValue;
    
    string _ingredientOverlayDescription;
    [JsonProperty(PropertyName = "OvlDesc")]
    public string IngredientOverlayDescription
    {
        get => _ingredientOverlayDescription;
        set
        {
            if (string.Equals(_ingredientOverlayDescription, value, StringComparison.Ordinal))
            {
                return;
            }
            
            _ingredientOverlayDescription = value;
            
            // The overlay can replace the shown description, so MaterialDescription is notified
            // too.
            NotifyOfPropertyChange(nameof(MaterialDescription));
            NotifyOfPropertyChange(nameof(IngredientOverlayDescription));
        }
    }

    [JsonIgnore]
    public string MaterialDescription
    {
        get
        {
            // The overlay wins only for ingredients with a non-blank overlay. A non-ingredient
            // with the same overlay falls through to the material's own description.
            if (MaterialTypeName == BestmixDomainType.Ingredient.Name && !string.IsNullOrWhiteSpace(IngredientOverlayDescription))
            {
                return IngredientOverlayDescription;
            }
            
            // Null when the material cannot be resolved or does not implement IHasDescription.
            return (Material as IHasDescription)?.DescriptionText;
        }
    }
    
    /// <summary>
    /// Null unless the material implements IHasVersion.
    /// </summary>
    [JsonIgnore]
    public int? Version => Material is IHasVersion { } hasVersion ? hasVersion.DisplayVersion : null;

    /// <summary>
    /// A hard cast, so an object that is not an IListObject throws here. The security and
    /// permission members below read through it, so they need Material to resolve to a list object.
    /// </summary>
    [JsonIgnore]
    public IListObject ListMaterial => (IListObject)Material;

    [JsonIgnore]
    public bool BlockedBySecurity
    {
        get => ListMaterial.BlockedBySecurity;
        set
        {
            // The value cannot change through this blob: assigning the current value does nothing,
            // and any other value throws NotSupportedException.
            if (BlockedBySecurity == value)
            {
                return;
            }

            throw new NotSupportedException();
        }
    }

    [JsonIgnore]
    public EntityPermission Permission
    {
        get => ListMaterial.Permission;
        set
        {
            // Same rule as BlockedBySecurity: only the current permission may be assigned.
            if (Permission == value)
            {
                return;
            }

            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Read-only passthroughs to the resolved material's flags; the key setters notify them because
    /// a different material gives different flags.
    /// </summary>
    [JsonIgnore]
    public bool HasReadPermission => ListMaterial.HasReadPermission;

    [JsonIgnore]
    public bool HasUpdatePermission => ListMaterial.HasUpdatePermission;

    [JsonIgnore]
    public bool HasDeletePermission => ListMaterial.HasDeletePermission;
}
