/*
 * Holds one ratio constraint between a numerator nutrient and a denominator nutrient as a blob
 * value, identified by the constraint type name plus three nutrient ids. Stored bounds, basis
 * values, a multiplication factor and solution values sit beside display-only "visual"
 * counterparts that feed report strings, cost fields, sub-optimal flags and row colors. Nearly
 * every setter returns early on an unchanged value and otherwise raises change notifications for
 * itself and for each computed property that reads it, so bound views refresh. Computed members
 * resolve nutrients and the unit-system formatter through GetListObject on each read. Several
 * interface members return constants rather than stored state.
 */
using System;
using System.ComponentModel;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Utilities;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Norrorel.Framework.Validation;
using Newtonsoft.Json;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Domain.Blobs
{
    /// <summary>
    /// Implements many interfaces, but Id, DomainType, Use, LimitTypeId and the column indexer
    /// return constants. Only the four key fields, the basis values, the factor, the stored bounds
    /// and the reference and previous-solution values carry DatabaseField.
    /// </summary>
    public class ConcentrateRatioConstraint : BlobValue, IHasGetConstraintDetailInfo, IHasDomainKey, IHasUseMinMaxLowerUpperLimit, IHasMinMaxLowerUpperLimit, IHasMinMax, IHasRestrictionSensitivity, IHasCostSensitivity, INorrorelErrorInfo, IDataErrorInfo, IHasCustomRowColor
    {
        #region DomainKey

        /// <summary>
        /// Built from the same four members that carry DomainKeyField(1) to (4), in that order.
        /// Each of their setters raises a DomainKey notification, so any change to the key is seen
        /// by listeners.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(ConstraintTypeName, NutrientId, NumeratorNutrientId, DenominatorNutrientId);

        #endregion

        #region Constraint Type

        /// <summary>
        /// Only the name string is stored. The typed ConstraintType is derived from it on every
        /// read.
        /// </summary>
        private string constraintTypeName;

        /// <summary>
        /// Serialized under the JSON name "ConstraintType" even though it holds the name string,
        /// and forms the first part of the domain key.
        /// </summary>
        [JsonProperty("ConstraintType")]
        [ProtectedField]
        [DomainKeyField(1)]
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_ConstraintType))]
        public string ConstraintTypeName
        {
            get { return this.constraintTypeName; }
            set
            {
                // The static String.Equals accepts null on either side. An unchanged value leaves
                // without raising any notification.
                if (String.Equals(this.constraintTypeName, value))
                    return;

                this.constraintTypeName = value;
                // DomainKey and the typed ConstraintType are both derived from this string, so
                // both are notified along with the name itself.
                this.NotifyOfPropertyChange("DomainKey");
                this.NotifyOfPropertyChange("ConstraintType");
                this.NotifyOfPropertyChange("ConstraintTypeName");
            }
        }

        [JsonIgnore]
        public BestmixFormulaNutrientValueType ConstraintType
        {
            // A null name reads as OnProduct. A new instance therefore reports OnProduct even
            // though nothing was stored.
            get { return this.ConstraintTypeName == null ? BestmixFormulaNutrientValueType.OnProduct : BestmixFormulaNutrientValueType.GetByName(this.ConstraintTypeName); }
            set
            {
                // Compares against the derived getter, not the stored name. For example, while the
                // name is null, assigning OnProduct matches the getter's default and returns
                // early, so the name stays null.
                if (Object.Equals(this.ConstraintType, value))
                    return;

                // Assigning null stores a null name, which the getter then reads back as OnProduct
                // again.
                this.ConstraintTypeName = value == null ? null : value.Name;
                this.NotifyOfPropertyChange("ConstraintType");
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Backs NutrientId, the nutrient whose description is shown by GetConstraintDetailInfo and
        /// whose id selects the display formatter.
        /// </summary>
        private int nutrientId;

        /// <summary>
        /// Serialized as "Id" and the second part of the domain key. It is marked required along
        /// with both ratio nutrient ids.
        /// </summary>
        [ProtectedField]
        [DomainKeyField(2)]
        [JsonProperty("Id")]
        [RequiredField]
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_Nutrient))]
        public int NutrientId
        {
            get { return this.nutrientId; }
            set
            {
                if (this.nutrientId == value)
                    return;

                this.nutrientId = value;
                // Besides the key and the list object, every property that reads the formatter is
                // notified: the unit, the decimals and each Report...Formatted string, because
                // GetFormatter is called with this id.
                this.NotifyOfPropertyChange("DomainKey");
                this.NotifyOfPropertyChange("Nutrient");
                this.NotifyOfPropertyChange("NutrientDisplayFormatter");
                this.NotifyOfPropertyChange("NutrientUnit");
                this.NotifyOfPropertyChange("NumberOfDecimals");
                this.NotifyOfPropertyChange("ReportMinimumFormatted");
                this.NotifyOfPropertyChange("ReportMaximumFormatted");
                this.NotifyOfPropertyChange("ReportLowerLimitFormatted");
                this.NotifyOfPropertyChange("ReportUpperLimitFormatted");
                this.NotifyOfPropertyChange("ReportValueFormatted");
                this.NotifyOfPropertyChange("ReportReferenceValueFormatted");
                this.NotifyOfPropertyChange("ReportDifferenceFormatted");
                this.NotifyOfPropertyChange("ReportPreviousSolutionValueFormatted");
                this.NotifyOfPropertyChange("ReportPreviousSolutionDifferenceFormatted");
                this.NotifyOfPropertyChange("NutrientId");
            }
        }

        [JsonIgnore]
        public ListNutrient Nutrient
        {
            // Looked up through the base class on every read and not cached, so it always follows
            // the current NutrientId.
            get { return base.GetListObject<ListNutrient>(this.NutrientId, true); }
        }

        #endregion

        #region Nutrient Display Formatter

        /// <summary>
        /// Selects the unit system whose formatter drives unit, decimals and report formatting.
        /// Unlike the nutrient ids, it has no DatabaseField or DomainKeyField attribute.
        /// </summary>
        private int unitSystemId;

        public int UnitSystemId
        {
            get { return this.unitSystemId; }
            set
            {
                if (this.unitSystemId == value)
                    return;

                this.unitSystemId = value;
                // Notifies the same formatter-dependent properties as the NutrientId setter,
                // because the formatter is found through both ids.
                this.NotifyOfPropertyChange("NutrientDisplayFormatter");
                this.NotifyOfPropertyChange("NutrientUnit");
                this.NotifyOfPropertyChange("NumberOfDecimals");
                this.NotifyOfPropertyChange("ReportMinimumFormatted");
                this.NotifyOfPropertyChange("ReportMaximumFormatted");
                this.NotifyOfPropertyChange("ReportLowerLimitFormatted");
                this.NotifyOfPropertyChange("ReportUpperLimitFormatted");
                this.NotifyOfPropertyChange("ReportValueFormatted");
                this.NotifyOfPropertyChange("ReportReferenceValueFormatted");
                this.NotifyOfPropertyChange("ReportDifferenceFormatted");
                this.NotifyOfPropertyChange("ReportPreviousSolutionValueFormatted");
                this.NotifyOfPropertyChange("ReportPreviousSolutionDifferenceFormatted");
                this.NotifyOfPropertyChange("UnitSystemId");
            }
        }
        [JsonIgnore]
        public NutrientDisplayFormatter NutrientDisplayFormatter
        {
            // The formatter comes from two steps: the unit system list object for UnitSystemId,
            // then its GetFormatter for NutrientId. Nothing here checks either result for null
            // before use.
            get { return base.GetListObject<ListUnitSystem>(this.UnitSystemId, true).GetFormatter(this.NutrientId); }
        }

        [JsonIgnore]
        public ListUnit NutrientUnit
        {
            // Reads the weight-base unit of the current formatter, so it changes whenever either
            // id changes.
            get { return this.NutrientDisplayFormatter.WeightBaseUnit; }
        }

        [JsonIgnore]
        public int NumberOfDecimals
        {
            // Reads the formatter's weight-base decimals. The report strings below use
            // AbsoluteNumberOfDecimalsOnReport instead.
            get { return this.NutrientDisplayFormatter.WeightBaseNumberOfDecimals; }
        }
        #endregion

        #region Constraint Nutrients

        /// <summary>
        /// Backs the nutrient on top of the ratio. Together with the denominator, it forms the Code
        /// and description texts.
        /// </summary>
        private int numeratorNutrientId;

        /// <summary>
        /// Serialized as "IdNum" and the third part of the domain key.
        /// </summary>
        [ProtectedField]
        [DomainKeyField(3)]
        [JsonProperty("IdNum")]
        [RequiredField]
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_Nutrient))]
        public int NumeratorNutrientId
        {
            get { return this.numeratorNutrientId; }
            set
            {
                if (this.numeratorNutrientId == value)
                    return;

                this.numeratorNutrientId = value;
                this.NotifyOfPropertyChange("DomainKey");
                this.NotifyOfPropertyChange("NumeratorNutrient");
                // Code, Description and ExtendedDescription concatenate both ratio nutrients, so
                // each is notified when either side changes.
                this.NotifyOfPropertyChange("Code");
                this.NotifyOfPropertyChange("Description");
                this.NotifyOfPropertyChange("ExtendedDescription");

                this.NotifyOfPropertyChange("NumeratorNutrientId");
            }
        }

        [JsonIgnore]
        public ListNutrient NumeratorNutrient
        {
            get { return base.GetListObject<ListNutrient>(this.NumeratorNutrientId, true); }
        }

        /// <summary>
        /// Backs the nutrient below the ratio, serialized as "IdDen" and the fourth part of the
        /// domain key.
        /// </summary>
        private int denominatorNutrientId;

        [ProtectedField]
        [DomainKeyField(4)]
        [JsonProperty("IdDen")]
        [RequiredField]
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_Nutrient))]
        public int DenominatorNutrientId
        {
            get { return this.denominatorNutrientId; }
            set
            {
                if (this.denominatorNutrientId == value)
                    return;

                this.denominatorNutrientId = value;
                // Mirrors the numerator setter: the key, its own list object and the three joined
                // texts are all notified.
                this.NotifyOfPropertyChange("DomainKey");
                this.NotifyOfPropertyChange("DenominatorNutrient");
                this.NotifyOfPropertyChange("Code");
                this.NotifyOfPropertyChange("Description");
                this.NotifyOfPropertyChange("ExtendedDescription");
                this.NotifyOfPropertyChange("DenominatorNutrientId");
            }
        }

        [JsonIgnore]
        public ListNutrient DenominatorNutrient
        {
            get { return base.GetListObject<ListNutrient>(this.DenominatorNutrientId, true); }
        }

        [JsonIgnore]
        public string Code
        {
            // Joins both nutrient codes with " / ". For example, codes "A" and "B" give "A / B".
            get { return this.NumeratorNutrient.Code + " / " + this.DenominatorNutrient.Code; }
        }

        [JsonIgnore]
        public string Description
        {
            // Uses DescriptionOrNoDescription on each side and joins them the same way as Code.
            get { return this.NumeratorNutrient.DescriptionOrNoDescription + " / " + this.DenominatorNutrient.DescriptionOrNoDescription; }
        }

        [JsonIgnore]
        public string ExtendedDescription
        {
            // Joins each side's extended description text with the same separator.
            get { return this.NumeratorNutrient.ExtendedDescriptionText + " / " + this.DenominatorNutrient.ExtendedDescriptionText; }
        }

        [JsonIgnore]
        public int Id
        {
            // Always 0, so the identity of this constraint rests on DomainKey rather than on Id.
            get { return 0; }
        }

        [JsonIgnore]
        public NorrorelDomainType DomainType
        {
            // Always null for this blob value.
            get { return null; }
        }

        #endregion

        #region Use

        [JsonIgnore]
        public bool Use
        {
            // Always true, so HasConstraint gives the same answer with or without applyUse here.
            get { return true; }
        }
        #endregion

        #region Concentrate Multiplication Factor

        /// <summary>
        /// Serialized as "F" and stored in the database. No other member in this class reads it, so
        /// its setter raises only its own notification.
        /// </summary>
        private double? multiplicationFactor;

        [JsonProperty("F")]
        [DatabaseField]
        public double? MultiplicationFactor
        {
            get
            {
                return this.multiplicationFactor;
            }
            set
            {
                if (Nullable.Equals(this.multiplicationFactor, value))
                    return;

                this.multiplicationFactor = value;
                this.NotifyOfPropertyChange("MultiplicationFactor");
            }
        }
        #endregion

        #region Concentrate Basis Value

        /// <summary>
        /// Serialized as "BVNum", with the denominator value below serialized as "BVDen". Both are
        /// stored and have no dependents here.
        /// </summary>
        private double? numeratorBasisValue;

        [JsonProperty("BVNum")]
        [DatabaseField]
        public double? NumeratorBasisValue
        {
            get
            {
                return this.numeratorBasisValue;
            }
            set
            {
                if (Nullable.Equals(this.numeratorBasisValue, value))
                    return;

                this.numeratorBasisValue = value;
                this.NotifyOfPropertyChange("NumeratorBasisValue");
            }
        }

        private double? denominatorBasisValue;

        [JsonProperty("BVDen")]
        [DatabaseField]
        public double? DenominatorBasisValue
        {
            get
            {
                return this.denominatorBasisValue;
            }
            set
            {
                if (Nullable.Equals(this.denominatorBasisValue, value))
                    return;

                this.denominatorBasisValue = value;
                this.NotifyOfPropertyChange("DenominatorBasisValue");
            }
        }
        #endregion

        #region Minimum

        /// <summary>
        /// A stored bound, serialized as "Min". Its setter notifies both HasConstraint properties
        /// because they test Minimum.HasValue.
        /// </summary>
        private double? minimum;

        [JsonProperty("Min")]
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_Min))]
        public double? Minimum
        {
            get
            {
                return this.minimum;
            }
            set
            {
                if (Nullable.Equals(this.minimum, value))
                    return;

                this.minimum = value;
                this.NotifyOfPropertyChange("HasConstraintWithApplyUse");
                this.NotifyOfPropertyChange("HasConstraintWithoutApplyUse");
                this.NotifyOfPropertyChange("Minimum");
            }
        }

        /// <summary>
        /// A display copy, serialized as "VisMin" but without DatabaseField. Nothing in this class
        /// converts between it and Minimum. It only feeds ReportMinimumFormatted.
        /// </summary>
        private double? visualMinimum;

        [JsonProperty("VisMin")]
        public double? VisualMinimum
        {
            get
            {
                return this.visualMinimum;
            }
            set
            {
                if (Nullable.Equals(this.visualMinimum, value))
                    return;

                this.visualMinimum = value;
                this.NotifyOfPropertyChange("ReportMinimumFormatted");
                this.NotifyOfPropertyChange("VisualMinimum");
            }
        }
        #endregion

        #region Maximum

        /// <summary>
        /// A stored bound, serialized as "Max", with the same HasConstraint notifications as
        /// Minimum.
        /// </summary>
        private double? maximum;

        [JsonProperty("Max")]
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_Max))]
        public double? Maximum
        {
            get
            {
                return this.maximum;
            }
            set
            {
                if (Nullable.Equals(this.maximum, value))
                    return;

                this.maximum = value;
                this.NotifyOfPropertyChange("HasConstraintWithApplyUse");
                this.NotifyOfPropertyChange("HasConstraintWithoutApplyUse");
                this.NotifyOfPropertyChange("Maximum");
            }
        }

        /// <summary>
        /// A display copy of the maximum, serialized as "VisMax". It only feeds
        /// ReportMaximumFormatted.
        /// </summary>
        private double? visualMaximum;

        [JsonProperty("VisMax")]
        public double? VisualMaximum
        {
            get
            {
                return this.visualMaximum;
            }
            set
            {
                if (Nullable.Equals(this.visualMaximum, value))
                    return;

                this.visualMaximum = value;
                this.NotifyOfPropertyChange("ReportMaximumFormatted");
                this.NotifyOfPropertyChange("VisualMaximum");
            }
        }
        #endregion

        #region Lower Limit

        /// <summary>
        /// A stored bound, serialized as "LL". It takes part in HasConstraint like the other three
        /// stored bounds.
        /// </summary>
        private double? lowerLimit;

        [JsonProperty("LL")]
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_LowerLimit))]
        public double? LowerLimit
        {
            get
            {
                return this.lowerLimit;
            }
            set
            {
                if (Nullable.Equals(this.lowerLimit, value))
                    return;

                this.lowerLimit = value;
                this.NotifyOfPropertyChange("HasConstraintWithApplyUse");
                this.NotifyOfPropertyChange("HasConstraintWithoutApplyUse");
                this.NotifyOfPropertyChange("LowerLimit");
            }
        }

        /// <summary>
        /// A display copy, serialized as "VisLL". It only feeds ReportLowerLimitFormatted.
        /// </summary>
        private double? visualLowerLimit;

        [JsonProperty("VisLL")]
        public double? VisualLowerLimit
        {
            get
            {
                return this.visualLowerLimit;
            }
            set
            {
                if (Nullable.Equals(this.visualLowerLimit, value))
                    return;

                this.visualLowerLimit = value;
                this.NotifyOfPropertyChange("ReportLowerLimitFormatted");
                this.NotifyOfPropertyChange("VisualLowerLimit");
            }
        }
        #endregion

        #region Upper Limit

        /// <summary>
        /// A stored bound, serialized as "UL". Its setter also notifies both HasConstraint
        /// properties.
        /// </summary>
        private double? upperLimit;

        [JsonProperty("UL")]
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_UpperLimit))]
        public double? UpperLimit
        {
            get
            {
                return this.upperLimit;
            }
            set
            {
                if (Nullable.Equals(this.upperLimit, value))
                    return;

                this.upperLimit = value;
                this.NotifyOfPropertyChange("HasConstraintWithApplyUse");
                this.NotifyOfPropertyChange("HasConstraintWithoutApplyUse");
                this.NotifyOfPropertyChange("UpperLimit");
            }
        }

        /// <summary>
        /// A display copy, serialized as "VisUL". It only feeds ReportUpperLimitFormatted.
        /// </summary>
        private double? visualUpperLimit;

        [JsonProperty("VisUL")]
        public double? VisualUpperLimit
        {
            get
            {
                return this.visualUpperLimit;
            }
            set
            {
                if (Nullable.Equals(this.visualUpperLimit, value))
                    return;

                this.visualUpperLimit = value;
                this.NotifyOfPropertyChange("ReportUpperLimitFormatted");
                this.NotifyOfPropertyChange("VisualUpperLimit");
            }
        }
        #endregion

        #region LimitTypeId
        [JsonIgnore]
        public int? LimitTypeId
        {
            // Always null. This constraint carries no limit type.
            get { return null; }
        }
        #endregion


        #region RootMinimum

        /// <summary>
        /// Marked JsonIgnore and without DatabaseField, so it is not written by JSON serialization.
        /// The same holds for RootMaximum.
        /// </summary>
        private double? rootMinimum;

        [JsonIgnore]
        public double? RootMinimum
        {
            get
            {
                return this.rootMinimum;
            }
            set
            {
                if (Nullable.Equals(this.rootMinimum, value))
                    return;

                this.rootMinimum = value;
                this.NotifyOfPropertyChange("RootMinimum");
            }
        }
        #endregion

        #region RootMaximum

        private double? rootMaximum;

        [JsonIgnore]
        public double? RootMaximum
        {
            get
            {
                return this.rootMaximum;
            }
            set
            {
                if (Nullable.Equals(this.rootMaximum, value))
                    return;

                this.rootMaximum = value;
                this.NotifyOfPropertyChange("RootMaximum");
            }
        }
        #endregion

        #region Value

        /// <summary>
        /// The current display value, serialized as "VisValue". Both difference properties subtract
        /// from it, so its setter notifies them and their formatted strings.
        /// </summary>
        private double? visualValue;

        [JsonProperty("VisValue")]
        public double? VisualValue
        {
            get
            {
                return this.visualValue;
            }
            set
            {
                if (Nullable.Equals(this.visualValue, value))
                    return;

                this.visualValue = value;
                this.NotifyOfPropertyChange("DiffVisualValue");
                this.NotifyOfPropertyChange("ReportDifferenceFormatted");
                this.NotifyOfPropertyChange("ReportPreviousSolutionDifferenceFormatted");
                this.NotifyOfPropertyChange("PreviousSolutionDiffVisualValue");
                this.NotifyOfPropertyChange("HasValue");
                this.NotifyOfPropertyChange("ReportValueFormatted");
                this.NotifyOfPropertyChange("VisualValue");
            }
        }

        /// <summary>
        /// Serialized as "RefVisValue". It is the base that DiffVisualValue subtracts from
        /// VisualValue.
        /// </summary>
        private double? referenceVisualValue;

        [JsonProperty("RefVisValue")]
        public double? ReferenceVisualValue
        {
            get
            {
                return this.referenceVisualValue;
            }
            set
            {
                if (Nullable.Equals(this.referenceVisualValue, value))
                    return;

                this.referenceVisualValue = value;
                this.NotifyOfPropertyChange("DiffVisualValue");
                this.NotifyOfPropertyChange("ReportDifferenceFormatted");
                this.NotifyOfPropertyChange("ReportPreviousSolutionDifferenceFormatted");
                this.NotifyOfPropertyChange("ReportReferenceValueFormatted");
                this.NotifyOfPropertyChange("ReferenceVisualValue");
            }
        }

        /// <summary>
        /// The stored reference value, separate from ReferenceVisualValue. No computed member here
        /// reads it.
        /// </summary>
        private double? referenceValue;

        [JsonProperty("RefValue")]
        [DatabaseField]
        public double? ReferenceValue
        {
            get
            {
                return this.referenceValue;
            }
            set
            {
                if (Nullable.Equals(this.referenceValue, value))
                    return;

                this.referenceValue = value;
                this.NotifyOfPropertyChange("ReferenceValue");
            }
        }

        [JsonIgnore]
        public double? DiffVisualValue
        {
            get
            {
                // Yields null unless both operands are present, so a missing side never produces a
                // number.
                if (this.VisualValue.HasValue == false || this.ReferenceVisualValue.HasValue == false)
                    return null;

                // Both sides are known to be present, so the cast cannot fail. For example, 12.5
                // minus 10 gives 2.5.
                return (Double)(this.VisualValue - this.ReferenceVisualValue);
            }
        }

        /// <summary>
        /// Serialized as "PrevSolVisValue". It is the base for PreviousSolutionDiffVisualValue.
        /// </summary>
        private double? previousSolutionVisualValue;

        [JsonProperty("PrevSolVisValue")]
        public double? PreviousSolutionVisualValue
        {
            get
            {
                return this.previousSolutionVisualValue;
            }
            set
            {
                if (Nullable.Equals(this.previousSolutionVisualValue, value))
                    return;

                this.previousSolutionVisualValue = value;
                this.NotifyOfPropertyChange("PreviousSolutionDiffVisualValue");
                this.NotifyOfPropertyChange("ReportPreviousSolutionValueFormatted");
                this.NotifyOfPropertyChange("PreviousSolutionVisualValue");
            }
        }

        /// <summary>
        /// The stored previous-solution value. Like ReferenceValue, it has no dependents here.
        /// </summary>
        private double? previousSolutionValue;

        [JsonProperty("PrevSolValue")]
        [DatabaseField]
        public double? PreviousSolutionValue
        {
            get
            {
                return this.previousSolutionValue;
            }
            set
            {
                if (Nullable.Equals(this.previousSolutionValue, value))
                    return;

                this.previousSolutionValue = value;
                this.NotifyOfPropertyChange("PreviousSolutionValue");
            }
        }

        [JsonIgnore]
        public double? PreviousSolutionDiffVisualValue
        {
            get
            {
                // Yields null unless VisualValue and PreviousSolutionVisualValue are both present.
                // For example, 8 and 5 give 3.
                if (this.VisualValue.HasValue == false || this.PreviousSolutionVisualValue.HasValue == false)
                    return null;

                return (Double)(this.VisualValue - this.PreviousSolutionVisualValue);
            }
        }
        #endregion



        #region HasConstraint

        /// <summary>
        /// Returns false only when applyUse is set and Use is false. Otherwise the result is true
        /// if any of the four stored bounds is present, and the visual copies are ignored. For
        /// example, only UpperLimit = 3 gives true.
        /// </summary>
        private bool HasConstraint(bool applyUse)
        {
            if (applyUse && this.Use == false)
                return false;

            return this.Minimum.HasValue || this.Maximum.HasValue || this.LowerLimit.HasValue || this.UpperLimit.HasValue;
        }

        [JsonIgnore]
        public bool HasConstraintWithApplyUse
        {
            get { return this.HasConstraint(true); }
        }

        [JsonIgnore]
        public bool HasConstraintWithoutApplyUse
        {
            get { return this.HasConstraint(false); }
        }
        #endregion

        #region Cost

        /// <summary>
        /// The three cost fields have no JSON attribute or DatabaseField. Their visual counterparts
        /// below carry JSON names.
        /// </summary>
        private double? costUnit;

        public double? CostUnit
        {
            get
            {
                return this.costUnit;
            }
            set
            {
                if (Nullable.Equals(this.costUnit, value))
                    return;

                this.costUnit = value;
                this.NotifyOfPropertyChange("CostUnit");
            }
        }

        private double? costFrom;

        public double? CostFrom
        {
            get
            {
                return this.costFrom;
            }
            set
            {
                if (Nullable.Equals(this.costFrom, value))
                    return;

                this.costFrom = value;
                this.NotifyOfPropertyChange("CostFrom");
            }
        }

        private double? costTill;

        public double? CostTill
        {
            get
            {
                return this.costTill;
            }
            set
            {
                if (Nullable.Equals(this.costTill, value))
                    return;

                this.costTill = value;
                this.NotifyOfPropertyChange("CostTill");
            }
        }

        /// <summary>
        /// Display copies of the cost fields, serialized as "VisCostUnit", "VisCostFrom" and
        /// "VisCostTill". No other member reads them.
        /// </summary>
        private double? visualCostUnit;

        [JsonProperty("VisCostUnit")]
        public double? VisualCostUnit
        {
            get
            {
                return this.visualCostUnit;
            }
            set
            {
                if (Nullable.Equals(this.visualCostUnit, value))
                    return;

                this.visualCostUnit = value;
                this.NotifyOfPropertyChange("VisualCostUnit");
            }
        }

        private double? visualCostFrom;

        [JsonProperty("VisCostFrom")]
        public double? VisualCostFrom
        {
            get
            {
                return this.visualCostFrom;
            }
            set
            {
                if (Nullable.Equals(this.visualCostFrom, value))
                    return;

                this.visualCostFrom = value;
                this.NotifyOfPropertyChange("VisualCostFrom");
            }
        }

        private double? visualCostTill;

        [JsonProperty("VisCostTill")]
        public double? VisualCostTill
        {
            get
            {
                return this.visualCostTill;
            }
            set
            {
                if (Nullable.Equals(this.visualCostTill, value))
                    return;

                this.visualCostTill = value;
                this.NotifyOfPropertyChange("VisualCostTill");
            }
        }
        #endregion

        #region IgnoreSubOptimal

        /// <summary>
        /// Serialized as "IgnSubOpt". SubOptimal is its inverse and is not serialized itself.
        /// </summary>
        private bool ignoreSubOptimal;

        [JsonProperty("IgnSubOpt")]
        public bool IgnoreSubOptimal
        {
            get
            {
                return this.ignoreSubOptimal;
            }
            set
            {
                if (this.ignoreSubOptimal == value)
                    return;

                this.ignoreSubOptimal = value;
                this.NotifyOfPropertyChange("SubOptimal");
                this.NotifyOfPropertyChange("IgnoreSubOptimal");
            }
        }

        [JsonIgnore]
        public bool SubOptimal
        {
            get
            {
                // Inverse of IgnoreSubOptimal. For example, IgnoreSubOptimal false reads as
                // SubOptimal true.
                return this.IgnoreSubOptimal == false;
            }
            set
            {
                // Routes through IgnoreSubOptimal, which notifies SubOptimal only on a real
                // change.
                this.IgnoreSubOptimal = value == false;
                // Raised even when the value did not change, because the inner setter may have
                // returned early.
                this.NotifyOfPropertyChange("SubOptimal");
            }

        }

        #endregion

 

        #region ReportString

        [JsonIgnore]
        public string ReportMinimumFormatted
        {
            get
            {
                // Each report string formats a visual value with the formatter's report decimals.
                // A change to either id or the visual value therefore needs a notification, which
                // the setters above raise.
                return this.VisualMinimum.FormatWithNumberOfDecimals(this.NutrientDisplayFormatter.AbsoluteNumberOfDecimalsOnReport);
            }
        }

        [JsonIgnore]
        public string ReportMaximumFormatted
        {
            get
            {
                return this.VisualMaximum.FormatWithNumberOfDecimals(this.NutrientDisplayFormatter.AbsoluteNumberOfDecimalsOnReport);
            }
        }

        [JsonIgnore]
        public string ReportLowerLimitFormatted
        {
            get
            {
                return this.VisualLowerLimit.FormatWithNumberOfDecimals(this.NutrientDisplayFormatter.AbsoluteNumberOfDecimalsOnReport);
            }
        }

        [JsonIgnore]
        public string ReportUpperLimitFormatted
        {
            get
            {
                return this.VisualUpperLimit.FormatWithNumberOfDecimals(this.NutrientDisplayFormatter.AbsoluteNumberOfDecimalsOnReport);
            }
        }

        [JsonIgnore]
        public string ReportValueFormatted
        {
            get
            {
                return this.VisualValue.FormatWithNumberOfDecimals(this.NutrientDisplayFormatter.AbsoluteNumberOfDecimalsOnReport);
            }
        }

        [JsonIgnore]
        public string ReportReferenceValueFormatted
        {
            get
            {
                return this.ReferenceVisualValue.FormatWithNumberOfDecimals(this.NutrientDisplayFormatter.AbsoluteNumberOfDecimalsOnReport);
            }
        }

        [JsonIgnore]
        public string ReportDifferenceFormatted
        {
            get
            {
                // The difference is checked for null first, so the non-nullable value is only
                // formatted when both operands exist.
                var nullableDifference = this.DiffVisualValue;

                if (nullableDifference.HasValue == false)
                    return null;

                // Safe to unwrap here because HasValue was checked just above.
                var difference = nullableDifference.GetValueOrDefault();

                return difference.FormatWithNumberOfDecimals(this.NutrientDisplayFormatter.AbsoluteNumberOfDecimalsOnReport);
            }
        }

        [JsonIgnore]
        public string ReportPreviousSolutionValueFormatted
        {
            get
            {
                return this.PreviousSolutionVisualValue.FormatWithNumberOfDecimals(this.NutrientDisplayFormatter.AbsoluteNumberOfDecimalsOnReport);
            }
        }

        [JsonIgnore]
        public string ReportPreviousSolutionDifferenceFormatted
        {
            get
            {
                // Follows the same null-then-format pattern as ReportDifferenceFormatted, using
                // the previous-solution difference.
                var nullableDifference = this.PreviousSolutionDiffVisualValue;

                if (nullableDifference.HasValue == false)
                    return null;

                var difference = nullableDifference.GetValueOrDefault();

                return difference.FormatWithNumberOfDecimals(this.NutrientDisplayFormatter.AbsoluteNumberOfDecimalsOnReport);
            }
        }


        #endregion

        #region IDataErrorInfo

        /// <summary>
        /// Holds one entity-wide error message, filled only through SetEntityError or the Error
        /// setter.
        /// </summary>
        private string error;

        [JsonIgnore]
        public string Error
        {
            get
            {
                return this.error;
            }
            set
            {
                if (String.Equals(this.error, value))
                    return;

                this.error = value;
                this.NotifyOfPropertyChange("Error");
            }
        }


        [JsonIgnore]
        public string this[string columnName]
        {
            // Returns null for every column, so no field-level validation error is ever reported
            // here.
            get { return null; }
        }

        public void SetEntityError(NorrorelTranslateToken message)
        {
            // Stores the token's translated text. Setting the same text again raises no
            // notification.
            this.Error = message.TokenTranslatedValue;
        }

        #endregion

        /// <summary>
        /// Leaves every field at its default: ids 0, nullable values null, flags false and the type
        /// name null, so ConstraintType reads as OnProduct.
        /// </summary>
        public ConcentrateRatioConstraint()
        {

        }

        #region IHasCustomRowColor

        /// <summary>
        /// The row colors are JsonIgnore and have no DatabaseField, so they live only in memory and
        /// are compared with Object.Equals before being replaced.
        /// </summary>
        private NorrorelColor rowColor;

        [JsonIgnore]
        public NorrorelColor RowColor
        {
            get
            {
                return this.rowColor;
            }
            set
            {
                if (Object.Equals(this.rowColor, value))
                    return;

                this.rowColor = value;
                this.NotifyOfPropertyChange("RowColor");
            }
        }

        private NorrorelColor alternateRowColor;

        [JsonIgnore]
        public NorrorelColor AlternateRowColor
        {
            get
            {
                return this.alternateRowColor;
            }
            set
            {
                if (Object.Equals(this.alternateRowColor, value))
                    return;

                this.alternateRowColor = value;
                this.NotifyOfPropertyChange("AlternateRowColor");
            }
        }

        #endregion

        public string GetConstraintDetailInfo()
        {
            // Combines the joined ratio Code with the description of the nutrient selected by
            // NutrientId. For example, codes "A" and "B" with description "X" give "A / B - X".
            return $"{this.Code} - {this.Nutrient.DescriptionOrNoDescription}";
        }
    }
}
