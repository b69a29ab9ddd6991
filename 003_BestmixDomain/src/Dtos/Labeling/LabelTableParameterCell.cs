/*
 * Holds one cell of a label table, addressed by a row index and a parameter id. Its value is
 * stored as a formatted string and, optionally, as localized texts. The two ids together form
 * DomainKey, so either id setter also signals a DomainKey change.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Labeling;

public class LabelTableParameterCell : OverwritableObject, IHasDomainKey, IMetaModelObject
{
    public LabelTableParameterCell()
    {

    }

    /// <summary>
    /// Assigns through the property setters, so each argument that differs from the field default
    /// raises its notifications during construction. For example, rowIndex 0 leaves RowIndex
    /// untouched and silent, while rowIndex 3 notifies both DomainKey and RowIndex.
    /// </summary>
    public LabelTableParameterCell(int rowIndex, int parameterId, string? valueFormatted, LabelLocaleValues? valueMultiLanguage)
    {
        RowIndex = rowIndex;
        ParameterId = parameterId;
        ValueFormatted = valueFormatted;
        ValueMultiLanguage = valueMultiLanguage;
    }

    /// <summary>
    /// Key part 1; the DomainKeyField ordinals follow the argument order of
    /// CreateDomainKey(RowIndex, ParameterId).
    /// </summary>
    [DomainKeyField(1)]
    [JsonProperty("R")]
    public int RowIndex
    {
        get => _rowIndex;
        set
        {
            if (_rowIndex == value)
                return;

            _rowIndex = value;
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange();
        }
    }

    [DomainKeyField(2)]
    [JsonProperty("Id")]
    public int ParameterId
    {
        get => _parameterId;
        set
        {
            if (_parameterId == value)
                return;

            _parameterId = value;
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange();
        }
    }

    [JsonProperty("V")]
    public string? ValueFormatted
    {
        get => _valueFormatted;
        set
        {
            if (Equals(_valueFormatted, value))
                return;

            _valueFormatted = value;
            NotifyOfPropertyChange();
        }
    }

    [JsonProperty("VML")]
    public LabelLocaleValues? ValueMultiLanguage
    {
        get => _valueMultiLanguage;
        set
        {
            if (Equals(_valueMultiLanguage, value))
                return;

            _valueMultiLanguage = value;
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Recomputed on each read; two cells with the same row and parameter id produce the same key,
    /// and changing either part changes it.
    /// </summary>
    [JsonIgnore] public string DomainKey => CreateDomainKey(RowIndex, ParameterId);

    private int _rowIndex;
    private int _parameterId;
    private string? _valueFormatted;
    private LabelLocaleValues? _valueMultiLanguage;
}
