/*
 * Holds one packaging entry: a material, identified by id plus type name, with a quantity, and
 * derives its save state from three values. A PackagingSetId of 0 means new, ShouldBeDeleted means
 * deleted, and the entry is dirty when Quantity differs from QuantityInDb. MarkAsSaved and
 * MarkAsNew update those values, and the state properties follow from them. Each setter ignores an
 * unchanged value and also raises change notifications for the computed properties that depend on
 * it. HistoricalPackagingValues carry the parts of a packaging group, which the collection
 * expands.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.ListObjects.Packaging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
namespace Bestmix.Domain.Blobs;

public class PackagingValue : ChildDomainObject, ICloneable
{
    private int packagingSetId;

    /// <summary>
    /// The key uses MaterialId then MaterialTypeName, matching DomainKeyField 1 and 2, so the same
    /// id under two type names gives two different keys.
    /// </summary>
    [JsonIgnore]
    public override string DomainKey => OverwritableObject.CreateDomainKey(MaterialId, MaterialTypeName);

    public int PackagingSetId
    {
        get => packagingSetId;
        set
        {
            if (packagingSetId == value)
            {
                return;
            }
            packagingSetId = value;
            // IsNew is computed from this value, so it is announced as changed as well.
            NotifyOfPropertyChange("IsNew");
            NotifyOfPropertyChange("PackagingSetId");
        }
    }

    [JsonIgnore]
    public override bool IsNew => PackagingSetId == 0;

    [JsonProperty("SBD")]
    public bool ShouldBeDeleted
    {
        get => shouldBeDeleted;
        set
        {
            if (shouldBeDeleted == value)
            {
                return;
            }
            shouldBeDeleted = value;
            // IsDeleted only mirrors ShouldBeDeleted, so listeners are told it changed too.
            NotifyOfPropertyChange("IsDeleted");
            NotifyOfPropertyChange("ShouldBeDeleted");
        }
    }

    [JsonIgnore]
    public override bool IsDeleted => ShouldBeDeleted;

    private bool shouldBeDeleted;

    /// <summary>
    /// The quantity differs from its saved copy.
    /// </summary>
    [JsonIgnore]
    public override bool IsDirty => !Nullable.Equals(Quantity, QuantityInDb);

    /// <summary>
    /// Only sets the flag; the entry stays in its collection, and ConsolidatePackagingValues skips
    /// it.
    /// </summary>
    public override void MarkAsDeleted() => ShouldBeDeleted = true;

    /// <summary>
    /// A deleted entry goes back to the new state with no saved quantity, but ShouldBeDeleted stays
    /// true. A kept entry takes the parent id and its saved quantity only when its quantity
    /// changed.
    /// </summary>
    public override void MarkAsSaved(int parentId)
    {
        if (IsDeleted)
        {
            PackagingSetId = 0;
            QuantityInDb = new double?();
        }
        else
        {
            // A clean entry keeps its current PackagingSetId even when parentId differs.
            if (!IsDirty)
            {
                return;
            }
            PackagingSetId = parentId;
            QuantityInDb = Quantity;
        }
    }

    public override void MarkAsNew()
    {
        // Clearing the saved quantity makes any non-null Quantity dirty. For example, Quantity 2
        // against null counts as changed.
        QuantityInDb = new double?();
        PackagingSetId = 0;
    }

    [JsonProperty("DBQ")]
    public double? QuantityInDb
    {
        get => quantityInDb;
        set
        {
            // Nullable.Equals treats two nulls as equal, and a null against a value as different.
            if (Nullable.Equals(quantityInDb, value))
            {
                return;
            }
            quantityInDb = value;
            NotifyOfPropertyChange("IsDirty");
            NotifyOfPropertyChange("QuantityInDb");
        }
    }
    private double? quantityInDb;

    public PackagingValue()
    {
    }

    [DomainKeyField(1)]
    [ProtectedField]
    [JsonProperty("Id")]
    [DatabaseField]
    public int MaterialId
    {
        get => materialId;
        set
        {
            if (materialId == value)
            {
                return;
            }
            materialId = value;
            // DomainKey, Material, MaterialTypedId and PackagingMaterial are all computed from
            // this id.
            NotifyOfPropertyChange("DomainKey");
            NotifyOfPropertyChange("Material");
            NotifyOfPropertyChange("MaterialTypedId");
            NotifyOfPropertyChange("PackagingMaterial");
            NotifyOfPropertyChange("MaterialId");
        }
    }
    private int materialId;

    [JsonIgnore]
    public IListObject? Material => GetListObject(MaterialType, MaterialId);

    [DatabaseField]
    [DomainKeyField(2)]
    [JsonProperty("MTN")]
    public string? MaterialTypeName
    {
        get => materialTypeName;
        set
        {
            // The comparison ignores case under the current culture, so a change in casing alone
            // keeps the old string and raises nothing.
            if (string.Equals(materialTypeName, value, StringComparison.CurrentCultureIgnoreCase))
            {
                return;
            }
            materialTypeName = value;
            NotifyOfPropertyChange("DomainKey");
            NotifyOfPropertyChange("MaterialType");
            NotifyOfPropertyChange("Material");
            NotifyOfPropertyChange("MaterialTypedId");
            NotifyOfPropertyChange("IsPackagingMaterial");
            NotifyOfPropertyChange("PackagingMaterial");
            NotifyOfPropertyChange("IsPackagingGroup");
            NotifyOfPropertyChange("MaterialTypeName");
        }
    }
    private string? materialTypeName;

    [JsonIgnore]
    public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

    [JsonIgnore]
    public NorrorelTypedId? MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, MaterialId);

    [JsonIgnore]
    public bool IsPackagingMaterial => DomainTypeHelper.IsPackagingMaterial(MaterialTypeName);

    [JsonIgnore]
    public bool IsPackagingGroup => DomainTypeHelper.IsPackagingGroup(MaterialTypeName);

    [JsonIgnore]
    public ListPackagingMaterial? PackagingMaterial
    {
        get
        {
            // Group entries and other types get null here, without a lookup.
            if (!IsPackagingMaterial)
            {
                return null;
            }
            return GetListObject<ListPackagingMaterial>(MaterialId);
        }
    }

    [JsonProperty("Q")]
    [DatabaseField]
    [FieldToken("Field_Quantity")]
    public double? Quantity
    {
        get => quantity;
        set
        {
            if (Nullable.Equals(quantity, value))
            {
                return;
            }
            quantity = value;
            NotifyOfPropertyChange("IsDirty");
            NotifyOfPropertyChange("Quantity");
        }
    }
    private double? quantity;

    [JsonProperty("HW")]
    [DatabaseField]
    public double? HistoricalWeight
    {
        get => historicalWeight;
        set
        {
            if (Nullable.Equals(historicalWeight, value))
            {
                return;
            }
            historicalWeight = value;
            NotifyOfPropertyChange("HistoricalWeight");
        }
    }
    private double? historicalWeight;

    [JsonProperty("HP")]
    [DatabaseField]
    public double? HistoricalPrice
    {
        get => historicalPrice;
        set
        {
            if (Nullable.Equals(historicalPrice, value))
            {
                return;
            }
            historicalPrice = value;
            NotifyOfPropertyChange("HistoricalPrice");
        }
    }
    private double? historicalPrice;

    [JsonProperty("HV")]
    [DatabaseField]
    public List<PackagingValue>? HistoricalPackagingValues 
    { 
        get => historicalPackagingValues;
        set
        {
            // List does not override Equals, so this compares references. Changing the same list
            // in place and assigning it again raises nothing.
            if (Equals(historicalPackagingValues, value))
            {
                return;
            }
            historicalPackagingValues = value;
            NotifyOfPropertyChange("HistoricalPackagingValues");
        }
    }
    private List<PackagingValue>? historicalPackagingValues;

    /// <summary>
    /// Copies the key, set id and both quantities, so IsNew and IsDirty match the source. The
    /// deletion flag, historical weight, price and historical values are not copied.
    /// </summary>
    public PackagingValue Clone() => new()
    {
        MaterialId = MaterialId,
        MaterialTypeName = MaterialTypeName,
        PackagingSetId = PackagingSetId,
        Quantity = Quantity,
        QuantityInDb = QuantityInDb,
    };

    object ICloneable.Clone() => Clone();
}
