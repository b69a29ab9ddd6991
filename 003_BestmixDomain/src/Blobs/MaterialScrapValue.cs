/*
 * Records a scrap value per material as a blob value keyed by material id and type name.
 * ScrapValue resolves in order: the persisted value if set; otherwise null when
 * BlockMaterialFallback is on; otherwise the scrap of the resolved material. VisualScrapValue
 * shows the same figure as a percentage. Material is looked up through CloneFromId when one is
 * set, so a cloned entry keeps its own key while reading fallback data from its source material.
 * Setters skip unchanged values and notify every member derived from the field.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs;

public class MaterialScrapValue : BlobValue, IHasIsRecipeBase, IHasSetMaterial, IHasMaterialTypedId, IHasMaterialTypeName, IHasId, IHasCloneFromId
{
    public MaterialScrapValue()
    {
        
    }
    
    /// <summary>
    /// Seeds an explicit override; a null scrapValue leaves the entry following the material's
    /// scrap.
    /// </summary>
    public MaterialScrapValue(NorrorelTypedId materialTypedId, double? scrapValue) : this(materialTypedId.Id, materialTypedId.DomainTypeName)
    {
        PersistedScrapValue = scrapValue;
    }

    /// <summary>
    /// The collection's Find calls this with only a typed id, which leaves CloneFromId null.
    /// </summary>
    public MaterialScrapValue(NorrorelTypedId materialTypedId, int? cloneFromId = null) : this(materialTypedId.Id, materialTypedId.DomainTypeName)
    {
        CloneFromId = cloneFromId;
    }

    public MaterialScrapValue(int id, string materialTypeName)
    {
        SetMaterial(id, materialTypeName);
    }

    /// <summary>
    /// Shared by the constructors and exposed through IHasSetMaterial; each assignment runs its
    /// setter's notifications.
    /// </summary>
    public void SetMaterial(int id, string materialTypeName)
    {
        Id = id;
        MaterialTypeName = materialTypeName;
    }
    
    /// <summary>
    /// Unlike the production properties, the key has no concentrate flag, so there is one entry per
    /// material id and type name.
    /// </summary>
    [JsonIgnore]
    public override string DomainKey => CreateDomainKey(Id, MaterialTypeName);

    int _id;
    [DomainKeyField(1), ProtectedField, DatabaseField]
    [JsonProperty(PropertyName = "Id")]
    public int Id
    {
        get => _id;
        set
        {
            if (_id == value)
            {
                return;
            }
            
            _id = value;
            
            // Id feeds the key, the material lookup and both scrap values, which can fall back to
            // the material.
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(MaterialTypedId));
            NotifyOfPropertyChange(nameof(Material));
            NotifyOfPropertyChange(nameof(ScrapValue));
            NotifyOfPropertyChange(nameof(VisualScrapValue));
            
            NotifyOfPropertyChange(nameof(Id));
        }
    }
    
    string _materialTypeName;
    [RequiredField, DomainKeyField(2), ProtectedField, DatabaseField, FieldToken("Field_MaterialType")]
    [JsonProperty(PropertyName = "MTN")]
    [EnumNameField(nameof(MaterialType))]
    public string MaterialTypeName
    {
        get => _materialTypeName;
        set
        {
            if (string.Equals(_materialTypeName, value, StringComparison.Ordinal))
            {
                return;
            }
            
            _materialTypeName = value;

            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(MaterialType));
            NotifyOfPropertyChange(nameof(Material));
            NotifyOfPropertyChange(nameof(ScrapValue));
            NotifyOfPropertyChange(nameof(VisualScrapValue));
            NotifyOfPropertyChange(nameof(MaterialTypedId));
            NotifyOfPropertyChange(nameof(IsRecipeBase));
            NotifyOfPropertyChange(nameof(IsProduct));
            
            NotifyOfPropertyChange(nameof(MaterialTypeName));
        }
    }
    
    [JsonIgnore]
    public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

    [JsonIgnore]
    public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, Id);

    [JsonIgnore]
    public bool IsRecipeBase => MaterialTypeName.IsRecipeBase();

    [JsonIgnore]
    public bool IsProduct => MaterialTypeName.IsProduct();

    [JsonIgnore]
    public IMaterial Material =>
        GetListObject(MaterialType, CloneFromId ?? Id) is IMaterial material ? material : null;
    
    double? _persistedScrapValue;
    [JsonProperty(PropertyName = "SV"), DatabaseField]
    public double? PersistedScrapValue
    {
        get => _persistedScrapValue;
        set
        {
            if (_persistedScrapValue == value)
            {
                return;
            }
            
            _persistedScrapValue = value;
            
            // A change here can switch ScrapValue between the override and the fallback, and it
            // flips HasOverwrittenValue when moving to or from null.
            NotifyOfPropertyChange(nameof(ScrapValue));
            NotifyOfPropertyChange(nameof(VisualScrapValue));
            NotifyOfPropertyChange(nameof(HasOverwrittenValue));
            NotifyOfPropertyChange(nameof(PersistedScrapValue));
        }
    }
    
    /// <summary>
    /// When true, an unset persisted value yields null instead of the material's scrap.
    /// </summary>
    bool _blockMaterialFallback;
    [JsonProperty(PropertyName = "BMF"), DatabaseField]
    public bool BlockMaterialFallback
    {
        get => _blockMaterialFallback;
        set
        {
            if (_blockMaterialFallback == value)
            {
                return;
            }

            _blockMaterialFallback = value;
            
            NotifyOfPropertyChange(nameof(ScrapValue));
            NotifyOfPropertyChange(nameof(VisualScrapValue));
            NotifyOfPropertyChange(nameof(BlockMaterialFallback));
        }
    }
    
    [JsonIgnore]
    public double? ScrapValue
    {
        get
        {
            // Example: with nothing persisted, fallback allowed and a material scrap of 0.03, the
            // result is 0.03; a persisted 0.05 gives 0.05 whatever the material holds.
            double? scrap = PersistedScrapValue;

            if (scrap is null)
            {
                if (BlockMaterialFallback)
                {
                    return null;
                }
                
                if (Material is IHasScrap hasScrap)
                {
                    scrap = hasScrap.Scrap;
                }
            }

            return scrap;
        }
        set
        {
            // Compares against the effective value. Assigning a figure equal to the material's
            // fallback while nothing is persisted leaves PersistedScrapValue null and
            // HasOverwrittenValue false.
            if (ScrapValue == value)
            {
                return;
            }

            PersistedScrapValue = value;
            
            NotifyOfPropertyChange(nameof(VisualScrapValue));
            NotifyOfPropertyChange(nameof(ScrapValue));
        }
    }
    
    [JsonIgnore]
    public double? VisualScrapValue
    {
        // Example: a ScrapValue of 0.05 shows as 5; a null scrap stays null.
        get => ScrapValue is { } value ? value * 100 : null;
        set
        {
            if (VisualScrapValue == value)
            {
                return;
            }

            // Dividing by 100 turns 5 back into 0.05; a null input stays null and is written as
            // null.
            ScrapValue = value / 100;
            
            NotifyOfPropertyChange(nameof(VisualScrapValue));
        }
    }

    /// <summary>
    /// The collection's WithoutEmpty keeps only entries where this is true, so entries that merely
    /// follow the material are dropped.
    /// </summary>
    [JsonIgnore]
    public bool HasOverwrittenValue => PersistedScrapValue is not null;

    /// <summary>
    /// Serialised to JSON but neither a database field nor part of the key.
    /// </summary>
    int? _cloneFromId;
    [JsonProperty(PropertyName = "CID")]
    public int? CloneFromId
    {
        get => _cloneFromId;
        set
        {
            if (_cloneFromId == value)
            {
                return;
            }

            _cloneFromId = value;
            
            // Changing the source id changes which material is read, and so changes the fallback
            // scrap.
            NotifyOfPropertyChange(nameof(Material));
            NotifyOfPropertyChange(nameof(ScrapValue));
            NotifyOfPropertyChange(nameof(VisualScrapValue));
            
            NotifyOfPropertyChange(nameof(CloneFromId));
        }
    }
}
