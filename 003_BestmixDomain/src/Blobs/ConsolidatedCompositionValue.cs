/*
 * Holds one ingredient's entry in a consolidated composition: an ingredient id, a concentrate
 * flag, a weight, a percentage and seven reference amounts, all but the first two as nullable
 * doubles. Every setter stores the new value and calls NotifyOfPropertyChange only when the value
 * differs. A setter also names the computed properties that depend on its value (Ingredient,
 * DomainKey, VisualAmountPercentage). IngredientId and IsConsolidatedConcentrate together make up
 * DomainKey. ReplaceReferenceValues and ClearReferenceValues change the reference group as a
 * whole, going through the same setters.
 */
using Bestmix.Domain.ListObjects;
using System;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Attributes;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    public class ConsolidatedCompositionValue : BlobValue
    {
        /// <summary>
        /// Backing fields for the properties below. The double? amounts start as null, and only the
        /// setters change them, so every change passes an equality guard.
        /// </summary>
        private int ingredientId;
        private bool isConsolidatedConcentrate;
        private double? ingoingWeight;
        private double? percentage;
        private double? visualAmountAbsoluteDMMain;
        private double? roundedWeight;      
        private double? referenceAmountAbsolute;
        private double? referenceAmountAbsoluteDM;
        private double? referenceAmountAbsoluteRef;
        private double? referenceAmountPercentage;
        private double? referenceAmountPercentageDM;
        private double? referenceAmountPercentageRef;
        private double? referencePercentageConcentrate;


        /// <summary>
        /// Leaves IngredientId at 0, IsConsolidatedConcentrate false and every amount null; values
        /// can be set afterwards through the setters.
        /// </summary>
        public ConsolidatedCompositionValue()
        {

        }

        /// <summary>
        /// Assigns through the setters rather than the fields, so a nonzero id or a true flag calls
        /// NotifyOfPropertyChange; an id of 0 with false matches the defaults and notifies nothing.
        /// </summary>
        public ConsolidatedCompositionValue(int ingredientId, bool isConsolidatedConcentrate)
        {
            IngredientId = ingredientId;
            IsConsolidatedConcentrate = isConsolidatedConcentrate;
        }

        /// <summary>
        /// First part of the domain key, serialized under the short JSON name Id.
        /// </summary>
        [DatabaseField]
        [JsonProperty("Id")]
        [DomainKeyField(1)]
        public int IngredientId
        {
            get { return ingredientId; }
            set
            {
                // Equal values return early, so an unchanged id raises no notifications.
                if (ingredientId == value) return;
                ingredientId = value;
                // Ingredient and DomainKey are both computed from the id, so they are named
                // alongside it.
                NotifyOfPropertyChange(nameof(Ingredient));
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(IngredientId));
            }
        }

        /// <summary>
        /// Looked up from IngredientId on every read and left out of JSON, so only the id is
        /// serialized.
        /// </summary>
        [JsonIgnore]
        public ListIngredient Ingredient { get { return GetListObject<ListIngredient>(IngredientId, true); } }

        /// <summary>
        /// Second part of the domain key, after IngredientId; the same ingredient with the flag
        /// true and with it false passes different arguments to CreateDomainKey.
        /// </summary>
        [DatabaseField]
        [JsonProperty("C")]
        [DomainKeyField(2)]
        public bool IsConsolidatedConcentrate
        {
            get
            {
                return isConsolidatedConcentrate;
            }
            set
            {
                if (isConsolidatedConcentrate == value) return;
                isConsolidatedConcentrate = value;
                // DomainKey depends on this flag, so it is notified as well.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(IsConsolidatedConcentrate));
            }
        }

        [DatabaseField]
        [JsonProperty("Wei")]
        public double? IngoingWeight
        {
            get { return ingoingWeight; }
            set
            {
                // Nullable.Equals treats two nulls as equal and a null against a number as
                // different, so clearing a value to null notifies, while setting null again does
                // not.
                if (Nullable.Equals(ingoingWeight, value)) return;
                ingoingWeight = value;
                NotifyOfPropertyChange(nameof(IngoingWeight));
            }
        }

        [DatabaseField]
        [JsonProperty("%")]
        public double? Percentage
        {
            get { return percentage; }
            set
            {
                if (Nullable.Equals(percentage, value)) return;
                percentage = value;
                // VisualAmountPercentage is derived from Percentage, so it is notified with every
                // real change.
                NotifyOfPropertyChange(nameof(VisualAmountPercentage));
                NotifyOfPropertyChange(nameof(Percentage));
            }
        }

        /// <summary>
        /// Scales the stored fraction to percent: 0.125 gives 12.5. A null Percentage gives null
        /// because the multiplication is lifted.
        /// </summary>
        [JsonIgnore]
        public double? VisualAmountPercentage => Percentage * 100.0;

        /// <summary>
        /// Unlike the other value properties, this one and RoundedWeight carry only a JSON name and
        /// no DatabaseField attribute.
        /// </summary>
        [JsonProperty("VAbDm")]
        public double? VisualAmountAbsoluteDMMain
        {
            get { return visualAmountAbsoluteDMMain; }
            set
            {
                if (Nullable.Equals(visualAmountAbsoluteDMMain, value)) return;
                visualAmountAbsoluteDMMain = value;
                NotifyOfPropertyChange(nameof(VisualAmountAbsoluteDMMain));
            }
        }
              
        [JsonProperty("RW")]
        public double? RoundedWeight
        {
            get => roundedWeight;
            set
            {
                if (Nullable.Equals(roundedWeight, value)) return;
                roundedWeight = value;
                NotifyOfPropertyChange(nameof(RoundedWeight));
            }
        }

        /// <summary>
        /// The seven Reference properties from here on form the group that ReplaceReferenceValues
        /// and ClearReferenceValues handle together.
        /// </summary>
        [DatabaseField]
        [JsonProperty("RefAbs")]
        public double? ReferenceAmountAbsolute
        {
            get => referenceAmountAbsolute;
            set
            {
                if (Nullable.Equals(referenceAmountAbsolute, value)) return;
                referenceAmountAbsolute = value;
                NotifyOfPropertyChange(nameof(ReferenceAmountAbsolute));
            }
        }

        [DatabaseField]
        [JsonProperty("RefAbsDm")]
        public double? ReferenceAmountAbsoluteDM
        {
            get => referenceAmountAbsoluteDM;
            set
            {
                if (Nullable.Equals(referenceAmountAbsoluteDM, value)) return;
                referenceAmountAbsoluteDM = value;
                NotifyOfPropertyChange(nameof(ReferenceAmountAbsoluteDM));
            }
        }

        [DatabaseField]
        [JsonProperty("RefAbsRef")]
        public double? ReferenceAmountAbsoluteRef
        {
            get => referenceAmountAbsoluteRef;
            set
            {
                if (Nullable.Equals(referenceAmountAbsoluteRef, value)) return;
                referenceAmountAbsoluteRef = value;
                NotifyOfPropertyChange(nameof(ReferenceAmountAbsoluteRef));
            }
        }

        [DatabaseField]
        [JsonProperty("RefPerc")]
        public double? ReferenceAmountPercentage
        {
            get => referenceAmountPercentage;
            set
            {
                if (Nullable.Equals(referenceAmountPercentage, value)) return;
                referenceAmountPercentage = value;
                NotifyOfPropertyChange(nameof(ReferenceAmountPercentage));
            }
        }

        [DatabaseField]
        [JsonProperty("RefPercDm")]
        public double? ReferenceAmountPercentageDM
        {
            get => referenceAmountPercentageDM;
            set
            {
                if (Nullable.Equals(referenceAmountPercentageDM, value)) return;
                referenceAmountPercentageDM = value;
                NotifyOfPropertyChange(nameof(ReferenceAmountPercentageDM));
            }
        }

        [DatabaseField]
        [JsonProperty("RefPercRef")]
        public double? ReferenceAmountPercentageRef
        {
            get => referenceAmountPercentageRef;
            set
            {
                if (Nullable.Equals(referenceAmountPercentageRef, value)) return;
                referenceAmountPercentageRef = value;
                NotifyOfPropertyChange(nameof(ReferenceAmountPercentageRef));
            }
        }

        [DatabaseField]
        [JsonProperty("RefPercConc")]
        public double? ReferencePercentageConcentrate
        {
            get => referencePercentageConcentrate;
            set
            {
                if (Nullable.Equals(referencePercentageConcentrate, value)) return;
                referencePercentageConcentrate = value;
                NotifyOfPropertyChange(nameof(ReferencePercentageConcentrate));
            }
        }


        /// <summary>
        /// Copies all seven reference values from sourceValue through the setters, so only those
        /// that differ notify; the id, flag, weight, percentage and visual and rounded amounts stay
        /// as they are. sourceValue must not be null, or the first read throws
        /// NullReferenceException.
        /// </summary>
        public void ReplaceReferenceValues(ConsolidatedCompositionValue sourceValue)
        {
            ReferenceAmountAbsolute = sourceValue.ReferenceAmountAbsolute;
            ReferenceAmountAbsoluteDM = sourceValue.ReferenceAmountAbsoluteDM;
            ReferenceAmountAbsoluteRef = sourceValue.ReferenceAmountAbsoluteRef;
            ReferenceAmountPercentage = sourceValue.ReferenceAmountPercentage;
            ReferenceAmountPercentageDM = sourceValue.ReferenceAmountPercentageDM;
            ReferenceAmountPercentageRef = sourceValue.ReferenceAmountPercentageRef;
            ReferencePercentageConcentrate = sourceValue.ReferencePercentageConcentrate;
        }

        /// <summary>
        /// Sets the same seven reference values to null; values already null raise no notification.
        /// </summary>
        public void ClearReferenceValues()
        {
            ReferenceAmountAbsolute = null;
            ReferenceAmountAbsoluteDM = null;
            ReferenceAmountAbsoluteRef = null;
            ReferenceAmountPercentage = null;
            ReferenceAmountPercentageDM = null;
            ReferenceAmountPercentageRef = null;
            ReferencePercentageConcentrate = null;
        }

        /// <summary>
        /// Built from the two DomainKeyField properties in their key order and recomputed on each
        /// read rather than stored, so their setters notify DomainKey.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey
        {
            get
            {
                return CreateDomainKey(IngredientId, IsConsolidatedConcentrate);
            }
        }
    }
}
