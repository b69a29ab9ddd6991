/*
 * Holds one nutrient's analysis figures for a production-order report and derives from them the
 * values the report shows. A small set of settable inputs are serialized with Newtonsoft.Json: the
 * nutrient and unit-system ids, the analysis base name, four nutrient constraints, four display
 * values, and four stored product and PreviousPO values. Every other property is marked JsonIgnore
 * and recomputed from those inputs on each read, so nothing derived is cached. Because of that,
 * each setter returns early on an unchanged value and otherwise sends a change notice for every
 * derived property that reads it, then for itself. Derived figures come in product, dry-matter and
 * option forms, each as an unformatted double and a formatted string whose decimal count comes
 * from the unit system's formatter.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using System;

namespace Bestmix.Domain.Dtos.Report.ProductionOrder
{
    /// <summary>
    /// Derives from BlobValue, which supplies CreateDomainKey, GetListObject and
    /// NotifyOfPropertyChange used throughout. Apart from an empty constructor, the class adds only
    /// properties. Adding a new derived property means also adding its name to the notice list of
    /// every setter whose input it reads. Otherwise listeners keep showing a stale value, because
    /// no derived value is stored or refreshed by any other path.
    /// </summary>
    public class ReportProductionOrderAnalysisValue : BlobValue
    {
        /// <summary>
        /// Backing fields for the serialized inputs. The derived properties never touch these
        /// fields directly; they read them only through the public properties, so the null handling
        /// written into those getters applies everywhere.
        /// </summary>
        private int _NutrientId;
        private int? _UnitSystemId;
        private string _AnalysisBaseName;
        /// <summary>
        /// The product, dry-matter and volume constraints are declared non-nullable, but the
        /// derived properties still read them with ?. and treat a missing constraint as null. This
        /// covers the state after construction, when all of them are still null.
        /// </summary>
        private NutrientConstraint _NutrientConstraintOnProduct;
        private NutrientConstraint _NutrientConstraintOnDryMatter;
        /// <summary>
        /// The only constraint field declared nullable. The public property hides this with a
        /// null-forgiving read, so callers of NutrientConstraintOnReferenceNutrient can still
        /// receive null despite its non-nullable type.
        /// </summary>
        private NutrientConstraint? _NutrientConstraintOnReferenceNutrient;
        private NutrientConstraint _NutrientConstraintOnVolume;
        /// <summary>
        /// Display and supply values are nullable. A null one makes every value built on it null
        /// rather than zero, so a missing analysis shows as blank instead of as a figure.
        /// </summary>
        private AnalysisDisplayValue? _DisplayValueOnProduct;
        private AnalysisDisplayValue? _DisplayValueOnDryMatter;
        private AnalysisDisplayValue? _DisplaySupplyValueOnProduct;
        private AnalysisDisplayValue? _DisplaySupplyValueOnDryMatter;
        /// <summary>
        /// These four values are stored, not derived: they are set from outside and serialized.
        /// Only their own formatted and option forms depend on them, and no other input affects
        /// them.
        /// </summary>
        private double? _ReportProductValueOnProductUnformatted;
        private double? _ReportProductValueOnDryMatterUnformatted;
        private double? _ReportPreviousPOValueOnProductUnformatted;
        private double? _ReportPreviousPOValueOnDryMatterUnformatted;
        /// <summary>
        /// Leaves NutrientId at 0 and every other field null, so the constraint-based and
        /// display-based unformatted figures all read null at first. ReportUseOnProduct and
        /// ReportUseOnDryMatter read true. Json.NET can build instances through this parameterless
        /// constructor and then fill them through the setters.
        /// </summary>
        public ReportProductionOrderAnalysisValue()
        {
        }

        /// <summary>
        /// Built from NutrientId on every read and left out of JSON, so it cannot drift from the
        /// id. The NutrientId setter announces DomainKey whenever the id changes.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(NutrientId);

        /// <summary>
        /// Marked as the first domain key field, which matches the single argument passed to
        /// CreateDomainKey above. Changing the id therefore changes the key this entry is
        /// identified by.
        /// </summary>
        [DomainKeyField(1)]
        public int NutrientId
        {
            get => _NutrientId;
            set
            {
                // An equal value returns before any notice, so assigning the same id again is
                // silent. When the id does change, the property's own notice is sent last, after
                // all the properties that depend on it.
                if (_NutrientId == value) return;
                _NutrientId = value;
                // DomainKey, the nutrient lookups and every formatted value depend on the id. The
                // formatted values depend on it through NutrientDisplayFormatter, which fetches a
                // formatter for NutrientId. No unformatted or option-unformatted value reads the
                // id, so those are left out of this list.
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("Nutrient");
                NotifyOfPropertyChange("NutrientCode");
                NotifyOfPropertyChange("NutrientDescription");
                NotifyOfPropertyChange("NutrientExtendedDescription");
                NotifyOfPropertyChange("NutrientDisplayFormatter");
                NotifyOfPropertyChange("ReportPOValueStarOnProductFormatted");
                NotifyOfPropertyChange("ReportPOValueStarOptionFormatted");
                NotifyOfPropertyChange("ReportPOValueOnProductFormatted");
                NotifyOfPropertyChange("ReportPOValueOptionFormatted");
                NotifyOfPropertyChange("ReportPOValueStarOnDryMatterFormatted");
                NotifyOfPropertyChange("ReportPOValueOnDryMatterFormatted");
                NotifyOfPropertyChange("ReportDifferenceAbsOnProductFormatted");
                NotifyOfPropertyChange("ReportDifferenceAbsOptionFormatted");
                NotifyOfPropertyChange("ReportDifferenceAbsOnDryMatterFormatted");
                NotifyOfPropertyChange("ReportLowerLimitOnProductFormatted");
                NotifyOfPropertyChange("ReportLowerLimitOptionFormatted");
                NotifyOfPropertyChange("ReportLowerLimitOnDryMatterFormatted");
                NotifyOfPropertyChange("ReportUpperLimitOnProductFormatted");
                NotifyOfPropertyChange("ReportUpperLimitOptionFormatted");
                NotifyOfPropertyChange("ReportUpperLimitOnDryMatterFormatted");
                NotifyOfPropertyChange("ReportMinimumOnProductFormatted");
                NotifyOfPropertyChange("ReportMinimumOptionFormatted");
                NotifyOfPropertyChange("ReportMinimumOnDryMatterFormatted");
                NotifyOfPropertyChange("ReportMaximumOnProductFormatted");
                NotifyOfPropertyChange("ReportMaximumOptionFormatted");
                NotifyOfPropertyChange("ReportMaximumOnDryMatterFormatted");
                NotifyOfPropertyChange("ReportTargetOnProductFormatted");
                NotifyOfPropertyChange("ReportTargetOptionFormatted");
                NotifyOfPropertyChange("ReportTargetOnDryMatterFormatted");
                NotifyOfPropertyChange("ReportTargetOnReferenceNutrientFormatted");
                NotifyOfPropertyChange("ReportProductValueOnProductFormatted");
                NotifyOfPropertyChange("ReportProductValueOptionFormatted");
                NotifyOfPropertyChange("ReportProductValueOnDryMatterFormatted");
                NotifyOfPropertyChange("ReportPreviousPOValueOnProductFormatted");
                NotifyOfPropertyChange("ReportPreviousPOValueOptionFormatted");
                NotifyOfPropertyChange("ReportPreviousPOValueOnDryMatterFormatted");
                NotifyOfPropertyChange("NutrientId");
            }
        }

        /// <summary>
        /// The unit system chooses the formatter, so it changes the decimal count of every
        /// formatted value. It affects no unformatted value and neither nutrient lookup.
        /// </summary>
        public int? UnitSystemId
        {
            get => _UnitSystemId;
            set
            {
                // The lifted == on int? treats two nulls as equal, and null versus 0 as different.
                // Going from no unit system to id 0 therefore does send notices.
                if (_UnitSystemId == value) return;
                _UnitSystemId = value;
                NotifyOfPropertyChange("NutrientDisplayFormatter");
                NotifyOfPropertyChange("ReportPOValueStarOnProductFormatted");
                NotifyOfPropertyChange("ReportPOValueStarOptionFormatted");
                NotifyOfPropertyChange("ReportPOValueOnProductFormatted");
                NotifyOfPropertyChange("ReportPOValueOptionFormatted");
                NotifyOfPropertyChange("ReportPOValueStarOnDryMatterFormatted");
                NotifyOfPropertyChange("ReportPOValueOnDryMatterFormatted");
                NotifyOfPropertyChange("ReportDifferenceAbsOnProductFormatted");
                NotifyOfPropertyChange("ReportDifferenceAbsOptionFormatted");
                NotifyOfPropertyChange("ReportDifferenceAbsOnDryMatterFormatted");
                NotifyOfPropertyChange("ReportLowerLimitOnProductFormatted");
                NotifyOfPropertyChange("ReportLowerLimitOptionFormatted");
                NotifyOfPropertyChange("ReportLowerLimitOnDryMatterFormatted");
                NotifyOfPropertyChange("ReportUpperLimitOnProductFormatted");
                NotifyOfPropertyChange("ReportUpperLimitOptionFormatted");
                NotifyOfPropertyChange("ReportUpperLimitOnDryMatterFormatted");
                NotifyOfPropertyChange("ReportMinimumOnProductFormatted");
                NotifyOfPropertyChange("ReportMinimumOptionFormatted");
                NotifyOfPropertyChange("ReportMinimumOnDryMatterFormatted");
                NotifyOfPropertyChange("ReportMaximumOnProductFormatted");
                NotifyOfPropertyChange("ReportMaximumOptionFormatted");
                NotifyOfPropertyChange("ReportMaximumOnDryMatterFormatted");
                NotifyOfPropertyChange("ReportTargetOnProductFormatted");
                NotifyOfPropertyChange("ReportTargetOptionFormatted");
                NotifyOfPropertyChange("ReportTargetOnDryMatterFormatted");
                NotifyOfPropertyChange("ReportTargetOnReferenceNutrientFormatted");
                NotifyOfPropertyChange("ReportProductValueOnProductFormatted");
                NotifyOfPropertyChange("ReportProductValueOptionFormatted");
                NotifyOfPropertyChange("ReportProductValueOnDryMatterFormatted");
                NotifyOfPropertyChange("ReportPreviousPOValueOnProductFormatted");
                NotifyOfPropertyChange("ReportPreviousPOValueOptionFormatted");
                NotifyOfPropertyChange("ReportPreviousPOValueOnDryMatterFormatted");
                NotifyOfPropertyChange("UnitSystemId");
            }
        }

        /// <summary>
        /// The base name feeds both the formatter lookup and every option selection. For that
        /// reason its setter has the widest notice list of all the setters.
        /// </summary>
        public string AnalysisBaseName
        {
            get => _AnalysisBaseName;
            set
            {
                // The comparison is ordinal, so a change in letter case alone counts as a new
                // value and triggers all notices. Two nulls are equal and produce no notice.
                if (string.Equals(_AnalysisBaseName, value, StringComparison.Ordinal)) return;
                _AnalysisBaseName = value;
                NotifyOfPropertyChange("NutrientDisplayFormatter");
                NotifyOfPropertyChange("ReportPOValueStarOnProductFormatted");
                NotifyOfPropertyChange("ReportPOValueStarOptionFormatted");
                NotifyOfPropertyChange("ReportPOValueOnProductFormatted");
                NotifyOfPropertyChange("ReportPOValueOptionFormatted");
                NotifyOfPropertyChange("ReportPOValueStarOnDryMatterFormatted");
                NotifyOfPropertyChange("ReportPOValueOnDryMatterFormatted");
                NotifyOfPropertyChange("ReportDifferenceAbsOnProductFormatted");
                NotifyOfPropertyChange("ReportDifferenceAbsOptionFormatted");
                NotifyOfPropertyChange("ReportDifferenceAbsOnDryMatterFormatted");
                NotifyOfPropertyChange("ReportLowerLimitOnProductFormatted");
                NotifyOfPropertyChange("ReportLowerLimitOptionFormatted");
                NotifyOfPropertyChange("ReportLowerLimitOnDryMatterFormatted");
                NotifyOfPropertyChange("ReportUpperLimitOnProductFormatted");
                NotifyOfPropertyChange("ReportUpperLimitOptionFormatted");
                NotifyOfPropertyChange("ReportUpperLimitOnDryMatterFormatted");
                NotifyOfPropertyChange("ReportMinimumOnProductFormatted");
                NotifyOfPropertyChange("ReportMinimumOptionFormatted");
                NotifyOfPropertyChange("ReportMinimumOnDryMatterFormatted");
                NotifyOfPropertyChange("ReportMaximumOnProductFormatted");
                NotifyOfPropertyChange("ReportMaximumOptionFormatted");
                NotifyOfPropertyChange("ReportMaximumOnDryMatterFormatted");
                NotifyOfPropertyChange("ReportTargetOnProductFormatted");
                NotifyOfPropertyChange("ReportTargetOptionFormatted");
                NotifyOfPropertyChange("ReportTargetOnDryMatterFormatted");
                NotifyOfPropertyChange("ReportTargetOnReferenceNutrientFormatted");
                NotifyOfPropertyChange("ReportProductValueOnProductFormatted");
                NotifyOfPropertyChange("ReportProductValueOptionFormatted");
                NotifyOfPropertyChange("ReportProductValueOnDryMatterFormatted");
                NotifyOfPropertyChange("ReportPreviousPOValueOnProductFormatted");
                NotifyOfPropertyChange("ReportPreviousPOValueOptionFormatted");
                NotifyOfPropertyChange("ReportPreviousPOValueOnDryMatterFormatted");
                // Unlike NutrientId and UnitSystemId, the base name is also passed to
                // ReportOptionHelper. So the unformatted option values, DifferencePercentageOption
                // and ReportUseOption are added to the notices here.
                NotifyOfPropertyChange("ReportPOValueStarOptionUnformatted");
                NotifyOfPropertyChange("ReportPOValueOptionUnformatted");
                NotifyOfPropertyChange("ReportDifferenceAbsOptionUnformatted");
                NotifyOfPropertyChange("DifferencePercentageOption");
                NotifyOfPropertyChange("ReportLowerLimitOptionUnformatted");
                NotifyOfPropertyChange("ReportUpperLimitOptionUnformatted");
                NotifyOfPropertyChange("ReportMinimumOptionUnformatted");
                NotifyOfPropertyChange("ReportMaximumOptionUnformatted");
                NotifyOfPropertyChange("ReportTargetOptionUnformatted");
                NotifyOfPropertyChange("ReportProductValueOptionUnformatted");
                NotifyOfPropertyChange("ReportPreviousPOValueOptionUnformatted");
                NotifyOfPropertyChange("ReportUseOption");
                NotifyOfPropertyChange("AnalysisBaseName");
            }
        }

        /// <summary>
        /// Supplies the product-side visual target, limits, minimum, maximum and use flag. The
        /// setter also notifies the product difference and percentage, because both of them
        /// subtract or divide by this constraint's VisualTarget, along with their option forms.
        /// </summary>
        public NutrientConstraint NutrientConstraintOnProduct
        {
            get => _NutrientConstraintOnProduct;
            set
            {
                // Static object.Equals returns early when both values are null or are the same
                // reference; otherwise the constraint type's Equals decides. Assigning the same
                // instance again therefore sends no notices, even if its contents were changed in
                // between.
                if (Equals(_NutrientConstraintOnProduct, value)) return;
                _NutrientConstraintOnProduct = value;
                NotifyOfPropertyChange("ReportDifferenceAbsOnProductUnformatted");
                NotifyOfPropertyChange("ReportDifferenceAbsOnProductFormatted");
                NotifyOfPropertyChange("ReportDifferenceAbsOptionFormatted");
                NotifyOfPropertyChange("ReportDifferenceAbsOptionUnformatted");
                NotifyOfPropertyChange("DifferencePercentageOnProduct");
                NotifyOfPropertyChange("DifferencePercentageOption");
                NotifyOfPropertyChange("ReportLowerLimitOnProductUnformatted");
                NotifyOfPropertyChange("ReportLowerLimitOnProductFormatted");
                NotifyOfPropertyChange("ReportLowerLimitOptionFormatted");
                NotifyOfPropertyChange("ReportLowerLimitOptionUnformatted");
                NotifyOfPropertyChange("ReportUpperLimitOnProductUnformatted");
                NotifyOfPropertyChange("ReportUpperLimitOnProductFormatted");
                NotifyOfPropertyChange("ReportUpperLimitOptionFormatted");
                NotifyOfPropertyChange("ReportUpperLimitOptionUnformatted");
                NotifyOfPropertyChange("ReportMinimumOnProductUnformatted");
                NotifyOfPropertyChange("ReportMinimumOnProductFormatted");
                NotifyOfPropertyChange("ReportMinimumOptionFormatted");
                NotifyOfPropertyChange("ReportMinimumOptionUnformatted");
                NotifyOfPropertyChange("ReportMaximumOnProductUnformatted");
                NotifyOfPropertyChange("ReportMaximumOnProductFormatted");
                NotifyOfPropertyChange("ReportMaximumOptionFormatted");
                NotifyOfPropertyChange("ReportMaximumOptionUnformatted");
                NotifyOfPropertyChange("ReportTargetOnProductUnformatted");
                NotifyOfPropertyChange("ReportTargetOnProductFormatted");
                NotifyOfPropertyChange("ReportTargetOptionFormatted");
                NotifyOfPropertyChange("ReportTargetOptionUnformatted");
                NotifyOfPropertyChange("ReportUseOnProduct");
                NotifyOfPropertyChange("ReportUseOption");
                NotifyOfPropertyChange("NutrientConstraintOnProduct");
            }
        }

        /// <summary>
        /// Mirrors the product constraint on the dry-matter side. It feeds the dry-matter limits,
        /// target, difference, percentage and use flag, plus every option form that can pick the
        /// dry-matter side.
        /// </summary>
        public NutrientConstraint NutrientConstraintOnDryMatter
        {
            get => _NutrientConstraintOnDryMatter;
            set
            {
                if (Equals(_NutrientConstraintOnDryMatter, value)) return;
                _NutrientConstraintOnDryMatter = value;
                NotifyOfPropertyChange("ReportDifferenceAbsOnDryMatterUnformatted");
                NotifyOfPropertyChange("ReportDifferenceAbsOnDryMatterFormatted");
                NotifyOfPropertyChange("ReportDifferenceAbsOptionFormatted");
                NotifyOfPropertyChange("ReportDifferenceAbsOptionUnformatted");
                NotifyOfPropertyChange("DifferencePercentageOnDryMatter");
                NotifyOfPropertyChange("DifferencePercentageOption");
                NotifyOfPropertyChange("ReportLowerLimitOnDryMatterUnformatted");
                NotifyOfPropertyChange("ReportLowerLimitOnDryMatterFormatted");
                NotifyOfPropertyChange("ReportLowerLimitOptionFormatted");
                NotifyOfPropertyChange("ReportLowerLimitOptionUnformatted");
                NotifyOfPropertyChange("ReportUpperLimitOnDryMatterUnformatted");
                NotifyOfPropertyChange("ReportUpperLimitOnDryMatterFormatted");
                NotifyOfPropertyChange("ReportUpperLimitOptionFormatted");
                NotifyOfPropertyChange("ReportUpperLimitOptionUnformatted");
                NotifyOfPropertyChange("ReportMinimumOnDryMatterUnformatted");
                NotifyOfPropertyChange("ReportMinimumOnDryMatterFormatted");
                NotifyOfPropertyChange("ReportMinimumOptionFormatted");
                NotifyOfPropertyChange("ReportMinimumOptionUnformatted");
                NotifyOfPropertyChange("ReportMaximumOnDryMatterUnformatted");
                NotifyOfPropertyChange("ReportMaximumOnDryMatterFormatted");
                NotifyOfPropertyChange("ReportMaximumOptionFormatted");
                NotifyOfPropertyChange("ReportMaximumOptionUnformatted");
                NotifyOfPropertyChange("ReportTargetOnDryMatterUnformatted");
                NotifyOfPropertyChange("ReportTargetOnDryMatterFormatted");
                NotifyOfPropertyChange("ReportTargetOptionFormatted");
                NotifyOfPropertyChange("ReportTargetOptionUnformatted");
                NotifyOfPropertyChange("ReportUseOnDryMatter");
                NotifyOfPropertyChange("ReportUseOption");
                NotifyOfPropertyChange("NutrientConstraintOnDryMatter");
            }
        }

        /// <summary>
        /// Only VisualTarget is read from this constraint. It feeds the reference-nutrient target
        /// and, through the target option, the option forms, so only those are notified.
        /// </summary>
        public NutrientConstraint NutrientConstraintOnReferenceNutrient
        {
            // The null-forgiving operator only silences the compiler. A null field is still
            // returned as null, and ReportTargetOnReferenceNutrientUnformatted guards against that
            // with ?. before reading VisualTarget.
            get => _NutrientConstraintOnReferenceNutrient!;
            set
            {
                if (Equals(_NutrientConstraintOnReferenceNutrient, value)) return;
                _NutrientConstraintOnReferenceNutrient = value;
                NotifyOfPropertyChange("ReportTargetOnReferenceNutrientUnformatted");
                NotifyOfPropertyChange("ReportTargetOnReferenceNutrientFormatted");
                NotifyOfPropertyChange("ReportTargetOptionFormatted");
                NotifyOfPropertyChange("ReportTargetOptionUnformatted");
                NotifyOfPropertyChange("NutrientConstraintOnReferenceNutrient");
            }
        }

        /// <summary>
        /// No derived property in this class reads the volume constraint, so its setter notifies
        /// only itself. The constraint is still serialized as an input.
        /// </summary>
        public NutrientConstraint NutrientConstraintOnVolume
        {
            get => _NutrientConstraintOnVolume;
            set
            {
                if (Equals(_NutrientConstraintOnVolume, value)) return;
                _NutrientConstraintOnVolume = value;
                NotifyOfPropertyChange("NutrientConstraintOnVolume");
            }
        }

        /// <summary>
        /// Source of the starred product value. Through that value it is also the fallback for the
        /// plain product PO value whenever no supply value is present.
        /// </summary>
        public AnalysisDisplayValue? DisplayValueOnProduct
        {
            get => _DisplayValueOnProduct;
            set
            {
                if (Equals(_DisplayValueOnProduct, value)) return;
                _DisplayValueOnProduct = value;
                // Both the starred and plain PO values change here, because the plain value falls
                // back to the starred one. The product difference and percentage are rebuilt from
                // the plain value, so they and their option forms are notified as well.
                NotifyOfPropertyChange("ReportPOValueStarOnProductUnformatted");
                NotifyOfPropertyChange("ReportPOValueStarOnProductFormatted");
                NotifyOfPropertyChange("ReportPOValueStarOptionFormatted");
                NotifyOfPropertyChange("ReportPOValueOnProductFormatted");
                NotifyOfPropertyChange("ReportPOValueOptionFormatted");
                NotifyOfPropertyChange("ReportPOValueStarOptionUnformatted");
                NotifyOfPropertyChange("ReportPOValueOnProductUnformatted");
                NotifyOfPropertyChange("ReportPOValueOptionUnformatted");
                NotifyOfPropertyChange("ReportDifferenceAbsOnProductUnformatted");
                NotifyOfPropertyChange("ReportDifferenceAbsOnProductFormatted");
                NotifyOfPropertyChange("ReportDifferenceAbsOptionFormatted");
                NotifyOfPropertyChange("ReportDifferenceAbsOptionUnformatted");
                NotifyOfPropertyChange("DifferencePercentageOnProduct");
                NotifyOfPropertyChange("DifferencePercentageOption");
                NotifyOfPropertyChange("DisplayValueOnProduct");
            }
        }

        public AnalysisDisplayValue? DisplayValueOnDryMatter
        {
            get => _DisplayValueOnDryMatter;
            set
            {
                if (Equals(_DisplayValueOnDryMatter, value)) return;
                _DisplayValueOnDryMatter = value;
                NotifyOfPropertyChange("ReportPOValueStarOnDryMatterUnformatted");
                NotifyOfPropertyChange("ReportPOValueStarOnDryMatterFormatted");
                NotifyOfPropertyChange("ReportPOValueStarOptionFormatted");
                NotifyOfPropertyChange("ReportPOValueOnDryMatterFormatted");
                NotifyOfPropertyChange("ReportPOValueOptionFormatted");
                NotifyOfPropertyChange("ReportPOValueStarOptionUnformatted");
                NotifyOfPropertyChange("ReportPOValueOnDryMatterUnformatted");
                NotifyOfPropertyChange("ReportPOValueOptionUnformatted");
                NotifyOfPropertyChange("ReportDifferenceAbsOnDryMatterUnformatted");
                NotifyOfPropertyChange("ReportDifferenceAbsOnDryMatterFormatted");
                NotifyOfPropertyChange("ReportDifferenceAbsOptionFormatted");
                NotifyOfPropertyChange("ReportDifferenceAbsOptionUnformatted");
                NotifyOfPropertyChange("DifferencePercentageOnDryMatter");
                NotifyOfPropertyChange("DifferencePercentageOption");
                NotifyOfPropertyChange("DisplayValueOnDryMatter");
            }
        }

        /// <summary>
        /// When its Value is present, it overrides the starred value in the plain product PO value.
        /// So only the non-star PO values and what is built on them are notified; the starred
        /// values never read this property.
        /// </summary>
        public AnalysisDisplayValue? DisplaySupplyValueOnProduct
        {
            get => _DisplaySupplyValueOnProduct;
            set
            {
                if (Equals(_DisplaySupplyValueOnProduct, value)) return;
                _DisplaySupplyValueOnProduct = value;
                NotifyOfPropertyChange("ReportPOValueOnProductUnformatted");
                NotifyOfPropertyChange("ReportPOValueOnProductFormatted");
                NotifyOfPropertyChange("ReportPOValueOptionFormatted");
                NotifyOfPropertyChange("ReportPOValueOptionUnformatted");
                NotifyOfPropertyChange("ReportDifferenceAbsOnProductUnformatted");
                NotifyOfPropertyChange("ReportDifferenceAbsOnProductFormatted");
                NotifyOfPropertyChange("ReportDifferenceAbsOptionFormatted");
                NotifyOfPropertyChange("ReportDifferenceAbsOptionUnformatted");
                NotifyOfPropertyChange("DifferencePercentageOnProduct");
                NotifyOfPropertyChange("DifferencePercentageOption");
                NotifyOfPropertyChange("DisplaySupplyValueOnProduct");
            }
        }

        /// <summary>
        /// Dry-matter counterpart of DisplaySupplyValueOnProduct. It overrides
        /// DisplayValueOnDryMatter in the plain dry-matter PO value and in the difference and
        /// percentage built on it.
        /// </summary>
        public AnalysisDisplayValue? DisplaySupplyValueOnDryMatter
        {
            get => _DisplaySupplyValueOnDryMatter;
            set
            {
                if (Equals(_DisplaySupplyValueOnDryMatter, value)) return;
                _DisplaySupplyValueOnDryMatter = value;
                NotifyOfPropertyChange("ReportPOValueOnDryMatterUnformatted");
                NotifyOfPropertyChange("ReportPOValueOnDryMatterFormatted");
                NotifyOfPropertyChange("ReportPOValueOptionFormatted");
                NotifyOfPropertyChange("ReportPOValueOptionUnformatted");
                NotifyOfPropertyChange("ReportDifferenceAbsOnDryMatterUnformatted");
                NotifyOfPropertyChange("ReportDifferenceAbsOnDryMatterFormatted");
                NotifyOfPropertyChange("ReportDifferenceAbsOptionFormatted");
                NotifyOfPropertyChange("ReportDifferenceAbsOptionUnformatted");
                NotifyOfPropertyChange("DifferencePercentageOnDryMatter");
                NotifyOfPropertyChange("DifferencePercentageOption");
                NotifyOfPropertyChange("DisplaySupplyValueOnDryMatter");
            }
        }

        /// <summary>
        /// Looked up again on every read through GetListObject with the current NutrientId. The
        /// code, description and extended description below each repeat this lookup, and each reads
        /// null when the lookup returns null.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Nutrient", ReportPropertyAttribute.ShowReportProperty.OnlyDescription)]
        public ListNutrient? Nutrient => GetListObject<ListNutrient>(NutrientId, true);

        /// <summary>
        /// Two steps: fetch the ListUnitSystem for UnitSystemId, then ask it for the formatter for
        /// this NutrientId under the current AnalysisBaseName. If the unit-system lookup yields
        /// null, the formatter is null, and every formatted value receives a null decimal count.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Notation", ReportPropertyAttribute.ShowReportProperty.OnlyDescription)]
        public NutrientDisplayFormatter? NutrientDisplayFormatter => GetListObject<ListUnitSystem>(UnitSystemId, true)?.GetFormatter(NutrientId, AnalysisBaseName);

        [JsonIgnore]
        [ReportProperty("Code", ReportPropertyAttribute.ShowReportProperty.OnlyValue)]
        public string? NutrientCode => Nutrient?.Code;

        [JsonIgnore]
        [ReportProperty("Description", ReportPropertyAttribute.ShowReportProperty.OnlyValue)]
        public IMultiLanguageTextRead? NutrientDescription => Nutrient?.Description;

        [JsonIgnore]
        [ReportProperty("Extended description", ReportPropertyAttribute.ShowReportProperty.OnlyValue)]
        public IMultiLanguageTextRead? NutrientExtendedDescription => Nutrient?.ExtendedDescription;

        /// <summary>
        /// Every formatted property follows this pattern. The matching unformatted double? goes to
        /// FormatWithNumberOfDecimals together with the formatter's
        /// WeightBaseNumberOfDecimalsOnReport. Dry-matter and reference-nutrient values use the
        /// same weight-base decimal setting as product values.
        /// </summary>
        [JsonIgnore]
        public string? ReportPOValueStarOnProductFormatted => ReportPOValueStarOnProductUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        /// <summary>
        /// The starred product value is the raw display value as stored. It is null when
        /// DisplayValueOnProduct is unset, and it is never replaced by the supply value.
        /// </summary>
        [JsonIgnore]
        public double? ReportPOValueStarOnProductUnformatted => DisplayValueOnProduct?.Value;

        [JsonIgnore]
        public string? ReportPOValueStarOnDryMatterFormatted => ReportPOValueStarOnDryMatterUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        [JsonIgnore]
        public double? ReportPOValueStarOnDryMatterUnformatted => DisplayValueOnDryMatter?.Value;

        /// <summary>
        /// Option values pass AnalysisBaseName, a null default, and the product and dry-matter
        /// candidates to ReportOptionHelper.GetReportOptionValue, which returns the result. The
        /// formatted and unformatted option forms are chosen separately from their own candidates,
        /// using the same base name.
        /// </summary>
        [JsonIgnore]
        public string? ReportPOValueStarOptionFormatted => ReportOptionHelper.GetReportOptionValue(AnalysisBaseName, (string?)null, ReportPOValueStarOnProductFormatted, ReportPOValueStarOnDryMatterFormatted);

        [JsonIgnore]
        public double? ReportPOValueStarOptionUnformatted => ReportOptionHelper.GetReportOptionValue(AnalysisBaseName, default(double?), ReportPOValueStarOnProductUnformatted, ReportPOValueStarOnDryMatterUnformatted);

        /// <summary>
        /// Formats the merged PO value. If that formatting yields null, the starred formatted
        /// product value is returned instead.
        /// </summary>
        [JsonIgnore]
        public string? ReportPOValueOnProductFormatted => ReportPOValueOnProductUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport) ?? ReportPOValueStarOnProductFormatted;

        [JsonIgnore]
        public double? ReportPOValueOnProductUnformatted
        {
            get
            {
                // The supply value takes precedence over the starred display value. Supply 4.2 and
                // display 3.9 give 4.2. With no supply value, or one whose Value is null, the
                // result is 3.9. If both are missing, the result is null.
                double? value = DisplaySupplyValueOnProduct?.Value;
                return value ?? ReportPOValueStarOnProductUnformatted;
            }
        }
        [JsonIgnore]
        public string? ReportPOValueOnDryMatterFormatted => ReportPOValueOnDryMatterUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport) ?? ReportPOValueStarOnDryMatterFormatted;

        [JsonIgnore]
        public double? ReportPOValueOnDryMatterUnformatted
        {
            get
            {
                // Same precedence on the dry-matter side. For example, supply 88.1 and display
                // 87.6 give 88.1, and no supply gives 87.6.
                double? value = DisplaySupplyValueOnDryMatter?.Value;
                return value ?? ReportPOValueStarOnDryMatterUnformatted;
            }
        }
        [JsonIgnore]
        public string? ReportPOValueOptionFormatted => ReportOptionHelper.GetReportOptionValue(AnalysisBaseName, (string?)null, ReportPOValueOnProductFormatted, ReportPOValueOnDryMatterFormatted);

        [JsonIgnore]
        public double? ReportPOValueOptionUnformatted => ReportOptionHelper.GetReportOptionValue(AnalysisBaseName, default(double?), ReportPOValueOnProductUnformatted, ReportPOValueOnDryMatterUnformatted);

        /// <summary>
        /// Uses ?. on the double?, so a null difference yields null without calling the formatting
        /// extension. Most other formatted properties pass the double? itself to the extension.
        /// </summary>
        [JsonIgnore]
        public string? ReportDifferenceAbsOnProductFormatted => ReportDifferenceAbsOnProductUnformatted?.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        [JsonIgnore]
        public double? ReportDifferenceAbsOnProductUnformatted
        {
            get
            {
                double? value = ReportPOValueOnProductUnformatted;
                double? visualTarget = NutrientConstraintOnProduct?.VisualTarget;
                // Subtracts the product VisualTarget from the PO value, and gives null unless both
                // are present. PO 12.5 against target 10 gives 2.5; against no constraint it gives
                // null. The HasValue check keeps a missing target from being treated as zero.
                return (value.HasValue && visualTarget.HasValue) ? new double?(value.GetValueOrDefault() - visualTarget.GetValueOrDefault()) : null;
            }
        }
        [JsonIgnore]
        public string? ReportDifferenceAbsOnDryMatterFormatted => ReportDifferenceAbsOnDryMatterUnformatted?.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        [JsonIgnore]
        public double? ReportDifferenceAbsOnDryMatterUnformatted
        {
            get
            {
                double? value = ReportPOValueOnDryMatterUnformatted;
                double? visualTarget = NutrientConstraintOnDryMatter?.VisualTarget;
                // Same rule on dry matter. PO 80 against target 82 gives -2, and a null PO value
                // or a null dry-matter target gives null.
                return (value.HasValue && visualTarget.HasValue) ? new double?(value.GetValueOrDefault() - visualTarget.GetValueOrDefault()) : null;
            }
        }
        /// <summary>
        /// Chooses between the product and dry-matter differences through the helper. The formatted
        /// and unformatted choices are made independently from their own candidates.
        /// </summary>
        [JsonIgnore]
        public string? ReportDifferenceAbsOptionFormatted => ReportOptionHelper.GetReportOptionValue(AnalysisBaseName, (string?)null, ReportDifferenceAbsOnProductFormatted, ReportDifferenceAbsOnDryMatterFormatted);

        [JsonIgnore]
        public double? ReportDifferenceAbsOptionUnformatted => ReportOptionHelper.GetReportOptionValue(AnalysisBaseName, default(double?), ReportDifferenceAbsOnProductUnformatted, ReportDifferenceAbsOnDryMatterUnformatted);

        [JsonIgnore]
        public double? DifferencePercentageOnProduct
        {
            get
            {
                double? value = ReportPOValueOnProductUnformatted;
                double? visualTarget = NutrientConstraintOnProduct?.VisualTarget;
                // Lifted double? arithmetic: the result is null if either side is null. PO 12 with
                // target 10 gives 12/10*100-100 = 20; PO 9 gives -10. A zero target does not
                // throw: a non-zero value gives positive or negative infinity, and a zero value
                // gives NaN.
                return value / visualTarget * 100.0 - 100.0;
            }
        }
        [JsonIgnore]
        public double? DifferencePercentageOnDryMatter
        {
            get
            {
                double? value = ReportPOValueOnDryMatterUnformatted;
                double? visualTarget = NutrientConstraintOnDryMatter?.VisualTarget;
                // Dry-matter counterpart of the product percentage. For example, PO 80 with target
                // 82 gives about -2.44, and a missing target gives null.
                return value / visualTarget * 100.0 - 100.0;
            }
        }
        /// <summary>
        /// Has no formatted twin. It is notified by the base name, both constraints and all four
        /// display values, since each of them can change one of its two candidates.
        /// </summary>
        [JsonIgnore]
        public double? DifferencePercentageOption => ReportOptionHelper.GetReportOptionValue(AnalysisBaseName, default(double?), DifferencePercentageOnProduct, DifferencePercentageOnDryMatter);

        /// <summary>
        /// From here on, the limits, minimum, maximum and target follow one pattern. The
        /// unformatted value is read straight from that side's constraint and is null when there is
        /// no constraint; the formatted value applies the formatter's decimals; and the option
        /// forms choose between sides through ReportOptionHelper.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Lower limit value on product (formatted)", ReportPropertyAttribute.ShowReportProperty.ValueAndReport)]
        public string? ReportLowerLimitOnProductFormatted => ReportLowerLimitOnProductUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        /// <summary>
        /// VisualLowerLimit is taken as the constraint holds it. Nothing here converts between a
        /// product basis and a dry-matter basis.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Lower limit value on product (unformatted)", ReportPropertyAttribute.ShowReportProperty.ValueAndReport)]
        public double? ReportLowerLimitOnProductUnformatted => NutrientConstraintOnProduct?.VisualLowerLimit;

        [JsonIgnore]
        [ReportProperty("Lower limit value on dry matter (formatted)", ReportPropertyAttribute.ShowReportProperty.ValueAndReport)]
        public string? ReportLowerLimitOnDryMatterFormatted => ReportLowerLimitOnDryMatterUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        [JsonIgnore]
        [ReportProperty("Lower limit value on dry matter (unformatted)", ReportPropertyAttribute.ShowReportProperty.ValueAndReport)]
        public double? ReportLowerLimitOnDryMatterUnformatted => NutrientConstraintOnDryMatter?.VisualLowerLimit;

        /// <summary>
        /// The ReportProperty label and the ValueAndReport setting are metadata for the report
        /// layer. The computed value itself does not depend on them.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Lower limit value (option) (formatted)", ReportPropertyAttribute.ShowReportProperty.ValueAndReport)]
        public string? ReportLowerLimitOptionFormatted => ReportOptionHelper.GetReportOptionValue(AnalysisBaseName, (string?)null, ReportLowerLimitOnProductFormatted, ReportLowerLimitOnDryMatterFormatted);

        [JsonIgnore]
        [ReportProperty("Lower limit value (option) (unformatted)", ReportPropertyAttribute.ShowReportProperty.ValueAndReport)]
        public double? ReportLowerLimitOptionUnformatted => ReportOptionHelper.GetReportOptionValue(AnalysisBaseName, default(double?), ReportLowerLimitOnProductUnformatted, ReportLowerLimitOnDryMatterUnformatted);

        [JsonIgnore]
        [ReportProperty("Upper limit value on product (formatted)", ReportPropertyAttribute.ShowReportProperty.ValueAndReport)]
        public string? ReportUpperLimitOnProductFormatted => ReportUpperLimitOnProductUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        [JsonIgnore]
        [ReportProperty("Upper limit value on product (unformatted)", ReportPropertyAttribute.ShowReportProperty.ValueAndReport)]
        public double? ReportUpperLimitOnProductUnformatted => NutrientConstraintOnProduct?.VisualUpperLimit;

        [JsonIgnore]
        [ReportProperty("Upper limit value on dry matter (formatted)", ReportPropertyAttribute.ShowReportProperty.ValueAndReport)]
        public string? ReportUpperLimitOnDryMatterFormatted => ReportUpperLimitOnDryMatterUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        [JsonIgnore]
        [ReportProperty("Upper limit value on dry matter (unformatted)", ReportPropertyAttribute.ShowReportProperty.ValueAndReport)]
        public double? ReportUpperLimitOnDryMatterUnformatted => NutrientConstraintOnDryMatter?.VisualUpperLimit;

        [JsonIgnore]
        [ReportProperty("Upper limit value (option) (formatted)", ReportPropertyAttribute.ShowReportProperty.ValueAndReport)]
        public string? ReportUpperLimitOptionFormatted => ReportOptionHelper.GetReportOptionValue(AnalysisBaseName, (string?)null, ReportUpperLimitOnProductFormatted, ReportUpperLimitOnDryMatterFormatted);

        [JsonIgnore]
        [ReportProperty("Upper limit value (option) (unformatted)", ReportPropertyAttribute.ShowReportProperty.ValueAndReport)]
        public double? ReportUpperLimitOptionUnformatted => ReportOptionHelper.GetReportOptionValue(AnalysisBaseName, default(double?), ReportUpperLimitOnProductUnformatted, ReportUpperLimitOnDryMatterUnformatted);

        [JsonIgnore]
        [ReportProperty("Minimum value on product (formatted)", ReportPropertyAttribute.ShowReportProperty.ValueAndReport)]
        public string? ReportMinimumOnProductFormatted => ReportMinimumOnProductUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        [JsonIgnore]
        [ReportProperty("Minimum value on product (unformatted)", ReportPropertyAttribute.ShowReportProperty.ValueAndReport)]
        public double? ReportMinimumOnProductUnformatted => NutrientConstraintOnProduct?.VisualMinimum;

        [JsonIgnore]
        [ReportProperty("Minimum value on dry matter (formatted)", ReportPropertyAttribute.ShowReportProperty.ValueAndReport)]
        public string? ReportMinimumOnDryMatterFormatted => ReportMinimumOnDryMatterUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        [JsonIgnore]
        [ReportProperty("Minimum value on dry matter (unformatted)", ReportPropertyAttribute.ShowReportProperty.ValueAndReport)]
        public double? ReportMinimumOnDryMatterUnformatted => NutrientConstraintOnDryMatter?.VisualMinimum;

        [JsonIgnore]
        [ReportProperty("Minimum value (option) (formatted)", ReportPropertyAttribute.ShowReportProperty.ValueAndReport)]
        public string? ReportMinimumOptionFormatted => ReportOptionHelper.GetReportOptionValue(AnalysisBaseName, (string?)null, ReportMinimumOnProductFormatted, ReportMinimumOnDryMatterFormatted);

        [JsonIgnore]
        [ReportProperty("Minimum value (option) (unformatted)", ReportPropertyAttribute.ShowReportProperty.ValueAndReport)]
        public double? ReportMinimumOptionUnformatted => ReportOptionHelper.GetReportOptionValue(AnalysisBaseName, default(double?), ReportMinimumOnProductUnformatted, ReportMinimumOnDryMatterUnformatted);

        [JsonIgnore]
        [ReportProperty("Maximum value on product (formatted)", ReportPropertyAttribute.ShowReportProperty.ValueAndReport)]
        public string? ReportMaximumOnProductFormatted => ReportMaximumOnProductUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        [JsonIgnore]
        [ReportProperty("Maximum value on product (unformatted)", ReportPropertyAttribute.ShowReportProperty.ValueAndReport)]
        public double? ReportMaximumOnProductUnformatted => NutrientConstraintOnProduct?.VisualMaximum;

        [JsonIgnore]
        [ReportProperty("Maximum value on dry matter (formatted)", ReportPropertyAttribute.ShowReportProperty.ValueAndReport)]
        public string? ReportMaximumOnDryMatterFormatted => ReportMaximumOnDryMatterUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        [JsonIgnore]
        [ReportProperty("Maximum value on dry matter (unformatted)", ReportPropertyAttribute.ShowReportProperty.ValueAndReport)]
        public double? ReportMaximumOnDryMatterUnformatted => NutrientConstraintOnDryMatter?.VisualMaximum;

        [JsonIgnore]
        [ReportProperty("Maximum value (option) (formatted)", ReportPropertyAttribute.ShowReportProperty.ValueAndReport)]
        public string? ReportMaximumOptionFormatted => ReportOptionHelper.GetReportOptionValue(AnalysisBaseName, (string?)null, ReportMaximumOnProductFormatted, ReportMaximumOnDryMatterFormatted);

        [JsonIgnore]
        [ReportProperty("Maximum value (option) (unformatted)", ReportPropertyAttribute.ShowReportProperty.ValueAndReport)]
        public double? ReportMaximumOptionUnformatted => ReportOptionHelper.GetReportOptionValue(AnalysisBaseName, default(double?), ReportMaximumOnProductUnformatted, ReportMaximumOnDryMatterUnformatted);

        [JsonIgnore]
        [ReportProperty("Target value on product (formatted)", ReportPropertyAttribute.ShowReportProperty.ValueAndReport)]
        public string? ReportTargetOnProductFormatted => ReportTargetOnProductUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        /// <summary>
        /// This product target is the same VisualTarget that the product difference and percentage
        /// measure against. Changing the product constraint therefore moves all three together.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Target value on product (unformatted)", ReportPropertyAttribute.ShowReportProperty.ValueAndReport)]
        public double? ReportTargetOnProductUnformatted => NutrientConstraintOnProduct?.VisualTarget;

        [JsonIgnore]
        [ReportProperty("Target value on dry matter (formatted)", ReportPropertyAttribute.ShowReportProperty.ValueAndReport)]
        public string? ReportTargetOnDryMatterFormatted => ReportTargetOnDryMatterUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        [JsonIgnore]
        [ReportProperty("Target value on dry matter (unformatted)", ReportPropertyAttribute.ShowReportProperty.ValueAndReport)]
        public double? ReportTargetOnDryMatterUnformatted => NutrientConstraintOnDryMatter?.VisualTarget;

        [JsonIgnore]
        [ReportProperty("Target value on reference nutrient (formatted)", ReportPropertyAttribute.ShowReportProperty.ValueAndReport)]
        public string? ReportTargetOnReferenceNutrientFormatted => ReportTargetOnReferenceNutrientUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        /// <summary>
        /// Guarded with ?. because the reference-nutrient constraint field may be null even though
        /// its property type says otherwise.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Target value on reference nutrient (unformatted)", ReportPropertyAttribute.ShowReportProperty.ValueAndReport)]
        public double? ReportTargetOnReferenceNutrientUnformatted => NutrientConstraintOnReferenceNutrient?.VisualTarget;

        /// <summary>
        /// The target option passes a third candidate, the reference-nutrient target, and a
        /// trailing null through a wider helper overload. Every other option property offers only
        /// the product and dry-matter candidates.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Target value (option) (formatted)", ReportPropertyAttribute.ShowReportProperty.ValueAndReport)]
        public string? ReportTargetOptionFormatted => ReportOptionHelper.GetReportOptionValue(AnalysisBaseName, (string?)null, ReportTargetOnProductFormatted, ReportTargetOnDryMatterFormatted, ReportTargetOnReferenceNutrientFormatted, (string?)null);

        /// <summary>
        /// Unformatted counterpart with the same candidate order. It is notified by the base name
        /// and by the product, dry-matter and reference-nutrient constraint setters.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Target value (option) (unformatted)", ReportPropertyAttribute.ShowReportProperty.ValueAndReport)]
        public double? ReportTargetOptionUnformatted => ReportOptionHelper.GetReportOptionValue(AnalysisBaseName, default(double?), ReportTargetOnProductUnformatted, ReportTargetOnDryMatterUnformatted, ReportTargetOnReferenceNutrientUnformatted, default(double?));

        [JsonIgnore]
        public string? ReportProductValueOnProductFormatted => ReportProductValueOnProductUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        /// <summary>
        /// Stored, not derived: set from outside and serialized. Nullable.Equals treats two nulls
        /// as equal, and because double.Equals counts NaN as equal to NaN, assigning NaN a second
        /// time also sends no notice.
        /// </summary>
        public double? ReportProductValueOnProductUnformatted
        {
            get => _ReportProductValueOnProductUnformatted;
            set
            {
                if (Nullable.Equals(_ReportProductValueOnProductUnformatted, value)) return;
                _ReportProductValueOnProductUnformatted = value;
                // Notifies only the formatted and option forms of this value. No other derived
                // property reads the stored product values.
                NotifyOfPropertyChange("ReportProductValueOnProductFormatted");
                NotifyOfPropertyChange("ReportProductValueOptionFormatted");
                NotifyOfPropertyChange("ReportProductValueOptionUnformatted");
                NotifyOfPropertyChange("ReportProductValueOnProductUnformatted");
            }
        }
        [JsonIgnore]
        public string? ReportProductValueOnDryMatterFormatted => ReportProductValueOnDryMatterUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        public double? ReportProductValueOnDryMatterUnformatted
        {
            get => _ReportProductValueOnDryMatterUnformatted;
            set
            {
                if (Nullable.Equals(_ReportProductValueOnDryMatterUnformatted, value)) return;
                _ReportProductValueOnDryMatterUnformatted = value;
                NotifyOfPropertyChange("ReportProductValueOnDryMatterFormatted");
                NotifyOfPropertyChange("ReportProductValueOptionFormatted");
                NotifyOfPropertyChange("ReportProductValueOptionUnformatted");
                NotifyOfPropertyChange("ReportProductValueOnDryMatterUnformatted");
            }
        }
        [JsonIgnore]
        public string? ReportProductValueOptionFormatted => ReportOptionHelper.GetReportOptionValue(AnalysisBaseName, (string?)null, ReportProductValueOnProductFormatted, ReportProductValueOnDryMatterFormatted);

        [JsonIgnore]
        public double? ReportProductValueOptionUnformatted => ReportOptionHelper.GetReportOptionValue(AnalysisBaseName, default(double?), ReportProductValueOnProductUnformatted, ReportProductValueOnDryMatterUnformatted);

        [JsonIgnore]
        public string? ReportPreviousPOValueOnProductFormatted => ReportPreviousPOValueOnProductUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        /// <summary>
        /// Follows the same stored pattern as the product values, holding the PreviousPO figure on
        /// the product basis. Only its own formatted and option forms depend on it.
        /// </summary>
        public double? ReportPreviousPOValueOnProductUnformatted
        {
            get => _ReportPreviousPOValueOnProductUnformatted;
            set
            {
                if (Nullable.Equals(_ReportPreviousPOValueOnProductUnformatted, value)) return;
                _ReportPreviousPOValueOnProductUnformatted = value;
                NotifyOfPropertyChange("ReportPreviousPOValueOnProductFormatted");
                NotifyOfPropertyChange("ReportPreviousPOValueOptionFormatted");
                NotifyOfPropertyChange("ReportPreviousPOValueOptionUnformatted");
                NotifyOfPropertyChange("ReportPreviousPOValueOnProductUnformatted");
            }
        }
        [JsonIgnore]
        public string? ReportPreviousPOValueOnDryMatterFormatted => ReportPreviousPOValueOnDryMatterUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        /// <summary>
        /// Dry-matter PreviousPO figure. Its setter notifies the formatted dry-matter value and the
        /// two option forms, then itself.
        /// </summary>
        public double? ReportPreviousPOValueOnDryMatterUnformatted
        {
            get => _ReportPreviousPOValueOnDryMatterUnformatted;
            set
            {
                if (Nullable.Equals(_ReportPreviousPOValueOnDryMatterUnformatted, value)) return;
                _ReportPreviousPOValueOnDryMatterUnformatted = value;
                NotifyOfPropertyChange("ReportPreviousPOValueOnDryMatterFormatted");
                NotifyOfPropertyChange("ReportPreviousPOValueOptionFormatted");
                NotifyOfPropertyChange("ReportPreviousPOValueOptionUnformatted");
                NotifyOfPropertyChange("ReportPreviousPOValueOnDryMatterUnformatted");
            }
        }
        [JsonIgnore]
        public string? ReportPreviousPOValueOptionFormatted => ReportOptionHelper.GetReportOptionValue(AnalysisBaseName, (string?)null, ReportPreviousPOValueOnProductFormatted, ReportPreviousPOValueOnDryMatterFormatted);

        [JsonIgnore]
        public double? ReportPreviousPOValueOptionUnformatted => ReportOptionHelper.GetReportOptionValue(AnalysisBaseName, default(double?), ReportPreviousPOValueOnProductUnformatted, ReportPreviousPOValueOnDryMatterUnformatted);

        /// <summary>
        /// A missing constraint counts as used, so the flag defaults to true. Only a constraint
        /// whose Use is false turns it off; a null Use also falls back to true.
        /// </summary>
        [JsonIgnore]
        public bool ReportUseOnProduct => NutrientConstraintOnProduct?.Use ?? true;

        [JsonIgnore]
        public bool ReportUseOnDryMatter => NutrientConstraintOnDryMatter?.Use ?? true;

        /// <summary>
        /// Passes true as the default, then the product and dry-matter flags, then true, false and
        /// false as further helper arguments. AnalysisBaseName and both the product and dry-matter
        /// constraint setters notify this property.
        /// </summary>
        [JsonIgnore]
        public bool ReportUseOption => ReportOptionHelper.GetReportOptionValue(AnalysisBaseName, true, ReportUseOnProduct, ReportUseOnDryMatter, true, false, false);
    }
}
