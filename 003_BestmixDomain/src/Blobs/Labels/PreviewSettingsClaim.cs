/*
 * Preview settings that select a claim set by id. The set object is looked up from that id, so the
 * setter notifies ClaimSet too.
 */
#nullable enable
using Norrorel.Framework.Attributes;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs.Labels;

public class PreviewSettingsClaim : PreviewSettingsBase
{
    private int _claimSetId;

    [DatabaseField]
    [JsonProperty("ClaimSetId")]
    public int ClaimSetId
    {
        get => _claimSetId;
        set
        {
            if (_claimSetId == value)
            {
                return;
            }

            _claimSetId = value;
            NotifyOfPropertyChange(nameof(ClaimSet));
            NotifyOfPropertyChange(nameof(ClaimSetId));
        }
    }

    [JsonIgnore]
    [FieldToken("Field_ClaimSet")]
    public ListClaimSet ClaimSet => GetListObject<ListClaimSet>(ClaimSetId);
}
