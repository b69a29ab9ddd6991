// Members of another generation of ReportFormulaAnalysisValue, moved here unchanged from the first commit's
// ReportFormulaAnalysisValue.NutrientConstraints.cs (a whole class of its own there). Each of them competes with the member of the same
// name that the pieces .cs, .DisplayValues, .Value, .TargetAndMinMaxColumns, .GuaranteedAndLimitColumns,
// .DifferenceAndCostColumns and .ReferenceValueColumns declare: those read the nutrient constraint's Visual* values per basis and
// the Absolute basis that ReportFormulaAnalysis sets (NutrientConstraintAbsolute), and the rest of the class (the
// .DisplayValues, .ReferenceDisplayValues and .PreviousSolutionDisplayValues pieces) reads them; these read members of NutrientConstraint/ProductAnalysisValue that exist nowhere
// (NutrientTargetOnProductFormatted, NutrientConstraintOnEndProduct, UseOnProduct, CostPerUnitTonFormatted, ...).
// What the .NutrientConstraints piece adds besides (the per-basis constraint properties and their notifications, the nutrient look-ups) builds in
// ReportFormulaAnalysisValue.NutrientConstraints.cs; this file is left out of the build (Bestmix.Domain.csproj).
using System;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.PropertyTypes;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Report
{ public class ReportFormulaAnalysisValue : BlobValue
    {
        #region Properties

        #region Fields

        /// <summary>
        /// Non-nullable, so it reads 0 until assigned; unlike UnitSystemId there is no null to mark
        /// an absent id.
        /// </summary>
        public int NutrientId { get; set; }
        /// <summary>
        /// Nullable, so an unset unit system reads as null and stays distinct from an id of 0.
        /// </summary>
        public int? UnitSystemId { get; set; }
        /// <summary>
        /// Null until assigned; nothing here defaults it to an empty string.
        /// </summary>
        public string AnalysisBaseName { get; set; }

        /// <summary>
        /// Gives the dash placeholder when there is no product-basis constraint; otherwise it
        /// passes the constraint's own formatted target through without reformatting, so a null
        /// formatted target on a present constraint comes back as null, not as the dash.
        /// </summary>
        public string ReportTargetOnProductFormatted
        {
            get
            {
                if (NutrientConstraintOnProduct == null)
                    return "-";

                return NutrientConstraintOnProduct.NutrientTargetOnProductFormatted;
            }
        }

        /// <summary>
        /// Numeric counterpart of the formatted target: an absent constraint yields null, not the
        /// dash, so numeric consumers can tell absence from a target of zero.
        /// </summary>
        public double? ReportTargetOnProductUnformatted
        {
            get
            {
                if (NutrientConstraintOnProduct == null)
                    return null;

                return NutrientConstraintOnProduct.NutrientTargetOnProduct;
            }
        }

        /// <summary>
        /// Same shape as the product target, but reads the ingoing target of the product-basis
        /// constraint.
        /// </summary>
        public string ReportTargetIngoingOnProductFormatted
        {
            get
            {
                if (NutrientConstraintOnProduct == null)
                    return "-";

                return NutrientConstraintOnProduct.NutrientTargetIngoingOnProductFormatted;
            }
        }

        /// <summary>
        /// Raw ingoing target, null when the product-basis constraint is absent; the value is
        /// passed through as stored.
        /// </summary>
        public double? ReportTargetIngoingOnProductUnformatted
        {
            get
            {
                if (NutrientConstraintOnProduct == null)
                    return null;

                return NutrientConstraintOnProduct.NutrientTargetIngoingOnProduct;
            }
        }

        /// <summary>
        /// The end-product target also comes from the product-basis constraint; no separate
        /// end-product constraint is checked.
        /// </summary>
        public string ReportTargetOnEndProductFormatted
        {
            get
            {
                if (NutrientConstraintOnProduct == null)
                    return "-";

                return NutrientConstraintOnProduct.NutrientTargetOnEndProductFormatted;
            }
        }

        /// <summary>
        /// Raw end-product target from the product-basis constraint, null when that constraint is
        /// absent.
        /// </summary>
        public double? ReportTargetOnEndProductUnformatted
        {
            get
            {
                if (NutrientConstraintOnProduct == null)
                    return null;

                return NutrientConstraintOnProduct.NutrientTargetOnEndProduct;
            }
        }

        /// <summary>
        /// The dry-matter constraint exposes its target through the same on-product member name as
        /// the product constraint, so the per-basis choice lies only in which constraint is read.
        /// </summary>
        public string ReportTargetOnDryMatterFormatted
        {
            get
            {
                if (NutrientConstraintOnDryMatter == null)
                    return "-";

                return NutrientConstraintOnDryMatter.NutrientTargetOnProductFormatted;
            }
        }

        /// <summary>
        /// Raw dry-matter target, read through the same on-product member of the dry-matter
        /// constraint.
        /// </summary>
        public double? ReportTargetOnDryMatterUnformatted
        {
            get
            {
                if (NutrientConstraintOnDryMatter == null)
                    return null;

                return NutrientConstraintOnDryMatter.NutrientTargetOnProduct;
            }
        }

        /// <summary>
        /// Reference-nutrient basis, following the dry-matter pattern: dash when the constraint is
        /// absent, its on-product formatted target otherwise.
        /// </summary>
        public string ReportTargetOnReferenceNutrientFormatted
        {
            get
            {
                if (NutrientConstraintOnReferenceNutrient == null)
                    return "-";

                return NutrientConstraintOnReferenceNutrient.NutrientTargetOnProductFormatted;
            }
        }

        /// <summary>
        /// Raw reference-nutrient target via the on-product member, null without a
        /// reference-nutrient constraint.
        /// </summary>
        public double? ReportTargetOnReferenceNutrientUnformatted
        {
            get
            {
                if (NutrientConstraintOnReferenceNutrient == null)
                    return null;

                return NutrientConstraintOnReferenceNutrient.NutrientTargetOnProduct;
            }
        }

        /// <summary>
        /// Unlike the other targets, the volume target text does not come from the constraint: once
        /// the constraint and its Value are both present it shows the product's as-is volume value,
        /// and either one being null gives the dash.
        /// </summary>
        public string ReportTargetOnVolumeFormatted
        {
            get
            {
                if (NutrientConstraintOnVolume == null)
                {
                    return "-";
                }

                if (NutrientConstraintOnVolume.Value == null)
                {
                    return "-";
                }
                else
                {
                    return ProductValueOnVolumeFormatted;
                }
            }
        }

        /// <summary>
        /// Adds the tolerance to the constraint's Value; with nullable arithmetic a null Value or a
        /// null tolerance makes the sum null. Example: Value 4.0 and tolerance 0.2 give 4.2, while
        /// the formatted counterpart shows the product's volume value instead.
        /// </summary>
        public double? ReportTargetOnVolumeUnformatted
        {
            get
            {
                if (NutrientConstraintOnVolume == null)
                    return null;

                return NutrientConstraintOnVolume.Value + NutrientConstraintOnVolume.TolerancesOnProductBase;
            }
        }

        /// <summary>
        /// Picks the first basis whose constraint exists and has a Value, in the order product, dry
        /// matter, reference nutrient, volume, and shows the matching product analysis value; for
        /// the product basis that is the option value, not the as-is value. Example: a product
        /// constraint without Value and a dry-matter constraint with Value 3 give the dry-matter
        /// text. No qualifying basis gives the dash.
        /// </summary>
        public string ReportTargetOptionFormatted
        {
            get
            {
                if (NutrientConstraintOnProduct != null && NutrientConstraintOnProduct.Value != null)
                {
                    return ProductValueOptionFormatted;
                }

                if (NutrientConstraintOnDryMatter != null && NutrientConstraintOnDryMatter.Value != null)
                {
                    return ProductValueDryMatterFormatted;
                }

                if (NutrientConstraintOnReferenceNutrient != null && NutrientConstraintOnReferenceNutrient.Value != null)
                {
                    return ProductValueOnRefNutrientFormatted;
                }

                if (NutrientConstraintOnVolume != null && NutrientConstraintOnVolume.Value != null)
                {
                    return ProductValueOnVolumeFormatted;
                }

                return "-";
            }
        }

        /// <summary>
        /// Same basis order and tests as the formatted option, returning the unformatted product
        /// values and null when no basis qualifies; the two chains must stay in step so text and
        /// number describe one basis.
        /// </summary>
        public double? ReportTargetOptionUnformatted
        {
            get
            {
                if (NutrientConstraintOnProduct != null && NutrientConstraintOnProduct.Value != null)
                {
                    return ProductValueOptionUnFormatted;
                }

                if (NutrientConstraintOnDryMatter != null && NutrientConstraintOnDryMatter.Value != null)
                {
                    return ProductValueDryMatterUnFormatted;
                }

                if (NutrientConstraintOnReferenceNutrient != null && NutrientConstraintOnReferenceNutrient.Value != null)
                {
                    return ProductValueOnRefNutrientUnFormatted;
                }

                if (NutrientConstraintOnVolume != null && NutrientConstraintOnVolume.Value != null)
                {
                    return ProductValueOnVolumeUnFormatted;
                }

                return null;
            }
        }

        /// <summary>
        /// The minimum column shows the product's as-is value, not the constraint's Minimum: the
        /// Minimum only decides whether the value appears, and a null Minimum gives the dash.
        /// Example: Minimum 10 and as-is value 11.2 show the text for 11.2.
        /// </summary>
        public string ReportMinimumOnProductFormatted
        {
            get
            {
                if (NutrientConstraintOnProduct == null)
                    return "-";

                if (NutrientConstraintOnProduct.Minimum == null)
                    return "-";

                return ProductValueOnProductFormatted;
            }
        }

        /// <summary>
        /// Null for an absent constraint or Minimum, otherwise the raw as-is value.
        /// </summary>
        public double? ReportMinimumOnProductUnformatted
        {
            get
            {
                if (NutrientConstraintOnProduct == null)
                    return null;

                if (NutrientConstraintOnProduct.Minimum == null)
                    return null;

                return ProductValueOnProductUnFormatted;
            }
        }

        // used when a nutrient target is provided in a formula by target calculation
        public string ReportMinimumOnEndProductFormatted
        {
            // Reads the minimum member of the constraint's end-product formatted pair and falls
            // back to the dash when that is null; unlike the on-product minimum it does not test
            // the constraint's Minimum first.
            get
            {
                if (NutrientConstraintOnProduct == null)
                    return "-";

                return NutrientConstraintOnProduct.NutrientConstraintOnEndProductFormatted.minimum ?? "-";
            }
        }

        public double? ReportMinimumOnEndProductUnFormatted
        {
            // Passes the end-product minimum through, null when the product-basis constraint is
            // absent.
            get
            {
                if (NutrientConstraintOnProduct == null)
                    return null;

                return NutrientConstraintOnProduct.NutrientConstraintOnEndProduct.minimum;
            }
        }

        /// <summary>
        /// Dry-matter minimum: the constraint's Minimum gates, the product's dry-matter value is
        /// shown.
        /// </summary>
        public string ReportMinimumOnDryMatterFormatted
        {
            get
            {
                if (NutrientConstraintOnDryMatter == null)
                    return "-";

                if (NutrientConstraintOnDryMatter.Minimum == null)
                    return "-";

                return ProductValueDryMatterFormatted;
            }
        }

        /// <summary>
        /// Null when the dry-matter constraint or its Minimum is absent, otherwise the raw
        /// dry-matter value.
        /// </summary>
        public double? ReportMinimumOnDryMatterUnformatted
        {
            get
            {
                if (NutrientConstraintOnDryMatter == null)
                    return null;

                if (NutrientConstraintOnDryMatter.Minimum == null)
                    return null;

                return ProductValueDryMatterUnFormatted;
            }
        }

        /// <summary>
        /// Same gate-then-show rule for the reference-nutrient basis, showing the product value on
        /// the reference base.
        /// </summary>
        public string ReportMinimumOnReferenceNutrientFormatted
        {
            get
            {
                if (NutrientConstraintOnReferenceNutrient == null)
                    return "-";

                if (NutrientConstraintOnReferenceNutrient.Minimum == null)
                    return "-";

                return ProductValueOnRefNutrientFormatted;
            }
        }

        /// <summary>
        /// Null unless the reference-nutrient constraint has a Minimum; then the raw value on the
        /// reference base.
        /// </summary>
        public double? ReportMinimumOnReferenceNutrientUnformatted
        {
            get
            {
                if (NutrientConstraintOnReferenceNutrient == null)
                    return null;

                if (NutrientConstraintOnReferenceNutrient.Minimum == null)
                    return null;

                return ProductValueOnRefNutrientUnFormatted;
            }
        }

        /// <summary>
        /// Walks product, dry matter, reference nutrient in that order and takes the first basis
        /// whose constraint has a Minimum; volume is not part of this chain, so a volume-only
        /// constraint gives the dash.
        /// </summary>
        public string ReportMinimumOptionFormatted
        {
            get
            {
                if (NutrientConstraintOnProduct != null && NutrientConstraintOnProduct.Minimum != null)
                {
                    return ProductValueOnProductFormatted;
                }

                if (NutrientConstraintOnDryMatter != null && NutrientConstraintOnDryMatter.Minimum != null)
                {
                    return ProductValueDryMatterFormatted;
                }

                if (NutrientConstraintOnReferenceNutrient != null && NutrientConstraintOnReferenceNutrient.Minimum != null)
                {
                    return ProductValueOnRefNutrientFormatted;
                }

                return "-";
            }
        }

        /// <summary>
        /// Mirrors the formatted chain with raw values and null as the fallback.
        /// </summary>
        public double? ReportMinimumOptionUnformatted
        {
            get
            {
                if (NutrientConstraintOnProduct != null && NutrientConstraintOnProduct.Minimum != null)
                {
                    return ProductValueOnProductUnFormatted;
                }

                if (NutrientConstraintOnDryMatter != null && NutrientConstraintOnDryMatter.Minimum != null)
                {
                    return ProductValueDryMatterUnFormatted;
                }

                if (NutrientConstraintOnReferenceNutrient != null && NutrientConstraintOnReferenceNutrient.Minimum != null)
                {
                    return ProductValueOnRefNutrientUnFormatted;
                }

                return null;
            }
        }

        /// <summary>
        /// Maximum column for the product basis: the constraint's Maximum gates display and the
        /// as-is value is shown, so when both Minimum and Maximum are set the minimum and maximum
        /// columns show the same value.
        /// </summary>
        public string ReportMaximumOnProductFormatted
        {
            get
            {
                if (NutrientConstraintOnProduct == null)
                    return "-";

                if (NutrientConstraintOnProduct.Maximum == null)
                    return "-";

                return ProductValueOnProductFormatted;
            }
        }

        /// <summary>
        /// Null when either the constraint or its Maximum is absent, otherwise the raw as-is value.
        /// </summary>
        public double? ReportMaximumOnProductUnformatted
        {
            get
            {
                if (NutrientConstraintOnProduct == null)
                    return null;

                if (NutrientConstraintOnProduct.Maximum == null)
                    return null;

                return ProductValueOnProductUnFormatted;
            }
        }

        // used when a nutrient target is provided in a formula by target calculation
        public string ReportMaximumOnEndProductFormatted
        {
            // Maximum member of the end-product formatted pair, with the dash when it is null; the
            // constraint's Maximum is not checked.
            get
            {
                if (NutrientConstraintOnProduct == null)
                    return "-";

                return NutrientConstraintOnProduct.NutrientConstraintOnEndProductFormatted.maximum ?? "-";
            }
        }

        public double? ReportMaximumOnEndProductUnFormatted
        {
            // Raw end-product maximum, null when the constraint is absent or the member holds
            // null.
            get
            {
                if (NutrientConstraintOnProduct == null)
                    return null;

                return NutrientConstraintOnProduct.NutrientConstraintOnEndProduct.maximum;
            }
        }

        /// <summary>
        /// Dry-matter maximum, gated by the dry-matter constraint's Maximum.
        /// </summary>
        public string ReportMaximumOnDryMatterFormatted
        {
            get
            {
                if (NutrientConstraintOnDryMatter == null)
                    return "-";

                if (NutrientConstraintOnDryMatter.Maximum == null)
                    return "-";

                return ProductValueDryMatterFormatted;
            }
        }

        /// <summary>
        /// Raw dry-matter value, gated on the dry-matter constraint's Maximum.
        /// </summary>
        public double? ReportMaximumOnDryMatterUnformatted
        {
            get
            {
                if (NutrientConstraintOnDryMatter == null)
                    return null;

                if (NutrientConstraintOnDryMatter.Maximum == null)
                    return null;

                return ProductValueDryMatterUnFormatted;
            }
        }

        /// <summary>
        /// Reference-nutrient maximum, gated the same way.
        /// </summary>
        public string ReportMaximumOnReferenceNutrientFormatted
        {
            get
            {
                if (NutrientConstraintOnReferenceNutrient == null)
                    return "-";

                if (NutrientConstraintOnReferenceNutrient.Maximum == null)
                    return "-";

                return ProductValueOnRefNutrientFormatted;
            }
        }

        /// <summary>
        /// Raw reference-base value, gated on that constraint's Maximum.
        /// </summary>
        public double? ReportMaximumOnReferenceNutrientUnformatted
        {
            get
            {
                if (NutrientConstraintOnReferenceNutrient == null)
                    return null;

                if (NutrientConstraintOnReferenceNutrient.Maximum == null)
                    return null;

                return ProductValueOnRefNutrientUnFormatted;
            }
        }

        /// <summary>
        /// First basis with a Maximum wins, product before dry matter before reference nutrient;
        /// volume is not consulted.
        /// </summary>
        public string ReportMaximumOptionFormatted
        {
            get
            {
                if (NutrientConstraintOnProduct != null && NutrientConstraintOnProduct.Maximum != null)
                {
                    return ProductValueOnProductFormatted;
                }

                if (NutrientConstraintOnDryMatter != null && NutrientConstraintOnDryMatter.Maximum != null)
                {
                    return ProductValueDryMatterFormatted;
                }

                if (NutrientConstraintOnReferenceNutrient != null && NutrientConstraintOnReferenceNutrient.Maximum != null)
                {
                    return ProductValueOnRefNutrientFormatted;
                }

                return "-";
            }
        }

        /// <summary>
        /// Numeric maximum chain in the same order, null when no basis has a Maximum.
        /// </summary>
        public double? ReportMaximumOptionUnformatted
        {
            get
            {
                if (NutrientConstraintOnProduct != null && NutrientConstraintOnProduct.Maximum != null)
                {
                    return ProductValueOnProductUnFormatted;
                }

                if (NutrientConstraintOnDryMatter != null && NutrientConstraintOnDryMatter.Maximum != null)
                {
                    return ProductValueDryMatterUnFormatted;
                }

                if (NutrientConstraintOnReferenceNutrient != null && NutrientConstraintOnReferenceNutrient.Maximum != null)
                {
                    return ProductValueOnRefNutrientUnFormatted;
                }

                return null;
            }
        }

        /// <summary>
        /// Starts from the plain minimum text and appends an asterisk when the value type equals
        /// the literal "Garanteret"; string equality in C# is ordinal and case-sensitive, so any
        /// other spelling or casing gets no asterisk. An absent constraint returns null rather than
        /// the dash. Example: a "Garanteret" constraint whose Minimum is unset gives "-*".
        /// </summary>
        public string ReportMinimumGuaranteedOnProductFormatted
        {
            get
            {
                if (NutrientConstraintOnProduct == null)
                    return null;

                if (NutrientConstraintOnProduct.ValueType != "Garanteret")
                {
                    return ReportMinimumOnProductFormatted;
                }

                return ReportMinimumOnProductFormatted + "*";
            }
        }

        /// <summary>
        /// Returns different sources by value type: for any type other than "Garanteret" it is the
        /// constraint's own Minimum, for "Garanteret" it is the product's as-is value when a
        /// Minimum exists. Example: Minimum 10 and as-is value 11.2 give 10 for a non-guaranteed
        /// type and 11.2 for a guaranteed one.
        /// </summary>
        public double? ReportMinimumGuaranteedOnProductUnformatted
        {
            get
            {
                if (NutrientConstraintOnProduct == null)
                    return null;

                if (NutrientConstraintOnProduct.ValueType != "Garanteret")
                {
                    return NutrientConstraintOnProduct.Minimum;
                }

                return ReportMinimumOnProductUnformatted;
            }
        }

        // used when a nutrient target is provided in a formula by target calculation
        public string ReportMinimumGuaranteedOnEndProductFormatted
        {
            // Same asterisk rule on the end-product minimum, except that an absent constraint
            // gives the dash here.
            get
            {
                if (NutrientConstraintOnProduct == null)
                    return "-";

                if (NutrientConstraintOnProduct.ValueType != "Garanteret")
                {
                    return ReportMinimumOnEndProductFormatted;
                }

                return ReportMinimumOnEndProductFormatted + "*";
            }
        }

        public double? ReportMinimumGuaranteedOnEndProductUnFormatted
        {
            // Non-guaranteed types read the end-product minimum directly; guaranteed ones go
            // through ReportMinimumOnEndProductUnFormatted, which reads the same member, so both
            // branches give one number.
            get
            {
                if (NutrientConstraintOnProduct == null)
                    return null;

                if (NutrientConstraintOnProduct.ValueType != "Garanteret")
                {
                    return NutrientConstraintOnProduct.NutrientConstraintOnEndProduct.minimum;
                }

                return ReportMinimumOnEndProductUnFormatted;
            }
        }

        public string ReportMinimumGuaranteedOnDryMatterFormatted
        {
            // Dry-matter version of the asterisk rule; returns null when the constraint is absent.
            get
            {
                if (NutrientConstraintOnDryMatter == null)
                    return null;

                if (NutrientConstraintOnDryMatter.ValueType != "Garanteret")
                {
                    return ReportMinimumOnDryMatterFormatted;
                }

                return ReportMinimumOnDryMatterFormatted + "*";
            }
        }

        public double? ReportMinimumGuaranteedOnDryMatterUnformatted
        {
            // Constraint's own Minimum for non-guaranteed types, the product's dry-matter value
            // (when a Minimum exists) for guaranteed ones.
            get
            {
                if (NutrientConstraintOnDryMatter == null)
                    return null;

                if (NutrientConstraintOnDryMatter.ValueType != "Garanteret")
                {
                    return NutrientConstraintOnDryMatter.Minimum;
                }

                return ReportMinimumOnDryMatterUnformatted;
            }
        }

        public string ReportMinimumGuaranteedOnReferenceNutrientFormatted
        {
            // Reference-nutrient version of the asterisk rule, null for an absent constraint.
            get
            {
                if (NutrientConstraintOnReferenceNutrient == null)
                    return null;

                if (NutrientConstraintOnReferenceNutrient.ValueType != "Garanteret")
                {
                    return ReportMinimumOnReferenceNutrientFormatted;
                }

                return ReportMinimumOnReferenceNutrientFormatted + "*";
            }
        }

        public double? ReportMinimumGuaranteedOnReferenceNutrientUnformatted
        {
            // Constraint Minimum for non-guaranteed types, the raw reference-base value for
            // guaranteed ones.
            get
            {
                if (NutrientConstraintOnReferenceNutrient == null)
                    return null;

                if (NutrientConstraintOnReferenceNutrient.ValueType != "Garanteret")
                {
                    return NutrientConstraintOnReferenceNutrient.Minimum;
                }

                return ReportMinimumOnReferenceNutrientUnformatted;
            }
        }

        public string ReportMinimumGuaranteedOptionFormatted
        {
            // Delegates to the per-basis guaranteed minimum of the first basis whose constraint
            // has a Minimum, in product, dry matter, reference nutrient order, so the asterisk and
            // value-type rules of that basis apply.
            get
            {
                if (NutrientConstraintOnProduct != null && NutrientConstraintOnProduct.Minimum != null)
                {
                    return ReportMinimumGuaranteedOnProductFormatted;
                }

                if (NutrientConstraintOnDryMatter != null && NutrientConstraintOnDryMatter.Minimum != null)
                {
                    return ReportMinimumGuaranteedOnDryMatterFormatted;
                }

                if (NutrientConstraintOnReferenceNutrient != null && NutrientConstraintOnReferenceNutrient.Minimum != null)
                {
                    return ReportMinimumGuaranteedOnReferenceNutrientFormatted;
                }

                return "-";
            }
        }

        public double? ReportMinimumGuaranteedOptionUnformatted
        {
            // Numeric chain with the same order; its delegates switch source by value type, so the
            // result is the constraint Minimum or the product value depending on which basis wins.
            get
            {
                if (NutrientConstraintOnProduct != null && NutrientConstraintOnProduct.Minimum != null)
                {
                    return ReportMinimumGuaranteedOnProductUnformatted;
                }

                if (NutrientConstraintOnDryMatter != null && NutrientConstraintOnDryMatter.Minimum != null)
                {
                    return ReportMinimumGuaranteedOnDryMatterUnformatted;
                }

                if (NutrientConstraintOnReferenceNutrient != null && NutrientConstraintOnReferenceNutrient.Minimum != null)
                {
                    return ReportMinimumGuaranteedOnReferenceNutrientUnformatted;
                }

                return null;
            }
        }

        public string ReportMaximumGuaranteedOnProductFormatted
        {
            // Maximum counterpart of the asterisk rule for the product basis; null when the
            // constraint is absent.
            get
            {
                if (NutrientConstraintOnProduct == null)
                    return null;

                if (NutrientConstraintOnProduct.ValueType != "Garanteret")
                {
                    return ReportMaximumOnProductFormatted;
                }

                return ReportMaximumOnProductFormatted + "*";
            }
        }

        public double? ReportMaximumGuaranteedOnProductUnformatted
        {
            // Constraint's own Maximum for non-guaranteed types, the as-is product value for
            // guaranteed ones.
            get
            {
                if (NutrientConstraintOnProduct == null)
                    return null;

                if (NutrientConstraintOnProduct.ValueType != "Garanteret")
                {
                    return NutrientConstraintOnProduct.Maximum;
                }

                return ReportMaximumOnProductUnformatted;
            }
        }

        // used when a nutrient target is provided in a formula by target calculation
        public string ReportMaximumGuaranteedOnEndProductFormatted
        {
            // End-product maximum with an asterisk for the guaranteed type; an absent constraint
            // gives the dash.
            get
            {
                if (NutrientConstraintOnProduct == null)
                    return "-";


                if (NutrientConstraintOnProduct.ValueType != "Garanteret")
                {
                    return ReportMaximumOnEndProductFormatted;
                }

                return ReportMaximumOnEndProductFormatted + "*";
            }
        }

        public double? ReportMaximumGuaranteedOnEndProductUnFormatted
        {
            // Both branches read the same end-product maximum member, directly or through
            // ReportMaximumOnEndProductUnFormatted.
            get
            {
                if (NutrientConstraintOnProduct == null)
                    return null;

                if (NutrientConstraintOnProduct.ValueType != "Garanteret")
                {
                    return NutrientConstraintOnProduct.NutrientConstraintOnEndProduct.maximum;
                }

                return ReportMaximumOnEndProductUnFormatted;
            }
        }

        public string ReportMaximumGuaranteedOnDryMatterFormatted
        {
            // Dry-matter maximum with the asterisk rule, null for an absent constraint.
            get
            {
                if (NutrientConstraintOnDryMatter == null)
                    return null;

                if (NutrientConstraintOnDryMatter.ValueType != "Garanteret")
                {
                    return ReportMaximumOnDryMatterFormatted;
                }

                return ReportMaximumOnDryMatterFormatted + "*";
            }
        }

        public double? ReportMaximumGuaranteedOnDryMatterUnformatted
        {
            // Dry-matter constraint's Maximum unless the type is "Garanteret", in which case the
            // raw dry-matter value.
            get
            {
                if (NutrientConstraintOnDryMatter == null)
                    return null;

                if (NutrientConstraintOnDryMatter.ValueType != "Garanteret")
                {
                    return NutrientConstraintOnDryMatter.Maximum;
                }

                return ReportMaximumOnDryMatterUnformatted;
            }
        }

        public string ReportMaximumGuaranteedOnReferenceNutrientFormatted
        {
            // Reference-nutrient maximum with the asterisk rule.
            get
            {
                if (NutrientConstraintOnReferenceNutrient == null)
                    return null;

                if (NutrientConstraintOnReferenceNutrient.ValueType != "Garanteret")
                {
                    return ReportMaximumOnReferenceNutrientFormatted;
                }

                return ReportMaximumOnReferenceNutrientFormatted + "*";
            }
        }

        public double? ReportMaximumGuaranteedOnReferenceNutrientUnformatted
        {
            // Same source switch for the reference-nutrient maximum.
            get
            {
                if (NutrientConstraintOnReferenceNutrient == null)
                    return null;

                if (NutrientConstraintOnReferenceNutrient.ValueType != "Garanteret")
                {
                    return NutrientConstraintOnReferenceNutrient.Maximum;
                }

                return ReportMaximumOnReferenceNutrientUnformatted;
            }
        }

        public string ReportMaximumGuaranteedOptionFormatted
        {
            // Guaranteed-maximum chain in product, dry matter, reference nutrient order, keyed on
            // which constraint has a Maximum.
            get
            {
                if (NutrientConstraintOnProduct != null && NutrientConstraintOnProduct.Maximum != null)
                {
                    return ReportMaximumGuaranteedOnProductFormatted;
                }

                if (NutrientConstraintOnDryMatter != null && NutrientConstraintOnDryMatter.Maximum != null)
                {
                    return ReportMaximumGuaranteedOnDryMatterFormatted;
                }

                if (NutrientConstraintOnReferenceNutrient != null && NutrientConstraintOnReferenceNutrient.Maximum != null)
                {
                    return ReportMaximumGuaranteedOnReferenceNutrientFormatted;
                }

                return "-";
            }
        }

        public double? ReportMaximumGuaranteedOptionUnformatted
        {
            // Numeric guaranteed-maximum chain; the winning basis's value-type switch decides
            // between constraint Maximum and product value.
            get
            {
                if (NutrientConstraintOnProduct != null && NutrientConstraintOnProduct.Maximum != null)
                {
                    return ReportMaximumGuaranteedOnProductUnformatted;
                }

                if (NutrientConstraintOnDryMatter != null && NutrientConstraintOnDryMatter.Maximum != null)
                {
                    return ReportMaximumGuaranteedOnDryMatterUnformatted;
                }

                if (NutrientConstraintOnReferenceNutrient != null && NutrientConstraintOnReferenceNutrient.Maximum != null)
                {
                    return ReportMaximumGuaranteedOnReferenceNutrientUnformatted;
                }

                return null;
            }
        }

        public string ReportLowerLimitOnProductFormatted
        {
            // Lower limit subtracts the product-basis tolerance from the as-is value and formats
            // with "0.00" in the current culture. Example: value 12.5 and tolerance 0.3 give
            // "12.20", or "12,20" where the comma is the decimal separator. If either operand is
            // null the ?. yields null, not the dash.
            get
            {
                if (NutrientConstraintOnProduct == null)
                    return "-";

                if (NutrientConstraintOnProduct.Minimum == null)
                    return "-";

                return (ProductValueOnProductUnFormatted - NutrientConstraintOnProduct.TolerancesOnProductBase)?.ToString("0.00");
            }
        }

        public double? ReportLowerLimitOnProductUnformatted
        {
            // Same subtraction as the formatted lower limit without rounding, for example 12.5
            // minus 0.3 giving about 12.2.
            get
            {
                if (NutrientConstraintOnProduct == null)
                    return null;

                if (NutrientConstraintOnProduct.Minimum == null)
                    return null;

                return ProductValueOnProductUnFormatted - NutrientConstraintOnProduct.TolerancesOnProductBase;
            }
        }

        // used when a nutrient target is provided in a formula by target calculation
        public string ReportLowerLimitOnEndProductFormatted
        {
            // For the end product the lower limit is not derived from a tolerance: it is the
            // end-product formatted minimum, dash if that is null; an absent constraint gives
            // null.
            get
            {
                if (NutrientConstraintOnProduct == null)
                    return null;

                return NutrientConstraintOnProduct.NutrientConstraintOnEndProductFormatted.minimum ?? "-";
            }
        }

        public double? ReportLowerLimitOnEndProductUnformatted
        {
            // Equals the raw end-product minimum, so for the end product lower limit and minimum
            // share one number.
            get
            {
                if (NutrientConstraintOnProduct == null)
                    return null;

                return NutrientConstraintOnProduct.NutrientConstraintOnEndProduct.minimum;
            }
        }

        public string ReportLowerLimitOnDryMatterFormatted
        {
            // Dry-matter lower limit: dry-matter value minus the dry-matter constraint's
            // tolerance, two decimals, gated on that constraint's Minimum.
            get
            {
                if (NutrientConstraintOnDryMatter == null)
                    return "-";

                if (NutrientConstraintOnDryMatter.Minimum == null)
                    return "-";

                return (ProductValueDryMatterUnFormatted - NutrientConstraintOnDryMatter.TolerancesOnProductBase)?.ToString("0.00");
            }
        }

        public double? ReportLowerLimitOnDryMatterUnformatted
        {
            // Unrounded dry-matter lower limit; null if the dry-matter value or tolerance is null.
            get
            {
                if (NutrientConstraintOnDryMatter == null)
                    return null;

                if (NutrientConstraintOnDryMatter.Minimum == null)
                    return null;

                return ProductValueDryMatterUnFormatted - NutrientConstraintOnDryMatter.TolerancesOnProductBase;
            }
        }

        public string ReportLowerLimitOnReferenceNutrientFormatted
        {
            // Reference-nutrient lower limit built the same way from the reference-base value and
            // that constraint's tolerance.
            get
            {
                if (NutrientConstraintOnReferenceNutrient == null)
                    return "-";

                if (NutrientConstraintOnReferenceNutrient.Minimum == null)
                    return "-";

                return (ProductValueOnRefNutrientUnFormatted - NutrientConstraintOnReferenceNutrient.TolerancesOnProductBase)?.ToString("0.00");
            }
        }

        public double? ReportLowerLimitOnReferenceNutrientUnformatted
        {
            // Unrounded reference-nutrient lower limit, null when either operand is null.
            get
            {
                if (NutrientConstraintOnReferenceNutrient == null)
                    return null;

                if (NutrientConstraintOnReferenceNutrient.Minimum == null)
                    return null;

                return ProductValueOnRefNutrientUnFormatted - NutrientConstraintOnReferenceNutrient.TolerancesOnProductBase;
            }
        }

        public string ReportLowerLimitOptionFormatted
        {
            // Lower-limit chain over product, dry matter and reference nutrient, keyed on Minimum
            // like the minimum columns.
            get
            {
                if (NutrientConstraintOnProduct != null && NutrientConstraintOnProduct.Minimum != null)
                {
                    return ReportLowerLimitOnProductFormatted;
                }

                if (NutrientConstraintOnDryMatter != null && NutrientConstraintOnDryMatter.Minimum != null)
                {
                    return ReportLowerLimitOnDryMatterFormatted;
                }

                if (NutrientConstraintOnReferenceNutrient != null && NutrientConstraintOnReferenceNutrient.Minimum != null)
                {
                    return ReportLowerLimitOnReferenceNutrientFormatted;
                }

                return "-";
            }
        }

        public double? ReportLowerLimitOptionUnformatted
        {
            // Numeric lower-limit chain, null when no basis has a Minimum.
            get
            {
                if (NutrientConstraintOnProduct != null && NutrientConstraintOnProduct.Minimum != null)
                {
                    return ReportLowerLimitOnProductUnformatted;
                }

                if (NutrientConstraintOnDryMatter != null && NutrientConstraintOnDryMatter.Minimum != null)
                {
                    return ReportLowerLimitOnDryMatterUnformatted;
                }

                if (NutrientConstraintOnReferenceNutrient != null && NutrientConstraintOnReferenceNutrient.Minimum != null)
                {
                    return ReportLowerLimitOnReferenceNutrientUnformatted;
                }

                return null;
            }
        }

        public string ReportUpperLimitOnProductFormatted
        {
            // Upper limit adds the tolerance instead of subtracting it and is gated on Maximum.
            // Example: value 12.5 and tolerance 0.3 give "12.80", so lower and upper limits sit
            // symmetrically around the as-is value.
            get
            {
                if (NutrientConstraintOnProduct == null)
                    return "-";

                if (NutrientConstraintOnProduct.Maximum == null)
                    return "-";

                return (ProductValueOnProductUnFormatted + NutrientConstraintOnProduct.TolerancesOnProductBase)?.ToString("0.00");
            }
        }

        public double? ReportUpperLimitOnProductUnformatted
        {
            // Unrounded upper limit, for example 12.5 plus 0.3 giving about 12.8.
            get
            {
                if (NutrientConstraintOnProduct == null)
                    return null;

                if (NutrientConstraintOnProduct.Maximum == null)
                    return null;

                return ProductValueOnProductUnFormatted + NutrientConstraintOnProduct.TolerancesOnProductBase;
            }
        }

        // used when a nutrient target is provided in a formula by target calculation
        public string ReportUpperLimitOnEndProductFormatted
        {
            // End-product upper limit is the end-product formatted maximum with the dash fallback;
            // here an absent constraint also gives the dash, unlike the end-product lower limit's
            // null.
            get
            {
                if (NutrientConstraintOnProduct == null)
                    return "-";

                return NutrientConstraintOnProduct.NutrientConstraintOnEndProductFormatted.maximum ?? "-";
            }
        }

        public double? ReportUpperLimitOnEndProductUnformatted
        {
            // Raw end-product maximum; shares its number with the end-product maximum column.
            get
            {
                if (NutrientConstraintOnProduct == null)
                    return null;
                return NutrientConstraintOnProduct.NutrientConstraintOnEndProduct.maximum;
            }
        }

        public string ReportUpperLimitOnDryMatterFormatted
        {
            // Dry-matter value plus dry-matter tolerance, two decimals, gated on Maximum.
            get
            {
                if (NutrientConstraintOnDryMatter == null)
                    return "-";

                if (NutrientConstraintOnDryMatter.Maximum == null)
                    return "-";

                return (ProductValueDryMatterUnFormatted + NutrientConstraintOnDryMatter.TolerancesOnProductBase)?.ToString("0.00");
            }
        }

        /// <summary>
        /// Unrounded dry-matter upper limit.
        /// </summary>
        public double? ReportUpperLimitOnDryMatterUnformatted
        {
            get
            {
                if (NutrientConstraintOnDryMatter == null)
                    return null;

                if (NutrientConstraintOnDryMatter.Maximum == null)
                    return null;

                return ProductValueDryMatterUnFormatted + NutrientConstraintOnDryMatter.TolerancesOnProductBase;
            }
        }

        public string ReportUpperLimitOnReferenceNutrientFormatted
        {
            // Reference-base value plus that constraint's tolerance, gated on Maximum.
            get
            {
                if (NutrientConstraintOnReferenceNutrient == null)
                    return "-";

                if (NutrientConstraintOnReferenceNutrient.Maximum == null)
                    return "-";

                return (ProductValueOnRefNutrientUnFormatted + NutrientConstraintOnReferenceNutrient.TolerancesOnProductBase)?.ToString("0.00");
            }
        }

        /// <summary>
        /// Unrounded reference-nutrient upper limit, null when either operand is null.
        /// </summary>
        public double? ReportUpperLimitOnReferenceNutrientUnformatted
        {
            get
            {
                if (NutrientConstraintOnReferenceNutrient == null)
                    return null;

                if (NutrientConstraintOnReferenceNutrient.Maximum == null)
                    return null;

                return ProductValueOnRefNutrientUnFormatted + NutrientConstraintOnReferenceNutrient.TolerancesOnProductBase;
            }
        }

        public string ReportUpperLimitOptionFormatted
        {
            // Upper-limit chain; the first basis with a Maximum wins in product, dry matter,
            // reference nutrient order.
            get
            {
                if (NutrientConstraintOnProduct != null && NutrientConstraintOnProduct.Maximum != null)
                {
                    return ReportUpperLimitOnProductFormatted;
                }

                if (NutrientConstraintOnDryMatter != null && NutrientConstraintOnDryMatter.Maximum != null)
                {
                    return ReportUpperLimitOnDryMatterFormatted;
                }

                if (NutrientConstraintOnReferenceNutrient != null && NutrientConstraintOnReferenceNutrient.Maximum != null)
                {
                    return ReportUpperLimitOnReferenceNutrientFormatted;
                }

                return "-";
            }
        }

        /// <summary>
        /// Numeric upper-limit chain with null as the fallback.
        /// </summary>
        public double? ReportUpperLimitOptionUnformatted
        {
            get
            {
                if (NutrientConstraintOnProduct != null && NutrientConstraintOnProduct.Maximum != null)
                {
                    return ReportUpperLimitOnProductUnformatted;
                }

                if (NutrientConstraintOnDryMatter != null && NutrientConstraintOnDryMatter.Maximum != null)
                {
                    return ReportUpperLimitOnDryMatterUnformatted;
                }

                if (NutrientConstraintOnReferenceNutrient != null && NutrientConstraintOnReferenceNutrient.Maximum != null)
                {
                    return ReportUpperLimitOnReferenceNutrientUnformatted;
                }

                return null;
            }
        }

        public string ReportCalculatedMinimumOnProductFormatted
        {
            // Reads only the calculated min/max constraint of the product basis; each ?. step
            // turns an absent constraint or minimum into null, and a present value is formatted
            // with "0.00" in the current culture.
            get
            {
                return CalculatedMinMaxNutrientConstraintOnProduct?.CalculatedMinimum?.ToString("0.00");
            }
        }

        /// <summary>
        /// Raw calculated minimum from the product-basis calculated constraint.
        /// </summary>
        public double? ReportCalculatedMinimumOnProductUnformatted
        {
            get
            {
                return CalculatedMinMaxNutrientConstraintOnProduct?.CalculatedMinimum;
            }
        }

        public string ReportCalculatedMinimumOnEndProductFormatted
        {
            get
            {
                // End-product calculated minimum is passed through as text the constraint already
                // formatted, so no "0.00" format applies here.
                return CalculatedMinMaxNutrientConstraintOnProduct?.CalculatedMinimumOnEndProductFormatted;
            }
        }

        /// <summary>
        /// Raw end-product calculated minimum, null when there is no calculated constraint.
        /// </summary>
        public double? ReportCalculatedMinimumOnEndProductUnformatted
        {
            get
            {
                return CalculatedMinMaxNutrientConstraintOnProduct?.CalculatedMinimumOnEndProduct;
            }
        }

        public string ReportCalculatedMaximumOnProductFormatted
        {
            // Calculated maximum, formatted like the calculated minimum.
            get
            {
                return CalculatedMinMaxNutrientConstraintOnProduct?.CalculatedMaximum?.ToString("0.00");
            }
        }

        /// <summary>
        /// Raw calculated maximum, null when the calculated constraint or its maximum is absent.
        /// </summary>
        public double? ReporCalculatedtMaximumOnProductUnformatted
        {
            get
            {
                return CalculatedMinMaxNutrientConstraintOnProduct?.CalculatedMaximum;
            }
        }

        public string ReportCalculatedMaximumOnEndProductFormatted
        {
            get
            {
                // End-product calculated maximum, passed through as the constraint's own text.
                return CalculatedMinMaxNutrientConstraintOnProduct?.CalculatedMaximumOnEndProductFormatted;
            }
        }

        /// <summary>
        /// Raw end-product calculated maximum.
        /// </summary>
        public double? ReportCalculatedMaximumOnEndProductUnformatted
        {
            get
            {
                return CalculatedMinMaxNutrientConstraintOnProduct?.CalculatedMaximumOnEndProduct;
            }
        }

        public string ReportDifferenceAbsOnProductFormatted
        {
            // Adds a leading plus sign only for strictly positive differences; zero, negative and
            // null differences (null > 0 is false for a nullable double) return the constraint's
            // text unchanged. Example: difference 1.5 gives "+" followed by the constraint's
            // formatted text, while -1.5 keeps the text as is.
            get
            {
                string value;

                if (NutrientConstraintOnProduct == null)
                    return null;

                if (NutrientConstraintOnProduct.DifferenceOnProductBaseTarget > 0)
                {
                    value = "+";
                    value += NutrientConstraintOnProduct.DifferenceOnProductBaseTargetFormatted;
                    return value;
                }

                return NutrientConstraintOnProduct.DifferenceOnProductBaseTargetFormatted;
            }
        }

        public double? ReportDifferenceAbsOnProductUnformatted
        {
            // Raw difference with its sign, null for an absent constraint.
            get
            {
                if (NutrientConstraintOnProduct == null)
                    return null;

                return NutrientConstraintOnProduct.DifferenceOnProductBaseTarget;
            }
        }

        // used when a nutrient target is provided in a formula by target calculation
        public string ReportDifferenceAbsOnEndProductFormatted
        {
            get
            {
                // Same sign rule on the end-product difference of the product-basis constraint.
                string value;

                if (NutrientConstraintOnProduct == null)
                    return null;

                if (NutrientConstraintOnProduct.DifferenceOnEndProductTarget > 0)
                {
                    value = "+";
                    value += NutrientConstraintOnProduct.DifferenceOnEndProductTargetFormatted;
                    return value;
                }

                return NutrientConstraintOnProduct.DifferenceOnEndProductTargetFormatted;
            }
        }

        public double? ReportDifferenceAbsOnEndProductUnformatted
        {
            // Raw end-product difference, null without the product-basis constraint.
            get
            {
                if (NutrientConstraintOnProduct == null)
                    return null;

                return NutrientConstraintOnProduct.DifferenceOnEndProductTarget;
            }
        }

        public string ReportDifferenceAbsOnDryMatterFormatted
        {
            // Dry-matter difference with the same plus-sign rule; an absent constraint returns
            // null.
            get
            {
                string value;

                if (NutrientConstraintOnDryMatter == null)
                    return null;

                if (NutrientConstraintOnDryMatter.DifferenceOnProductBaseTarget > 0)
                {
                    value = "+";
                    value += NutrientConstraintOnDryMatter.DifferenceOnProductBaseTargetFormatted;
                    return value;
                }
                else
                {
                    return NutrientConstraintOnDryMatter.DifferenceOnProductBaseTargetFormatted;
                }
            }
        }

        /// <summary>
        /// Raw dry-matter difference with its sign.
        /// </summary>
        public double? ReportDifferenceAbsOnDryMatterUnformatted
        {
            get
            {
                if (NutrientConstraintOnDryMatter == null)
                    return null;

                return NutrientConstraintOnDryMatter.DifferenceOnProductBaseTarget;
            }
        }

        public string ReportDifferenceAbsOnReferenceNutrientFormatted
        {
            // Reference-nutrient difference with the plus-sign rule.
            get
            {
                string value;

                if (NutrientConstraintOnReferenceNutrient == null)
                    return null;

                if (NutrientConstraintOnReferenceNutrient.DifferenceOnProductBaseTarget > 0)
                {
                    value = "+";
                    value += NutrientConstraintOnReferenceNutrient.DifferenceOnProductBaseTargetFormatted;
                    return value;
                }
                else
                {
                    return NutrientConstraintOnReferenceNutrient.DifferenceOnProductBaseTargetFormatted;
                }
            }
        }

        /// <summary>
        /// Raw reference-nutrient difference, null without that constraint.
        /// </summary>
        public double? ReportDifferenceAbsOnReferenceNutrientUnformatted
        {
            get
            {
                if (NutrientConstraintOnReferenceNutrient == null)
                    return null;

                return NutrientConstraintOnReferenceNutrient.DifferenceOnProductBaseTarget;
            }
        }

        public string ReportDifferenceAbsOnVolumeFormatted
        {
            // Volume differs from the other bases: an absent constraint or Value gives the dash,
            // and every '.' in the result becomes ','. Example: a difference of 0.75 whose
            // formatted text is "0.75" becomes "+0,75".
            get
            {
                if (NutrientConstraintOnVolume == null)
                    return "-";

                if (NutrientConstraintOnVolume.Value == null)
                    return "-";

                if (NutrientConstraintOnVolume.DifferenceOnProductBaseTarget != null && NutrientConstraintOnVolume.DifferenceOnProductBaseTarget > 0)
                {
                    string value = "+" + NutrientConstraintOnVolume.DifferenceOnProductBaseTargetFormatted;
                    return value.Replace(".", ",");
                }
                else
                {
                    // The ?. keeps a null formatted text null instead of throwing on Replace.
                    return NutrientConstraintOnVolume.DifferenceOnProductBaseTargetFormatted?.Replace(".", ",");
                }
            }
        }

        public double? ReportDifferenceAbsOnVolumeUnformatted
        {
            // Raw volume difference; unlike the formatted one it does not require a Value.
            get
            {
                if (NutrientConstraintOnVolume == null)
                    return null;

                return NutrientConstraintOnVolume.DifferenceOnProductBaseTarget;
            }
        }

        public string ReportDifferenceAbsOptionFormatted
        {
            // Difference chain uses the Value test and includes volume, matching the target
            // option's order, so the difference shown belongs to the same basis as the target
            // option.
            get
            {
                if (NutrientConstraintOnProduct != null && NutrientConstraintOnProduct.Value != null)
                {
                    return ReportDifferenceAbsOnProductFormatted;
                }

                if (NutrientConstraintOnDryMatter != null && NutrientConstraintOnDryMatter.Value != null)
                {
                    return ReportDifferenceAbsOnDryMatterFormatted;
                }

                if (NutrientConstraintOnReferenceNutrient != null && NutrientConstraintOnReferenceNutrient.Value != null)
                {
                    return ReportDifferenceAbsOnReferenceNutrientFormatted;
                }

                if (NutrientConstraintOnVolume != null && NutrientConstraintOnVolume.Value != null)
                {
                    return ReportDifferenceAbsOnVolumeFormatted;
                }

                return "-";
            }
        }

        public double? ReportDifferenceAbsOptionUnformatted
        {
            // Numeric difference chain in the same four-basis order, null when no basis has a
            // Value.
            get
            {
                if (NutrientConstraintOnProduct != null && NutrientConstraintOnProduct.Value != null)
                {
                    return ReportDifferenceAbsOnProductUnformatted;
                }

                if (NutrientConstraintOnDryMatter != null && NutrientConstraintOnDryMatter.Value != null)
                {
                    return ReportDifferenceAbsOnDryMatterUnformatted;
                }

                if (NutrientConstraintOnReferenceNutrient != null && NutrientConstraintOnReferenceNutrient.Value != null)
                {
                    return ReportDifferenceAbsOnReferenceNutrientUnformatted;
                }

                if (NutrientConstraintOnVolume != null && NutrientConstraintOnVolume.Value != null)
                {
                    return ReportDifferenceAbsOnVolumeUnformatted;
                }

                return null;
            }
        }

        /// <summary>
        /// Each percentage reads from its own basis's constraint, with the end-product one taken
        /// from the product-basis constraint; the option percentage comes from ProductAnalysisValue
        /// instead. All are null when their source is null.
        /// </summary>
        public double? DifferencePercentageOnProduct => NutrientConstraintOnProduct?.DifferencePercentageOnProduct;
        public double? DifferencePercentageOnEndProduct => NutrientConstraintOnProduct?.DifferencePercentageOnEndProduct;
        public double? DifferencePercentageOnDryMatter => NutrientConstraintOnDryMatter?.DifferencePercentageOnDryMatter;
        public double? DifferencePercentageOnReferenceNutrient => NutrientConstraintOnReferenceNutrient?.DifferencePercentageOnReferenceNutrient;
        public double? DifferencePercentageOnVolume => NutrientConstraintOnVolume?.DifferencePercentageOnVolume;
        public double? DifferencePercentageOption => ProductAnalysisValue?.DifferencePercentageOption;

        /// <summary>
        /// Flags fall back to false when the constraint or ProductAnalysisValue is null, so an
        /// absent basis reads as not used.
        /// </summary>
        public bool ReportUseOnProduct => NutrientConstraintOnProduct?.UseOnProduct ?? false;
        public bool ReportUseOnDryMatter => NutrientConstraintOnDryMatter?.UseOnDryMatter ?? false;
        public bool ReportUseOnReferenceNutrient => NutrientConstraintOnReferenceNutrient?.UseOnReferenceNutrient ?? false;
        public bool ReportUseOption => ProductAnalysisValue?.UseOption ?? false;

        /// <summary>
        /// Per-ton costs follow the same source split: per-basis constraints, end product from the
        /// product-basis constraint, option from ProductAnalysisValue; each is null when its source
        /// is null.
        /// </summary>
        public double? CostPerUnitOnProduct => NutrientConstraintOnProduct?.CostPerUnitTonFormatted;
        public double? CostPerUnitOnEndProduct => NutrientConstraintOnProduct?.CostPerUnitOnEndProductFormatted;
        public double? CostPerUnitOnDryMatter => NutrientConstraintOnDryMatter?.CostPerUnitTonFormatted;
        public double? CostPerUnitOnReferenceNutrient => NutrientConstraintOnReferenceNutrient?.CostPerUnitTonFormatted;
        public double? CostPerUnitOption => ProductAnalysisValue?.CostPerUnitOption;

        /// <summary>
        /// Standard costs use the same source split and null behaviour.
        /// </summary>
        public double? CostPerUnitStdOnProduct => NutrientConstraintOnProduct?.CostPerUnitStdFormatted;
        public double? CostPerUnitStdOnEndProduct => NutrientConstraintOnProduct?.CostPerUnitStdOnEndProductFormatted;
        public double? CostPerUnitStdOnDryMatter => NutrientConstraintOnDryMatter?.CostPerUnitStdFormatted;
        public double? CostPerUnitStdOnReferenceNutrient => NutrientConstraintOnReferenceNutrient?.CostPerUnitStdFormatted;
        public double? CostPerUnitStdOption => ProductAnalysisValue?.CostPerUnitStdOption;

        /// <summary>
        /// From bounds follow the same split; the option one reads OptionFrom of
        /// ProductAnalysisValue.
        /// </summary>
        public double? FromOnProduct => NutrientConstraintOnProduct?.FromOnProduct;
        public double? FromOnEndProduct => NutrientConstraintOnProduct?.FromOnEndProduct;
        public double? FromOnDryMatter => NutrientConstraintOnDryMatter?.FromOnDryMatter;
        public double? FromOnReferenceNutrient => NutrientConstraintOnReferenceNutrient?.FromOnReferenceNutrient;
        public double? FromOption => ProductAnalysisValue?.OptionFrom;

        /// <summary>
        /// Till bounds mirror the from bounds, each basis reading its own constraint's till member
        /// and the option reading OptionTill.
        /// </summary>
        public double? TillOnProduct => NutrientConstraintOnProduct?.TillOnProduct;
        public double? TillOnEndProduct => NutrientConstraintOnProduct?.TillOnEndProduct;
        public double? TillOnDryMatter => NutrientConstraintOnDryMatter?.TillOnDryMatter;
        public double? TillOnReferenceNutrient => NutrientConstraintOnReferenceNutrient?.TillOnReferenceNutrient;
        public double? TillOption => ProductAnalysisValue?.OptionTill;

        #region ProductAnalysisValue

        /// <summary>
        /// Formatted product analysis values per basis, all null when ProductAnalysisValue is null;
        /// the Report properties above pick among these, so a null ProductAnalysisValue shows as
        /// null even where their own constraint checks pass.
        /// </summary>
        public string ProductValueOptionFormatted => ProductAnalysisValue?.OptionValueFormatted;
        public string ProductValueAbsoluteFormatted => ProductAnalysisValue?.AbsoluteValueFormatted;
        public string ProductValueOnProductFormatted => ProductAnalysisValue?.AsIsValueFormatted;
        public string ProductValueDryMatterFormatted => ProductAnalysisValue?.DryMatterFormatted;
        public string ProductValueOnRefNutrientFormatted => ProductAnalysisValue?.NutrientOnReferenceBaseFormatted;
        public string ProductValueOnVolumeFormatted => ProductAnalysisValue?.AsIsVolumeValueFormatted;

        /// <summary>
        /// Raw counterparts of the formatted values, read by the unformatted Report properties and
        /// the limit arithmetic, where a null here makes each limit null.
        /// </summary>
        public double? ProductValueOptionUnFormatted => ProductAnalysisValue?.OptionValue;
        public double? ProductValueAbsoluteUnFormatted => ProductAnalysisValue?.AbsoluteValue;
        public double? ProductValueOnProductUnFormatted => ProductAnalysisValue?.AsIsValue;
        public double? ProductValueDryMatterUnFormatted => ProductAnalysisValue?.DryMatter;
        public double? ProductValueOnRefNutrientUnFormatted => ProductAnalysisValue?.NutrientOnReferenceBase;
        public double? ProductValueOnVolumeUnFormatted => ProductAnalysisValue?.AsIsVolumeValue;
        #endregion

        #endregion

        #endregion
    }
}
