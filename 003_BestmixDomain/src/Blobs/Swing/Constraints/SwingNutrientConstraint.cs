/*
 * Describes one nutrient constraint of a swing: the nutrient id, an active flag, and optional
 * minimum and maximum values exposed through IHasMinMax. The nutrient id alone is the domain key,
 * so entries are told apart by nutrient only. Each setter stores and notifies only when the value
 * actually changes.
 */
using System;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjectInterfaces;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs.Swing.Constraints
{
    public sealed class SwingNutrientConstraint : BlobValue, IHasMinMax
    {
        private int _nutrientId;
        private bool _active;
        private double? _minimum;
        private double? _maximum;

        [DatabaseField]
        [DomainKeyField(1)]
        [JsonProperty("NId")]
        public int NutrientId
        {
            get
            {
                return this._nutrientId;
            }
            set
            {
                if (this._nutrientId != value)
                {
                    // Only the id feeds the key, so this is the one setter that also announces
                    // DomainKey.
                    this._nutrientId = value;
                    this.NotifyOfPropertyChange("DomainKey");
                    this.NotifyOfPropertyChange("NutrientId");
                }
            }
        }

        [JsonProperty("Active")]
        [DatabaseField]
        public bool Active
        {
            get
            {
                return this._active;
            }
            set
            {
                if (this._active != value)
                {
                    this._active = value;
                    this.NotifyOfPropertyChange("Active");
                }
            }
        }

        [JsonProperty("Min")]
        [DatabaseField]
        public double? Minimum
        {
            get
            {
                return this._minimum;
            }
            set
            {
                // The boxed comparison sees null and null as equal but null and 0 as different, so
                // moving a bound from unset to zero is announced.
                if (!object.Equals(this._minimum, value))
                {
                    this._minimum = value;
                    this.NotifyOfPropertyChange("Minimum");
                }
            }
        }

        [DatabaseField]
        [JsonProperty("Max")]
        public double? Maximum
        {
            get
            {
                return this._maximum;
            }
            set
            {
                if (!object.Equals(this._maximum, value))
                {
                    this._maximum = value;
                    this.NotifyOfPropertyChange("Maximum");
                }
            }
        }

        [JsonIgnore]
        public override string DomainKey
        {
            get
            {
                // A single-part key; the flag and bounds can change without the key changing.
                return OverwritableObject.CreateDomainKey((object)this.NutrientId);
            }
        }
    }
}
