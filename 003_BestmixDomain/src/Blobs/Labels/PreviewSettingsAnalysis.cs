/*
 * Preview settings that select a nutrient set by id, as IHasNutrientSet requires. The set object
 * is looked up from the id, so the setter notifies NutrientSet as well.
 */
#nullable enable
using Norrorel.Framework.Attributes;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs.Labels;

public class PreviewSettingsAnalysis : PreviewSettingsBase, IHasNutrientSet
{
    private int _nutrientSetId;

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
}
