/*
 * Preview settings that also select an allergen set by id. The set object is looked up from that
 * id, so the id setter notifies AllergenSet too.
 */
#nullable enable
using Norrorel.Framework.Attributes;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs.Labels;

public class PreviewSettingsAllergens : PreviewSettingsBase
{
    private int _allergenSetId;

    [DatabaseField]
    [JsonProperty("AllergenSetId")]
    public int AllergenSetId
    {
        get => _allergenSetId;
        set
        {
            if (_allergenSetId == value)
            {
                return;
            }

            _allergenSetId = value;
            NotifyOfPropertyChange(nameof(AllergenSet));
            NotifyOfPropertyChange(nameof(AllergenSetId));
        }
    }

    [JsonIgnore]
    [FieldToken("Field_AllergenSet")]
    public ListAllergenSet AllergenSet => GetListObject<ListAllergenSet>(AllergenSetId);
}
