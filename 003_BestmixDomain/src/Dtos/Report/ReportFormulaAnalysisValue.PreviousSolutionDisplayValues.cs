/*
 * Holds the previous-solution, reference and nutrient-constraint inputs of one report analysis row
 * as change-notifying properties on a BlobValue. Every setter follows the same path. It compares
 * the incoming value to its backing field with the two-argument Equals and returns early on a
 * match. Otherwise it stores the value, raises NotifyOfPropertyChange for each derived Report,
 * Diff, Star or Option name listed in that setter, and then raises its own name. A binding to a
 * derived name learns of a change only if that name appears in the setter of the field that
 * changed. Writing a backing field directly skips all of these notifications.
 */
using Norrorel.Framework.Blobs;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Equations;
using Norrorel.Framework.Extensions;

namespace Bestmix.Domain.Dtos.Report
{
    public partial class ReportFormulaAnalysisValue : BlobValue
    {
        /// <summary>
        /// Reference supply value on a dry-matter basis. Its setter raises the dry-matter reference
        /// and reference-difference names, plus the shared Option names. Each reference setter in
        /// this file raises those Option names, so a binding to them refreshes whichever basis
        /// changes.
        /// </summary>
        public AnalysisDisplayValue ReferenceDisplaySupplyValueOnDryMatter
        {
            get => referenceDisplaySupplyValueOnDryMatter;
            set
            {
                // Returns before any event when the new value equals the stored one, so
                // reassigning the same instance or an equal one is silent. Two nulls also count as
                // equal, while null against a non-null value does not.
                if (Equals(referenceDisplaySupplyValueOnDryMatter, value)) return;
                // The field is written before the first event, so any handler that reads a Report
                // name during notification already sees the new value.
                referenceDisplaySupplyValueOnDryMatter = value;
                NotifyOfPropertyChange(nameof(ReportReferenceValueOnDryMatterUnformatted));
                NotifyOfPropertyChange(nameof(ReportReferenceValueOnDryMatterFormatted));
                NotifyOfPropertyChange(nameof(ReportReferenceValueOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportReferenceValueOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOnDryMatterUnformatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOnDryMatterFormatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOptionFormatted));
                // The property's own name is raised last, after every name that depends on it.
                NotifyOfPropertyChange(nameof(ReferenceDisplaySupplyValueOnDryMatter));
            }
        }

        /// <summary>
        /// Same pattern as the dry-matter reference, applied to the reference-nutrient basis. It
        /// raises the reference-nutrient value and difference names in both Formatted and
        /// Unformatted forms, along with the Option names.
        /// </summary>
        public AnalysisDisplayValue ReferenceDisplaySupplyValueOnReferenceNutrient
        {
            get => referenceDisplaySupplyValueOnReferenceNutrient;
            set
            {
                // The equality guard keeps repeated assignments of an unchanged value from
                // flooding listeners with the nine notifications below.
                if (Equals(referenceDisplaySupplyValueOnReferenceNutrient, value)) return;
                referenceDisplaySupplyValueOnReferenceNutrient = value;
                NotifyOfPropertyChange(nameof(ReportReferenceValueOnReferenceNutrientUnformatted));
                NotifyOfPropertyChange(nameof(ReportReferenceValueOnReferenceNutrientFormatted));
                NotifyOfPropertyChange(nameof(ReportReferenceValueOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportReferenceValueOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOnReferenceNutrientUnformatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOnReferenceNutrientFormatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOptionFormatted));
                NotifyOfPropertyChange(nameof(ReferenceDisplaySupplyValueOnReferenceNutrient));
            }
        }

        /// <summary>
        /// Reference supply value on a volume basis. It raises the same kinds of names as the other
        /// two reference setters, but interleaves Unformatted and Formatted in a different order.
        /// Nothing is computed between the raises, so the order only changes the sequence listeners
        /// receive.
        /// </summary>
        public AnalysisDisplayValue ReferenceDisplaySupplyValueOnVolume
        {
            get => referenceDisplaySupplyValueOnVolume;
            set
            {
                // The same early-return guard as the other setters. A null assignment over a
                // stored value still passes it and raises every listed name.
                if (Equals(referenceDisplaySupplyValueOnVolume, value)) return;
                referenceDisplaySupplyValueOnVolume = value;
                NotifyOfPropertyChange(nameof(ReportReferenceValueOnVolumeUnformatted));
                NotifyOfPropertyChange(nameof(ReportReferenceValueOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportReferenceValueOnVolumeFormatted));
                NotifyOfPropertyChange(nameof(ReportReferenceValueOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOnVolumeUnformatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOnVolumeFormatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOptionFormatted));
                NotifyOfPropertyChange(nameof(ReferenceDisplaySupplyValueOnVolume));
            }
        }

        /// <summary>
        /// Previous-solution display value for the absolute basis. Its backing field is named
        /// previousSolutionDisplayAbsoluteValue, with the words in a different order from the
        /// property. Any rename must keep the getter, the guard and the assignment pointing at the
        /// same field.
        /// </summary>
        public AnalysisDisplayValue PreviousSolutionDisplayValueAbsolute
        {
            get => previousSolutionDisplayAbsoluteValue;
            set
            {
                if (Equals(previousSolutionDisplayAbsoluteValue, value)) return;
                previousSolutionDisplayAbsoluteValue = value;
                // This setter raises both the Star names and the plain Value and DiffValue names
                // for the absolute and Option forms. PreviousSolutionDisplaySupplyValueAbsolute
                // raises only the plain names, so the Star names are refreshed solely from here.
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueStarAbsoluteUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueStarAbsoluteFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueStarOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueAbsoluteFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueStarOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueStarOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueAbsoluteUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueAbsoluteUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueAbsoluteFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueStarAbsoluteUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueStarAbsoluteFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueStarOptionFormatted));
                // Own name last, after all sixteen dependent names above.
                NotifyOfPropertyChange(nameof(PreviousSolutionDisplayValueAbsolute));
            }
        }

        /// <summary>
        /// Previous-solution display value on a product basis. It is the widest previous-solution
        /// setter in this file, because it also raises the OnEndProduct names in Star, plain and
        /// Diff forms.
        /// </summary>
        public AnalysisDisplayValue PreviousSolutionDisplayValueOnProduct
        {
            get => previousSolutionDisplayValueOnProduct;
            set
            {
                // Equal values stop here, so the twenty-four dependent notifications fire only on
                // a real change.
                if (Equals(previousSolutionDisplayValueOnProduct, value)) return;
                previousSolutionDisplayValueOnProduct = value;
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueStarOnProductUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueStarOnProductFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueStarOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueOnProductFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueOptionFormatted));
                // The OnEndProduct names are raised from this on-product setter. A binding to an
                // end-product column therefore refreshes whenever the on-product display value
                // changes. No separate end-product setter exists in this class.
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueStarOnEndProductUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueStarOnEndProductFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueOnEndProductFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueStarOnEndProductUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueStarOnEndProductFormatted));
                // The Star and plain Option names are raised here too, as in the other
                // previous-solution display setters, so an Option binding updates whichever
                // basis's field changes.
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueStarOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueStarOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueOnProductUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueOnEndProductUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOnEndProductUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOnEndProductFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOnProductUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOnProductFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueStarOnProductUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueStarOnProductFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueStarOptionFormatted));
                // Own name last.
                NotifyOfPropertyChange(nameof(PreviousSolutionDisplayValueOnProduct));
            }
        }

        /// <summary>
        /// Previous-solution display value on a dry-matter basis. Like the absolute setter, it
        /// raises the Star and plain names for dry matter and Option, including their Diff
        /// variants.
        /// </summary>
        public AnalysisDisplayValue PreviousSolutionDisplayValueOnDryMatter
        {
            get => previousSolutionDisplayValueOnDryMatter;
            set
            {
                // Unchanged input returns here without touching the field or raising anything.
                if (Equals(previousSolutionDisplayValueOnDryMatter, value)) return;
                previousSolutionDisplayValueOnDryMatter = value;
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueStarOnDryMatterUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueStarOnDryMatterFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueStarOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueOnDryMatterFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueStarOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueStarOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueOnDryMatterUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOnDryMatterUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOnDryMatterFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOptionFormatted));
                // The DiffValueStar names for dry matter are raised only from this setter.
                // PreviousSolutionDisplaySupplyValueOnDryMatter raises the plain DiffValue names
                // but not the Star ones.
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueStarOnDryMatterUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueStarOnDryMatterFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueStarOptionFormatted));
                NotifyOfPropertyChange(nameof(PreviousSolutionDisplayValueOnDryMatter));
            }
        }

        /// <summary>
        /// Previous-solution display value on a reference-nutrient basis. It follows the dry-matter
        /// setter name for name, with OnReferenceNutrient in place of OnDryMatter.
        /// </summary>
        public AnalysisDisplayValue PreviousSolutionDisplayValueOnReferenceNutrient
        {
            get => previousSolutionDisplayValueOnReferenceNutrient;
            set
            {
                // Same guard as above. An equal value leaves both the field and every listener
                // untouched.
                if (Equals(previousSolutionDisplayValueOnReferenceNutrient, value)) return;
                previousSolutionDisplayValueOnReferenceNutrient = value;
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueStarOnReferenceNutrientUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueStarOnReferenceNutrientFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueStarOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueOnReferenceNutrientFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueStarOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueStarOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueOnReferenceNutrientUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOnReferenceNutrientUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOnReferenceNutrientFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOptionFormatted));
                // These DiffValueStar names for the reference nutrient refresh only from this
                // setter, not from the supply setter for the same basis.
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueStarOnReferenceNutrientUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueStarOnReferenceNutrientFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueStarOptionFormatted));
                NotifyOfPropertyChange(nameof(PreviousSolutionDisplayValueOnReferenceNutrient));
            }
        }

        /// <summary>
        /// Previous-solution display value on a volume basis. It raises the same families as the
        /// other display setters, but starts with the Star and Option names before the per-volume
        /// ones.
        /// </summary>
        public AnalysisDisplayValue PreviousSolutionDisplayValueOnVolume
        {
            get => previousSolutionDisplayValueOnVolume;
            set
            {
                // When the guard passes, all sixteen dependent names are raised, even if only some
                // of them actually read this field.
                if (Equals(previousSolutionDisplayValueOnVolume, value)) return;
                previousSolutionDisplayValueOnVolume = value;
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueStarOnVolumeUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueStarOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueStarOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueStarOnVolumeFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueStarOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueOnVolumeFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueOnVolumeUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOnVolumeUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOnVolumeFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueStarOnVolumeUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueStarOnVolumeFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueStarOptionFormatted));
                // Own name last, once the volume-specific and Option names are out.
                NotifyOfPropertyChange(nameof(PreviousSolutionDisplayValueOnVolume));
            }
        }

        /// <summary>
        /// Previous-solution supply value for the absolute basis. Unlike
        /// PreviousSolutionDisplayValueAbsolute, it raises only the plain Value and DiffValue names
        /// in Absolute and Option form, with no Star names.
        /// </summary>
        public AnalysisDisplayValue PreviousSolutionDisplaySupplyValueAbsolute
        {
            get => previousSolutionDisplaySupplyValueAbsolute;
            set
            {
                // Skips everything when the value is unchanged. For example, assigning the
                // instance the getter just returned raises nothing.
                if (Equals(previousSolutionDisplaySupplyValueAbsolute, value)) return;
                previousSolutionDisplaySupplyValueAbsolute = value;
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueAbsoluteUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueAbsoluteFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueAbsoluteUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueAbsoluteFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOptionFormatted));
                // Own name last.
                NotifyOfPropertyChange(nameof(PreviousSolutionDisplaySupplyValueAbsolute));
            }
        }

        /// <summary>
        /// Previous-solution supply value on a product basis. Besides the OnProduct and Option
        /// names, it raises the plain OnEndProduct value and difference names. It does not raise
        /// the Star end-product names; only PreviousSolutionDisplayValueOnProduct does that.
        /// </summary>
        public AnalysisDisplayValue PreviousSolutionDisplaySupplyValueOnProduct
        {
            get => previousSolutionDisplaySupplyValueOnProduct;
            set
            {
                // The equality guard keeps the twelve notifications from firing when the stored
                // value is unchanged.
                if (Equals(previousSolutionDisplaySupplyValueOnProduct, value)) return;
                previousSolutionDisplaySupplyValueOnProduct = value;
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueOnProductUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueOnProductFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueOptionFormatted));
                // Raised here, the end-product names follow the on-product supply value as well as
                // the on-product display value.
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueOnEndProductUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueOnEndProductFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOnEndProductUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOnEndProductFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOnProductUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOnProductFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOptionFormatted));
                // Own name last.
                NotifyOfPropertyChange(nameof(PreviousSolutionDisplaySupplyValueOnProduct));
            }
        }

        /// <summary>
        /// Previous-solution supply value on a dry-matter basis. It raises the plain dry-matter and
        /// Option value and difference names, and no Star names.
        /// </summary>
        public AnalysisDisplayValue PreviousSolutionDisplaySupplyValueOnDryMatter
        {
            get => previousSolutionDisplaySupplyValueOnDryMatter;
            set
            {
                // An unchanged value returns early, exactly as in the display-value setter for
                // this basis.
                if (Equals(previousSolutionDisplaySupplyValueOnDryMatter, value)) return;
                previousSolutionDisplaySupplyValueOnDryMatter = value;
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueOnDryMatterUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueOnDryMatterFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOnDryMatterUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOnDryMatterFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOptionFormatted));
                // Own name last.
                NotifyOfPropertyChange(nameof(PreviousSolutionDisplaySupplyValueOnDryMatter));
            }
        }

        /// <summary>
        /// Previous-solution supply value on a reference-nutrient basis. It mirrors the dry-matter
        /// supply setter, with OnReferenceNutrient names.
        /// </summary>
        public AnalysisDisplayValue PreviousSolutionDisplaySupplyValueOnReferenceNutrient
        {
            get => previousSolutionDisplaySupplyValueOnReferenceNutrient;
            set
            {
                // The same guard applies here; null replacing null is treated as no change.
                if (Equals(previousSolutionDisplaySupplyValueOnReferenceNutrient, value)) return;
                previousSolutionDisplaySupplyValueOnReferenceNutrient = value;
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueOnReferenceNutrientUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueOnReferenceNutrientFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOnReferenceNutrientUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOnReferenceNutrientFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOptionFormatted));
                // Own name last.
                NotifyOfPropertyChange(nameof(PreviousSolutionDisplaySupplyValueOnReferenceNutrient));
            }
        }

        /// <summary>
        /// Previous-solution supply value on a volume basis. It raises the same kinds of names as
        /// the other supply setters, in a different order.
        /// </summary>
        public AnalysisDisplayValue PreviousSolutionDisplaySupplyValueOnVolume
        {
            get => previousSolutionDisplaySupplyValueOnVolume;
            set
            {
                // The guard stops equal assignments before the field is written.
                if (Equals(previousSolutionDisplaySupplyValueOnVolume, value)) return;
                previousSolutionDisplaySupplyValueOnVolume = value;
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueOnVolumeUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueOnVolumeFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOnVolumeUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOnVolumeFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOptionFormatted));
                // Own name last.
                NotifyOfPropertyChange(nameof(PreviousSolutionDisplaySupplyValueOnVolume));
            }
        }

        /// <summary>
        /// Nutrient constraint for the absolute basis. Its setter refreshes every constraint-driven
        /// column, each in an Absolute and an Option form: target, minimum, maximum, guaranteed
        /// minimum and maximum, lower and upper limit, absolute difference, difference percentage,
        /// use, cost per unit, standard cost per unit, and the From and Till bounds.
        /// </summary>
        public NutrientConstraint NutrientConstraintAbsolute
        {
            get => nutrientConstraintAbsolute;
            set
            {
                // Equality is judged on NutrientConstraint. It uses value equality if that type
                // overrides Equals, or reference equality if not. A new instance with the same
                // contents raises events unless such an override exists.
                if (Equals(nutrientConstraintAbsolute, value)) return;
                nutrientConstraintAbsolute = value;
                // Each bound is raised as Absolute and Option, each in Unformatted and Formatted
                // form. Option bindings therefore refresh whenever the absolute constraint
                // changes.
                NotifyOfPropertyChange(nameof(ReportTargetAbsoluteUnformatted));
                NotifyOfPropertyChange(nameof(ReportTargetAbsoluteFormatted));
                NotifyOfPropertyChange(nameof(ReportTargetOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportTargetOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportMinimumAbsoluteUnformatted));
                NotifyOfPropertyChange(nameof(ReportMinimumAbsoluteFormatted));
                NotifyOfPropertyChange(nameof(ReportMinimumOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportMinimumOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportMaximumAbsoluteUnformatted));
                NotifyOfPropertyChange(nameof(ReportMaximumAbsoluteFormatted));
                NotifyOfPropertyChange(nameof(ReportMaximumOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportMaximumOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportMinimumGuaranteedAbsoluteUnformatted));
                NotifyOfPropertyChange(nameof(ReportMinimumGuaranteedAbsoluteFormatted));
                NotifyOfPropertyChange(nameof(ReportMinimumGuaranteedOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportMinimumGuaranteedOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportMaximumGuaranteedAbsoluteUnformatted));
                NotifyOfPropertyChange(nameof(ReportMaximumGuaranteedAbsoluteFormatted));
                NotifyOfPropertyChange(nameof(ReportMaximumGuaranteedOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportMaximumGuaranteedOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportLowerLimitAbsoluteUnformatted));
                NotifyOfPropertyChange(nameof(ReportLowerLimitAbsoluteFormatted));
                NotifyOfPropertyChange(nameof(ReportLowerLimitOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportLowerLimitOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportUpperLimitAbsoluteUnformatted));
                NotifyOfPropertyChange(nameof(ReportUpperLimitAbsoluteFormatted));
                NotifyOfPropertyChange(nameof(ReportUpperLimitOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportUpperLimitOptionUnformatted));
                // The absolute-difference names come after the limit names. Like the other names
                // here, they are raised only because the constraint changed; nothing is recomputed
                // in this setter.
                NotifyOfPropertyChange(nameof(ReportDifferenceAbsAbsoluteUnformatted));
                NotifyOfPropertyChange(nameof(ReportDifferenceAbsAbsoluteFormatted));
                NotifyOfPropertyChange(nameof(ReportDifferenceAbsOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportDifferenceAbsOptionUnformatted));
                // The percentage, use, cost, From and Till names are raised without Formatted and
                // Unformatted variants, one Absolute and one Option name each.
                NotifyOfPropertyChange(nameof(DifferencePercentageAbsolute));
                NotifyOfPropertyChange(nameof(DifferencePercentageOption));
                NotifyOfPropertyChange(nameof(ReportUseAbsolute));
                NotifyOfPropertyChange(nameof(ReportUseOption));
                // Both cost-per-unit pairs are refreshed here, so cost bindings update on the
                // constraint setter alone.
                NotifyOfPropertyChange(nameof(CostPerUnitAbsolute));
                NotifyOfPropertyChange(nameof(CostPerUnitOption));
                NotifyOfPropertyChange(nameof(CostPerUnitStdAbsolute));
                NotifyOfPropertyChange(nameof(CostPerUnitStdOption));
                // From and Till close the dependent list, in Absolute and Option pairs.
                NotifyOfPropertyChange(nameof(FromAbsolute));
                NotifyOfPropertyChange(nameof(FromOption));
                NotifyOfPropertyChange(nameof(TillAbsolute));
                NotifyOfPropertyChange(nameof(TillOption));
                // Own name last, after all forty-four dependent notifications.
                NotifyOfPropertyChange(nameof(NutrientConstraintAbsolute));
            }
        }
    }
}
