/*
 * Represents one price entry of a feed ingredient inside a price list. Current values (price,
 * fixed-cost surcharge, minimum, maximum) are kept next to copies of the values last saved, and
 * the state flags are derived from them instead of being stored. IsNew depends on the price-list
 * id being zero, IsDeleted on all four current values being null, and IsDirty on any current value
 * differing from its saved copy. MarkAsDeleted, MarkAsSaved and MarkAsNew move the entry between
 * these states. Description, units and the security and site flags are read from list objects
 * resolved by id.
 */
namespace Bestmix.Domain.Blobs
{
    using System;
    using Norrorel.Framework.Attributes.DomainPropertyAttributes;
    using Norrorel.Framework.Blobs;
    using Norrorel.Framework.Core;
    using Norrorel.Framework.DomainObjectInterfaces;
    using Norrorel.Framework.DomainObjects;
    using Norrorel.Framework.Enums;
    using Norrorel.Framework.Exceptions;
    using Bestmix.Domain.DomainObjectInterfaces;
    using Bestmix.Domain.ListObjects;
    using Newtonsoft.Json;
    using Norrorel.Framework.Attributes;

    /// <summary>
    /// Klasse für einen Preiswert eines Futtermittels
    /// </summary>
    public class IngredientPriceValue : ChildDomainObject, IHasIngredientPricelistPrice, IHasIngredientOverlayDescription, ICloneable, ISecurityItem, IHasIngredient, IHasSiteAvailabilityFlag, IHasAssignedToSiteFlag
    {
        /// <summary>
        /// Referenzschlüssel
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(this.IngredientId);

        /// <summary>
        /// Id der Preisliste
        /// </summary>
        public int IngredientPriceListId
        {
            get
            {
                return this.ingredientPriceListId;
            }

            set
            {
                // Equal assignments return early; every setter in this class starts with such a
                // check, so notifications fire only on real changes.
                if (this.ingredientPriceListId == value)
                {
                    return;
                }

                this.ingredientPriceListId = value;
                // IsNew is computed from this id, so it is notified along with the id.
                this.NotifyOfPropertyChange(nameof(this.IsNew));
                this.NotifyOfPropertyChange(nameof(this.IngredientPriceListId));
            }
        }

        /// <summary>
        /// <see cref="ChildDomainObject.IsNew" />
        /// </summary>
        [JsonIgnore]
        public override bool IsNew
        {
            get
            {
                // A zero list id means the entry is not yet saved into a price list. A value
                // stored under list 7 reports false, and MarkAsNew or saving a deleted entry puts
                // the id back to zero.
                return this.IngredientPriceListId == default(int);
            }
        }

        /// <summary>
        /// <see cref="ChildDomainObject.IsDeleted" />
        /// </summary>
        [JsonIgnore]
        public override bool IsDeleted
        {
            get
            {
                // Deletion is not a stored flag. An entry counts as deleted once price, fixed
                // cost, minimum and maximum are all null, so clearing the last of them by hand has
                // the same effect as MarkAsDeleted.
                return !this.Value.HasValue && !this.FixedCostValue.HasValue && !this.Minimum.HasValue && !this.Maximum.HasValue;
            }
        }

        /// <summary>
        /// A value differs from its saved copy in any of the four price fields.
        /// </summary>
        [JsonIgnore]
        public override bool IsDirty => !Nullable.Equals(this.Value, this.ValueInDb) || !Nullable.Equals(this.FixedCostValue, this.FixedCostValueInDb) || !Nullable.Equals(this.Minimum, this.MinimumInDb) || !Nullable.Equals(this.Maximum, this.MaximumInDb);

        /// <summary>
        /// <see cref="ChildDomainObject.MarkAsDeleted" />
        /// </summary>
        public override void MarkAsDeleted()
        {
            // Only the current values are cleared and the saved copies stay. An entry with a saved
            // price of 2.5 therefore reports both IsDeleted and IsDirty until MarkAsSaved runs.
            this.Value = null;
            this.FixedCostValue = null;
            this.Minimum = null;
            this.Maximum = null;
        }

        /// <summary>
        /// <see cref="ChildDomainObject.MarkAsSaved(int)" /> 
        /// </summary>
        /// <param name="parentId">Id des Elternobjekts</param>
        public override void MarkAsSaved(int parentId)
        {
            // A deleted entry returns its list id to zero and clears the snapshots. It then
            // reports IsNew, and because all its values are null it is no longer IsDirty.
            if (this.IsDeleted == true)
            {
                this.IngredientPriceListId = default(int);
                this.ValueInDb              = null;
                this.FixedCostValueInDb     = null;
                this.MinimumInDb            = null;
                this.MaximumInDb            = null;
            }
            else
            {
                // A changed entry takes the parent id as its list id and copies the current values
                // into the snapshots. For example, Value 2.5 with ValueInDb null is dirty;
                // MarkAsSaved(7) sets list id 7 and ValueInDb 2.5, so IsDirty and IsNew become
                // false. An entry that is neither deleted nor dirty is left untouched, list id
                // included.
                if (this.IsDirty == true)
                {
                    this.IngredientPriceListId = parentId;
                    this.ValueInDb              = this.Value;
                    this.FixedCostValueInDb     = this.FixedCostValue;
                    this.MinimumInDb            = this.Minimum;
                    this.MaximumInDb            = this.Maximum;
                }
            }
        }

        /// <summary>
        /// <see cref="ChildDomainObject.MarkAsNew" />
        /// </summary>
        public override void MarkAsNew()
        {
            // Clearing the snapshots makes any non-null current value count as a change, and the
            // zero list id makes IsNew true. A later MarkAsSaved therefore adopts the parent id
            // whenever any current value is set.
            this.ValueInDb              = null;
            this.FixedCostValueInDb     = null;
            this.MinimumInDb            = null;
            this.MaximumInDb            = null;
            this.IngredientPriceListId  = default(int);
        }

        /// <summary>
        /// <see cref="valueInDb"/>
        /// </summary>
        [JsonProperty("DBV")]
        public double? ValueInDb
        {
            get
            {
                return this.valueInDb;
            }

            set
            {
                if (this.valueInDb == value)
                {
                    return;
                }

                this.valueInDb = value;
                // IsDirty compares the current value with this snapshot, so it is notified
                // whenever the snapshot changes, for example during MarkAsSaved.
                this.NotifyOfPropertyChange(nameof(this.IsDirty));
                this.NotifyOfPropertyChange(nameof(this.ValueInDb));
            }
        }

        /// <summary>
        /// <see cref="FixedCostValue"/>
        /// </summary>
        [JsonProperty("DBFCV")]
        public double? FixedCostValueInDb
        {
            get
            {
                return this.fixedCostValueInDb;
            }

            set
            {
                if (this.fixedCostValueInDb == value)
                {
                    return;
                }

                this.fixedCostValueInDb = value;

                // As with the other snapshots, IsDirty is re-evaluated against the new saved
                // fixed-cost value.
                this.NotifyOfPropertyChange(nameof(this.IsDirty));
                this.NotifyOfPropertyChange(nameof(this.FixedCostValueInDb));
            }
        }

        /// <summary>
        /// <see cref="minimumInDb"/>
        /// </summary>
        [JsonProperty("DBMin")]
        public double? MinimumInDb
        {
            get
            {
                return this.minimumInDb;
            }

            set
            {
                if (this.minimumInDb == value)
                {
                    return;
                }

                this.minimumInDb = value;
                // The minimum and maximum snapshots take part in IsDirty exactly like the price
                // snapshots.
                this.NotifyOfPropertyChange(nameof(this.IsDirty));
                this.NotifyOfPropertyChange(nameof(this.MinimumInDb));
            }
        }

        /// <summary>
        /// <see cref="maximumInDb"/>
        /// </summary>
        [JsonProperty("DBMax")]
        public double? MaximumInDb
        {
            get
            {
                return this.maximumInDb;
            }

            set
            {
                if (this.maximumInDb == value)
                {
                    return;
                }

                this.maximumInDb = value;
                this.NotifyOfPropertyChange(nameof(this.IsDirty));
                this.NotifyOfPropertyChange(nameof(this.MaximumInDb));
            }
        }

        /// <summary>
        /// <see cref="ingredientId"/>
        /// </summary>
        private int ingredientId;

        /// <summary>
        /// <see cref="ingredientPriceListId"/>
        /// </summary>
        private int ingredientPriceListId;

        /// <summary>
        /// <see cref="valueInDb"/>
        /// </summary>
        private double? valueInDb;

        /// <summary>
        /// <see cref="fixedCostValueInDb"/>
        /// </summary>
        private double? fixedCostValueInDb;

        /// <summary>
        /// <see cref="minimumInDb"/>
        /// </summary>
        private double? minimumInDb;

        /// <summary>
        /// <see cref="maximumInDb"/>
        /// </summary>
        private double? maximumInDb;

        /// <summary>
        /// <see cref="ingredientOverlayDescription"/>
        /// </summary>
        private string ingredientOverlayDescription;

        /// <summary>
        /// <see cref="value" />
        /// </summary>
        private double? value;

        /// <summary>
        /// <see cref="fixedCostValue" />
        /// </summary>
        private double? fixedCostValue;

        /// <summary>
        /// <see cref="minimum" />
        /// </summary>
        private double? minimum;

        /// <summary>
        /// <see cref="maximum" />
        /// </summary>
        private double? maximum;

        /// <summary>
        /// <see cref="visualValue" />
        /// </summary>
        private PriceVisualValue visualValue;

        /// <summary>
        /// <see cref="visualMinimum" />
        /// </summary>
        private double? visualMinimum;

        /// <summary>
        /// <see cref="visualMaximum" />
        /// </summary>
        private double? visualMaximum;

        /// <summary>
        /// <see cref="currencyId" />
        /// </summary>
        private int currencyId;

        /// <summary>
        /// <see cref="priceWeightUnitId" />
        /// </summary>
        private int priceWeightUnitId;

        /// <summary>
        /// Konstruktor
        /// </summary>
        public IngredientPriceValue()
        {
            // VisualValue starts as a fresh PriceVisualValue, so a new entry always has one; Clone
            // replaces it with a copy of the source's.
            this.VisualValue = new PriceVisualValue();
        }

        /// <summary>
        /// Id des Futtermittels
        /// </summary>
        [ProtectedField]
        [DomainKeyField(1)]
        [JsonProperty("Id")]
        [DatabaseField]
        [FieldToken("Field_Ingredient")]
        public int IngredientId
        {
            get
            {
                return this.ingredientId;
            }

            set
            {
                if (this.ingredientId == value)
                {
                    return;
                }

                this.ingredientId = value;
                // The domain key, ingredient description, display unit, all security members and
                // both site flags are computed from the ingredient list object, so each is
                // notified when the id changes.
                this.NotifyOfPropertyChange(nameof(this.DomainKey));
                this.NotifyOfPropertyChange(nameof(this.Ingredient));
                this.NotifyOfPropertyChange(nameof(this.IngredientDescription));
                this.NotifyOfPropertyChange(nameof(this.DisplayUnit));
                this.NotifyOfPropertyChange(nameof(this.BlockedBySecurity));
                this.NotifyOfPropertyChange(nameof(this.Permission));
                this.NotifyOfPropertyChange(nameof(this.HasReadPermission));
                this.NotifyOfPropertyChange(nameof(this.HasUpdatePermission));
                this.NotifyOfPropertyChange(nameof(this.HasDeletePermission));
                this.NotifyOfPropertyChange(nameof(this.IsAvailableForSelectedSite));
                this.NotifyOfPropertyChange(nameof(this.IsAssignedToSelectedSite));
                this.NotifyOfPropertyChange(nameof(this.IngredientId));
                }
            }

        /// <summary>
        /// <see cref="ingredientOverlayDescription"/>
        /// </summary>
        [JsonProperty("OvlDesc")]
        public string IngredientOverlayDescription
        {
            get
            {
                return this.ingredientOverlayDescription;
            }

            set
            {
                // Ordinal comparison, so descriptions that differ only in case count as changes.
                if (string.Equals(this.ingredientOverlayDescription, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.ingredientOverlayDescription = value;
                // IngredientDescription prefers this overlay text and falls back to the
                // ingredient's DescriptionText when the overlay is null, empty or whitespace. An
                // overlay of three spaces therefore still shows the ingredient's own description.
                this.NotifyOfPropertyChange(nameof(this.IngredientDescription));
                this.NotifyOfPropertyChange(nameof(this.IngredientOverlayDescription));
            }
        }

        /// <summary>
        /// Beschreibung des Futtermittels
        /// </summary>
        [JsonIgnore]
        public string IngredientDescription => !string.IsNullOrWhiteSpace(this.IngredientOverlayDescription) ? this.IngredientOverlayDescription : this.Ingredient?.DescriptionText;

        /// <summary>
        /// Futtermittel-Objekt
        /// </summary>
        [JsonIgnore]
        public ListIngredient Ingredient => this.GetListObject<ListIngredient>(this.IngredientId);

        /// <summary>
        /// Wert
        /// </summary>
        [JsonProperty("V")]
        [DatabaseField]
        [FieldToken("Value")]
        public double? Value
        {
            get
            {
                return this.value;
            }

            set
            {
                // Nullable equality treats null as equal to null and any number as unequal to
                // null, so setting null on an empty value is a no-op.
                if (this.value == value)
                {
                    return;
                }

                this.value = value;
                // Value feeds IsDeleted, IsDirty and HasPrice, so all three are notified before
                // the property itself.
                this.NotifyOfPropertyChange(nameof(this.IsDeleted));
                this.NotifyOfPropertyChange(nameof(this.IsDirty));
                this.NotifyOfPropertyChange(nameof(this.HasPrice));
                this.NotifyOfPropertyChange(nameof(this.Value));
            }
        }

        /// <summary>
        /// Fixkostenzuschlag
        /// </summary>
        [JsonProperty("FCV")]
        [DatabaseField]
        [FieldToken("Field_FixedCost")]
        public double? FixedCostValue
        {
            get
            {
                return this.fixedCostValue;
            }

            set
            {
                if (this.fixedCostValue == value)
                {
                    return;
                }

                this.fixedCostValue = value;
                // The fixed-cost surcharge feeds the same three computed flags as Value.
                this.NotifyOfPropertyChange(nameof(this.IsDeleted));
                this.NotifyOfPropertyChange(nameof(this.IsDirty));
                this.NotifyOfPropertyChange(nameof(this.HasPrice));
                this.NotifyOfPropertyChange(nameof(this.FixedCostValue));
            }
        }

        /// <summary>
        /// Minimum
        /// </summary>
        [JsonProperty("Min")]
        [DatabaseField]
        public double? Minimum
        {
            get
            {
                return this.minimum;
            }

            set
            {
                if (this.minimum == value)
                {
                    return;
                }

                this.minimum = value;
                // Minimum and maximum feed HasMinMax instead of HasPrice, in addition to IsDeleted
                // and IsDirty.
                this.NotifyOfPropertyChange(nameof(this.IsDeleted));
                this.NotifyOfPropertyChange(nameof(this.IsDirty));
                this.NotifyOfPropertyChange(nameof(this.HasMinMax));
                this.NotifyOfPropertyChange(nameof(this.Minimum));
            }
        }

        /// <summary>
        /// Maximum
        /// </summary>
        [JsonProperty("Max")]
        [DatabaseField]
        public double? Maximum
        {
            get
            {
                return this.maximum;
            }

            set
            {
                if (this.maximum == value)
                {
                    return;
                }

                this.maximum = value;
                // Clearing the maximum when the other three values are already null flips
                // IsDeleted to true.
                this.NotifyOfPropertyChange(nameof(this.IsDeleted));
                this.NotifyOfPropertyChange(nameof(this.IsDirty));
                this.NotifyOfPropertyChange(nameof(this.HasMinMax));
                this.NotifyOfPropertyChange(nameof(this.Maximum));
            }
        }

        /// <summary>
        /// Optischer Wert
        /// </summary>
        public PriceVisualValue VisualValue
        {
            get
            {
                return this.visualValue;
            }

            set
            {
                // object.Equals treats two nulls and the same reference as equal; whether two
                // distinct instances compare equal depends on PriceVisualValue's own Equals.
                if (object.Equals(this.visualValue, value))
                {
                    return;
                }

                this.visualValue = value;
                this.NotifyOfPropertyChange(nameof(this.VisualValue));
            }
        }

        /// <summary>
        /// Optisches Minimum
        /// </summary>
        public double? VisualMinimum
        {
            get
            {
                return this.visualMinimum;
            }

            set
            {
                if (this.visualMinimum == value)
                {
                    return;
                }

                // The visual minimum and maximum take no part in IsDirty, IsDeleted or the Mark
                // methods, so only the property itself is notified.
                this.visualMinimum = value;
                this.NotifyOfPropertyChange(nameof(this.VisualMinimum));
            }
        }

        /// <summary>
        /// Optisches Maximum
        /// </summary>
        public double? VisualMaximum
        {
            get
            {
                return this.visualMaximum;
            }

            set
            {
                if (this.visualMaximum == value)
                {
                    return;
                }

                this.visualMaximum = value;
                this.NotifyOfPropertyChange(nameof(this.VisualMaximum));
            }
        }

        /// <summary>
        /// Id der Währung
        /// </summary>
        public int CurrencyId
        {
            get
            {
                return this.currencyId;
            }

            set
            {
                if (this.currencyId == value)
                {
                    return;
                }

                this.currencyId = value;
                // CurrencyUnit and DisplayUnit are derived from this id. DisplayUnit formats the
                // currency, a slash, the weight unit and the ingredient's translated price base,
                // and null parts become empty text. For example, a currency shown as EUR and a
                // unit shown as t with no price base give "EUR / t " with a trailing space.
                this.NotifyOfPropertyChange(nameof(this.CurrencyUnit));
                this.NotifyOfPropertyChange(nameof(this.DisplayUnit));
                this.NotifyOfPropertyChange(nameof(this.CurrencyId));
            }
        }

        /// <summary>
        /// Einheit der Währung
        /// </summary>
        [JsonIgnore]
        public ListUnit CurrencyUnit => this.GetListObject<ListUnit>(this.CurrencyId);

        /// <summary>
        /// Id der Mengeneinheit
        /// </summary>
        public int PriceWeightUnitId
        {
            get
            {
                return this.priceWeightUnitId;
            }

            set
            {
                if (this.priceWeightUnitId == value)
                {
                    return;
                }

                this.priceWeightUnitId = value;
                // The weight unit also appears in DisplayUnit, so both are notified.
                this.NotifyOfPropertyChange(nameof(this.PriceWeightUnit));
                this.NotifyOfPropertyChange(nameof(this.DisplayUnit));
                this.NotifyOfPropertyChange(nameof(this.PriceWeightUnitId));
            }
        }

        /// <summary>
        /// Mengeneinheit für den Preis
        /// </summary>
        [JsonIgnore]
        public ListUnit PriceWeightUnit => this.GetListObject<ListUnit>(this.PriceWeightUnitId);

        /// <summary>
        /// Formatierte Darstellung der Einheiten, berechnete Eigenschaft
        /// </summary>
        [JsonIgnore]
        public string DisplayUnit => $"{this.CurrencyUnit?.DescriptionOrNoDescription} / {this.PriceWeightUnit?.DescriptionOrNoDescription} {this.Ingredient?.PriceBase?.TranslateToken?.TokenTranslatedValue}";

        /// <summary>
        /// Gets a value indicating whether this instance has price.
        /// </summary>
        [JsonIgnore]
        public bool HasPrice
        {
            get
            {
                // A price exists when either the price or the fixed-cost surcharge is set, so
                // Value null with FixedCostValue 3 still counts.
                return this.Value.HasValue || this.FixedCostValue.HasValue;
            }
        }

        /// <summary>
        /// Liefert, ob es ein Mindest- und Maximalwert gibt
        /// </summary>
        [JsonIgnore]
        public bool HasMinMax
        {
            get
            {
                // True when at least one bound is set, so a lone minimum of 10 is enough.
                return this.Minimum.HasValue || this.Maximum.HasValue;
            }
        }

        #region ICloneable Member

        /// <summary>
        /// Erstellt eine Kopie dieser Instanz.
        /// </summary>
        /// <returns>Geklonte Instanz</returns>
        public IngredientPriceValue Clone()
        {
            // The clone copies ids, current values and saved snapshots, so it reports the same
            // IsNew, IsDirty and IsDeleted as the source. VisualValue is cloned through its own
            // Clone, with null kept as null. VisualMinimum and VisualMaximum are not copied and
            // start as null.
            IngredientPriceValue result = new IngredientPriceValue
            {
                IngredientId = this.IngredientId,
                IngredientPriceListId = this.IngredientPriceListId,

                IngredientOverlayDescription = this.IngredientOverlayDescription,

                Value = this.Value,
                FixedCostValue = this.FixedCostValue,
                Minimum = this.Minimum,
                Maximum = this.Maximum,

                ValueInDb = this.ValueInDb,
                FixedCostValueInDb = this.FixedCostValueInDb,
                MinimumInDb = this.MinimumInDb,
                MaximumInDb = this.MaximumInDb,

                CurrencyId = this.CurrencyId,
                PriceWeightUnitId = this.PriceWeightUnitId,

                VisualValue = this.VisualValue?.Clone()
            };

            return result;
        }
        #endregion

        #region IHasIngredientPricelistPrice Member

        /// <summary>
        /// Erstellt eine Kopie dieser Instanz.
        /// </summary>
        /// <returns>Geklonte Instanz</returns>
        object ICloneable.Clone()
        {
            // The untyped ICloneable member forwards to the typed Clone, so both return the same
            // kind of copy.
            return this.Clone();
        }

        #endregion

        #region ISecurityItem Member

        /// <inheritdoc />
        [JsonIgnore]
        public bool BlockedBySecurity
        {
            get
            {
                // Security comes from the ingredient list object, resolved for IngredientId on
                // every read; nothing is stored on the price entry.
                return this.Ingredient.BlockedBySecurity;
            }

            set
            {
                // Assigning the value already reported is accepted; any other value throws
                // NotSupportedException, because the getter only reflects the ingredient.
                if (this.BlockedBySecurity == value)
                {
                    return;
                }

                throw new NotSupportedException();
            }
        }

        /// <inheritdoc />
        [JsonIgnore]
        public EntityPermission Permission
        {
            get
            {
                // Permission is read from the ingredient as well, and its setter follows the same
                // rule: an equal value is accepted, any other value throws.
                return this.Ingredient.Permission;
            }

            set
            {
                if (this.Permission == value)
                {
                    return;
                }

                throw new NotSupportedException();
            }
        }

        /// <inheritdoc />
        [JsonIgnore]
        public bool HasReadPermission => this.Ingredient.HasReadPermission;

        /// <inheritdoc />
        [JsonIgnore]
        public bool HasUpdatePermission => this.Ingredient.HasUpdatePermission;

        /// <inheritdoc />
        [JsonIgnore]
        public bool HasDeletePermission => this.Ingredient.HasDeletePermission;

        #endregion

        #region IHasSiteAvailabilityFlag Member

        /// <inheritdoc />
        [JsonIgnore]
        public bool IsAvailableForSelectedSite => this.Ingredient?.IsAvailableForSelectedSite ?? false;

        #endregion

        #region IHasAssignedToSiteFlag Member

        /// <inheritdoc />
        [JsonIgnore]
        public bool IsAssignedToSelectedSite => this.Ingredient?.IsAssignedToSelectedSite ?? false;

        #endregion
    }
}
