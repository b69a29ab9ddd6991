/*
 * One row of the recipe-forecast table, built from a ForecastValue plus the forecast list object
 * it refers to. The constructor resolves that list through GetListObject. When the lookup
 * succeeds, it copies code, descriptions, customer, folder, type, unit and the visual value into
 * properties once. Descriptive properties have private setters and stay fixed after construction.
 * Only VisualForecast and HasChanges can be written from outside, for editing in the table.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Frontend.ViewModels.Dtos.RecipeForecast;

/// <summary>
/// Row used in the recipe-forecast table.
/// </summary>
public class RecipeForecastRow : OverwritableObjectWithListObjects
{
    private int _forecastListId;
    public int ForecastListId
    {
        get => _forecastListId;
        private set
        {
            if (_forecastListId == value) return;
            _forecastListId = value;
            NotifyOfPropertyChange(nameof(ForecastListId));
        }
    }

    private string _code;
    public string Code
    {
        get => _code;
        private set
        {
            // Ordinal comparison, so a change in letter case alone still counts as a change and
            // notifies.
            if (string.Equals(_code, value, StringComparison.Ordinal)) return;
            _code = value;
            NotifyOfPropertyChange(nameof(Code));
        }
    }

    private string _description;
    public string Description
    {
        get => _description;
        private set
        {
            if (string.Equals(_description, value, StringComparison.Ordinal)) return;
            _description = value;
            NotifyOfPropertyChange(nameof(Description));
        }
    }

    private string _extendedDescription;
    public string ExtendedDescription
    {
        get => _extendedDescription;
        private set
        {
            if (string.Equals(_extendedDescription, value, StringComparison.Ordinal)) return;
            _extendedDescription = value;
            NotifyOfPropertyChange(nameof(ExtendedDescription));
        }
    }

    private string _customer;
    public string Customer
    {
        get => _customer;
        private set
        {
            if (string.Equals(_customer, value, StringComparison.Ordinal)) return;
            _customer = value;
            NotifyOfPropertyChange(nameof(Customer));
        }
    }

    private string _type;
    public string Type
    {
        get => _type;
        private set
        {
            if (string.Equals(_type, value, StringComparison.Ordinal)) return;
            _type = value;
            NotifyOfPropertyChange(nameof(Type));
        }
    }

    private string _folder;
    public string Folder
    {
        get => _folder;
        private set
        {
            if (string.Equals(_folder, value, StringComparison.Ordinal)) return;
            _folder = value;
            NotifyOfPropertyChange(nameof(Folder));
        }
    }

    /// <summary>
    /// Display unit for the visual forecast value.
    /// </summary>
    private string _unit;
    public string Unit
    {
        get => _unit;
        private set
        {
            if (string.Equals(_unit, value, StringComparison.Ordinal)) return;
            _unit = value;
            NotifyOfPropertyChange(nameof(Unit));
        }
    }

    private int _folderId;
    public int FolderId
    {
        get => _folderId;
        private set
        {
            if (_folderId == value) return;
            _folderId = value;
            NotifyOfPropertyChange(nameof(FolderId));
        }
    }

    private int _numberOfDecimals;
    public int NumberOfDecimals
    {
        get => _numberOfDecimals;
        private set
        {
            if (_numberOfDecimals == value) return;
            _numberOfDecimals = value;
            NotifyOfPropertyChange(nameof(NumberOfDecimals));
        }
    }

    /// <summary>
    /// A plain flag, not derived from the other values. This class never sets it, so it starts
    /// false and the caller must set it after an edit.
    /// </summary>
    private bool _hasChanges;
    public bool HasChanges
    {
        get => _hasChanges;
        set
        {
            if (_hasChanges == value) return;
            _hasChanges = value;
            NotifyOfPropertyChange(nameof(HasChanges));
        }
    }
    
    private double? _visualForecast;
    /// <summary>Forecast value displayed in the display unit (for editing directly in the table).</summary>
    public double? VisualForecast
    {
        get => _visualForecast;
        set
        {
            // Nullable.Equals treats two nulls as equal and a null against a number as different,
            // so clearing an already empty cell raises nothing.
            if (Nullable.Equals(_visualForecast, value)) return;
            _visualForecast = value;
            NotifyOfPropertyChange(nameof(VisualForecast));
        }
    }

    /// <summary>
    /// numberOfDecimals is taken as given, not read from the forecast data, and is stored
    /// unchanged.
    /// </summary>
    public RecipeForecastRow(ForecastValue forecastValue, int numberOfDecimals)
    {
        var forecastList = GetListObject<ListForecastList>(forecastValue.ForecastListId);

        // If the forecast list id does not resolve, construction stops here. Every property then
        // keeps its default: null strings, zero ids and decimals, and a null VisualForecast.
        if (forecastList == null || forecastValue == null) return;
        
        HydrateProperties(forecastList, forecastValue, numberOfDecimals);
    }
    
    /// <summary>
    /// Assigns through the private setters, so each property raises its own change notification
    /// while the row is being built.
    /// </summary>
    private void HydrateProperties(ListForecastList forecastList, ForecastValue forecastValue, int numberOfDecimals)
    {
        ForecastListId = forecastList.Id;
        Code = forecastList.Code;
        Description = forecastList.DescriptionText;
        ExtendedDescription = forecastList.ExtendedDescriptionText;
        Customer = forecastList.Customer.DescriptionOrNoDescription;
        Folder = forecastList.Folder.DisplayValue;
        Type = forecastList.DomainSubTypeName;
        FolderId = forecastList.Folder.Id;
        // Unit stays null when the forecast value has no display unit.
        Unit = forecastValue.DisplayUnit?.DescriptionOrNoDescription;
        VisualForecast = forecastValue.VisualValue;
        NumberOfDecimals = numberOfDecimals;
    }
}
