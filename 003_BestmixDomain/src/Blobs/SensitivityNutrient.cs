/*
 * Holds cost-sensitivity settings for one nutrient under one constraint type, with three optional
 * cost figures. The pair ConstraintTypeName and NutrientId forms DomainKey, derived on each read.
 * Each setter skips unchanged values, and the identity setters also re-announce DomainKey. It has
 * no price or percentage fields, and its key has two parts where SensitivityMaterial has three.
 */
using System;

using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjectInterfaces;

using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    public class SensitivityNutrient : BlobValue, IHasCostSensitivity
    {
        /// <summary>
        /// Key order is constraint type first, then nutrient id, matching the DomainKeyField
        /// numbering; the same nutrient under two constraint types yields two entries.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => OverwritableObject.CreateDomainKey(this.ConstraintTypeName, this.NutrientId);

        public SensitivityNutrient()
        {
        }

        /// <summary>
        /// Assigns through the property setters, so key notifications fire during construction
        /// whenever the values differ from the defaults, null and 0.
        /// </summary>
        public SensitivityNutrient(string constraintTypeName, int nutrientId)
        {
            this.ConstraintTypeName = constraintTypeName;
            this.NutrientId = nutrientId;
        }

        private string constraintTypeName;

        /// <summary>
        /// Unlike NutrientId, this key part has no RequiredField attribute.
        /// </summary>
        [JsonProperty(PropertyName = "ConstraintType")]
        [ProtectedField]
        [DomainKeyField(1)]
        [DatabaseField]
        public string ConstraintTypeName
        {
            get => this.constraintTypeName;
            set
            {
                if (string.Equals(this.constraintTypeName, value))
                {
                    return;
                }
                this.constraintTypeName = value;
                this.NotifyOfPropertyChange(nameof(DomainKey));
                this.NotifyOfPropertyChange(nameof(ConstraintTypeName));
            }
        }

        private int nutrientId;

        [ProtectedField]
        [DomainKeyField(2)]
        [JsonProperty(PropertyName = "Id")]
        [RequiredField]
        [DatabaseField]
        public int NutrientId
        {
            get => this.nutrientId;
            set
            {
                if (this.nutrientId == value)
                {
                    return;
                }
                this.nutrientId = value;
                this.NotifyOfPropertyChange(nameof(DomainKey));
                this.NotifyOfPropertyChange(nameof(NutrientId));
            }
        }

        private double? costUnit;

        [JsonProperty(PropertyName = "CU")]
        [DatabaseField]
        public double? CostUnit
        {
            get => this.costUnit;
            set
            {
                // Two nulls are equal under Nullable.Equals, so setting null on an empty cost does
                // nothing.
                if (Nullable.Equals(this.costUnit, value))
                {
                    return;
                }
                this.costUnit = value;
                this.NotifyOfPropertyChange();
            }
        }

        private double? costFrom;

        [JsonProperty(PropertyName = "CF")]
        [DatabaseField]
        public double? CostFrom
        {
            get => this.costFrom;
            set
            {
                if (Nullable.Equals(this.costFrom, value))
                {
                    return;
                }
                this.costFrom = value;
                this.NotifyOfPropertyChange();
            }
        }

        private double? costTill;

        [JsonProperty(PropertyName = "CT")]
        [DatabaseField]
        public double? CostTill
        {
            get => this.costTill;
            set
            {
                if (Nullable.Equals(this.costTill, value))
                {
                    return;
                }
                this.costTill = value;
                this.NotifyOfPropertyChange();
            }
        }
    }
}
