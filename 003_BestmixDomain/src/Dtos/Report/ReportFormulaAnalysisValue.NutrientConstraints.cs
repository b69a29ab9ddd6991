/*
 * Holds the nutrient side of a report row for a formula analysis: read-only properties that look
 * up the nutrient and its unit formatter, and settable constraint and product-analysis values that
 * keep dependent report fields up to date. The lookup properties are computed again on every read
 * from NutrientId, UnitSystemId and AnalysisBaseName, and are marked JsonIgnore so they are not
 * serialized. Every setter follows one pattern: compare with Equals, return early if nothing
 * changed, store the new value, then raise change notifications by name for the report properties
 * that read it, ending with its own name. Names containing Option are raised by several setters,
 * so those values refresh whichever basis constraint changes.
 */
using System;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Report
{ public partial class ReportFormulaAnalysisValue : BlobValue
    {
        #region Properties

        #region Fields

        /// <summary>
        /// Resolves the nutrient for NutrientId through GetListObject on each read and keeps no
        /// copy. It is tagged for reporting as "Nutrient" with ShowReportProperty.NAME.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Nutrient", ReportPropertyAttribute.ShowReportProperty.NAME)]
        public ListNutrient Nutrient => GetListObject<ListNutrient>(NutrientId, true);

        // Used to display the nutrient unit and notation.
        [JsonIgnore]
        [ReportProperty("Notation", ReportPropertyAttribute.ShowReportProperty.NAME)]
        public NutrientDisplayFormatter NutrientDisplayFormatter =>
            GetListObject<ListUnitSystem>(UnitSystemId, true)?.GetFormatter(NutrientId, AnalysisBaseName);

        /// <summary>
        /// Code, description and extended description each call Nutrient again, so every read
        /// repeats the lookup. When the lookup gives null, the null-conditional operator makes
        /// these null instead of throwing.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Code")]
        public string NutrientCode => Nutrient?.Code;

        [JsonIgnore]
        [ReportProperty("Description")]
        public IMultiLanguageTextRead NutrientDescription => Nutrient?.Description;

        [JsonIgnore]
        [ReportProperty("Extended description")]
        public IMultiLanguageTextRead NutrientExtendedDescription => Nutrient?.ExtendedDescription;

        /// <summary>
        /// The three unit descriptions go through NutrientDisplayFormatter, which is null when no
        /// unit system is found for UnitSystemId. A null formatter or a null unit on it gives a
        /// null description. NutrientId and AnalysisBaseName are both passed to the formatter
        /// lookup, so both decide which units appear here.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Unit on weight base")]
        public IMultiLanguageTextRead UnitOnWeightBaseDescription => NutrientDisplayFormatter?.WeightBaseUnit?.Description;

        [JsonIgnore]
        [ReportProperty("Unit on volume base")]
        public IMultiLanguageTextRead UnitOnVolumeBaseDescription => NutrientDisplayFormatter?.VolumeBaseUnit?.Description;

        [JsonIgnore]
        [ReportProperty("Unit absolute")]
        public IMultiLanguageTextRead UnitAbsoluteDescription => NutrientDisplayFormatter?.AbsoluteUnit?.Description;

        /// <summary>
        /// Backing field for the constraint on product basis. Writing it directly skips every
        /// notification the setter raises, and bound views would keep showing stale values.
        /// </summary>
        private NutrientConstraint _nutrientConstraintOnProduct;

        /// <summary>
        /// Feeds the on-product, end-product and Option report properties named below. Of the four
        /// basis constraint setters, this is the only one that raises end-product names.
        /// </summary>
        public NutrientConstraint NutrientConstraintOnProduct
        {
            get { return _nutrientConstraintOnProduct; }
            set
            {
                // Static object.Equals returns true for two nulls or the same reference, and
                // otherwise uses the constraint's own Equals. So assigning an equal value raises
                // nothing. For example, assigning null while the field is already null returns
                // here, but assigning a different instance goes on to store and notify.
                if (Equals(_nutrientConstraintOnProduct, value))
                {
                    return;
                }

                // The field is stored before any notification. A handler that reads a dependent
                // property while reacting to the change therefore already sees the new constraint.
                _nutrientConstraintOnProduct = value;

                // Names are plain strings and the compiler does not check them against real
                // properties. Any report property that reads this constraint must be listed here,
                // or bound views keep its old value after a change. Renaming such a property means
                // changing its string here as well.
                NotifyOfPropertyChange("ReportTargetOnProductUnformatted");
                NotifyOfPropertyChange("ReportTargetOnProductFormatted");
                NotifyOfPropertyChange("ReportTargetOptionFormatted");

                // End-product target and absolute-difference names are raised here and in none of
                // the dry-matter, reference-nutrient or volume setters.
                NotifyOfPropertyChange("ReportTargetOnEndProductUnformatted");
                NotifyOfPropertyChange("ReportTargetOnEndProductFormatted");
                NotifyOfPropertyChange("ReportDifferenceAbsOnEndProductUnformatted");
                NotifyOfPropertyChange("ReportDifferenceAbsOnEndProductFormatted");

                NotifyOfPropertyChange("ReportTargetOptionUnformatted");

                NotifyOfPropertyChange("ReportTargetIngoingOnProductUnformatted");
                NotifyOfPropertyChange("ReportTargetIngoingOnProductFormatted");
                NotifyOfPropertyChange("ReportMinimumOnProductUnformatted");
                NotifyOfPropertyChange("ReportMinimumOnProductFormatted");
                NotifyOfPropertyChange("ReportMinimumOptionFormatted");

                NotifyOfPropertyChange("ReportMinimumOnEndProductUnFormatted");
                NotifyOfPropertyChange("ReportMinimumOnEndProductFormatted");
                NotifyOfPropertyChange("ReportMinimumOptionUnformatted");

                NotifyOfPropertyChange("ReportMaximumOnProductUnformatted");
                NotifyOfPropertyChange("ReportMaximumOnProductFormatted");
                NotifyOfPropertyChange("ReportMaximumOptionFormatted");

                NotifyOfPropertyChange("ReportMaximumOnEndProductUnFormatted");
                NotifyOfPropertyChange("ReportMaximumOnEndProductFormatted");
                NotifyOfPropertyChange("ReportMaximumOptionUnformatted");

                NotifyOfPropertyChange("ReportMinimumGuaranteedOnProductUnformatted");
                NotifyOfPropertyChange("ReportMinimumGuaranteedOnProductFormatted");
                NotifyOfPropertyChange("ReportMinimumGuaranteedOptionFormatted");

                NotifyOfPropertyChange("ReportMinimumGuaranteedOptionUnformatted");

                NotifyOfPropertyChange("ReportMinimumGuaranteedOnEndProductUnFormatted");
                NotifyOfPropertyChange("ReportMinimumGuaranteedOnEndProductFormatted");

                NotifyOfPropertyChange("ReportMaximumGuaranteedOnProductUnformatted");
                NotifyOfPropertyChange("ReportMaximumGuaranteedOnProductFormatted");
                NotifyOfPropertyChange("ReportMaximumGuaranteedOptionFormatted");

                NotifyOfPropertyChange("ReportMaximumGuaranteedOptionUnformatted");

                NotifyOfPropertyChange("ReportMaximumGuaranteedOnEndProductUnFormatted");
                NotifyOfPropertyChange("ReportMaximumGuaranteedOnEndProductFormatted");

                NotifyOfPropertyChange("ReportLowerLimitOnProductUnformatted");
                NotifyOfPropertyChange("ReportLowerLimitOnProductFormatted");
                NotifyOfPropertyChange("ReportLowerLimitOptionFormatted");

                NotifyOfPropertyChange("ReportLowerLimitOnEndProductUnformatted");
                NotifyOfPropertyChange("ReportLowerLimitOnEndProductFormatted");

                NotifyOfPropertyChange("ReportLowerLimitOptionUnformatted");

                NotifyOfPropertyChange("ReportUpperLimitOnProductUnformatted");
                NotifyOfPropertyChange("ReportUpperLimitOnProductFormatted");
                NotifyOfPropertyChange("ReportUpperLimitOptionFormatted");

                NotifyOfPropertyChange("ReportUpperLimitOnEndProductUnformatted");
                NotifyOfPropertyChange("ReportUpperLimitOnEndProductFormatted");

                NotifyOfPropertyChange("ReportUpperLimitOptionUnformatted");

                NotifyOfPropertyChange("ReportDifferenceAbsOnProductUnformatted");
                NotifyOfPropertyChange("ReportDifferenceAbsOnProductFormatted");
                NotifyOfPropertyChange("ReportDifferenceAbsOptionFormatted");

                NotifyOfPropertyChange("ReportDifferenceAbsOptionUnformatted");

                // Difference percentage, use, cost per unit, standard cost and from/till are
                // raised per basis plus an Option variant. The same Option names appear in other
                // basis setters too, so they refresh whichever of those constraints changes.
                NotifyOfPropertyChange("DifferencePercentageOnProduct");
                NotifyOfPropertyChange("DifferencePercentageOnEndProduct");
                NotifyOfPropertyChange("DifferencePercentageOption");

                NotifyOfPropertyChange("ReportUseOnProduct");
                NotifyOfPropertyChange("ReportUseOption");

                NotifyOfPropertyChange("CostPerUnitOnProduct");
                NotifyOfPropertyChange("CostPerUnitOnEndProduct");
                NotifyOfPropertyChange("CostPerUnitOption");

                NotifyOfPropertyChange("CostPerUnitStdOnProduct");
                NotifyOfPropertyChange("CostPerUnitStdOption");
                NotifyOfPropertyChange("CostPerUnitStdOnEndProduct");

                NotifyOfPropertyChange("FromOnProduct");
                NotifyOfPropertyChange("FromOnEndProduct");
                NotifyOfPropertyChange("FromOption");

                NotifyOfPropertyChange("TillOnProduct");
                NotifyOfPropertyChange("TillOnEndProduct");
                NotifyOfPropertyChange("TillOption");

                // The property's own name is raised last, after every derived name.
                NotifyOfPropertyChange("NutrientConstraintOnProduct");
            }
        }

        /// <summary>
        /// Backing field for the dry-matter constraint. As with the product field, direct writes
        /// bypass the notifications.
        /// </summary>
        private NutrientConstraint _nutrientConstraintOnDryMatter;

        /// <summary>
        /// Mirrors the product constraint but raises only dry-matter and Option names. No
        /// end-product names are raised, so a dry-matter change does not refresh end-product
        /// values.
        /// </summary>
        public NutrientConstraint NutrientConstraintOnDryMatter
        {
            get { return _nutrientConstraintOnDryMatter; }
            set
            {
                // Same early return as the product setter: an equal value, or null over null,
                // leaves both the field and the listeners untouched.
                if (Equals(_nutrientConstraintOnDryMatter, value))
                {
                    return;
                }

                // Stored before notifying, for the same reason as in the product setter.
                _nutrientConstraintOnDryMatter = value;

                NotifyOfPropertyChange("ReportTargetOnDryMatterUnformatted");
                NotifyOfPropertyChange("ReportTargetOnDryMatterFormatted");
                NotifyOfPropertyChange("ReportTargetOptionFormatted");

                NotifyOfPropertyChange("ReportTargetOptionUnformatted");

                NotifyOfPropertyChange("ReportMinimumOnDryMatterUnformatted");
                NotifyOfPropertyChange("ReportMinimumOnDryMatterFormatted");
                NotifyOfPropertyChange("ReportMinimumOptionFormatted");

                NotifyOfPropertyChange("ReportMinimumOptionUnformatted");

                NotifyOfPropertyChange("ReportMaximumOnDryMatterUnformatted");
                NotifyOfPropertyChange("ReportMaximumOnDryMatterFormatted");
                NotifyOfPropertyChange("ReportMaximumOptionFormatted");

                NotifyOfPropertyChange("ReportMaximumOptionUnformatted");

                NotifyOfPropertyChange("ReportMinimumGuaranteedOnDryMatterUnformatted");
                NotifyOfPropertyChange("ReportMinimumGuaranteedOnDryMatterFormatted");
                NotifyOfPropertyChange("ReportMinimumGuaranteedOptionFormatted");

                NotifyOfPropertyChange("ReportMinimumGuaranteedOptionUnformatted");

                NotifyOfPropertyChange("ReportMaximumGuaranteedOnDryMatterUnformatted");
                NotifyOfPropertyChange("ReportMaximumGuaranteedOnDryMatterFormatted");
                NotifyOfPropertyChange("ReportMaximumGuaranteedOptionFormatted");

                NotifyOfPropertyChange("ReportMaximumGuaranteedOptionUnformatted");

                NotifyOfPropertyChange("ReportLowerLimitOnDryMatterUnformatted");
                NotifyOfPropertyChange("ReportLowerLimitOnDryMatterFormatted");
                NotifyOfPropertyChange("ReportLowerLimitOptionFormatted");

                NotifyOfPropertyChange("ReportLowerLimitOptionUnformatted");

                NotifyOfPropertyChange("ReportUpperLimitOnDryMatterUnformatted");
                NotifyOfPropertyChange("ReportUpperLimitOnDryMatterFormatted");
                NotifyOfPropertyChange("ReportUpperLimitOptionFormatted");

                NotifyOfPropertyChange("ReportUpperLimitOptionUnformatted");

                NotifyOfPropertyChange("ReportDifferenceAbsOnDryMatterUnformatted");
                NotifyOfPropertyChange("ReportDifferenceAbsOnDryMatterFormatted");
                NotifyOfPropertyChange("ReportDifferenceAbsOptionFormatted");

                NotifyOfPropertyChange("ReportDifferenceAbsOptionUnformatted");

                // Only the dry-matter and Option percentages are raised here. The end-product
                // percentage is refreshed only by the product constraint.
                NotifyOfPropertyChange("DifferencePercentageOnDryMatter");
                NotifyOfPropertyChange("DifferencePercentageOption");

                NotifyOfPropertyChange("ReportUseOnDryMatter");
                NotifyOfPropertyChange("ReportUseOption");

                NotifyOfPropertyChange("CostPerUnitOnDryMatter");
                NotifyOfPropertyChange("CostPerUnitOption");

                NotifyOfPropertyChange("CostPerUnitStdOnDryMatter");
                NotifyOfPropertyChange("CostPerUnitStdOption");

                NotifyOfPropertyChange("FromOnDryMatter");
                NotifyOfPropertyChange("FromOption");

                NotifyOfPropertyChange("TillOnDryMatter");
                NotifyOfPropertyChange("TillOption");

                // The own name comes last here too.
                NotifyOfPropertyChange("NutrientConstraintOnDryMatter");
            }
        }

        /// <summary>
        /// Backing field for the constraint relative to a reference nutrient. Direct writes skip
        /// the notifications below.
        /// </summary>
        private NutrientConstraint _nutrientConstraintOnReferenceNutrient;

        /// <summary>
        /// Follows the dry-matter setter's set of names with OnReferenceNutrient in place of
        /// OnDryMatter, and also raises no end-product names.
        /// </summary>
        public NutrientConstraint NutrientConstraintOnReferenceNutrient
        {
            get { return _nutrientConstraintOnReferenceNutrient; }
            set
            {
                // An equal or both-null value returns before anything is stored or raised.
                if (Equals(_nutrientConstraintOnReferenceNutrient, value))
                {
                    return;
                }

                // Assigned first so that listeners notified below read the new constraint.
                _nutrientConstraintOnReferenceNutrient = value;

                NotifyOfPropertyChange("ReportTargetOnReferenceNutrientUnformatted");
                NotifyOfPropertyChange("ReportTargetOnReferenceNutrientFormatted");
                NotifyOfPropertyChange("ReportTargetOptionFormatted");

                NotifyOfPropertyChange("ReportTargetOptionUnformatted");

                NotifyOfPropertyChange("ReportMinimumOnReferenceNutrientUnformatted");
                NotifyOfPropertyChange("ReportMinimumOnReferenceNutrientFormatted");
                NotifyOfPropertyChange("ReportMinimumOptionFormatted");

                NotifyOfPropertyChange("ReportMinimumOptionUnformatted");

                NotifyOfPropertyChange("ReportMaximumOnReferenceNutrientUnformatted");
                NotifyOfPropertyChange("ReportMaximumOnReferenceNutrientFormatted");
                NotifyOfPropertyChange("ReportMaximumOptionFormatted");

                NotifyOfPropertyChange("ReportMaximumOptionUnformatted");

                NotifyOfPropertyChange("ReportMinimumGuaranteedOnReferenceNutrientUnformatted");
                NotifyOfPropertyChange("ReportMinimumGuaranteedOnReferenceNutrientFormatted");
                NotifyOfPropertyChange("ReportMinimumGuaranteedOptionFormatted");

                NotifyOfPropertyChange("ReportMinimumGuaranteedOptionUnformatted");

                NotifyOfPropertyChange("ReportMaximumGuaranteedOnReferenceNutrientUnformatted");
                NotifyOfPropertyChange("ReportMaximumGuaranteedOnReferenceNutrientFormatted");
                NotifyOfPropertyChange("ReportMaximumGuaranteedOptionFormatted");

                NotifyOfPropertyChange("ReportMaximumGuaranteedOptionUnformatted");

                NotifyOfPropertyChange("ReportLowerLimitOnReferenceNutrientUnformatted");
                NotifyOfPropertyChange("ReportLowerLimitOnReferenceNutrientFormatted");
                NotifyOfPropertyChange("ReportLowerLimitOptionFormatted");

                NotifyOfPropertyChange("ReportLowerLimitOptionUnformatted");

                NotifyOfPropertyChange("ReportUpperLimitOnReferenceNutrientUnformatted");
                NotifyOfPropertyChange("ReportUpperLimitOnReferenceNutrientFormatted");
                NotifyOfPropertyChange("ReportUpperLimitOptionFormatted");

                NotifyOfPropertyChange("ReportUpperLimitOptionUnformatted");

                NotifyOfPropertyChange("ReportDifferenceAbsOnReferenceNutrientUnformatted");
                NotifyOfPropertyChange("ReportDifferenceAbsOnReferenceNutrientFormatted");
                NotifyOfPropertyChange("ReportDifferenceAbsOptionFormatted");

                NotifyOfPropertyChange("ReportDifferenceAbsOptionUnformatted");

                // The Option percentage is raised by this setter as well as the product,
                // dry-matter and volume setters, so a change on any of these bases refreshes it.
                NotifyOfPropertyChange("DifferencePercentageOnReferenceNutrient");
                NotifyOfPropertyChange("DifferencePercentageOption");

                NotifyOfPropertyChange("ReportUseOnReferenceNutrient");
                NotifyOfPropertyChange("ReportUseOption");

                NotifyOfPropertyChange("CostPerUnitOnReferenceNutrient");
                NotifyOfPropertyChange("CostPerUnitOption");

                NotifyOfPropertyChange("CostPerUnitStdOnReferenceNutrient");
                NotifyOfPropertyChange("CostPerUnitStdOption");

                NotifyOfPropertyChange("FromOnReferenceNutrient");
                NotifyOfPropertyChange("FromOption");

                NotifyOfPropertyChange("TillOnReferenceNutrient");
                NotifyOfPropertyChange("TillOption");

                // Raised last, after the dependent names.
                NotifyOfPropertyChange("NutrientConstraintOnReferenceNutrient");
            }
        }

        /// <summary>
        /// Backing field for the constraint on volume basis.
        /// </summary>
        private NutrientConstraint _nutrientConstraintOnVolume;

        /// <summary>
        /// Drives the smallest set of names: target, absolute difference and difference percentage,
        /// each on volume and as Option. No minimum, maximum, guaranteed, limit, use, cost or
        /// from/till names are raised. A report property of those kinds that read this constraint
        /// would therefore not refresh when it changes.
        /// </summary>
        public NutrientConstraint NutrientConstraintOnVolume
        {
            get { return _nutrientConstraintOnVolume; }
            set
            {
                // Equal or both-null values return without notifying, as in the other setters.
                if (Equals(_nutrientConstraintOnVolume, value))
                {
                    return;
                }

                _nutrientConstraintOnVolume = value;

                // The Option names are raised here too, so a change to the volume constraint also
                // refreshes option values shared with the other bases.
                NotifyOfPropertyChange("ReportTargetOnVolumeUnformatted");
                NotifyOfPropertyChange("ReportTargetOnVolumeFormatted");
                NotifyOfPropertyChange("ReportTargetOptionFormatted");

                NotifyOfPropertyChange("ReportTargetOptionUnformatted");

                NotifyOfPropertyChange("ReportDifferenceAbsOnVolumeUnformatted");
                NotifyOfPropertyChange("ReportDifferenceAbsOnVolumeFormatted");
                NotifyOfPropertyChange("ReportDifferenceAbsOptionFormatted");

                NotifyOfPropertyChange("ReportDifferenceAbsOptionUnformatted");

                NotifyOfPropertyChange("DifferencePercentageOnVolume");
                NotifyOfPropertyChange("DifferencePercentageOption");

                // The own name is raised last.
                NotifyOfPropertyChange("NutrientConstraintOnVolume");
            }
        }

        /// <summary>
        /// Backing field for the calculated minimum and maximum on product basis, held apart from
        /// the ordinary product constraint.
        /// </summary>
        private CalculatedMinMaxNutrientConstraint _calculatedMinMaxNutrientConstraintOnProduct;

        /// <summary>
        /// Its setter raises only calculated minimum and maximum names for product and end product.
        /// Changing NutrientConstraintOnProduct does not raise these, and this setter does not
        /// raise the ordinary limit names.
        /// </summary>
        public CalculatedMinMaxNutrientConstraint CalculatedMinMaxNutrientConstraintOnProduct
        {
            get { return _calculatedMinMaxNutrientConstraintOnProduct; }
            set
            {
                // Uses the same Equals check, so reassigning an equal value leaves listeners
                // untouched.
                if (Equals(_calculatedMinMaxNutrientConstraintOnProduct, value))
                {
                    return;
                }

                // Stored before the notifications so handlers read the new calculated values.
                _calculatedMinMaxNutrientConstraintOnProduct = value;

                NotifyOfPropertyChange("ReportCalculatedMinimumOnProductUnformatted");
                NotifyOfPropertyChange("ReportCalculatedMinimumOnProductFormatted");

                NotifyOfPropertyChange("ReportCalculatedMinimumOnEndProductUnformatted");
                NotifyOfPropertyChange("ReportCalculatedMinimumOnEndProductFormatted");

                NotifyOfPropertyChange("ReporCalculatedtMaximumOnProductUnformatted");
                NotifyOfPropertyChange("ReportCalculatedMaximumOnProductFormatted");

                NotifyOfPropertyChange("ReportCalculatedMaximumOnEndProductUnformatted");
                NotifyOfPropertyChange("ReportCalculatedMaximumOnEndProductFormatted");

                // Raised after the calculated names, matching the other setters.
                NotifyOfPropertyChange("CalculatedMinMaxNutrientConstraintOnProduct");
            }
        }

        /// <summary>
        /// Backing field for the product's analysis value. Direct writes skip the ProductValue
        /// notifications.
        /// </summary>
        private ProductAnalysisValue _productAnalysisValue;

        /// <summary>
        /// The setter raises ProductValue names in absolute, option, on-product, dry-matter,
        /// reference-nutrient and volume forms, each raw and formatted. These are separate from the
        /// constraint-driven names above.
        /// </summary>
        public ProductAnalysisValue ProductAnalysisValue
        {
            get { return _productAnalysisValue; }
            set
            {
                // The braceless early return behaves like the other setters: an equal or both-null
                // value stores and raises nothing.
                if (Equals(_productAnalysisValue, value))
                    return;
                // Assigned before any notification, so handlers see the new analysis value.
                _productAnalysisValue = value;

                NotifyOfPropertyChange("ProductValueAbsoluteUnFormatted");
                NotifyOfPropertyChange("ProductValueAbsoluteFormatted");

                NotifyOfPropertyChange("ProductValueOptionFormatted");
                NotifyOfPropertyChange("ProductValueOptionUnFormatted");

                NotifyOfPropertyChange("ProductValueOnProductUnFormatted");
                NotifyOfPropertyChange("ProductValueOnProductFormatted");

                NotifyOfPropertyChange("ProductValueDryMatterUnFormatted");
                NotifyOfPropertyChange("ProductValueDryMatterFormatted");

                NotifyOfPropertyChange("ProductValueOnRefNutrientUnFormatted");
                NotifyOfPropertyChange("ProductValueOnRefNutrientFormatted");

                NotifyOfPropertyChange("ProductValueOnVolumeUnFormatted");
                NotifyOfPropertyChange("ProductValueOnVolumeFormatted");

                // The own name is raised last, after all ProductValue names.
                NotifyOfPropertyChange("ProductAnalysisValue");
            }
        }


        #endregion

        #endregion
    }
}
