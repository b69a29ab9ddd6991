/*
 * Preview settings naming a required nutrient set and an optional second nutrient set,
 * NutrientSetForRi, both by id. Each id setter skips an unchanged value and notifies the matching
 * set, which GetListObject resolves on every read.
 */
#nullable enable
using Norrorel.Framework.Attributes;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs.Labels;

public class PreviewSettingsServing : PreviewSettingsBase, IHasNutrientSet
{
    private int _nutrientSetId;
    private int? _nutrientSetForRiId;

    [DatabaseField]
    [JsonProperty("NutrientSetId")]
    public int NutrientSetId
    {
        get => _nutrientSetId;
        set
        {
            if (_nutrientSetId == value)
            {
                return;
            }

            _nutrientSetId = value;
            NotifyOfPropertyChange(nameof(NutrientSet));
            NotifyOfPropertyChange(nameof(NutrientSetId));
        }
    }

    [JsonIgnore]
    [FieldToken("Field_NutrientSet")]
    public ListNutrientSet NutrientSet => GetListObject<ListNutrientSet>(NutrientSetId);

    [DatabaseField]
    [JsonProperty("NutrientSetForRiId")]
    public int? NutrientSetForRiId
    {
        get => _nutrientSetForRiId;
        set
        {
            if (_nutrientSetForRiId == value)
            {
                return;
            }

            _nutrientSetForRiId = value;
            NotifyOfPropertyChange(nameof(NutrientSetForRi));
            // The looked-up set must refresh whenever its id changes.
            NotifyOfPropertyChange(nameof(NutrientSetForRiId));
        }
    }

    [JsonIgnore]
    [FieldToken("Field_NutrientSetForRi")]
    public ListNutrientSet? NutrientSetForRi => GetListObject<ListNutrientSet>(NutrientSetForRiId);
}
