/*
 * Represents one cost-sensitivity row for a general constraint, keyed by the string
 * GeneralConstraintTypeName instead of a number, with three nullable cost values. The key property
 * is stored in JSON as PropName and carries ProtectedField and DomainKeyField but no RequiredField
 * attribute. DomainKey is rebuilt from the name on each read and kept out of JSON.
 */
using System;
using Bestmix.Domain.DomainObjectInterfaces;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    public class SensitivityGeneral : BlobValue, IHasCostSensitivity
    {
        private string generalConstraintTypeName;
        private double? costUnit;
        private double? costFrom;
        private double? costTill;

        public SensitivityGeneral()
        {
        }

        /// <summary>
        /// A null argument leaves the name null and raises nothing, because the setter sees no
        /// change.
        /// </summary>
        public SensitivityGeneral(string generalConstraintTypeName)
        {
            GeneralConstraintTypeName = generalConstraintTypeName;
        }

        [JsonIgnore]
        public override string DomainKey
        {
            get { return CreateDomainKey(GeneralConstraintTypeName); }
        }

        [JsonProperty("PropName")]
        [ProtectedField]
        [DomainKeyField( 1 )]
        [DatabaseField]
        public string GeneralConstraintTypeName
        {
            get { return generalConstraintTypeName; }
            set
            {
                // The comparison is ordinal, so a change of case alone, such as "A" to "a", counts
                // as a change and raises both notifications. Null to null does not count as a
                // change.
                if (string.Equals(generalConstraintTypeName, value, StringComparison.Ordinal)) return;
                generalConstraintTypeName = value;
                // DomainKey is announced first, because it has no setter and depends entirely on
                // this name.
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("GeneralConstraintTypeName");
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
