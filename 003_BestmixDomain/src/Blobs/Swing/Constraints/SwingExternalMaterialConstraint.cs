/*
 * Describes one external-material constraint of a swing: which external constraint it refers to,
 * whether it is active, and optional minimum and maximum values. The external constraint id is the
 * sole domain key, so entries are told apart by that id alone. Each setter stores and notifies
 * only when the value actually changes.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Newtonsoft.Json;
using System;

namespace Bestmix.Domain.Blobs.Swing.Constraints
{
    public class SwingExternalMaterialConstraint : BlobValue
    {
        private int _externalConstraintId;
        private bool _active;
        private double? _minimum;
        private double? _maximum;

        [JsonProperty("ECId")]
        [DatabaseField]
        [DomainKeyField(1)]
        public int ExternalConstraintId
        {
            get
            {
                return this._externalConstraintId;
            }
            set
            {
                if (this._externalConstraintId != value)
                {
                    // Changing the id changes the key, so DomainKey is announced along with the
                    // id.
                    this._externalConstraintId = value;
                    this.NotifyOfPropertyChange("DomainKey");
                    this.NotifyOfPropertyChange("ExternalConstraintId");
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
                // Comparing the nullable values through object.Equals treats two nulls as equal
                // and a null against a number as different, so setting null on an unset bound
                // raises no notice.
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
                // Built from the id only; Active and the bounds play no part, so changing them
                // leaves the key unchanged.
                return OverwritableObject.CreateDomainKey((object)this.ExternalConstraintId);
            }
        }
    }
}
