/*
 * Holds one row of a multiblend snapshot comparison grid for a single material. The material
 * constructor copies display fields and type flags from an IMaterial and keeps the caller's
 * snapshot value list. Each setter returns early when the value is unchanged; otherwise it stores
 * the value and raises change notifications. Those notifications also cover read-only properties
 * derived from it: DomainKey, MaterialTypedId, MaterialType, Image and DataType are recomputed on
 * every read. Image picks an icon from the type flags in a fixed priority, and DataType switches
 * between text and numeric on IsTopRow.
 */
using Newtonsoft.Json;
using Norrorel.Framework.Core;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Bestmix.Domain.DomainObjectInterfaces;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Domain.Dtos.Multiblend.Rows;

public class MultiblendSnapshotComparisonMarketRow : OverwritableObject, IMultiblendSnapshotRow, IHasDisplaySequence
{
    #region Private fields

    private int _id;
    private string _materialTypeName;
    private int _siteId;
    private string _site;
    private int _dimensionId;
    private string _code;
    private string _description;
    private string _extendedDescription;
    private string _materialSite;
    private string _materialCustomer;
    private int? _materialVersion;
    private bool _isIngredient;
    private bool _isEnzyme;
    private bool _isRecipeBase;
    private bool _isRecipe;
    private bool _isProduct;
    private bool _activeVersion;
    private string _priceBaseName;
    private bool _isFixedRecipe;
    private bool _isManualRecipe;
    private string _materialDomainKey;
    private List<RecipeMultiblendSnapshotValue> _snapshotValues;
    private bool _isTopRow;
    private List<string> _customColors;
    private double? _displaySequence;

    #endregion

    #region constructors

    /// <summary>
    /// Used by Json.NET when deserializing. The properties are then filled through their public
    /// setters, so the flags come from the serialized values and SetMaterial is not run again.
    /// </summary>
    [JsonConstructor]
    public MultiblendSnapshotComparisonMarketRow()
    {
    }

    /// <summary>
    /// The material must be non-null because it is dereferenced at once. The materialValues list is
    /// stored by reference, not copied, so later changes to it show up in this row. Site is not set
    /// here and stays null.
    /// </summary>
    public MultiblendSnapshotComparisonMarketRow(IMaterial material,
                                        List<RecipeMultiblendSnapshotValue> materialValues, 
                                        int dimensionId, 
                                        int siteId)
    {
        Id = material.Id;
        MaterialTypeName = material.MaterialTypeName;
        DimensionId = dimensionId;
        SiteId = siteId;
        
        SetMaterial(material);

        SnapshotValues = materialValues;
    }

    /// <summary>
    /// Optional interfaces are probed with 'as' casts, so a material lacking IHasSite,
    /// IHasCustomer, IHasVersion or IHasDomainKey leaves the matching field null.
    /// </summary>
    private void SetMaterial(IMaterial material)
    {
        Code = material.Code;
        Description = material.DescriptionText;
        ExtendedDescription = material.ExtendedDescriptionText;
        MaterialSite = (material as IHasSite)?.Site?.DescriptionOrNoDescription;
        MaterialCustomer = (material as IHasCustomer)?.Customer?.DescriptionOrNoDescription;
        MaterialVersion = (material as IHasVersion)?.Version;
        
        // The four type flags come only from the type name, and they must be set before the casts
        // below, which read them.
        IsIngredient = DomainTypeHelper.IsIngredient(material.MaterialTypeName);
        IsRecipeBase = DomainTypeHelper.IsRecipeBase(material.MaterialTypeName);
        IsRecipe = DomainTypeHelper.IsRecipe(material.MaterialTypeName);
        IsProduct = DomainTypeHelper.IsProduct(material.MaterialTypeName);
        
        // The && and ?: guards mean each direct cast runs only when its flag is true. In that case
        // the material must really be that list type, or the cast throws InvalidCastException.
        ActiveVersion = IsProduct && ((ListProduct)material).ActiveVersion;
        PriceBaseName = IsIngredient ? ((ListIngredient)material).PriceBaseName : null;
        // A recipe whose composition state is neither Fixed nor Manual leaves both flags false,
        // and Image then falls back to the type image.
        IsFixedRecipe = IsRecipe && ((ListRecipe)material).CompositionStateIncName == BestmixFormulaCompositionState.Fixed.Name;
        IsManualRecipe = IsRecipe && ((ListRecipe)material).CompositionStateIncName == BestmixFormulaCompositionState.Manual.Name;

        MaterialDomainKey = (material as IHasDomainKey)?.DomainKey;

        // IsEnzyme is only assigned for ingredients. For any other type it keeps its current
        // value, which is false on a newly built row.
        if (IsIngredient)
        {
            var enzymeType = EnzymeType.EnzymeTypeFromBestmixEnzymeType(((ListIngredient)material).EnzymeType);
            IsEnzyme = EnzymeType.IsEnzyme(enzymeType);
        }
    }

    #endregion

    #region Key properties
    
    /// <summary>
    /// Not stored: it is rebuilt on each read from the four DomainKeyField properties in their
    /// numbered order. That is why each of those setters notifies DomainKey.
    /// </summary>
    public string DomainKey => CreateDomainKey(Id, MaterialTypeName, SiteId, DimensionId);

    [ProtectedField][DomainKeyField(1)]
    public int Id
    {
        get => _id;

        set
        {
            // The equality guard suppresses the notifications when the same Id is assigned again.
            if (_id.Equals(value)) return;
            _id = value;
            // DomainKey and MaterialTypedId both read Id, so bindings to them must be told to
            // refresh as well.
            NotifyOfPropertyChange(() => DomainKey);
            NotifyOfPropertyChange(() => MaterialTypedId);
            NotifyOfPropertyChange(() => Id);
        }
    }

    [ProtectedField]
    [RequiredField]
    [DomainKeyField(2)]
    public string MaterialTypeName
    {
        get => _materialTypeName;

        set
        {
            // The static Equals treats two nulls as equal, so clearing an already-null name raises
            // nothing.
            if (Equals(_materialTypeName, value)) return;
            _materialTypeName = value;
            NotifyOfPropertyChange(() => DomainKey);
            NotifyOfPropertyChange(() => MaterialType);
            NotifyOfPropertyChange(() => Image);
            NotifyOfPropertyChange(() => MaterialTypedId);
            NotifyOfPropertyChange(() => MaterialTypeName);
        }
    }

    /// <summary>
    /// Looked up by name on each read. Image, MaterialTypedId and DomainKey also depend on the
    /// name, which is why the setter notifies them all.
    /// </summary>
    [JsonIgnore]
    public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

    [JsonIgnore]
    public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, Id);

    [ProtectedField]
    [RequiredField]
    [DomainKeyField(3)]
    public int SiteId
    {
        get => _siteId;

        set
        {
            if (_siteId.Equals(value)) return;
            _siteId = value;
            NotifyOfPropertyChange(() => DomainKey);
            NotifyOfPropertyChange(() => SiteId);
        }
    }

    /// <summary>
    /// Not part of the key and assigned by neither constructor, so it stays null unless set from
    /// outside.
    /// </summary>
    public string Site
    {
        get => _site;
        set
        {
            if (Equals(_site, value)) return;
            _site = value;
            NotifyOfPropertyChange(() => Site);
        }
    }

    [ProtectedField]
    [DomainKeyField(4)]
    public int DimensionId
    {
        get => _dimensionId;

        set
        {
            if (_dimensionId.Equals(value)) return;
            _dimensionId = value;
            NotifyOfPropertyChange(() => DomainKey);
            NotifyOfPropertyChange(() => DimensionId);
        }
    }

    #endregion

    #region Material

    public string Code
    {
        get => _code;
        set
        {
            if (Equals(_code, value)) return;
            _code = value;
            NotifyOfPropertyChange(() => Code);
        }
    }

    public string Description
    {
        get => _description;
        set
        {
            if (Equals(_description, value)) return;
            _description = value;
            NotifyOfPropertyChange(() => Description);
        }
    }

    public string ExtendedDescription
    {
        get => _extendedDescription;
        set
        {
            if (Equals(_extendedDescription, value)) return;
            _extendedDescription = value;
            NotifyOfPropertyChange(() => ExtendedDescription);
        }
    }

    public string MaterialSite
    {
        get => _materialSite;
        set
        {
            if (Equals(_materialSite, value)) return;
            _materialSite = value;
            NotifyOfPropertyChange(() => MaterialSite);
        }
    }

    public string MaterialCustomer
    {
        get => _materialCustomer;
        set
        {
            if (Equals(_materialCustomer, value)) return;
            _materialCustomer = value;
            NotifyOfPropertyChange(() => MaterialCustomer);
        }
    }

    public int? MaterialVersion
    {
        get => _materialVersion;
        set
        {
            if (Equals(_materialVersion, value)) return;
            _materialVersion = value;
            NotifyOfPropertyChange(() => MaterialVersion);
        }
    }

    public bool IsIngredient
    {
        get => _isIngredient;
        set
        {
            if (_isIngredient.Equals(value)) return;
            _isIngredient = value;
            NotifyOfPropertyChange(() => IsIngredient);
        }
    }

    /// <summary>
    /// Notifies Image because Image checks IsEnzyme before anything else.
    /// </summary>
    public bool IsEnzyme
    {
        get => _isEnzyme;
        set
        {
            if (_isEnzyme.Equals(value)) return;
            _isEnzyme = value;
            NotifyOfPropertyChange(() => Image);
            NotifyOfPropertyChange(() => IsEnzyme);
        }
    }

    public bool IsRecipeBase
    {
        get => _isRecipeBase;
        set
        {
            if (_isRecipeBase.Equals(value)) return;
            _isRecipeBase = value;
            NotifyOfPropertyChange(() => IsRecipeBase);
        }
    }

    public bool IsRecipe
    {
        get => _isRecipe;
        set
        {
            if (_isRecipe.Equals(value)) return;
            _isRecipe = value;
            NotifyOfPropertyChange(() => IsRecipe);
        }
    }

    public bool IsProduct
    {
        get => _isProduct;
        set
        {
            if (_isProduct.Equals(value)) return;
            _isProduct = value;
            NotifyOfPropertyChange(() => Image);
            NotifyOfPropertyChange(() => IsProduct);
        }
    }

    public bool ActiveVersion
    {
        get => _activeVersion;
        set
        {
            if (_activeVersion.Equals(value)) return;
            _activeVersion = value;
            NotifyOfPropertyChange(() => Image);
            NotifyOfPropertyChange(() => ActiveVersion);
        }
    }

    public string PriceBaseName
    {
        get => _priceBaseName;
        set
        {
            if (Equals(_priceBaseName, value)) return;
            _priceBaseName = value;
            NotifyOfPropertyChange(() => PriceBaseName);
        }
    }

    public bool IsFixedRecipe
    {
        get => _isFixedRecipe;
        set
        {
            if (_isFixedRecipe.Equals(value)) return;
            _isFixedRecipe = value;
            NotifyOfPropertyChange(() => Image);
            NotifyOfPropertyChange(() => IsFixedRecipe);
        }
    }

    public bool IsManualRecipe
    {
        get => _isManualRecipe;
        set
        {
            if (_isManualRecipe.Equals(value)) return;
            _isManualRecipe = value;
            NotifyOfPropertyChange(() => Image);
            NotifyOfPropertyChange(() => IsManualRecipe);
        }
    }

    public string MaterialDomainKey
    {
        get => _materialDomainKey;
        set
        {
            if (Equals(_materialDomainKey, value)) return;
            _materialDomainKey = value;
            NotifyOfPropertyChange(() => MaterialDomainKey);
        }
    }

    /// <summary>
    /// The first matching flag wins: enzyme, then product, then fixed recipe, then manual recipe.
    /// Example: with IsEnzyme and IsProduct both true the result is the Enzyme icon. A product with
    /// ActiveVersion false gives Product, and with it true gives ActiveProduct.
    /// </summary>
    [JsonIgnore]
    public NorrorelImage Image
    {
        get
        {
            if (IsEnzyme)
            {
                return BestmixImage.Enzyme;
            }

            if (IsProduct)
            {
                return ActiveVersion ? BestmixImage.ActiveProduct : BestmixImage.Product;
            }

            if (IsFixedRecipe)
            {
                return BestmixImage.FixedRecipe;
            }

            if (IsManualRecipe)
            {
                return BestmixImage.RecipeManual;
            }

            // Reached when no flag matched. The null-conditional yields null if MaterialType is
            // null.
            return MaterialType?.Image;
        }
    }

    #endregion

    #region Average and Projection

    /// <summary>
    /// List equality is by reference. Assigning a different list with the same items still
    /// notifies, while adding to or removing from the current list raises nothing.
    /// </summary>
    public List<RecipeMultiblendSnapshotValue> SnapshotValues
    {
        get => _snapshotValues;
        set
        {
            if (Equals(_snapshotValues, value)) return;
            _snapshotValues = value;
            NotifyOfPropertyChange(() => SnapshotValues);
        }
    }

    #endregion

    #region own implementation

    /// <summary>
    /// DataType reads this flag, so the setter refreshes DataType too.
    /// </summary>
    public bool IsTopRow
    {
        get => _isTopRow;
        set
        {
            if (_isTopRow.Equals(value)) return;
            _isTopRow = value;
            NotifyOfPropertyChange(() => DataType);
            NotifyOfPropertyChange(() => IsTopRow);
        }
    }

    /// <summary>
    /// Compared by reference like SnapshotValues, so changes made inside the list are not
    /// announced.
    /// </summary>
    public List<string> CustomColors
    {
        get => _customColors;
        set
        {
            if (Equals(_customColors, value)) return;
            _customColors = value;
            NotifyOfPropertyChange(() => CustomColors);
        }
    }

    #endregion

    public double? DisplaySequence
    {
        get => _displaySequence;
        set
        {
            // Nullable Equals treats null and null as equal and null and a number as different.
            // Setting 2.0 over null notifies, but setting null over null does not.
            if (_displaySequence.Equals(value)) return;
            _displaySequence = value;
            NotifyOfPropertyChange(() => DisplaySequence);
        }
    }

    /// <summary>
    /// The top row is typed as text and every other row as numeric.
    /// </summary>
    [JsonIgnore]
    public NorrorelDataType DataType => IsTopRow ? NorrorelDataType.Text : NorrorelDataType.Numeric;
}
