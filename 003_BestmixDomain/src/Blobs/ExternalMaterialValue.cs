/*
 * Stores the computed amounts for one external constraint as a blob value, and groups such values
 * in a collection that is looked up by constraint id. Each property setter returns early when the
 * value is unchanged. Otherwise it stores the value and raises change notices for itself and for
 * the read-only properties derived from it, so HasValue, DomainKey and ExternalConstraint are
 * reported as changed when their inputs change. The domain key is built from Id alone, so the id
 * is the only input Find needs.
 */
using System.Collections.Generic;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Bestmix.Domain.ListObjects;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    public class ExternalMaterialValue : BlobValue
    {
        private int id;
        private double? amountAbsolute;
        private double? amountAbsoluteDM;
        private double? amountAbsoluteRef;
        private double? amountPercentage;
        private double? amountPercentageDM;
        private double? amountPercentageRef;
        private double? amountPercentageConcentrate;
        private double? allocatedQuantity;
        private int? ingredientsUsed;

        /// <summary>
        /// Id is the only domain-key part and also selects the linked list object, so changing it
        /// announces DomainKey and ExternalConstraint as well as itself.
        /// </summary>
        [DomainKeyField(1), RequiredField, ProtectedField, DatabaseField]
        [JsonProperty("Id")]
        [FieldToken("Field_ExternalConstraint")]
        public int Id
        {
            get => id;
            set
            {
                // Returning on an equal value means that assigning the current id again raises no
                // change notices.
                if (id == value)
                    return;
                id = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(ExternalConstraint));
                NotifyOfPropertyChange(nameof(Id));
            }
        }

        [DatabaseField]
        [JsonProperty("Abs")]
        public double? AmountAbsolute
        {
            get => amountAbsolute;
            set
            {
                if (amountAbsolute == value)
                    return;
                amountAbsolute = value;
                // HasValue reads every amount field, so each amount setter announces it. The other
                // amount setters below follow the same pattern.
                NotifyOfPropertyChange(nameof(HasValue));
                NotifyOfPropertyChange(nameof(AmountAbsolute));
            }
        }

        [DatabaseField]
        [JsonProperty("AbsDm")]
        public double? AmountAbsoluteDM
        {
            get => amountAbsoluteDM;
            set
            {
                if (amountAbsoluteDM == value)
                    return;
                amountAbsoluteDM = value;
                NotifyOfPropertyChange(nameof(HasValue));
                NotifyOfPropertyChange(nameof(AmountAbsoluteDM));
            }
        }

        [DatabaseField]
        [JsonProperty("AbsRef")]
        public double? AmountAbsoluteRef
        {
            get => amountAbsoluteRef;
            set
            {
                if (amountAbsoluteRef == value)
                    return;
                amountAbsoluteRef = value;
                NotifyOfPropertyChange(nameof(HasValue));
                NotifyOfPropertyChange(nameof(AmountAbsoluteRef));
            }
        }

        [DatabaseField]
        [JsonProperty("Perc")]
        public double? AmountPercentage
        {
            get => amountPercentage;
            set
            {
                if (amountPercentage == value)
                    return;
                amountPercentage = value;
                NotifyOfPropertyChange(nameof(HasValue));
                NotifyOfPropertyChange(nameof(AmountPercentage));
            }
        }

        [DatabaseField]
        [JsonProperty("PercDm")]
        public double? AmountPercentageDM
        {
            get => amountPercentageDM;
            set
            {
                if (amountPercentageDM == value)
                    return;
                amountPercentageDM = value;
                NotifyOfPropertyChange(nameof(HasValue));
                NotifyOfPropertyChange(nameof(AmountPercentageDM));
            }
        }

        [DatabaseField]
        [JsonProperty("PercRef")]
        public double? AmountPercentageRef
        {
            get => amountPercentageRef;
            set
            {
                if (amountPercentageRef == value)
                    return;
                amountPercentageRef = value;
                NotifyOfPropertyChange(nameof(HasValue));
                NotifyOfPropertyChange(nameof(AmountPercentageRef));
            }
        }

        [DatabaseField]
        [JsonProperty("PercConc")]
        public double? AmountPercentageConcentrate
        {
            get => amountPercentageConcentrate;
            set
            {
                if (amountPercentageConcentrate == value)
                    return;
                amountPercentageConcentrate = value;
                NotifyOfPropertyChange(nameof(HasValue));
                NotifyOfPropertyChange(nameof(AmountPercentageConcentrate));
            }
        }

        [DatabaseField]
        [JsonProperty("AllQ")]
        public double? AllocatedQuantity
        {
            get => allocatedQuantity;
            set
            {
                if (allocatedQuantity == value)
                    return;
                allocatedQuantity = value;
                NotifyOfPropertyChange(nameof(HasValue));
                NotifyOfPropertyChange(nameof(AllocatedQuantity));
            }
        }

        /// <summary>
        /// Unlike the amounts, this count makes HasValue true only when it is above zero, so a
        /// value of 0 is treated the same as null.
        /// </summary>
        [DatabaseField]
        [JsonProperty("IngUsed")]
        public int? IngredientsUsed
        {
            get => ingredientsUsed;
            set
            {
                if (ingredientsUsed == value)
                    return;
                ingredientsUsed = value;
                NotifyOfPropertyChange(nameof(HasValue));
                NotifyOfPropertyChange(nameof(IngredientsUsed));
            }
        }

        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Id);

        /// <summary>
        /// Looked up through GetListObject by Id on every read rather than kept in a field.
        /// </summary>
        [JsonIgnore]
        public ListExternalConstraint ExternalConstraint => GetListObject<ListExternalConstraint>(Id);

        /// <summary>
        /// For the amounts, only null counts as missing, so AmountAbsolute = 0.0 makes this true.
        /// With every amount null, IngredientsUsed = 0 or null gives false, because the lifted
        /// comparison null &gt; 0 is false.
        /// </summary>
        [JsonIgnore]
        public bool HasValue => AmountAbsolute !=null || AmountAbsoluteDM !=null || AmountAbsoluteRef !=null ||
                                AmountPercentage !=null || AmountPercentageDM !=null || AmountPercentageRef !=null ||
                                AmountPercentageConcentrate !=null || AllocatedQuantity !=null ||
                                IngredientsUsed > 0;
    }

    public class ExternalMaterialValueCollection : BlobValueCollection<ExternalMaterialValue>
    {
        public ExternalMaterialValueCollection() { }

        public ExternalMaterialValueCollection(IEnumerable<ExternalMaterialValue> content)
        {
            AddRange(content);
        }

        /// <summary>
        /// The key is built by OverwritableObject.CreateDomainKey from the given id and passed to
        /// GetByDomainKey, so that method decides what is returned when no entry matches.
        /// </summary>
        public ExternalMaterialValue Find(int externalConstraintId)
        {
            return GetByDomainKey(OverwritableObject.CreateDomainKey(externalConstraintId));
        }
    }
}
