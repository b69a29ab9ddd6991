/*
 * A persisted limit row for one parameter at one livestock stage, keyed by both ids. Minimum and
 * Maximum carry database and JSON mapping, while the visual limits carry no mapping attributes and
 * the row colors are excluded from JSON. Each setter returns early on an unchanged value and
 * otherwise notifies itself and any property computed from it.
 */
namespace Bestmix.Domain.Blobs.CustomerTemplate;

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

public class LivestockStageValue : BlobValue, IHasCustomRowColor
{
    private int _parameterId;
    private int _livestockStageId;
    private double? _minimum;
    private double? _visualMinimum;
    private double? _maximum;
    private double? _visualMaximum;
    private NorrorelColor _rowColor;
    private NorrorelColor _alternateRowColor;

    public LivestockStageValue() { }

    [DatabaseField]
    [DomainKeyField(1)]
    [JsonProperty("PId")]
    public int ParameterId
    {
        get => _parameterId;
        set
        {
            if (_parameterId == value) return;

            _parameterId = value;
            // DomainKey combines both ids, so changing either one announces a new key along with
            // the looked-up list object.
            NotifyOfPropertyChange(nameof(Parameter));
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange();
        }
    }

    [JsonIgnore]
    public ListParameter Parameter => GetListObject<ListParameter>(ParameterId);

    [DatabaseField]
    [DomainKeyField(2)]
    [JsonProperty("LId")]
    public int LivestockStageId
    {
        get => _livestockStageId;
        set
        {
            if (_livestockStageId == value) return;

            _livestockStageId = value;
            NotifyOfPropertyChange(nameof(LivestockStage));
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange();
        }
    }

    [JsonIgnore]
    public ListLivestockStage LivestockStage => GetListObject<ListLivestockStage>(LivestockStageId);

    [DatabaseField]
    [JsonProperty("LMn")]
    public double? Minimum
    {
        get => _minimum;
        set
        {
            // Equals on boxed nullable doubles treats two nulls as equal and null against a number
            // as different, so clearing a limit raises one notice.
            if (Equals(_minimum, value)) return;

            _minimum = value;
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Unlike Minimum, this has no DatabaseField or JsonProperty attribute.
    /// </summary>
    public double? VisualMinimum
    {
        get => _visualMinimum;
        set
        {
            if (Equals(_visualMinimum, value)) return;

            _visualMinimum = value;
            NotifyOfPropertyChange();
        }
    }

    [DatabaseField]
    [JsonProperty("LMx")]
    public double? Maximum
    {
        get => _maximum;
        set
        {
            if (Equals(_maximum, value)) return;

            _maximum = value;
            NotifyOfPropertyChange();
        }
    }

    public double? VisualMaximum
    {
        get => _visualMaximum;
        set
        {
            if (Equals(_visualMaximum, value)) return;

            _visualMaximum = value;
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Key parts follow DomainKeyField order: parameter first, then livestock stage.
    /// </summary>
    public override string DomainKey => CreateDomainKey(ParameterId, LivestockStageId);

    /// <summary>
    /// These two colors satisfy IHasCustomRowColor and are set only through their setters, never
    /// from stored data.
    /// </summary>
    [JsonIgnore]
    public NorrorelColor RowColor
    {
        get => _rowColor;
        set
        {
            if (Equals(_rowColor, value)) return;

            _rowColor = value;
            NotifyOfPropertyChange();
        }
    }

    [JsonIgnore]
    public NorrorelColor AlternateRowColor
    {
        get => _alternateRowColor;
        set
        {
            if (Equals(_alternateRowColor, value)) return;

            _alternateRowColor = value;
            NotifyOfPropertyChange();
        }
    }
}
