/*
 * Records how one ingredient raises a nutrient, keyed by IngredientId, as an absolute raise and a
 * percent raise stored as a fraction, plus a visual absolute value. VisualPercentRaise is a
 * percent view over PercentRaise that reads and writes through it, so the two stay in step and
 * only PercentRaise is marked for storage. The collection type drops entries with neither raise
 * set.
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
    public class EnzymeInclusionRateIngredientNutritionalRaise : BlobValue
    {
        private int _ingredientId;
        private double? _absoluteRaise;
        private double? _visualAbsoluteRaise;
        private double? _percentRaise;

        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(this.IngredientId);

        [ProtectedField, DomainKeyField(1), FieldToken("Field_Ingredient"), DatabaseField, RequiredField, JsonProperty("IngId")]
        public int IngredientId
        {
            get => _ingredientId;
            set
            {
                if (_ingredientId == value)
                {
                    return;
                }
                // DomainKey and Ingredient both derive from IngredientId, so both are announced
                // with it.
                _ingredientId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Ingredient));
                NotifyOfPropertyChange(nameof(IngredientId));
            }
        }

        /// <summary>
        /// Looked up from IngredientId via GetListObject on every read; this class keeps no copy of
        /// it.
        /// </summary>
        [JsonIgnore]
        public ListIngredient Ingredient => GetListObject<ListIngredient>(IngredientId, true);

        [DatabaseField, JsonProperty("AbsRaise")]
        public double? AbsoluteRaise
        {
            get => _absoluteRaise;
            set
            {
                if (_absoluteRaise == value)
                {
                    return;
                }
                _absoluteRaise = value;
                NotifyOfPropertyChange(nameof(AbsoluteRaise));
            }
        }

        public double? VisualAbsoluteRaise
        {
            get => _visualAbsoluteRaise;
            set
            {
                if (_visualAbsoluteRaise == value)
                {
                    return;
                }
                _visualAbsoluteRaise = value;
                NotifyOfPropertyChange(nameof(VisualAbsoluteRaise));
            }
        }

        [DatabaseField, JsonProperty("PercRaise")]
        public double? PercentRaise
        {
            get => _percentRaise;
            set
            {
                if (_percentRaise == value)
                {
                    return;
                }

                _percentRaise = value;
                // Announces the derived percent view too, so both direct writes and writes through
                // VisualPercentRaise refresh it.
                NotifyOfPropertyChange(nameof(VisualPercentRaise));
                NotifyOfPropertyChange(nameof(PercentRaise));
            }
        }

        [JsonIgnore]
        public double? VisualPercentRaise
        {
            // Fraction times 100: PercentRaise 0.025 reads as 2.5, and null stays null.
            get => (PercentRaise * 100);
            set
            {
                // Compares against the derived value, so writing the same percent again stores
                // nothing.
                if (VisualPercentRaise == value)
                {
                    return;
                }

                // Divides by 100 and goes through PercentRaise's setter, so 2.5 stores 0.025 and
                // the notifications fire from there.
                PercentRaise = (value / 100);
                NotifyOfPropertyChange(nameof(VisualPercentRaise));
            }
        }
    }

    public class EnzymeInclusionRateIngredientNutritionalRaiseCollection : BlobValueCollection<EnzymeInclusionRateIngredientNutritionalRaise>
    {
        public EnzymeInclusionRateIngredientNutritionalRaiseCollection()
        {

        }

        public EnzymeInclusionRateIngredientNutritionalRaiseCollection(
            IEnumerable<EnzymeInclusionRateIngredientNutritionalRaise> content)
        {
            AddRange(content);
        }

        public override BlobValueCollection<EnzymeInclusionRateIngredientNutritionalRaise> WithoutEmpty()
        {
            // An entry counts as set when either AbsoluteRaise or PercentRaise has a value;
            // VisualAbsoluteRaise alone does not keep it.
            return new EnzymeInclusionRateIngredientNutritionalRaiseCollection(this.Where(x => x.AbsoluteRaise.HasValue || x.PercentRaise.HasValue));
        }
    }
}
