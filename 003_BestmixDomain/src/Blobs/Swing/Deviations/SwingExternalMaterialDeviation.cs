/*
 * Pairs an external constraint id with the SwingDeviation that applies to it, as an element of
 * SwingExternalMaterialDeviationCollection. The id is the element's only key field, so DomainKey
 * and lookups by id follow it.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs.Swing.Deviations
{
    public class SwingExternalMaterialDeviation : BlobValue, IHasSwingDeviation
    {
        private int _externalConstraintId;
        [JsonProperty("ECId")]
        [DatabaseField]
        [DomainKeyField(1)]
        public int ExternalConstraintId
        {
            get { return _externalConstraintId; }
            set
            {
                // Setting the same id does nothing; a real change also reports DomainKey, because
                // DomainKey is built from this id.
                if (_externalConstraintId == value) return;
                _externalConstraintId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(ExternalConstraintId));
            }
        }

        private SwingDeviation _swingDeviation;

        [JsonProperty("SD")]
        [DatabaseField]
        public SwingDeviation SwingDeviation
        {
            get { return _swingDeviation; }
            set
            {
                // Equals(object, object) treats two nulls as equal, so clearing a deviation that
                // is already null raises no notification.
                if (Equals(_swingDeviation, value)) return;
                _swingDeviation = value;
                NotifyOfPropertyChange(nameof(SwingDeviation));
            }
        }

        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(ExternalConstraintId);
    }
}
