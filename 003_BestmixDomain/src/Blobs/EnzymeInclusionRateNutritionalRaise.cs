/*
 * Describes how the enzyme raises one nutrient, keyed by NutrientId, with a stored Value, visual
 * values and a nested collection of per-ingredient raises. Nutrient and NutrientDisplayFormatter
 * are not stored but looked up from NutrientId and UnitSystemId on each read, so the setters of
 * those ids announce the derived properties. IngredientNutritionalRaisesFE exposes the nested
 * collection as a plain list. The collection type keeps a nutrient raise when it has a Value or
 * any ingredient entry with a raise.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    public class EnzymeInclusionRateNutritionalRaise : BlobValue
    {
        #region Fields

        private int _nutrientId;
        private int _unitSystemId;
        private double? _value;
        private double? _visualValue;
        private double? _visualCumulativeValue;
        private EnzymeInclusionRateIngredientNutritionalRaiseCollection _ingredientNutritionalRaises;

        #endregion Fields

        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(this.NutrientId);

        #region Ctor

        public EnzymeInclusionRateNutritionalRaise()
        {
            // Gives each new instance an empty ingredient collection, which the collection type's
            // WithoutEmpty below enumerates.
            IngredientNutritionalRaises = new EnzymeInclusionRateIngredientNutritionalRaiseCollection();
        }

        #endregion Ctor

        #region Properties

        /// <summary>
        /// Gets or sets the NutrientId.
        /// </summary>
        [ProtectedField, DomainKeyField(1), FieldToken("Field_Nutrient"), DatabaseField, RequiredField, JsonProperty("NutId")]
        public int NutrientId
        {
            get => _nutrientId;
            set
            {
                if (_nutrientId == value)
                {
                    return;
                }
                // Three derived properties read NutrientId, so each is announced before NutrientId
                // itself.
                _nutrientId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Nutrient));
                NotifyOfPropertyChange(nameof(NutrientDisplayFormatter));
                NotifyOfPropertyChange(nameof(NutrientId));
            }
        }

        /// <summary>
        /// Gets the Nutrient the property is referring to
        /// </summary>
        [JsonIgnore]
        public ListNutrient Nutrient => GetListObject<ListNutrient>(NutrientId, true);

        /// <summary>
        /// Gets or sets the UnitSystemId.
        /// </summary>
        public int UnitSystemId
        {
            get => _unitSystemId;
            set
            {
                if (_unitSystemId == value)
                {
                    return;
                }
                // Only the formatter depends on the unit system, so it is the one derived property
                // announced here.
                _unitSystemId = value;
                NotifyOfPropertyChange(nameof(NutrientDisplayFormatter));
                NotifyOfPropertyChange(nameof(UnitSystemId));
            }
        }

        /// <summary>
        /// Gets the NutrientDisplayFormatter according to this.NutrientId and this.UnitSystemId
        /// </summary>
        [JsonIgnore]
        public NutrientDisplayFormatter NutrientDisplayFormatter => GetListObject<ListUnitSystem>(UnitSystemId, true).GetFormatter(NutrientId);

        /// <summary>
        /// The only double? property in this class marked with DatabaseField and JsonProperty;
        /// VisualValue and VisualCumulativeValue carry neither attribute.
        /// </summary>
        [DatabaseField, FieldToken("Value"), JsonProperty("Val")]
        public double? Value
        {
            get => _value;
            set
            {
                if (_value == value)
                {
                    return;
                }
                _value = value;
                NotifyOfPropertyChange(nameof(Value));
            }
        }

        /// <summary>
        /// Gets or sets the VisualValue.
        /// </summary>
        public double? VisualValue
        {
            get => _visualValue;
            set
            {
                if (_visualValue == value)
                {
                    return;
                }
                _visualValue = value;
                NotifyOfPropertyChange(nameof(VisualValue));
            }
        }

        /// <summary>
        /// Gets or sets the VisualCumulativeValue.
        /// </summary>
        public double? VisualCumulativeValue
        {
            get => _visualCumulativeValue;
            set
            {
                if (_visualCumulativeValue == value)
                {
                    return;
                }
                _visualCumulativeValue = value;
                NotifyOfPropertyChange(nameof(VisualCumulativeValue));
            }
        }

        [DatabaseField, JsonProperty("IngredientNutritionalRaises")]
        /// <summary>
        /// Gets or sets the IngredientNutritionalRaises.
        /// </summary>
        public EnzymeInclusionRateIngredientNutritionalRaiseCollection IngredientNutritionalRaises
        {
            get => _ingredientNutritionalRaises;
            set
            {
                // Static Equals handles null; a different instance replaces the field and also
                // announces IngredientNutritionalRaisesFE, whose list is built from it.
                if (Equals(_ingredientNutritionalRaises, value))
                {
                    return;
                }
                _ingredientNutritionalRaises = value;
                NotifyOfPropertyChange(nameof(IngredientNutritionalRaisesFE));
                NotifyOfPropertyChange(nameof(IngredientNutritionalRaises));
            }
        }

        /// <summary>
        /// ToList builds a new List on every read, a snapshot: adding to or removing from it does
        /// not change IngredientNutritionalRaises, though its items are the same objects.
        /// </summary>
        [JsonIgnore]
        public List<EnzymeInclusionRateIngredientNutritionalRaise> IngredientNutritionalRaisesFE
            => IngredientNutritionalRaises.ToList();
        #endregion Properties
    }

    public class EnzymeInclusionRateNutritionalRaiseCollection : BlobValueCollection<EnzymeInclusionRateNutritionalRaise>
    {
        public EnzymeInclusionRateNutritionalRaiseCollection()
        {
        }

        public EnzymeInclusionRateNutritionalRaiseCollection(
            IEnumerable<EnzymeInclusionRateNutritionalRaise> content)
        {
            AddRange(content);
        }

        public override BlobValueCollection<EnzymeInclusionRateNutritionalRaise> WithoutEmpty()
        {
            // Example: with Value null, one ingredient entry whose PercentRaise is 0.1 keeps the
            // item, while entries that only have VisualAbsoluteRaise set do not. Only ingredient
            // AbsoluteRaise and PercentRaise count, matching that collection's own WithoutEmpty.
            return new EnzymeInclusionRateNutritionalRaiseCollection(this.Where(x => x.Value.HasValue || x.IngredientNutritionalRaises.Any(y => y.AbsoluteRaise.HasValue || y.PercentRaise.HasValue)));
        }
    }
}
