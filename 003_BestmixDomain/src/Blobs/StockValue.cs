/*
 * Holds a stock quantity for one ingredient, keyed by ingredient id, with an optional description
 * overlay and a unit. Ingredient, Unit and the display strings are resolved from the stored ids on
 * each read, and each setter re-announces the derived members that depend on it.
 * IngredientDescription prefers the overlay text and falls back to the ingredient's own
 * description.
 */
using System;

using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;

using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;

using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    public class StockValue : BlobValue, IHasIngredientOverlayDescription, IHasIngredient
    {
        [JsonIgnore]
        public override string DomainKey => OverwritableObject.CreateDomainKey(this.IngredientId);

        private int ingredientId;

        [ProtectedField]
        [DomainKeyField(1)]
        [JsonProperty(PropertyName = "Id")]
        [DatabaseField]
        [FieldToken("Field_Ingredient")]
        public int IngredientId
        {
            get => this.ingredientId;
            set
            {
                if (this.ingredientId == value)
                {
                    return;
                }
                this.ingredientId = value;
                // Ingredient and IngredientDescription derive from the id, so they are notified
                // together with the key.
                this.NotifyOfPropertyChange(nameof(DomainKey));
                this.NotifyOfPropertyChange(nameof(Ingredient));
                this.NotifyOfPropertyChange(nameof(IngredientDescription));
                this.NotifyOfPropertyChange();
            }
        }

        private string ingredientOverlayDescription;

        /// <summary>
        /// Serialized under OvlDesc, but with no DatabaseField attribute, unlike IngredientId and
        /// Value.
        /// </summary>
        [JsonProperty(PropertyName = "OvlDesc")]
        public string IngredientOverlayDescription
        {
            get => this.ingredientOverlayDescription;
            set
            {
                if (string.Equals(this.ingredientOverlayDescription, value))
                {
                    return;
                }

                this.ingredientOverlayDescription = value;
                this.NotifyOfPropertyChange(nameof(IngredientDescription));
                this.NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public string IngredientDescription
        {
            get
            {
                // A whitespace-only overlay counts as absent, so an overlay of two spaces falls
                // back to the ingredient's DescriptionText.
                if (!string.IsNullOrWhiteSpace(this.IngredientOverlayDescription))
                {
                    return this.IngredientOverlayDescription;
                }
                // Yields null when no ingredient resolves for the id.
                return Ingredient?.DescriptionText;
            }
        }

        [JsonIgnore]
        public ListIngredient Ingredient => this.GetListObject<ListIngredient>(this.IngredientId);

        private double? setValue;

        [JsonProperty(PropertyName = "V")]
        [DatabaseField]
        [FieldToken("Value")]
        public double? Value
        {
            get => this.setValue;
            set
            {
                if (Nullable.Equals(this.setValue, value))
                {
                    return;
                }
                this.setValue = value;
                // Value has no derived members, so only its own change is raised.
                this.NotifyOfPropertyChange(nameof(Value));
            }
        }

        private double? visualValue;

        /// <summary>
        /// VisualValue and UnitId carry no DatabaseField attribute.
        /// </summary>
        public double? VisualValue
        {
            get => this.visualValue;
            set
            {
                if (Nullable.Equals(this.visualValue, value))
                {
                    return;
                }
                this.visualValue = value;
                this.NotifyOfPropertyChange();
            }
        }

        private int? unitId;

        public int? UnitId
        {
            get => this.unitId;
            set
            {
                if (this.unitId == value)
                {
                    return;
                }
                this.unitId = value;
                // Unit and DisplayUnit are looked up from this id, so both are notified.
                this.NotifyOfPropertyChange(nameof(Unit));
                this.NotifyOfPropertyChange(nameof(DisplayUnit));
                this.NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public ListUnit Unit => this.GetListObject<ListUnit>(this.UnitId);

        /// <summary>
        /// Never null: an empty string stands in when no unit resolves or its description is null.
        /// </summary>
        [JsonIgnore]
        public string DisplayUnit => this.Unit?.DescriptionOrNoDescription ?? "";
    }
}
