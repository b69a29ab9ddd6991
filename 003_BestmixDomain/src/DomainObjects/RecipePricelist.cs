/*
 * Holds a recipe price list that is keyed by its code and secured by its folder, with a unit
 * reference and two collections of price values. Setting UnitId also raises a change notice for
 * Unit, which is looked up again from UnitId on every read. Only ProductMasterPriceValues is
 * marked as a database field. VisualProductMasterPriceValues is a separate collection with no
 * field attributes.
 */
#nullable enable
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects;

public sealed class RecipePricelist : DomainObjectWithCodeDescFolder, IHasUnit
{

    public RecipePricelist()
    {
        // Both collections start as separate empty instances, so a newly built price list has no
        // null collection.
        this.ProductMasterPriceValues = new ProductMasterPriceValueCollection();
        this.VisualProductMasterPriceValues = new ProductMasterPriceValueCollection();
    }

    /// <summary>
    ///   Returns the domain key
    /// </summary>
    [JsonIgnore]
    public override string DomainKey => CreateDomainKey(Code);

    /// <summary>
    /// Returns the security key
    /// </summary>
    [JsonIgnore]
    public override string SecurityKey => CreateSecurityKey(FolderId);

    #region DomainProperty UnitId 

    /// <summary>
    /// Backing value for UnitId; zero until set, and the framework's attributes mark it as required
    /// and read-only once the entity exists.
    /// </summary>
    private int _unitId;

    /// <summary>
    ///   Gets or sets the UnitId for the domain object 
    /// </summary>
    [DatabaseField]
    [RequiredField]
    [ProtectedField]
    [AlwaysAvailableField]
    [ReadOnlyForExistingEntity]
    [FieldToken(nameof(BestmixToken.Field_Unit))]
    public int UnitId
    {
        get => _unitId;
        set
        {
            // An equal value returns early, so setting the same unit raises no change notices.
            if (_unitId == value)
                return;

            _unitId = value;
            // Unit is computed from UnitId, so anything bound to Unit is told to read it again.
            NotifyOfPropertyChange(nameof(Unit));
            NotifyOfPropertyChange();
        }
    }
    #endregion

    #region DomainProperty Unit

    /// <summary>
    /// Gets the Unit for the domain object 
    /// </summary>
    [JsonIgnore]
    [OverviewField(12, new[] { nameof(ListUnit.DescriptionOrNoDescription) }), LookupEditField(12, new[] { nameof(ListUnit.DescriptionOrNoDescription) })]
    [FieldToken(nameof(BestmixToken.Field_Currency))]
    public ListUnit? Unit => GetListObject<ListUnit>(UnitId);
    #endregion


    #region DomainProperty ProductMasterPriceValues 

    private ProductMasterPriceValueCollection _productMasterPriceValues;

    /// <summary>
    ///   Gets or sets the ProductMasterPriceValues for the domain object 
    /// </summary>
    [DatabaseField, RefMapIgnore]
    public ProductMasterPriceValueCollection ProductMasterPriceValues
    {
        get => _productMasterPriceValues;
        set
        {
            // The static Equals handles a null on either side before calling the collection's own
            // Equals, so a null assignment cannot throw here.
            if (Equals(_productMasterPriceValues, value))
                return;
            _productMasterPriceValues = value;
            NotifyOfPropertyChange();
            
        }
    }
    #endregion

    #region DomainProperty VisualProductMasterPriceValues 

    private ProductMasterPriceValueCollection _visualProductMasterPriceValues;

    /// <summary>
    /// Gets or sets the VisualProductMasterPriceValues for the domain object 
    /// </summary>
    
    public ProductMasterPriceValueCollection VisualProductMasterPriceValues
    {
        get => _visualProductMasterPriceValues;
        set
        {
            // Same early return as the stored collection; replacing this one raises only its own
            // change notice.
            if (Equals(_visualProductMasterPriceValues, value))
                return;
            _visualProductMasterPriceValues = value;
            NotifyOfPropertyChange();

        }
    }
    #endregion
}
