/*
 * Holds one previewed row of a forecast-list import, pairing the current Value with the new
 * NewValue for one forecast list and recipe. Its identity is the DomainKey built from
 * ForecastListId and RecipeId. ForecastList, Customer, Recipe and Unit are looked up from their
 * ids through GetListObject and are kept out of JSON. Each setter returns early on an unchanged
 * value and otherwise notifies the computed properties that read it, then its own name, so
 * DomainKey, the looked-up objects, Difference and DifferencePercentage refresh when an input
 * changes.
 */
using System;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;
namespace Bestmix.Domain.Dtos.ImportExport;
public class ImportForecastListPreviewRow : BlobValue
{
    /// <summary>
    /// DomainKey is derived, so it is not serialized; it changes whenever either key field changes,
    /// which is why both id setters notify it.
    /// </summary>
    [JsonIgnore]
    public override string DomainKey => CreateDomainKey(ForecastListId, RecipeId);

    private int _forecastListId;
    /// <summary>
    /// The number puts this id first among the key fields; RecipeId is second.
    /// </summary>
    [DomainKeyField(1)]
    public int ForecastListId
    {
        get => _forecastListId;
        set
        {
            if (_forecastListId == value) return;
            _forecastListId = value;
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(ForecastList));
            NotifyOfPropertyChange(nameof(ForecastListId));
        }
    }

    [JsonIgnore]
    public ListForecastList ForecastList => GetListObject<ListForecastList>(ForecastListId);


    private string _forecastListCode;

    public string ForecastListCode
    {
        get => _forecastListCode;
        set
        {
            // The ordinal comparison is case-sensitive, so changing "ab" to "AB" counts as a
            // change and notifies.
            if (string.Equals(_forecastListCode, value, StringComparison.Ordinal)) return;
            _forecastListCode = value;
            NotifyOfPropertyChange(nameof(ForecastListCode));
        }
    }

    private MultiLanguageText _forecastListDescription;
    public MultiLanguageText ForecastListDescription
    {
        get => _forecastListDescription;
        set
        {
            if (_forecastListDescription == value) return;
            _forecastListDescription = value;
            NotifyOfPropertyChange(nameof(ForecastListDescription));
        }
    }


    private int _customerId;
    /// <summary>
    /// Not a key field, so changing it leaves DomainKey alone and only Customer and CustomerId are
    /// notified.
    /// </summary>
    public int CustomerId
    {
        get => _customerId;
        set
        {
            if (_customerId == value) return;
            _customerId = value;
            NotifyOfPropertyChange(nameof(Customer));
            NotifyOfPropertyChange(nameof(CustomerId));
        }
    }

    [JsonIgnore]
    public ListCustomer Customer => GetListObject<ListCustomer>(CustomerId);

    private int _recipeId;
    [DomainKeyField(2)]
    public int RecipeId
    {
        get => _recipeId;
        set
        {
            if (_recipeId == value) return;
            _recipeId = value;
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(Recipe));
            NotifyOfPropertyChange(nameof(RecipeId));
        }
    }

    [JsonIgnore]
    public ListRecipe Recipe => GetListObject<ListRecipe>(RecipeId);

    private int _unitId;
    public int UnitId
    {
        get => _unitId;
        set
        {
            if (_unitId == value) return;
            _unitId = value;
            NotifyOfPropertyChange(nameof(Unit));
            NotifyOfPropertyChange(nameof(UnitId));
        }
    }

    [JsonIgnore]
    public ListUnit Unit => GetListObject<ListUnit>(UnitId);

    private double? _newValue;
    public double? NewValue
    {
        get => _newValue;
        set
        {
            if (_newValue == value) return;
            _newValue = value;
            NotifyOfPropertyChange(nameof(Difference));
            NotifyOfPropertyChange(nameof(DifferencePercentage));
            NotifyOfPropertyChange(nameof(NewValue));
        }
    }

    private double? _value;
    public double? Value
    {
        get => _value;
        set
        {
            if (_value == value) return;
            _value = value;
            NotifyOfPropertyChange(nameof(Difference));
            NotifyOfPropertyChange(nameof(DifferencePercentage));
            NotifyOfPropertyChange(nameof(Value));
        }
    }

    /// <summary>
    /// Null unless both values are present; otherwise NewValue minus Value, so Value 10 and
    /// NewValue 12 give 2, while Value 10 with NewValue null gives null.
    /// </summary>
    [JsonIgnore]
    public double? Difference =>
        NewValue != null && Value != null ? NewValue.GetValueOrDefault() - Value.GetValueOrDefault() : null;

    /// <summary>
    /// Hands the helper the old Value and the Difference above rather than NewValue, so when either
    /// value is missing the helper receives a null Difference.
    /// </summary>
    [JsonIgnore]
    public double? DifferencePercentage => CompareDifferenceHelper.CalculateDifferencePercentage(Value, Difference);
}
