/*
 * Describes one material constraint of a swing: a material identified by its id plus a type name,
 * an active flag, and optional minimum and maximum values exposed through IHasMinMax. The id and
 * type name together make up both the domain key and the typed id, so both setters announce
 * MaterialTypedId and DomainKey when they change. The class is sealed, and each setter stores and
 * notifies only on a real change.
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
    public sealed class SwingMaterialConstraint : BlobValue, IHasMinMax
    {
        private int _materialId;
        private string _materialTypeName;
        private bool _active;
        private double? _minimum;
        private double? _maximum;

        [DatabaseField]
        [DomainKeyField(1)]
        [JsonProperty("MId")]
        public int MaterialId
        {
            get
            {
                return this._materialId;
            }
            set
            {
                // A material id alone is not unique here; the same id under two type names gives
                // two distinct keys and typed ids.
                if (this._materialId != value)
                {
                    this._materialId = value;
                    this.NotifyOfPropertyChange("MaterialTypedId");
                    this.NotifyOfPropertyChange("DomainKey");
                    this.NotifyOfPropertyChange("MaterialId");
                }
            }
        }

        [DomainKeyField(2)]
        [JsonProperty("MTN")]
        [DatabaseField]
        public string MaterialTypeName
        {
            get
            {
                return this._materialTypeName;
            }
            set
            {
                // Type names are compared ordinally, so a change in letter case alone counts as a
                // new name and a new key.
                if (!string.Equals(this._materialTypeName, value, StringComparison.Ordinal))
                {
                    this._materialTypeName = value;
                    this.NotifyOfPropertyChange("MaterialTypedId");
                    this.NotifyOfPropertyChange("DomainKey");
                    this.NotifyOfPropertyChange("MaterialTypeName");
                }
            }
        }

        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId
        {
            get
            {
                // Built on each read from the current name and id, so it never lags behind either
                // setter.
                return NorrorelTypedId.Create(this.MaterialTypeName, this.MaterialId);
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
                // object.Equals on the nullable bounds treats two nulls as equal, so clearing an
                // already unset bound raises no notice.
                if (!object.Equals(this._minimum, value))
                {
                    this._minimum = value;
                    this.NotifyOfPropertyChange("Minimum");
                }
            }
        }

        [JsonProperty("Max")]
        [DatabaseField]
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
                // The same two parts as MaterialTypedId, in id-then-name order matching the
                // DomainKeyField numbers.
                return OverwritableObject.CreateDomainKey((object)this.MaterialId, (object)this.MaterialTypeName);
            }
        }
    }
}
