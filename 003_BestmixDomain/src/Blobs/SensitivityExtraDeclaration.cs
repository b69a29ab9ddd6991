/*
 * Represents one cost-sensitivity row for an extra declaration identified by PriorityId, holding
 * three nullable cost values. The key is PriorityId alone, stored in JSON as PId. DomainKey is
 * derived from it on each read and excluded from JSON.
 */
using System;
using Bestmix.Domain.DomainObjectInterfaces;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    public class SensitivityExtraDeclaration:BlobValue, IHasCostSensitivity
    {
        private int priorityId;
        private double? costUnit;
        private double? costFrom;
        private double? costTill;

        public SensitivityExtraDeclaration()
        {
        }

        public SensitivityExtraDeclaration(int priorityId)
        {
            PriorityId = priorityId;
        }

        [JsonIgnore]
        public override string DomainKey
        {
            get { return CreateDomainKey(PriorityId); }
        }

        [ProtectedField]
        [DomainKeyField( 1 )]
        [JsonProperty("PId")]
        [RequiredField]
        [DatabaseField]
        public int PriorityId
        {
            get { return priorityId; }
            set
            {
                // DomainKey has no setter of its own, so this is the only place its change is
                // announced. Equal values return early and announce nothing.
                if (priorityId == value) return;
                priorityId = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("PriorityId");
            }
        }

        [DatabaseField]
        [JsonProperty("CU")]
        public double? CostUnit
        {
            get { return costUnit; }
            set
            {
                // With Nullable.Equals, 2.0 to 2.0 or null to null is no change, but null to 0.0
                // is a change, so zero and unset stay distinct.
                if (Nullable.Equals(costUnit, value)) return;
                costUnit = value;
                NotifyOfPropertyChange("CostUnit");
            }
        }

        [DatabaseField]
        [JsonProperty("CF")]
        public double? CostFrom
        {
            get { return costFrom; }
            set
            {
                if (Nullable.Equals(costFrom, value)) return;
                costFrom = value;
                NotifyOfPropertyChange("CostFrom");
            }
        }

        [DatabaseField]
        [JsonProperty("CT")]
        public double? CostTill
        {
            get { return costTill; }
            set
            {
                if (Nullable.Equals(costTill, value)) return;
                costTill = value;
                NotifyOfPropertyChange("CostTill");
            }
        }
    }
}
