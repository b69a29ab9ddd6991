/*
 * Holds one nutrient's row of report data: the nutrient id that keys the row, an optional analysis
 * method id and conversion factor, and many display values. The display values are grouped as star
 * values, values, targets, minimums and maximums, each over bases such as absolute, on product, on
 * end product, on dry matter, on reference nutrient, on volume and option. Next to them sit
 * constraint objects, a product analysis value and unit strings for each basis. The domain key is
 * built from NutrientId alone and is left out of JSON. Changing NutrientId raises a change
 * notification for the key and for a long list of descriptive and formatted properties, ending
 * with NutrientId itself.
 */
using Bestmix.Domain.Blobs;
using Norrorel.Framework;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.Dtos.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Report
{
    public partial class ReportFormulaAnalysisValue : BlobValue
    {
        /// <summary>
        /// Backing field for NutrientId, the only value passed into the domain key. It stays 0
        /// until the property is set.
        /// </summary>
        private int nutrientId;
        /// <summary>
        /// Nullable, so a missing analysis method is distinct from an id of 0.
        /// </summary>
        private int? analysisMethodId;
        /// <summary>
        /// Nullable, so a missing conversion factor is distinct from a factor of 0.
        /// </summary>
        private double? conversionFactor;
        
        /// <summary>
        /// Star display values, one for each basis. This group has no ingoing-on-product entry,
        /// unlike the value and target groups below.
        /// </summary>
        private AnalysisDisplayValue reportValueStarAbsolute;
        private AnalysisDisplayValue reportValueStarOnProduct;
        private AnalysisDisplayValue reportValueStarOnEndProduct;
        private AnalysisDisplayValue reportValueStarOnDryMatter;
        private AnalysisDisplayValue reportValueStarOnReferenceNutrient;
        private AnalysisDisplayValue reportValueStarOnVolume;
        private AnalysisDisplayValue reportValueStarOption;

        /// <summary>
        /// Plain display values. These cover the same bases as the star group plus
        /// IngoingOnProduct.
        /// </summary>
        private AnalysisDisplayValue reportValueAbsolute;
        private AnalysisDisplayValue reportValueOnProduct;
        private AnalysisDisplayValue reportValueIngoingOnProduct;
        private AnalysisDisplayValue reportValueOnEndProduct;
        private AnalysisDisplayValue reportValueOnDryMatter;
        private AnalysisDisplayValue reportValueOnReferenceNutrient;
        private AnalysisDisplayValue reportValueOnVolume;
        private AnalysisDisplayValue reportValueOption;

        /// <summary>
        /// Target display values. They cover the same set of bases as the plain value group,
        /// including IngoingOnProduct.
        /// </summary>
        private AnalysisDisplayValue reportTargetAbsolute;
        private AnalysisDisplayValue reportTargetOnProduct;
        private AnalysisDisplayValue reportTargetIngoingOnProduct;
        private AnalysisDisplayValue reportTargetOnEndProduct;
        private AnalysisDisplayValue reportTargetOnDryMatter;
        private AnalysisDisplayValue reportTargetOnReferenceNutrient;
        private AnalysisDisplayValue reportTargetOnVolume;
        private AnalysisDisplayValue reportTargetOption;

        /// <summary>
        /// Minimum display values have no ingoing or volume entry. Do not assume every basis exists
        /// in every group.
        /// </summary>
        private AnalysisDisplayValue reportMinimumAbsolute;
        private AnalysisDisplayValue reportMinimumOnProduct;
        private AnalysisDisplayValue reportMinimumOnEndProduct;
        private AnalysisDisplayValue reportMinimumOnDryMatter;
        private AnalysisDisplayValue reportMinimumOnReferenceNutrient;
        private AnalysisDisplayValue reportMinimumOption;

        /// <summary>
        /// Only the absolute and on-product maximums are held as fields here.
        /// </summary>
        private AnalysisDisplayValue reportMaximumAbsolute;
        private AnalysisDisplayValue reportMaximumOnProduct;

        /// <summary>
        /// Constraint objects for minimum, maximum and target, plus calculated minimum and maximum.
        /// The combined calculated min/max uses its own CalculatedMinMaxNutrientConstraint type.
        /// </summary>
        private NutrientConstraint calculatedMinimum;
        private NutrientConstraint calculatedMaximum;
        private NutrientConstraint minimumConstraint;
        private NutrientConstraint maximumConstraint;
        private NutrientConstraint targetConstraint;
        private CalculatedMinMaxNutrientConstraint calculatedMinMax;

        /// <summary>
        /// Product analysis value kept next to the report values.
        /// </summary>
        private ProductAnalysisValue productValue;

        /// <summary>
        /// Creates an empty instance. nutrientId starts at 0, analysisMethodId and conversionFactor
        /// start at null, and every object and string field starts at null until assigned.
        /// </summary>
        public ReportFormulaAnalysisValue() { }

        /// <summary>
        /// Unit text for each basis. There is no option unit and no ingoing unit among these
        /// fields.
        /// </summary>
        private string unitAbsolute;
        private string unitOnProduct;
        private string unitOnEndProduct;
        private string unitOnVolume;
        private string unitOnDryMatter;
        private string unitOnReferenceNutrient;

        /// <summary>
        /// JsonIgnore keeps the key out of serialized output, so it is rebuilt from NutrientId
        /// rather than stored. The array passed to CreateDomainKey holds NutrientId and nothing
        /// else, so two rows with the same nutrient id are given the same input.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(new object[] { NutrientId });

        /// <summary>
        /// Marks this property as a domain key field, with 1 as the attribute's argument. The
        /// DomainKey expression above reads this property.
        /// </summary>
        [DomainKeyField(1)]
        public int NutrientId
        {
            // Returns the stored id as is, with no lookup or conversion.
            get => nutrientId;
            set
            {
                // Assigning the value already held returns at once and raises no notifications at
                // all, not even for NutrientId. For example, setting 12 when the id is already 12
                // does nothing, which avoids a long run of needless change events.
                if (nutrientId == value)
                {
                    return;
                }

                // The field is updated before any notification is raised. Any handler that reads a
                // property while reacting to these events therefore sees the new id.
                nutrientId = value;

                // DomainKey is raised first because it is computed from NutrientId, so a new id
                // means a new key for anything that tracks rows by key.
                NotifyOfPropertyChange(() => DomainKey);
                // Nutrient-related properties are announced next, since the setter treats them as
                // following the id.
                NotifyOfPropertyChange(() => Nutrient);
                NotifyOfPropertyChange(() => NutrientCode);
                NotifyOfPropertyChange(() => NutrientDescription);
                NotifyOfPropertyChange(() => NutrientExtendedDescription);
                // The analysisMethodId field is not changed here. These notifications only prompt
                // listeners to read the analysis-method properties again after the nutrient
                // changes.
                NotifyOfPropertyChange(() => AnalysisMethodId);
                NotifyOfPropertyChange(() => AnalysisMethod);
                NotifyOfPropertyChange(() => AnalysisMethodDescription);

                // The display formatter is announced ahead of all the formatted values listed
                // after it.
                NotifyOfPropertyChange(() => NutrientDisplayFormatter);

                // Unit description texts are raised here; the unit string fields themselves are
                // left untouched.
                NotifyOfPropertyChange(() => UnitOnWeightBaseDescription);
                NotifyOfPropertyChange(() => UnitOnVolumeBaseDescription);
                NotifyOfPropertyChange(() => UnitAbsoluteDescription);

                // From here each report basis is raised in star and plain pairs. Absolute and
                // option come first, then product, end product, dry matter, reference nutrient and
                // volume.
                NotifyOfPropertyChange(() => ReportValueStarAbsoluteFormatted);
                NotifyOfPropertyChange(() => ReportValueStarOptionFormatted);
                NotifyOfPropertyChange(() => ReportValueAbsoluteFormatted);
                NotifyOfPropertyChange(() => ReportValueOptionFormatted);

                NotifyOfPropertyChange(() => ReportValueStarOnProductFormatted);
                NotifyOfPropertyChange(() => ReportValueOnProductFormatted);

                NotifyOfPropertyChange(() => ReportValueStarOnEndProductFormatted);
                NotifyOfPropertyChange(() => ReportValueOnEndProductFormatted);

                NotifyOfPropertyChange(() => ReportValueStarOnDryMatterFormatted);
                NotifyOfPropertyChange(() => ReportValueOnDryMatterFormatted);

                NotifyOfPropertyChange(() => ReportValueStarOnReferenceNutrientFormatted);
                NotifyOfPropertyChange(() => ReportValueOnReferenceNutrientFormatted);

                NotifyOfPropertyChange(() => ReportValueStarOnVolumeFormatted);
                NotifyOfPropertyChange(() => ReportValueOnVolumeFormatted);

                // Ingoing on product has only a plain formatted value, matching the fields above,
                // which have no star ingoing entry.
                NotifyOfPropertyChange(() => ReportValueIngoingOnProductFormatted);

                // Every target basis is raised, including ingoing on product.
                NotifyOfPropertyChange(() => ReportTargetAbsoluteFormatted);
                NotifyOfPropertyChange(() => ReportTargetOptionFormatted);
                NotifyOfPropertyChange(() => ReportTargetOnProductFormatted);
                NotifyOfPropertyChange(() => ReportTargetIngoingOnProductFormatted);
                NotifyOfPropertyChange(() => ReportTargetOnEndProductFormatted);
                NotifyOfPropertyChange(() => ReportTargetOnDryMatterFormatted);
                NotifyOfPropertyChange(() => ReportTargetOnReferenceNutrientFormatted);
                NotifyOfPropertyChange(() => ReportTargetOnVolumeFormatted);

                // The minimum formatted set has no volume or ingoing entry.
                NotifyOfPropertyChange(() => ReportMinimumAbsoluteFormatted);
                NotifyOfPropertyChange(() => ReportMinimumOptionFormatted);
                NotifyOfPropertyChange(() => ReportMinimumOnProductFormatted);
                NotifyOfPropertyChange(() => ReportMinimumOnEndProductFormatted);
                NotifyOfPropertyChange(() => ReportMinimumOnDryMatterFormatted);
                NotifyOfPropertyChange(() => ReportMinimumOnReferenceNutrientFormatted);

                // The formatted maximum names cover more bases than the two maximum fields held in
                // this part of the class.
                NotifyOfPropertyChange(() => ReportMaximumAbsoluteFormatted);
                NotifyOfPropertyChange(() => ReportMaximumOptionFormatted);
                NotifyOfPropertyChange(() => ReportMaximumOnProductFormatted);
                NotifyOfPropertyChange(() => ReportMaximumOnEndProductFormatted);
                NotifyOfPropertyChange(() => ReportMaximumOnDryMatterFormatted);
                NotifyOfPropertyChange(() => ReportMaximumOnReferenceNutrientFormatted);

                // The guaranteed minimum and maximum groups each cover absolute, option, product,
                // end product, dry matter and reference nutrient.
                NotifyOfPropertyChange(() => ReportMinimumGuaranteedAbsoluteFormatted);
                NotifyOfPropertyChange(() => ReportMinimumGuaranteedOptionFormatted);
                NotifyOfPropertyChange(() => ReportMinimumGuaranteedOnProductFormatted);
                NotifyOfPropertyChange(() => ReportMinimumGuaranteedOnEndProductFormatted);
                NotifyOfPropertyChange(() => ReportMinimumGuaranteedOnDryMatterFormatted);
                NotifyOfPropertyChange(() => ReportMinimumGuaranteedOnReferenceNutrientFormatted);

                // These use the same six bases as the guaranteed minimum group above.
                NotifyOfPropertyChange(() => ReportMaximumGuaranteedAbsoluteFormatted);
                NotifyOfPropertyChange(() => ReportMaximumGuaranteedOptionFormatted);
                NotifyOfPropertyChange(() => ReportMaximumGuaranteedOnProductFormatted);
                NotifyOfPropertyChange(() => ReportMaximumGuaranteedOnEndProductFormatted);
                NotifyOfPropertyChange(() => ReportMaximumGuaranteedOnDryMatterFormatted);
                NotifyOfPropertyChange(() => ReportMaximumGuaranteedOnReferenceNutrientFormatted);

                // The lower and upper limit groups follow the same six-basis pattern as the
                // guaranteed groups.
                NotifyOfPropertyChange(() => ReportLowerLimitAbsoluteFormatted);
                NotifyOfPropertyChange(() => ReportLowerLimitOptionFormatted);
                NotifyOfPropertyChange(() => ReportLowerLimitOnProductFormatted);
                NotifyOfPropertyChange(() => ReportLowerLimitOnEndProductFormatted);
                NotifyOfPropertyChange(() => ReportLowerLimitOnDryMatterFormatted);
                NotifyOfPropertyChange(() => ReportLowerLimitOnReferenceNutrientFormatted);

                // These use the same six bases as the lower limit group.
                NotifyOfPropertyChange(() => ReportUpperLimitAbsoluteFormatted);
                NotifyOfPropertyChange(() => ReportUpperLimitOptionFormatted);
                NotifyOfPropertyChange(() => ReportUpperLimitOnProductFormatted);
                NotifyOfPropertyChange(() => ReportUpperLimitOnEndProductFormatted);
                NotifyOfPropertyChange(() => ReportUpperLimitOnDryMatterFormatted);
                NotifyOfPropertyChange(() => ReportUpperLimitOnReferenceNutrientFormatted);

                // Calculated minimum and maximum are raised only on the product and end-product
                // bases.
                NotifyOfPropertyChange(() => ReportCalculatedMinimumOnProductFormatted);
                NotifyOfPropertyChange(() => ReportCalculatedMinimumOnEndProductFormatted);
                NotifyOfPropertyChange(() => ReportCalculatedMaximumOnProductFormatted);
                NotifyOfPropertyChange(() => ReportCalculatedMaximumOnEndProductFormatted);

                // The absolute-difference group includes a volume basis, unlike the limit groups
                // before it.
                NotifyOfPropertyChange(() => ReportDifferenceAbsAbsoluteFormatted);
                NotifyOfPropertyChange(() => ReportDifferenceAbsOptionFormatted);
                NotifyOfPropertyChange(() => ReportDifferenceAbsOnProductFormatted);
                NotifyOfPropertyChange(() => ReportDifferenceAbsOnEndProductFormatted);
                NotifyOfPropertyChange(() => ReportDifferenceAbsOnDryMatterFormatted);
                NotifyOfPropertyChange(() => ReportDifferenceAbsOnReferenceNutrientFormatted);
                NotifyOfPropertyChange(() => ReportDifferenceAbsOnVolumeFormatted);

                // The formatted product values use their own names, such as DryMatter and
                // OnRefNutrient, which differ from the report groups' naming.
                NotifyOfPropertyChange(() => ProductValueAbsoluteFormatted);
                NotifyOfPropertyChange(() => ProductValueOptionFormatted);
                NotifyOfPropertyChange(() => ProductValueOnProductFormatted);
                NotifyOfPropertyChange(() => ProductValueDryMatterFormatted);
                NotifyOfPropertyChange(() => ProductValueOnRefNutrientFormatted);
                NotifyOfPropertyChange(() => ProductValueOnVolumeFormatted);

                // The reference value group repeats the star and plain pairing used for the report
                // values, basis by basis.
                NotifyOfPropertyChange(() => ReportReferenceValueStarAbsoluteFormatted);
                NotifyOfPropertyChange(() => ReportReferenceValueStarOptionFormatted);
                NotifyOfPropertyChange(() => ReportReferenceValueAbsoluteFormatted);
                NotifyOfPropertyChange(() => ReportReferenceValueOptionFormatted);

                NotifyOfPropertyChange(() => ReportReferenceValueStarOnProductFormatted);
                NotifyOfPropertyChange(() => ReportReferenceValueOnProductFormatted);

                NotifyOfPropertyChange(() => ReportReferenceValueStarOnEndProductFormatted);
                NotifyOfPropertyChange(() => ReportReferenceValueOnEndProductFormatted);

                NotifyOfPropertyChange(() => ReportReferenceValueStarOnDryMatterFormatted);
                NotifyOfPropertyChange(() => ReportReferenceValueOnDryMatterFormatted);

                NotifyOfPropertyChange(() => ReportReferenceValueStarOnReferenceNutrientFormatted);
                NotifyOfPropertyChange(() => ReportReferenceValueOnReferenceNutrientFormatted);

                NotifyOfPropertyChange(() => ReportReferenceValueStarOnVolumeFormatted);
                NotifyOfPropertyChange(() => ReportReferenceValueOnVolumeFormatted);

                // Reference differences are raised as a complete star run followed by a complete
                // plain run.
                NotifyOfPropertyChange(() => ReportReferenceDiffValueStarAbsoluteFormatted);
                NotifyOfPropertyChange(() => ReportReferenceDiffValueStarOptionFormatted);
                NotifyOfPropertyChange(() => ReportReferenceDiffValueStarOnProductFormatted);
                NotifyOfPropertyChange(() => ReportReferenceDiffValueStarOnEndProductFormatted);
                NotifyOfPropertyChange(() => ReportReferenceDiffValueStarOnDryMatterFormatted);
                NotifyOfPropertyChange(() => ReportReferenceDiffValueStarOnReferenceNutrientFormatted);
                NotifyOfPropertyChange(() => ReportReferenceDiffValueStarOnVolumeFormatted);

                NotifyOfPropertyChange(() => ReportReferenceDiffValueAbsoluteFormatted);
                NotifyOfPropertyChange(() => ReportReferenceDiffValueOptionFormatted);
                NotifyOfPropertyChange(() => ReportReferenceDiffValueOnProductFormatted);
                NotifyOfPropertyChange(() => ReportReferenceDiffValueOnEndProductFormatted);
                NotifyOfPropertyChange(() => ReportReferenceDiffValueOnDryMatterFormatted);
                NotifyOfPropertyChange(() => ReportReferenceDiffValueOnReferenceNutrientFormatted);
                NotifyOfPropertyChange(() => ReportReferenceDiffValueOnVolumeFormatted);

                // The previous-solution values use the same star and plain pairing as the
                // reference values.
                NotifyOfPropertyChange(() => ReportPreviousSolutionValueStarAbsoluteFormatted);
                NotifyOfPropertyChange(() => ReportPreviousSolutionValueStarOptionFormatted);
                NotifyOfPropertyChange(() => ReportPreviousSolutionValueAbsoluteFormatted);
                NotifyOfPropertyChange(() => ReportPreviousSolutionValueOptionFormatted);

                NotifyOfPropertyChange(() => ReportPreviousSolutionValueStarOnProductFormatted);
                NotifyOfPropertyChange(() => ReportPreviousSolutionValueOnProductFormatted);

                NotifyOfPropertyChange(() => ReportPreviousSolutionValueStarOnEndProductFormatted);
                NotifyOfPropertyChange(() => ReportPreviousSolutionValueOnEndProductFormatted);

                NotifyOfPropertyChange(() => ReportPreviousSolutionValueStarOnDryMatterFormatted);
                NotifyOfPropertyChange(() => ReportPreviousSolutionValueOnDryMatterFormatted);

                NotifyOfPropertyChange(() => ReportPreviousSolutionValueStarOnReferenceNutrientFormatted);
                NotifyOfPropertyChange(() => ReportPreviousSolutionValueOnReferenceNutrientFormatted);

                NotifyOfPropertyChange(() => ReportPreviousSolutionValueStarOnVolumeFormatted);
                NotifyOfPropertyChange(() => ReportPreviousSolutionValueOnVolumeFormatted);

                // Previous-solution differences mirror the layout of the reference differences.
                NotifyOfPropertyChange(() => ReportPreviousSolutionDiffValueStarAbsoluteFormatted);
                NotifyOfPropertyChange(() => ReportPreviousSolutionDiffValueStarOptionFormatted);
                NotifyOfPropertyChange(() => ReportPreviousSolutionDiffValueStarOnProductFormatted);
                NotifyOfPropertyChange(() => ReportPreviousSolutionDiffValueStarOnEndProductFormatted);
                NotifyOfPropertyChange(() => ReportPreviousSolutionDiffValueStarOnDryMatterFormatted);
                NotifyOfPropertyChange(() => ReportPreviousSolutionDiffValueStarOnReferenceNutrientFormatted);
                NotifyOfPropertyChange(() => ReportPreviousSolutionDiffValueStarOnVolumeFormatted);

                NotifyOfPropertyChange(() => ReportPreviousSolutionDiffValueAbsoluteFormatted);
                NotifyOfPropertyChange(() => ReportPreviousSolutionDiffValueOptionFormatted);
                NotifyOfPropertyChange(() => ReportPreviousSolutionDiffValueOnProductFormatted);
                NotifyOfPropertyChange(() => ReportPreviousSolutionDiffValueOnEndProductFormatted);
                NotifyOfPropertyChange(() => ReportPreviousSolutionDiffValueOnDryMatterFormatted);
                NotifyOfPropertyChange(() => ReportPreviousSolutionDiffValueOnReferenceNutrientFormatted);
                NotifyOfPropertyChange(() => ReportPreviousSolutionDiffValueOnVolumeFormatted);

                // NutrientId is raised last, after every name above. A new property that should
                // follow the nutrient needs its own line in this setter, because nothing else here
                // raises it.
                NotifyOfPropertyChange(() => NutrientId);
            }
        }
    }
}
