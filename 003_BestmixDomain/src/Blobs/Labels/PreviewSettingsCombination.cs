/*
 * Preview settings built on a required declaration set and an optional alternative set, both
 * stored by id. The typed sets and the combined Declaration are derived from those ids and kept
 * out of JSON. Each id setter skips an unchanged value and otherwise notifies the matching set and
 * Declaration, so views bound to either refresh.
 */
#nullable enable
using Norrorel.Framework.Attributes;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs.Labels;

public class PreviewSettingsCombination : PreviewSettingsBase
{
    private int _declarationSetId;
    private int? _alternativeSetId;

    [DatabaseField]
    [JsonProperty("DeclarationSetId")]
    public int DeclarationSetId
    {
        get => _declarationSetId;
        set
        {
            if (_declarationSetId == value)
            {
                return;
            }

            _declarationSetId = value;
            NotifyOfPropertyChange(nameof(DeclarationSet));
            // Declaration is built from both set ids, so a change to either id must notify it.
            NotifyOfPropertyChange(nameof(Declaration));
            NotifyOfPropertyChange(nameof(DeclarationSetId));
        }
    }

    [JsonIgnore]
    [FieldToken("Field_DeclarationSet")]
    public ListDeclarationSet DeclarationSet => GetListObject<ListDeclarationSet>(DeclarationSetId);

    [DatabaseField]
    [JsonProperty("AlternativeSetId")]
    public int? AlternativeSetId
    {
        get => _alternativeSetId;
        set
        {
            if (_alternativeSetId == value)
            {
                return;
            }

            _alternativeSetId = value;
            NotifyOfPropertyChange(nameof(AlternativeSet));
            NotifyOfPropertyChange(nameof(Declaration));
            NotifyOfPropertyChange(nameof(AlternativeSetId));
        }
    }

    [JsonIgnore]
    [FieldToken("Field_AlternativeSet")]
    public ListAlternativeSet? AlternativeSet => GetListObject<ListAlternativeSet>(AlternativeSetId);

    [JsonIgnore]
    public LabelDeclaration Declaration => new(DeclarationSetId, AlternativeSetId);
}
