/*
 * A persisted parameter selection with an optional priority. The parameter id is its single domain
 * key part, so its setter also announces DomainKey and Parameter, both computed from the id.
 */
namespace Bestmix.Domain.Blobs.CustomerTemplate;

using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

public class LivestockParameterSelectionValue : BlobValue
{
    private int _parameterId;
    private int? _priority;

    public override string DomainKey => CreateDomainKey(ParameterId);

    public LivestockParameterSelectionValue() { }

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
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(Parameter));
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Looked up on each read from the current id and left out of JSON.
    /// </summary>
    [JsonIgnore]
    public ListParameter Parameter => GetListObject<ListParameter>(ParameterId);

    [DatabaseField]
    [JsonProperty("Prio")]
    public int? Priority
    {
        get => _priority;
        set
        {
            // Equals on the boxed nullable values treats two nulls as equal, so setting null again
            // raises no notice, while null against a number counts as a change.
            if (Equals(_priority, value)) return;

            _priority = value;
            NotifyOfPropertyChange();
        }
    }
}
