/*
 * Represents one cost-sensitivity row for a material identified by an integer Id, holding three
 * nullable cost values. Setters store only changed values and then notify. Changing Id also
 * announces DomainKey, which is recomputed from Id on every read and kept out of JSON.
 */
using System;
using Bestmix.Domain.DomainObjectInterfaces;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    public class SensitivityExternalMaterial:BlobValue, IHasCostSensitivity
    {
        private int id;
        private double? costUnit;
        private double? costFrom;
        private double? costTill;

        public SensitivityExternalMaterial()
        {
        }

        /// <summary>
        /// Id is set through its setter, so passing 0 leaves the default value and raises nothing.
        /// </summary>
        public SensitivityExternalMaterial(int id)
        {
            Id = id;
        }

        [JsonIgnore]
        public override string DomainKey
        {
            get { return CreateDomainKey(Id); }
        }

        [ProtectedField]
        [DomainKeyField( 1 )]
        [JsonProperty("Id")]
        [RequiredField]
        [DatabaseField]
        public int Id
        {
            get { return id; }
            set
            {
                if (id == value) return;
                id = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("Id");
            }
        }

        /// <summary>
        /// Stored in JSON under the short key CU, while CostFrom and CostTill use CF and CT.
        /// Renaming the property keeps the stored key, but changing the attribute string changes
        /// which JSON key binds to this property.
        /// </summary>
        [DatabaseField]
        [JsonProperty("CU")]
        public double? CostUnit
        {
            get { return costUnit; }
            set
            {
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
