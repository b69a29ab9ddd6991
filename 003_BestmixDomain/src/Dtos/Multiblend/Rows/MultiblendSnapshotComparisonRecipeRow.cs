/*
 * Holds one recipe or product row of a multiblend snapshot comparison, built from a material and
 * its snapshot values for one dimension and site. The constructor copies identity and display text
 * from the material. After that, each setter raises change notifications only when the value
 * really differs. It also re-announces any derived property computed from that value: DomainKey,
 * MaterialTypedId, Image or DataType. Derived properties are kept out of JSON, so after
 * deserialization through the parameterless constructor they are recomputed from the stored
 * fields.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Newtonsoft.Json;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects.Formulas;


namespace Bestmix.Domain.Dtos.Multiblend.Rows;


public class MultiblendSnapshotComparisonRecipeRow : OverwritableObject, IMultiblendSnapshotRow, IHasDisplaySequence
{
    /// <summary>
    /// Deserialization fills the row through the public setters, so notifications fire as each
    /// value is read.
    /// </summary>
    [JsonConstructor]
    public MultiblendSnapshotComparisonRecipeRow()
    {
    }

    public MultiblendSnapshotComparisonRecipeRow(IMaterial material, List<RecipeMultiblendSnapshotValue> materialValues, int dimensionId, int siteId)
    {
        FormulaId = material.Id;
        MaterialTypeName = material.MaterialTypeName;
        DimensionId = dimensionId;
        SiteId = siteId;
        // Copies code, descriptions, site, customer, version and product flags from the material;
        // the materialValues list reference is stored as given.
        SetFormula(material);
        SnapshotValues = materialValues;
    }

    #region Properties

    #region Domain key

    /// <summary>
    /// Only the three ids go into this string. MaterialTypeName is a key field but is not part of
    /// it, which is why its setter does not notify DomainKey.
    /// </summary>
    public string DomainKey => CreateDomainKey(FormulaId, SiteId, DimensionId);

    [DomainKeyField(1)]
    [ProtectedField]
    public int FormulaId
    {
        get => _formulaId;
        set
        {
            // The guard skips unchanged values so no redundant change events are raised; every
            // setter below follows the same pattern.
            if (_formulaId == value)
            {
                return;
            }
            _formulaId = value;
            // FormulaId feeds both DomainKey and MaterialTypedId, so both are re-announced along
            // with the id itself.
            NotifyOfPropertyChange(() => DomainKey);
            NotifyOfPropertyChange(() => MaterialTypedId);
            NotifyOfPropertyChange(() => FormulaId);
        }
    }

    [DomainKeyField(2)]
    [ProtectedField]
    [RequiredField]
    public int SiteId
    {
        get => _siteId;
        set
        {
            if (_siteId == value)
            {
                return;
            }
            _siteId = value;
            NotifyOfPropertyChange(() => DomainKey);
            NotifyOfPropertyChange(() => SiteId);
        }
    }

    /// <summary>
    /// Neither the constructor nor SetFormula sets this, so it stays null until assigned;
    /// MaterialSite is the value taken from the material.
    /// </summary>
    public string Site
    {
        get => _site;
        set
        {
            if (string.Equals(_site, value))
            {
                return;
            }
            _site = value;
            NotifyOfPropertyChange(() => Site);
        }
    }


    [DomainKeyField(3)]
    [ProtectedField]
    public int DimensionId
    {
        get => _dimensionId;
        set
        {
            if (_dimensionId == value)
            {
                return;
            }
            _dimensionId = value;
            NotifyOfPropertyChange(() => DomainKey);
            NotifyOfPropertyChange(() => DimensionId);
        }
    }

    [DomainKeyField(4)]
    [ProtectedField]
    [RequiredField]
    public string MaterialTypeName
    {
        get => _materialTypeName;
        set
        {
            if (string.Equals(_materialTypeName, value))
            {
                return;
            }
            _materialTypeName = value;
            NotifyOfPropertyChange(() => MaterialTypedId);
            NotifyOfPropertyChange(() => MaterialTypeName);
        }
    }

    [JsonIgnore]
    public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, FormulaId);

    private void SetFormula(IMaterial formula)
    {
        Code = formula.Code;
        Description = formula.DescriptionText;
        ExtendedDescription = formula.ExtendedDescriptionText;
        // Each of these optional values is null when the material lacks the matching interface or
        // the related object is null.
        MaterialSite = (formula as IHasSite)?.Site?.DescriptionOrNoDescription;
        MaterialCustomer = (formula as IHasCustomer)?.Customer?.DescriptionOrNoDescription;
        MaterialVersion = (formula as IHasVersion)?.Version;
        IsProduct = DomainTypeHelper.IsProduct(formula.MaterialTypeName);
        // The && short-circuits, so the ListProduct cast is only reached when DomainTypeHelper
        // classes the type name as a product; every other material gets false.
        ActiveVersion = IsProduct && ((ListProduct)formula).ActiveVersion;
    }

    #endregion

    #region Other properties

    public string Code
    {
        get => _code;
        set
        {
            if (string.Equals(_code, value))
            {
                return;
            }
            _code = value;
            NotifyOfPropertyChange(() => Code);
        }
    }


    public string Description
    {
        get => _description;
        set
        {
            if (string.Equals(_description, value))
            {
                return;
            }
            _description = value;
            NotifyOfPropertyChange(() => Description);
        }
    }


    public string ExtendedDescription
    {
        get => _extendedDescription;
        set
        {
            if (string.Equals(_extendedDescription, value))
            {
                return;
            }
            _extendedDescription = value;
            NotifyOfPropertyChange(() => ExtendedDescription);
        }
    }

    public string MaterialSite
    {
        get => _materialSite;
        set
        {
            if (string.Equals(_materialSite, value))
            {
                return;
            }
            _materialSite = value;
            NotifyOfPropertyChange(() => MaterialSite);
        }
    }


    public string MaterialCustomer
    {
        get => _materialCustomer;
        set
        {
            if (string.Equals(_materialCustomer, value))
            {
                return;
            }
            _materialCustomer = value;
            NotifyOfPropertyChange(() => MaterialCustomer);
        }
    }

    public int? MaterialVersion
    {
        get => _materialVersion;
        set
        {
            // object.Equals on the boxed int? treats two nulls as equal, so going from null to
            // null raises nothing.
            if (Equals(_materialVersion, value))
            {
                return;
            }
            _materialVersion = value;
            NotifyOfPropertyChange(() => MaterialVersion);
        }
    }

    public bool IsProduct
    {
        get => _isProduct;
        set
        {
            if (_isProduct == value)
            {
                return;
            }
            _isProduct = value;
            // Image is derived from this flag, so it is re-announced as well.
            NotifyOfPropertyChange(() => Image);
            NotifyOfPropertyChange(() => IsProduct);
        }
    }

    public bool ActiveVersion
    {
        get => _activeVersion;
        set
        {
            if (_activeVersion == value)
            {
                return;
            }
            _activeVersion = value;
            // Image also depends on ActiveVersion, so a change here can switch between the Product
            // and ActiveProduct icons.
            NotifyOfPropertyChange(() => Image);
            NotifyOfPropertyChange(() => ActiveVersion);
        }
    }


    [JsonIgnore]
    public NorrorelImage Image
    {
        // For example, IsProduct false gives Recipe whatever ActiveVersion is; IsProduct true with
        // ActiveVersion false gives Product; both true gives ActiveProduct.
        get
        {
            if (!IsProduct)
            {
                return BestmixImage.Recipe;
            }
            if (!ActiveVersion)
            {
                return BestmixImage.Product;
            }
            return BestmixImage.ActiveProduct;
        }
    }

    public List<RecipeMultiblendSnapshotValue> SnapshotValues
    {
        get => _snapshotValues;
        set
        {
            // Equals on a List compares references. Assigning the same instance is therefore
            // ignored, and adding or removing items in the current list raises no notification
            // from this property.
            if (Equals(_snapshotValues, value))
            {
                return;
            }
            _snapshotValues = value;
            NotifyOfPropertyChange(() => SnapshotValues);
        }
    }


    public bool IsTopRow
    {
        get => _isTopRow;
        set
        {
            if (_isTopRow == value)
            {
                return;
            }
            _isTopRow = value;
            // DataType is computed from IsTopRow, so it must be re-announced whenever the flag
            // flips.
            NotifyOfPropertyChange(() => DataType);
            NotifyOfPropertyChange(() => IsTopRow);
        }
    }

    [JsonIgnore]
    public NorrorelDataType DataType => IsTopRow ? (NorrorelDataType.Text) : (NorrorelDataType.Numeric);

    #region Optional properties

    public List<string> CustomColors
    {
        get => _customColors;
        set
        {
            // This is a reference comparison: a new list with the same colors still counts as a
            // change and notifies.
            if (_customColors == value)
            {
                return;
            }
            _customColors = value;
            NotifyOfPropertyChange(() => CustomColors);
        }
    }

    public double? DisplaySequence
    {
        get => _displaySequence;
        set
        {
            // object.Equals compares the boxed double? values, so an equal number or two nulls
            // raise no notification.
            if (Equals(_displaySequence, value))
            {
                return;
            }
            _displaySequence = value;
            NotifyOfPropertyChange(() => DisplaySequence);
        }
    }

    #endregion

    #endregion

    #endregion

    #region Private fields

    private int _formulaId;
    private int _siteId;
    private string _site;
    private int _dimensionId;
    private string _materialTypeName;
    private string _code;
    private string _description;
    private string _extendedDescription;
    private string _materialSite;
    private string _materialCustomer;
    private int? _materialVersion;
    private bool _isProduct;
    private bool _activeVersion;
    private List<RecipeMultiblendSnapshotValue> _snapshotValues;
    private bool _isTopRow;
    private List<string> _customColors;
    private double? _displaySequence;

    #endregion
}
