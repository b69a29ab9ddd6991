/*
 * Represents one cost-sensitivity row for an internal material, identified by the pair Id and
 * DomainSubTypeName, with three nullable cost values. DomainKey is built from both parts on each
 * read and left out of JSON. Setting either part raises a DomainKey notification before its own.
 */
using System;
using Bestmix.Domain.DomainObjectInterfaces;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    public class SensitivityInternalMaterial:BlobValue, IHasCostSensitivity
    {
        private int id;
        private string domainSubTypeName;
        private double? costUnit;
        private double? costFrom;
        private double? costTill;

        public SensitivityInternalMaterial()
        {
        }

        /// <summary>
        /// Calling new SensitivityInternalMaterial("X", 5) sets the name (null to "X") and then Id
        /// (0 to 5), so DomainKey is announced twice. Passing null and 0 announces nothing.
        /// </summary>
        public SensitivityInternalMaterial(string domainSubTypeName, int id)
        {
            DomainSubTypeName = domainSubTypeName;
            Id = id;
        }

        [JsonIgnore]
        public override string DomainKey
        {
            // The argument order, Id then DomainSubTypeName, matches DomainKeyField positions 1
            // and 2.
            get { return CreateDomainKey(Id, DomainSubTypeName); }
        }

        [ProtectedField]
        [DomainKeyField( 1 )]
        [JsonProperty("Id")]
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
        /// RequiredField sits on DomainSubTypeName here rather than on Id, and the JSON key is ET.
        /// </summary>
        [ProtectedField]
        [RequiredField]
        [DomainKeyField( 2 )]
        [DatabaseField]
        [JsonProperty("ET")]
        public string DomainSubTypeName
        {
            get { return domainSubTypeName; }
            set
            {
                // The comparison is ordinal, so a change of case alone changes the key and raises
                // both notifications.
                if (string.Equals(domainSubTypeName, value, StringComparison.Ordinal)) return;
                domainSubTypeName = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("DomainSubTypeName");
            }
        }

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
