/*
 * Holds one product master's price, keyed by the product master id. Value is persisted under a
 * short JSON name. VisualUnit and VisualValue carry no database or JSON attribute, and each setter
 * notifies only on a real change.
 */
using System;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs;

public class ProductMasterPriceValue : BlobValue, ICloneable
{
    private int _productMasterId;
    private double? _value;
    private string? _visualUnit;
    private double? _visualValue;

    [JsonIgnore]
    public override string DomainKey => OverwritableObject.CreateDomainKey(ProductMasterId);

    [DomainKeyField(1)]
    [JsonProperty("Id")]
    [DatabaseField]
    [ProtectedField]
    public int ProductMasterId
    {
        get => _productMasterId;
        set
        {
            if (_productMasterId == value)
                return;

            _productMasterId = value;
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(ProductMaster));
            NotifyOfPropertyChange(nameof(ProductMasterId));
        }
    }

    [JsonIgnore]
    public ListProductMaster? ProductMaster => GetListObject<ListProductMaster>(ProductMasterId);

    [JsonProperty("V")]
    [DatabaseField]
    public double? Value
    {
        get => _value;
        set
        {
            // Nullable double Equals is true for two nulls and for equal numbers, and also for NaN
            // against NaN, so only a real change notifies.
            if (_value.Equals(value))
                return;

            _value = value;
            NotifyOfPropertyChange(nameof(Value));
        }
    }

    public string? VisualUnit
    {
        get => _visualUnit;
        set
        {
            // Strings compare by value here, so reassigning an equal string raises no
            // notification.
            if (_visualUnit == value)
                return;

            _visualUnit = value;
            NotifyOfPropertyChange(nameof(VisualUnit));
        }
    }

    public double? VisualValue
    {
        get => _visualValue;
        set
        {
            if (_visualValue.Equals(value))
                return;

            _visualValue = value;
            NotifyOfPropertyChange(nameof(VisualValue));
        }
    }

    public ProductMasterPriceValue Clone() => new() { Value = Value };
    object ICloneable.Clone() => Clone();
}
