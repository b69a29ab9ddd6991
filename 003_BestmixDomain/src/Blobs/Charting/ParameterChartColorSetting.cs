/*
 * Persisted chart display settings for one parameter: a color, a print flag, a show-on-graph flag
 * and a chart type name for each of the value, reference and difference series. The parameter id
 * is the only domain key part. Each setter returns early when the value is unchanged, otherwise
 * stores it and raises change notices for itself and for computed properties that depend on it.
 * Color properties have no field of their own; they are parsed from the stored color names on
 * every read and write hex text back. Short JSON names map each stored property.
 */
namespace Bestmix.Domain.Blobs.Charting;

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

public class ParameterChartColorSetting : BlobValue, ICloneable
{
    private int _parameterId;
    private string _valueColorName;
    private string _referenceColorName;
    private string _differenceColorName;

    private bool _printValue;
    private bool _showValueOnGraph;

    private bool _printReference;
    private bool _showReferenceValueOnGraph;

    private bool _printDifference;
    private bool _showDifferenceValueOnGraph;

    /// <summary>
    /// Built from ParameterId alone, which is why the ParameterId setter also announces a change of
    /// DomainKey.
    /// </summary>
    [JsonIgnore]
    public override string DomainKey => CreateDomainKey(ParameterId);

    [ProtectedField]
    [DomainKeyField(1)]
    [DatabaseField]
    [FieldToken("Field_Parameter")]
    [JsonProperty("Id"), RequiredField]
    public int ParameterId
    {
        get => _parameterId;
        set
        {
            if (_parameterId == value) return;

            _parameterId = value;
            // DomainKey and Parameter are both computed from the id, so anything bound to them
            // must be told it changed.
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(Parameter));
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Looked up from the list objects on each read, so it follows the current ParameterId and is
    /// left out of JSON.
    /// </summary>
    [JsonIgnore]
    public ListParameter Parameter => GetListObject<ListParameter>(ParameterId);

    [DatabaseField]
    [ProtectedField]
    [JsonProperty("ARGB")]
    public string ValueColorName
    {
        get => _valueColorName;
        set
        {
            // The comparison ignores case, so changing only the letter case, for example from
            // "Red" to "red", keeps the old string and raises no notice.
            if (string.Equals(_valueColorName, value, StringComparison.OrdinalIgnoreCase)) return;

            _valueColorName = value;
            NotifyOfPropertyChange(nameof(ValueColor));
            NotifyOfPropertyChange();
        }
    }

    [JsonIgnore]
    public NorrorelColor ValueColor
    {
        // Parsed from ValueColorName on every read, so there is no separate color field to keep in
        // step with the name.
        get => NorrorelColor.FromHexValueOrName(ValueColorName);
        set
        {
            // Compared with the color parsed from the current name; a null value stores a null
            // name through the null-conditional call, and the name setter then also raises the
            // ValueColor notice.
            if (Equals(ValueColor, value)) return;

            ValueColorName = value?.ToHexValue();
            NotifyOfPropertyChange();
        }
    }

    [DatabaseField]
    [ProtectedField]
    [JsonProperty("RefCol")]
    public string ReferenceColorName
    {
        get => _referenceColorName;
        set
        {
            if (string.Equals(_referenceColorName, value, StringComparison.OrdinalIgnoreCase)) return;

            _referenceColorName = value;
            NotifyOfPropertyChange(nameof(ReferenceColor));
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Same name-and-color pattern as ValueColor, backed by ReferenceColorName; DifferenceColor
    /// below works the same way with DifferenceColorName.
    /// </summary>
    [JsonIgnore]
    public NorrorelColor ReferenceColor
    {
        get => NorrorelColor.FromHexValueOrName(ReferenceColorName);
        set
        {
            if (Equals(ReferenceColor, value)) return;

            ReferenceColorName = value?.ToHexValue();
            NotifyOfPropertyChange();
        }
    }

    [DatabaseField]
    [ProtectedField]
    [JsonProperty("DiffCol")]
    public string DifferenceColorName
    {
        get => _differenceColorName;
        set
        {
            if (string.Equals(_differenceColorName, value, StringComparison.OrdinalIgnoreCase)) return;

            _differenceColorName = value;
            NotifyOfPropertyChange(nameof(DifferenceColor));
            NotifyOfPropertyChange();
        }
    }

    [JsonIgnore]
    public NorrorelColor DifferenceColor
    {
        get => NorrorelColor.FromHexValueOrName(DifferenceColorName);
        set
        {
            if (Equals(DifferenceColor, value)) return;

            DifferenceColorName = value?.ToHexValue();
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// The print and show flags below are independent booleans with no computed dependents, so each
    /// setter raises only its own notice.
    /// </summary>
    [DatabaseField]
    [JsonProperty("PriVal")]
    public bool PrintValue
    {
        get => _printValue;
        set
        {
            if (_printValue == value) return;

            _printValue = value;
            NotifyOfPropertyChange();
        }
    }

    [DatabaseField]
    [JsonProperty("ShowVal")]
    public bool ShowValueOnGraph
    {
        get => _showValueOnGraph;
        set
        {
            if (_showValueOnGraph == value) return;

            _showValueOnGraph = value;
            NotifyOfPropertyChange();
        }
    }

    [DatabaseField]
    [JsonProperty("PriRef")]
    public bool PrintReference
    {
        get => _printReference;
        set
        {
            if (_printReference == value) return;

            _printReference = value;
            NotifyOfPropertyChange();
        }
    }

    [DatabaseField]
    [JsonProperty("ShowRef")]
    public bool ShowReferenceValueOnGraph
    {
        get => _showReferenceValueOnGraph;
        set
        {
            if (_showReferenceValueOnGraph == value) return;

            _showReferenceValueOnGraph = value;
            NotifyOfPropertyChange();
        }
    }

    [DatabaseField]
    [JsonProperty("PriDif")]
    public bool PrintDifference
    {
        get => _printDifference;
        set
        {
            if (_printDifference == value) return;

            _printDifference = value;
            NotifyOfPropertyChange();
        }
    }

    [DatabaseField]
    [JsonProperty("ShowDif")]
    public bool ShowDifferenceValueOnGraph
    {
        get => _showDifferenceValueOnGraph;
        set
        {
            if (_showDifferenceValueOnGraph == value) return;

            _showDifferenceValueOnGraph = value;
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Each chart type name starts as "Line" until set and, like the color names, ignores letter
    /// case when compared.
    /// </summary>
    private string _valueChartTypeName = "Line";
    [DatabaseField]
    [ProtectedField]
    [JsonProperty("ValChType")]
    public string ValueChartTypeName
    {
        get => _valueChartTypeName;
        set
        {
            if (string.Equals(_valueChartTypeName, value, StringComparison.OrdinalIgnoreCase)) return;

            _valueChartTypeName = value;
            NotifyOfPropertyChange();
        }
    }

    private string _referenceChartTypeName = "Line";
    [DatabaseField]
    [ProtectedField]
    [JsonProperty("RefChType")]
    public string ReferenceChartTypeName
    {
        get => _referenceChartTypeName;
        set
        {
            if (string.Equals(_referenceChartTypeName, value, StringComparison.OrdinalIgnoreCase)) return;

            _referenceChartTypeName = value;
            NotifyOfPropertyChange();
        }
    }

    private string _differenceChartTypeName = "Line";
    [DatabaseField]
    [ProtectedField]
    [JsonProperty("DifChType")]
    public string DifferenceChartTypeName
    {
        get => _differenceChartTypeName;
        set
        {
            if (string.Equals(_differenceChartTypeName, value, StringComparison.OrdinalIgnoreCase)) return;

            _differenceChartTypeName = value;
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// The initializer assigns through the setters, so the new object raises change notices while
    /// it is being filled.
    /// </summary>
    public ParameterChartColorSetting Clone()
    {
        return new ParameterChartColorSetting
        {
            ParameterId = ParameterId,
            PrintValue = PrintValue,
            PrintReference = PrintReference,
            PrintDifference = PrintDifference,
            ValueColorName = ValueColorName,
            ReferenceColor = ReferenceColor,
            DifferenceColorName = DifferenceColorName
        };
    }

    /// <summary>
    /// Explicit ICloneable implementation, so callers going through the interface get the same copy
    /// as the typed Clone.
    /// </summary>
    object ICloneable.Clone()
    {
        return Clone();
    }
}
