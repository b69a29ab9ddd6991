/*
 * Describes one nutrient entry in a nutrient info setting: which nutrient, which constraint type
 * and which information property to show, in which color, and at which sequence. The three key
 * fields together form DomainKey. Each stored name or ID has a JsonIgnore companion that resolves
 * it on every read into a list object, a named type or a color. Setters skip equal values;
 * otherwise they notify the property, its companion and, for key fields, DomainKey.
 */
using System;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Blobs.FormulaTemplate
{
    public class NutrientNutritionalInfoValue : BlobValue, IHasDisplaySequence
    {
        private int nutrientId;
        private string constraintTypeName;
        private string informationPropertyName;
        private string colorName;
        private int sequence;

        /// <summary>
        /// Key order follows the DomainKeyField numbers 1 to 3. Two values for the same nutrient
        /// have different keys only when their constraint type or information property differ.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(NutrientId, ConstraintTypeName, InformationPropertyName);

        [ProtectedField]
        [DomainKeyField(1)]
        [JsonProperty("Id")]
        [RequiredField]
        [DatabaseField]
        [FieldToken("Field_Nutrient")]
        public int NutrientId
        {
            get => nutrientId;
            set
            {
                if (nutrientId == value) return;
                nutrientId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Nutrient));
                NotifyOfPropertyChange(nameof(NutrientId));
            }
        }

        /// <summary>
        /// Looked up from NutrientId on each read rather than cached, which is why the NutrientId
        /// setter also notifies Nutrient.
        /// </summary>
        [JsonIgnore]
        public ListNutrient Nutrient => GetListObject<ListNutrient>(NutrientId);

        [JsonProperty("CT")]
        [ProtectedField]
        [DomainKeyField(2)]
        [DatabaseField]
        [RequiredField]
        [FieldToken("Field_ConstraintType")]
        public string ConstraintTypeName
        {
            get => constraintTypeName;
            set
            {
                // string.Equals on two strings compares ordinally, so a change in letter case
                // counts as a new value and raises all three notifications.
                if (string.Equals(constraintTypeName, value)) return;
                constraintTypeName = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(ConstraintType));
                NotifyOfPropertyChange(nameof(ConstraintTypeName));
            }
        }

        [JsonIgnore]
        public BestmixFormulaNutrientValueType ConstraintType => BestmixFormulaNutrientValueType.GetByName(ConstraintTypeName);

        [JsonProperty("IPN")]
        [ProtectedField]
        [DomainKeyField(3)]
        [DatabaseField]
        [RequiredField]
        [FieldToken("Value")]
        [EnumNameField("InformationProperty")]
        public string InformationPropertyName
        {
            get => informationPropertyName;
            set
            {
                if (string.Equals(informationPropertyName, value)) return;
                informationPropertyName = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(InformationProperty));
                NotifyOfPropertyChange(nameof(InformationPropertyName));
            }
        }

        [JsonIgnore]
        public BestmixNutrientConstraintProperty InformationProperty => BestmixNutrientConstraintProperty.GetByName(InformationPropertyName);

        /// <summary>
        /// Fixed at NutrientComparison for every value. It is neither stored nor serialized.
        /// </summary>
        [JsonIgnore]
        public BestmixAdvancedNutritionalInformationType InfoType => BestmixAdvancedNutritionalInformationType.NutrientComparison;

        [DatabaseField]
        [JsonProperty("ARGB")]
        [ProtectedField]
        [RequiredField]
        public string ColorName
        {
            get => colorName;
            set
            {
                if (string.Equals(colorName, value)) return;
                colorName = value;
                NotifyOfPropertyChange(nameof(Color));
                NotifyOfPropertyChange(nameof(ColorName));
            }
        }

        /// <summary>
        /// Parses ColorName, which is stored under the JSON key ARGB, on each read. This is why the
        /// ColorName setter also notifies Color.
        /// </summary>
        [JsonIgnore]
        public NorrorelColor Color => NorrorelColor.FromHexValueOrName(ColorName);

        [JsonProperty("Seq")]
        [DatabaseField]
        public int Sequence
        {
            get => sequence;
            set
            {
                if (sequence == value) return;
                sequence = value;
                NotifyOfPropertyChange(nameof(DisplaySequence));
                NotifyOfPropertyChange(nameof(Sequence));
            }
        }

        /// <summary>
        /// Exposes the integer Sequence as a nullable double for IHasDisplaySequence. The getter
        /// never returns null.
        /// </summary>
        [JsonIgnore]
        public double? DisplaySequence
        {
            get => Sequence;
            set
            {

                // With Sequence 3, setting 3.4 differs from 3.0, so Convert.ToInt32 rounds it to
                // 3. The Sequence setter then returns early and only DisplaySequence is notified.
                // Setting 2.5 rounds to even and gives 2, and null gives 0.
                if (DisplaySequence == value) return;
                Sequence = Convert.ToInt32(value);
                NotifyOfPropertyChange(nameof(DisplaySequence));
            }
        }
    }
}
