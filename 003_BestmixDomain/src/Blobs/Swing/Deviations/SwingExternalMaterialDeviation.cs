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
    /// <summary>
    /// The deviation for one external constraint. Its domain key is ExternalConstraintId, so there
    /// is one per constraint.
    /// </summary>
    public class SwingExternalMaterialDeviation : BlobValue, IHasSwingDeviation
    {
        private int vcc;
        [JsonProperty("ECId")]
        [DatabaseField]
        [DomainKeyField(1)]
        public int ExternalConstraintId
        {
            get { return vcc; }
            set
            {
                if (vcc == value) return;
                vcc = value;
                // DomainKey derives from ExternalConstraintId, so it is notified too.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(ExternalConstraintId));
            }
        }

        private SwingDeviation vcd;

        [JsonProperty("SD")]
        [DatabaseField]
        public SwingDeviation SwingDeviation
        {
            get { return vcd; }
            set
            {
                if (Equals(vcd, value)) return;
                vcd = value;
                NotifyOfPropertyChange(nameof(SwingDeviation));
            }
        }

        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(ExternalConstraintId);
    }
}
