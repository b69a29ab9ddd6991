/*
 * Wraps one NutrientConstraint so that a same-type view can edit it without repeating its
 * constraint type. Each limit property reads from and writes to the wrapped object. It raises its
 * change notification on the wrapper only when the value actually changes. The wrapper holds a
 * reference to the constraint, so a change made here is visible in the
 * NutrientConstraintCollection the item came from. Inside one
 * NutrientConstraintForSameTypeCollection every item shares a ConstraintTypeName, so the key is
 * built from the nutrient id alone.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    public class NutrientConstraintForSameType : BlobValue
    {
        /// <summary>
        /// Set only by the second constructor, and every property below dereferences it, so it must
        /// be non-null before any of them is read or written.
        /// </summary>
        public readonly NutrientConstraint NutrientConstraint;

        [JsonIgnore]
        public override string DomainKey => OverwritableObject.CreateDomainKey(NutrientId);

        public NutrientConstraintForSameType()
        {
        }

        public NutrientConstraintForSameType(NutrientConstraint nutrientConstraint)
        {
            NutrientConstraint = nutrientConstraint;
        }

        /// <summary>
        /// Read straight from the wrapped constraint, so the key follows that constraint's
        /// NutrientId, and the wrapper raises no notification when it changes.
        /// </summary>
        [JsonIgnore]
        [DomainKeyField(1)]
        public int NutrientId => NutrientConstraint.NutrientId;

        /// <summary>
        /// The comparison goes through the getter, so it checks the wrapped constraint's current
        /// value, and an equal assignment neither writes nor notifies.
        /// </summary>
        [JsonIgnore]
        public bool Use
        {
            get
            {
                return NutrientConstraint.Use;
            }
            set
            {
                if (Use == value)
                {
                    return;
                }
                NutrientConstraint.Use = value;
                NotifyOfPropertyChange(() => Use);
            }
        }

        /// <summary>
        /// Equals on nullable doubles treats two nulls as equal, so clearing a limit that is
        /// already empty does nothing. The limit properties below follow the same pattern.
        /// </summary>
        [JsonIgnore]
        public double? Minimum
        {
            get
            {
                return NutrientConstraint.Minimum;
            }
            set
            {
                if (Equals(Minimum, value))
                {
                    return;
                }
                NutrientConstraint.Minimum = value;
                NotifyOfPropertyChange(() => Minimum);
            }
        }

        [JsonIgnore]
        public double? Maximum
        {
            get
            {
                return NutrientConstraint.Maximum;
            }
            set
            {
                if (Equals(Maximum, value))
                {
                    return;
                }
                NutrientConstraint.Maximum = value;
                NotifyOfPropertyChange(() => Maximum);
            }
        }

        /// <summary>
        /// Like every forwarded property here, this is marked JsonIgnore, so Json.NET does not
        /// write it out as part of the wrapper.
        /// </summary>
        [JsonIgnore]
        public double? MinimumGuaranteed
        {
            get
            {
                return NutrientConstraint.MinimumGuaranteed;
            }
            set
            {
                if (Equals(MinimumGuaranteed, value))
                {
                    return;
                }
                NutrientConstraint.MinimumGuaranteed = value;
                NotifyOfPropertyChange(() => MinimumGuaranteed);
            }
        }

        [JsonIgnore]
        public double? MaximumGuaranteed
        {
            get
            {
                return NutrientConstraint.MaximumGuaranteed;
            }
            set
            {
                if (Equals(MaximumGuaranteed, value))
                {
                    return;
                }
                NutrientConstraint.MaximumGuaranteed = value;
                NotifyOfPropertyChange(() => MaximumGuaranteed);
            }
        }

        [JsonIgnore]
        public double? LowerLimit
        {
            get
            {
                return NutrientConstraint.LowerLimit;
            }
            set
            {
                if (Equals(LowerLimit, value))
                {
                    return;
                }
                NutrientConstraint.LowerLimit = value;
                NotifyOfPropertyChange(() => LowerLimit);
            }
        }

        [JsonIgnore]
        public double? UpperLimit
        {
            get
            {
                return NutrientConstraint.UpperLimit;
            }
            set
            {
                if (Equals(UpperLimit, value))
                {
                    return;
                }
                NutrientConstraint.UpperLimit = value;
                NotifyOfPropertyChange(() => UpperLimit);
            }
        }

        [JsonIgnore]
        public double? Target
        {
            get
            {
                return NutrientConstraint.Target;
            }
            set
            {
                if (Equals(Target, value))
                {
                    return;
                }
                NutrientConstraint.Target = value;
                NotifyOfPropertyChange(() => Target);
            }
        }
    }
}
