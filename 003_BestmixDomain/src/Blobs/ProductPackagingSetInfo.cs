/*
 * Describes one packaging set for a product: weight and its unit, a description, currency, product
 * and packaging set prices and weights, keyed by the packaging set id. The properties have short
 * JSON names but no database attribute. VisualWeight and the resolved WeightUnit are excluded from
 * JSON. Each setter skips unchanged values; the id setter also notifies DomainKey, and the unit id
 * setter also notifies WeightUnit.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs;

public class ProductPackagingSetInfo : BlobValue
{
    private int _packagingSetId;
    private double? _weight;
    private int? _weightUnitId;
    private MultiLanguageText? _description;
    private double? _visualWeight;
    private int? _currencyId;
    private double? _productPrice;
    private double? _packagingSetPrice;
    private double? _productWeight;
    private double? _packagingSetWeight;

    /// <summary>
    /// This is the only key field, and DomainKey reads it, so changing the id changes the key and
    /// the setter notifies DomainKey before the id itself.
    /// </summary>
    [DomainKeyField(1)]
    [JsonProperty("Id")]
    public int PackagingSetId
    {
        get => _packagingSetId;
        set
        {
            if (_packagingSetId == value)
                return;

            _packagingSetId = value;
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(PackagingSetId));
        }
    }

    [JsonProperty("W")]
    public double? Weight
    {
        get => _weight;
        set
        {
            if (_weight.Equals(value))
                return;

            _weight = value;
            NotifyOfPropertyChange(nameof(Weight));
        }
    }

    [JsonProperty("WU")]
    public int? WeightUnitId
    {
        get => _weightUnitId;
        set
        {
            // Nullable int Equals treats two nulls as equal, so clearing an already empty unit
            // raises nothing. A real change also refreshes WeightUnit, which is derived from this
            // id.
            if (_weightUnitId.Equals(value))
                return;

            _weightUnitId = value;
            NotifyOfPropertyChange(nameof(WeightUnit));
            NotifyOfPropertyChange(nameof(WeightUnitId));
        }
    }

    [JsonProperty("D")]
    public MultiLanguageText? Description
    {
        get => _description;
        set
        {
            // == on MultiLanguageText compares references unless that type overloads the operator,
            // in which case a different instance with the same text would still count as a change.
            if (_description == value)
                return;

            _description = value;
            NotifyOfPropertyChange(nameof(Description));
        }
    }

    [JsonIgnore]
    public double? VisualWeight
    {
        get => _visualWeight;
        set
        {
            if (_visualWeight.Equals(value))
                return;

            _visualWeight = value;
            NotifyOfPropertyChange(nameof(VisualWeight));
        }
    }

    [JsonIgnore]
    public ListUnit? WeightUnit => GetListObject<ListUnit>(WeightUnitId);

    [JsonProperty("CU")]
    public int? CurrencyId
    {
        get => _currencyId;
        set
        {
            if (_currencyId.Equals(value))
                return;

            _currencyId = value;
            // CurrencyId has no derived object here, so only its own notification is raised.
            NotifyOfPropertyChange(nameof(CurrencyId));
        }
    }

    [JsonProperty("PP")]
    public double? ProductPrice
    {
        get => _productPrice;
        set
        {
            if (_productPrice.Equals(value))
                return;

            _productPrice = value;
            NotifyOfPropertyChange(nameof(ProductPrice));
        }
    }

    [JsonProperty("PSP")]
    public double? PackagingSetPrice
    {
        get => _packagingSetPrice;
        set
        {
            if (_packagingSetPrice.Equals(value))
                return;

            _packagingSetPrice = value;
            NotifyOfPropertyChange(nameof(PackagingSetPrice));
        }
    }

    [JsonProperty("PW")]
    public double? ProductWeight
    {
        get => _productWeight;
        set
        {
            if (_productWeight.Equals(value))
                return;

            _productWeight = value;
            NotifyOfPropertyChange(nameof(ProductWeight));
        }
    }

    [JsonProperty("PSW")]
    public double? PackagingSetWeight
    {
        get => _packagingSetWeight;
        set
        {
            if (_packagingSetWeight.Equals(value))
                return;

            _packagingSetWeight = value;
            NotifyOfPropertyChange(nameof(PackagingSetWeight));
        }
    }

    [JsonIgnore]
    public override string DomainKey => OverwritableObject.CreateDomainKey(PackagingSetId);
}
