/*
 * Holds one named parameter as a bindable row in the multiblend snapshot comparison, carrying its
 * type, unit and description alongside the per-snapshot values instead of material data. Each
 * setter returns early on an unchanged value and otherwise raises a change notification, and
 * IsTopRow also refreshes the computed DataType. A matching observable collection groups these
 * rows.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Multiblend.Rows;

public class MultiblendSnapshotComparisonInfoOnTopRow : OverwritableObject, IMultiblendSnapshotRow, IHasDisplaySequence
{
    #region Properties

    private string _parameterName;

    public string ParameterName
    {
        get => _parameterName;
        set
        {
            if (string.Equals(_parameterName, value, StringComparison.Ordinal))
                return;
            _parameterName = value;
            NotifyOfPropertyChange(nameof(ParameterName));
        }
    }

    private string _typeName;

    public string TypeName
    {
        get => _typeName;
        set
        {
            if (string.Equals(_typeName, value, StringComparison.Ordinal))
                return;
            _typeName = value;
            NotifyOfPropertyChange(nameof(TypeName));
        }
    }

    private string _unitName;

    public string UnitName
    {
        get => _unitName;
        set
        {
            if (string.Equals(_unitName, value, StringComparison.Ordinal))
                return;
            _unitName = value;
            NotifyOfPropertyChange(nameof(UnitName));
        }
    }
    
    private List<RecipeMultiblendSnapshotValue> _snapshotValues;
    public List<RecipeMultiblendSnapshotValue> SnapshotValues
    {
        get => _snapshotValues;
        set
        {
            // The comparison is by reference, so replacing the list with an equal copy notifies,
            // and changes made inside the current list raise nothing.
            if (Equals(_snapshotValues, value))
                return;
            _snapshotValues = value;
            NotifyOfPropertyChange(nameof(SnapshotValues));
        }
    }
    
    private bool _isTopRow;

    public bool IsTopRow
    {
        get => _isTopRow;
        set
        {
            if (_isTopRow == value)
                return;
            _isTopRow = value;
            // DataType reads IsTopRow, so it is notified along with the flag.
            NotifyOfPropertyChange(nameof(DataType));
            NotifyOfPropertyChange(nameof(IsTopRow));
        }
    }
    
    private List<string> _customColors;

    public List<string> CustomColors
    {
        get => _customColors;
        set
        {
            if (Equals(_customColors, value))
                return;
            _customColors = value;
            NotifyOfPropertyChange(nameof(CustomColors));
        }
    }
    
    private string _description;

    public string Description
    {
        get => _description;
        set
        {
            if (string.Equals(_description, value, StringComparison.Ordinal))
                return;
            _description = value;
            NotifyOfPropertyChange(nameof(Description));
        }
    }
    
    private double? _displaySequence;

    public double? DisplaySequence
    {
        get => _displaySequence;
        set
        {
            if (Nullable.Equals(_displaySequence, value))
                return;
            _displaySequence = value;
            NotifyOfPropertyChange(nameof(DisplaySequence));
        }
    }

    [JsonIgnore]
    public NorrorelDataType DataType => IsTopRow ? NorrorelDataType.Text : NorrorelDataType.Numeric;
    #endregion
    
    /// <summary>
    /// Sets nothing, so strings and lists start null and DisplaySequence starts null until a caller
    /// or deserializer assigns them.
    /// </summary>
    public MultiblendSnapshotComparisonInfoOnTopRow()
    {
        
    }
}

/// <summary>
/// Observable collection of parameter rows; the second constructor copies in an existing sequence.
/// </summary>
public class MultiblendSnapshotComparisonInfoOnTopRowCollection
    : NorrorelObservableCollection<MultiblendSnapshotComparisonInfoOnTopRow>
{
    public MultiblendSnapshotComparisonInfoOnTopRowCollection()
    {
    }

    public MultiblendSnapshotComparisonInfoOnTopRowCollection(
        IEnumerable<MultiblendSnapshotComparisonInfoOnTopRow> items)
    {
        // Items keep the order the sequence yields them.
        AddRange(items);
    }
}
