/*
 * Stores the id of a selected serving together with a collection of serving entity ids, and
 * resolves the selection to its list object on demand.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;

using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;

using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    public class ServingsValue : BlobObject
    {
        public ServingsValue()
        {
            // Starts with an empty collection typed to the Serving domain type, so ServingsValues
            // is non-null after default construction until a caller assigns null.
            this.ServingsValues = new BlockingEntityIdBlobCollection(BestmixDomainType.Serving);
        }

        private int? selectedServingId;

        [JsonProperty(PropertyName = "SSID")]
        [DatabaseField]
        public int? SelectedServingId
        {
            get => this.selectedServingId;
            set
            {
                if (this.selectedServingId == value)
                {
                    return;
                }
                this.selectedServingId = value;
                // SelectedServing is looked up from this id, so it is re-announced whenever the id
                // changes.
                this.NotifyOfPropertyChange(nameof(SelectedServing));
                this.NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public ListServing SelectedServing => this.GetListObject<ListServing>(this.SelectedServingId);

        private BlockingEntityIdBlobCollection servingsValues;

        [DatabaseField]
        [JsonProperty(PropertyName = "S")]
        public BlockingEntityIdBlobCollection ServingsValues
        {
            get => this.servingsValues;
            set
            {
                // The static object.Equals is null-safe on both sides and uses reference equality
                // unless the collection overrides Equals.
                if (Equals(this.servingsValues, value))
                {
                    return;
                }
                this.servingsValues = value;
                this.NotifyOfPropertyChange();
            }
        }
    }
}
