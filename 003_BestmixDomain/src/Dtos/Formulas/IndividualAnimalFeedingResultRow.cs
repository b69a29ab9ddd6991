/*
 * Holds the result of one feeding calculation for a single animal as a blob value, keyed by animal
 * code, animal identifier and ration id. The outer row owns a list of nested nutrient rows, a list
 * of nested material rows and a parameter value collection. It exposes fixed numbered slots (five
 * nutrients, ten materials, ten parameters) that pick items out of those lists by position, so
 * they can be bound as flat columns. Each setter returns early when the value is unchanged, and
 * otherwise announces its own name plus the computed properties that read it, so bindings to
 * derived values refresh. Computed properties are JsonIgnore and are rebuilt on every read, mostly
 * by resolving stored ids through GetListObject.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Bestmix.Domain.Dtos.Formulas
{
    /// <summary>
    /// The numbered DomainKeyField attributes on AnimalCode, AnimalIdentifier and RationId follow
    /// the same order in which those values are passed to CreateDomainKey.
    /// </summary>
    public class IndividualAnimalFeedingResultRow
        : BlobValue
    {
        /// <summary>
        /// Both row lists start empty rather than null, so HasPendingChangesForMaterialAmounts and
        /// the NutrientValueN and MaterialValueN slots can enumerate them on a fresh instance.
        /// ParameterValues gets its empty collection from its field initializer instead.
        /// </summary>
        public IndividualAnimalFeedingResultRow()
        {
            NutrientRows = new();
            MaterialRows = new();
        }

        /// <summary>
        /// Built from the three key fields in order. Because it is computed and not stored, each
        /// key setter announces DomainKey along with its own name.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(AnimalCode, AnimalIdentifier, RationId);

        [DomainKeyField(1)]
        public string AnimalCode
        {
            get { return animalCode; }
            set
            {
                // The comparison is ordinal, so values that differ only in case count as a change.
                // Assigning null over null returns without notifying.
                if (string.Equals(animalCode, value, StringComparison.Ordinal))
                    return;
                animalCode = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(AnimalCode));
            }
        }
        string animalCode;

        [DomainKeyField(2)]
        public string AnimalIdentifier
        {
            get { return animalIdentifier; }
            set
            {
                if (string.Equals(animalIdentifier, value, StringComparison.Ordinal))
                    return;
                animalIdentifier = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(AnimalIdentifier));
            }
        }
        string animalIdentifier;

        [DomainKeyField(3)]
        public int RationId
        {
            get { return rationId; }
            set
            {
                if (rationId == value)
                    return;
                rationId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(RationId));
            }
        }
        int rationId;

        public List<IndividualAnimalFeedingResultNutrientRow> NutrientRows
        {
            get { return nutrientRows; }
            set
            {
                // For two lists, Equals compares references. Assigning the same list instance
                // again does nothing, and adding or removing rows inside the current list raises
                // none of these notifications. Only replacing the list refreshes NutrientValue1 to
                // NutrientValue5.
                if (Equals(nutrientRows, value))
                    return;
                nutrientRows = value;
                NotifyOfPropertyChange(nameof(NutrientValue1));
                NotifyOfPropertyChange(nameof(NutrientValue2));
                NotifyOfPropertyChange(nameof(NutrientValue3));
                NotifyOfPropertyChange(nameof(NutrientValue4));
                NotifyOfPropertyChange(nameof(NutrientValue5));
                NotifyOfPropertyChange(nameof(NutrientRows));
            }
        }
        List<IndividualAnimalFeedingResultNutrientRow> nutrientRows;

        public List<IndividualAnimalFeedingResultMaterialRow> MaterialRows
        {
            get { return materialRows; }
            set
            {
                // Same reference rule as NutrientRows: only a new list instance refreshes the ten
                // material slots and the pending-changes summary.
                if (Equals(materialRows, value))
                    return;
                materialRows = value;
                // HasPendingChangesForMaterialAmounts scans whatever list is current, so it must
                // be re-announced when the list is swapped.
                NotifyOfPropertyChange(nameof(HasPendingChangesForMaterialAmounts));
                NotifyOfPropertyChange(nameof(MaterialValue1));
                NotifyOfPropertyChange(nameof(MaterialValue2));
                NotifyOfPropertyChange(nameof(MaterialValue3));
                NotifyOfPropertyChange(nameof(MaterialValue4));
                NotifyOfPropertyChange(nameof(MaterialValue5));
                NotifyOfPropertyChange(nameof(MaterialValue6));
                NotifyOfPropertyChange(nameof(MaterialValue7));
                NotifyOfPropertyChange(nameof(MaterialValue8));
                NotifyOfPropertyChange(nameof(MaterialValue9));
                NotifyOfPropertyChange(nameof(MaterialValue10));
                NotifyOfPropertyChange(nameof(MaterialRows));
            }
        }
        List<IndividualAnimalFeedingResultMaterialRow> materialRows;

        /// <summary>
        /// True when at least one material row has HasPendingChanges set, and false for an empty
        /// list. It is only announced when MaterialRows is replaced, so toggling HasPendingChanges
        /// on a row already in the list raises no notification here.
        /// </summary>
        [JsonIgnore]
        public bool HasPendingChangesForMaterialAmounts => MaterialRows.Any(r => r.HasPendingChanges);

        public double? TotalWeightBasis
        {
            get { return totalWeightBasis; }
            set
            {
                // Nullable.Equals treats two nulls as equal and treats null against any number as
                // different, so clearing the weight basis still notifies.
                if (Nullable.Equals(totalWeightBasis, value))
                    return;
                totalWeightBasis = value;
                NotifyOfPropertyChange(nameof(TotalWeightBasis));
            }
        }
        double? totalWeightBasis;

        /// <summary>
        /// The short JSON name is the key under which this id is written to and read from the
        /// serialized blob. Renaming the property does not change it, but changing the attribute
        /// would.
        /// </summary>
        [JsonProperty("CLID")]
        public int CurrentLivestockStageId
        {
            get { return currentLivestockStageId; }
            set
            {
                if (currentLivestockStageId == value)
                    return;
                currentLivestockStageId = value;
                NotifyOfPropertyChange(nameof(CurrentLivestockStage));
                NotifyOfPropertyChange(nameof(CurrentLivestockStageId));
            }
        }
        int currentLivestockStageId;

        /// <summary>
        /// Resolved from CurrentLivestockStageId on every read, so only the id is serialized. This
        /// is why the id setter also announces this property.
        /// </summary>
        [JsonIgnore]
        public ListLivestockStage CurrentLivestockStage => GetListObject<ListLivestockStage>(CurrentLivestockStageId);

        /// <summary>
        /// Serialized under the short key "PV". The ten ParameterValueN slots index into this
        /// collection.
        /// </summary>
        [JsonProperty("PV")]
        public ParameterValueCollection ParameterValues
        {
            get { return parameterValues; }
            set
            {
                // Each ParameterValueN slot reads from this collection, so replacing it
                // re-announces all ten.
                if (Equals(parameterValues, value))
                    return;
                parameterValues = value;
                NotifyOfPropertyChange(nameof(ParameterValue1));
                NotifyOfPropertyChange(nameof(ParameterValue2));
                NotifyOfPropertyChange(nameof(ParameterValue3));
                NotifyOfPropertyChange(nameof(ParameterValue4));
                NotifyOfPropertyChange(nameof(ParameterValue5));
                NotifyOfPropertyChange(nameof(ParameterValue6));
                NotifyOfPropertyChange(nameof(ParameterValue7));
                NotifyOfPropertyChange(nameof(ParameterValue8));
                NotifyOfPropertyChange(nameof(ParameterValue9));
                NotifyOfPropertyChange(nameof(ParameterValue10));
                NotifyOfPropertyChange(nameof(ParameterValues));
            }
        }
        /// <summary>
        /// Starts as an empty collection, so the ParameterValueN slots have something to index into
        /// before any value is assigned.
        /// </summary>
        ParameterValueCollection parameterValues = new();

        public bool HasErrors
        {
            get { return hasErrors; }
            set
            {
                // StatusImage, StatusToken and ReportStatus all branch on this flag, so all three
                // are announced when it flips.
                if (hasErrors == value)
                    return;
                hasErrors = value;
                NotifyOfPropertyChange(nameof(StatusImage));
                NotifyOfPropertyChange(nameof(StatusToken));
                NotifyOfPropertyChange(nameof(ReportStatus));
                NotifyOfPropertyChange(nameof(HasErrors));
            }
        }
        bool hasErrors;

        public TokenWithParameters Error
        {
            get { return error; }
            set
            {
                // Error feeds only StatusToken. StatusImage depends on HasErrors alone, so it is
                // not announced here.
                if (Equals(error, value))
                    return;
                error = value;
                NotifyOfPropertyChange(nameof(StatusToken));
                NotifyOfPropertyChange(nameof(Error));
            }
        }
        TokenWithParameters error;

        [JsonIgnore]
        public NorrorelImage StatusImage => HasErrors ? NorrorelImage.WarningColor : NorrorelImage.Ok;

        /// <summary>
        /// The HasErrors flag, not whether Error is set, decides which token is shown. With errors
        /// the stored Error is converted to a translate token. Without errors the fixed success
        /// label is shown, whatever Error holds.
        /// </summary>
        [JsonIgnore]
        public NorrorelTranslateToken StatusToken => HasErrors ? Error.ToTranslateToken() : BestmixToken.UiLabel_CalculationSucceeded;

        /// <summary>
        /// Maps report slots to positions in ParameterValues: entry n chooses the parameter shown
        /// in slot n+1, and a null entry keeps that slot at its own position. Replacing the
        /// sequence re-announces all ten slots.
        /// </summary>
        public IEnumerable<int?> ParametersShowInReportIndexes
        {
            get { return parametersShowInReportIndexes; }
            set
            {
                if (Equals(parametersShowInReportIndexes, value))
                    return;
                parametersShowInReportIndexes = value;
                NotifyOfPropertyChange(nameof(ParameterValue1));
                NotifyOfPropertyChange(nameof(ParameterValue2));
                NotifyOfPropertyChange(nameof(ParameterValue3));
                NotifyOfPropertyChange(nameof(ParameterValue4));
                NotifyOfPropertyChange(nameof(ParameterValue5));
                NotifyOfPropertyChange(nameof(ParameterValue6));
                NotifyOfPropertyChange(nameof(ParameterValue7));
                NotifyOfPropertyChange(nameof(ParameterValue8));
                NotifyOfPropertyChange(nameof(ParameterValue9));
                NotifyOfPropertyChange(nameof(ParameterValue10));
                NotifyOfPropertyChange(nameof(ParametersShowInReportIndexes));
            }
        }
        /// <summary>
        /// Null by default. In that case every ParameterValueN slot falls back to its own position.
        /// </summary>
        IEnumerable<int?> parametersShowInReportIndexes;

        /// <summary>
        /// Inverse of HasErrors, which announces it on every change.
        /// </summary>
        [JsonIgnore]
        public bool ReportStatus => !HasErrors;

        /// <summary>
        /// Example: with ParametersShowInReportIndexes = [3, null, 7], slot 1 reads element 3; slot
        /// 2 finds null and falls back to element 1; slot 3 reads element 7. Slots 4 to 10 find the
        /// index list too short and fall back to elements 3 to 9, so slot 4 also shows element 3.
        /// The result is null when ParameterValues is null.
        /// </summary>
        [JsonIgnore]
        public ParameterValue ParameterValue1 => ParameterValues?.ElementAtOrDefault(ParametersShowInReportIndexes?.ElementAtOrDefault(0) ?? 0);

        [JsonIgnore]
        public ParameterValue ParameterValue2 => ParameterValues?.ElementAtOrDefault(ParametersShowInReportIndexes?.ElementAtOrDefault(1) ?? 1);

        [JsonIgnore]
        public ParameterValue ParameterValue3 => ParameterValues?.ElementAtOrDefault(ParametersShowInReportIndexes?.ElementAtOrDefault(2) ?? 2);

        [JsonIgnore]
        public ParameterValue ParameterValue4 => ParameterValues?.ElementAtOrDefault(ParametersShowInReportIndexes?.ElementAtOrDefault(3) ?? 3);

        [JsonIgnore]
        public ParameterValue ParameterValue5 => ParameterValues?.ElementAtOrDefault(ParametersShowInReportIndexes?.ElementAtOrDefault(4) ?? 4);

        [JsonIgnore]
        public ParameterValue ParameterValue6 => ParameterValues?.ElementAtOrDefault(ParametersShowInReportIndexes?.ElementAtOrDefault(5) ?? 5);

        [JsonIgnore]
        public ParameterValue ParameterValue7 => ParameterValues?.ElementAtOrDefault(ParametersShowInReportIndexes?.ElementAtOrDefault(6) ?? 6);

        [JsonIgnore]
        public ParameterValue ParameterValue8 => ParameterValues?.ElementAtOrDefault(ParametersShowInReportIndexes?.ElementAtOrDefault(7) ?? 7);

        [JsonIgnore]
        public ParameterValue ParameterValue9 => ParameterValues?.ElementAtOrDefault(ParametersShowInReportIndexes?.ElementAtOrDefault(8) ?? 8);

        /// <summary>
        /// This is the last slot. Entries after the tenth in ParametersShowInReportIndexes are
        /// never read.
        /// </summary>
        [JsonIgnore]
        public ParameterValue ParameterValue10 => ParameterValues?.ElementAtOrDefault(ParametersShowInReportIndexes?.ElementAtOrDefault(9) ?? 9);

        /// <summary>
        /// Returns the first nutrient row, or a new empty row when the list has none, so bindings
        /// never receive null. The fallback row is a new instance on every read and is never added
        /// to NutrientRows, so anything written to it is not kept.
        /// </summary>
        [JsonIgnore]
        public IndividualAnimalFeedingResultNutrientRow NutrientValue1 => NutrientRows.ElementAtOrDefault(0) ?? new();

        [JsonIgnore]
        public IndividualAnimalFeedingResultNutrientRow NutrientValue2 => NutrientRows.ElementAtOrDefault(1) ?? new();

        [JsonIgnore]
        public IndividualAnimalFeedingResultNutrientRow NutrientValue3 => NutrientRows.ElementAtOrDefault(2) ?? new();

        [JsonIgnore]
        public IndividualAnimalFeedingResultNutrientRow NutrientValue4 => NutrientRows.ElementAtOrDefault(3) ?? new();

        /// <summary>
        /// Only the first five nutrient rows have slots. Later rows are reachable only through
        /// NutrientRows itself.
        /// </summary>
        [JsonIgnore]
        public IndividualAnimalFeedingResultNutrientRow NutrientValue5 => NutrientRows.ElementAtOrDefault(4) ?? new();

        /// <summary>
        /// Same fallback as the nutrient slots: a missing position yields a new unattached material
        /// row, built again on each read.
        /// </summary>
        [JsonIgnore]
        public IndividualAnimalFeedingResultMaterialRow MaterialValue1 => MaterialRows.ElementAtOrDefault(0) ?? new();

        [JsonIgnore]
        public IndividualAnimalFeedingResultMaterialRow MaterialValue2 => MaterialRows.ElementAtOrDefault(1) ?? new();

        [JsonIgnore]
        public IndividualAnimalFeedingResultMaterialRow MaterialValue3 => MaterialRows.ElementAtOrDefault(2) ?? new();

        [JsonIgnore]
        public IndividualAnimalFeedingResultMaterialRow MaterialValue4 => MaterialRows.ElementAtOrDefault(3) ?? new();

        [JsonIgnore]
        public IndividualAnimalFeedingResultMaterialRow MaterialValue5 => MaterialRows.ElementAtOrDefault(4) ?? new();

        [JsonIgnore]
        public IndividualAnimalFeedingResultMaterialRow MaterialValue6 => MaterialRows.ElementAtOrDefault(5) ?? new();

        [JsonIgnore]
        public IndividualAnimalFeedingResultMaterialRow MaterialValue7 => MaterialRows.ElementAtOrDefault(6) ?? new();

        [JsonIgnore]
        public IndividualAnimalFeedingResultMaterialRow MaterialValue8 => MaterialRows.ElementAtOrDefault(7) ?? new();

        [JsonIgnore]
        public IndividualAnimalFeedingResultMaterialRow MaterialValue9 => MaterialRows.ElementAtOrDefault(8) ?? new();

        /// <summary>
        /// Only the first ten material rows have slots. Rows beyond them are not shown through
        /// these properties.
        /// </summary>
        [JsonIgnore]
        public IndividualAnimalFeedingResultMaterialRow MaterialValue10 => MaterialRows.ElementAtOrDefault(9) ?? new();

        /// <summary>
        /// One nutrient line of the result. It holds the target, the bounds and the calculated
        /// value, and formats them through the display formatter that its unit system provides for
        /// this nutrient.
        /// </summary>
        public class IndividualAnimalFeedingResultNutrientRow : BlobValue
        {
            /// <summary>
            /// Two rows for the same nutrient get different keys when their constraint names
            /// differ.
            /// </summary>
            [JsonIgnore]
            public override string DomainKey => CreateDomainKey(NutrientId, BestmixFeedingSheetNutrientConstraintName);

            [DomainKeyField(1)]
            public int NutrientId
            {
                get { return nutrientId; }
                set
                {
                    if (nutrientId == value)
                        return;
                    nutrientId = value;
                    // The formatter, unit, decimals and formatted strings are all looked up by
                    // NutrientId, so a new id re-announces each of them as well as ReportNutrient.
                    NotifyOfPropertyChange(nameof(DomainKey));
                    NotifyOfPropertyChange(nameof(ReportNutrient));
                    NotifyOfPropertyChange(nameof(FeedingSheetNutrientDisplayFormatter));
                    NotifyOfPropertyChange(nameof(NutrientDecimals));
                    NotifyOfPropertyChange(nameof(NutrientUnit));
                    NotifyOfPropertyChange(nameof(ReportNutrientDecimals));
                    NotifyOfPropertyChange(nameof(NutrientValueFormatted));
                    NotifyOfPropertyChange(nameof(NutrientTargetFormatted));
                    NotifyOfPropertyChange(nameof(NutrientId));
                }
            }
            int nutrientId;

            [DomainKeyField(2)]
            public string BestmixFeedingSheetNutrientConstraintName
            {
                get { return bestmixFeedingSheetNutrientConstraintName; }
                set
                {
                    if (string.Equals(bestmixFeedingSheetNutrientConstraintName, value, StringComparison.Ordinal))
                        return;
                    // The name is the only stored form of the constraint. The typed
                    // BestmixFeedingSheetNutrientConstraint property is derived from it and
                    // serialized through it.
                    bestmixFeedingSheetNutrientConstraintName = value;
                    NotifyOfPropertyChange(nameof(DomainKey));
                    NotifyOfPropertyChange(nameof(BestmixFeedingSheetNutrientConstraint));
                    NotifyOfPropertyChange(nameof(ReportBestmixFeedingSheetNutrientConstraint));
                    NotifyOfPropertyChange(nameof(BestmixFeedingSheetNutrientConstraintName));
                }
            }
            string bestmixFeedingSheetNutrientConstraintName;

            [JsonIgnore]
            public BestmixFeedingSheetNutrientConstraint BestmixFeedingSheetNutrientConstraint
            {
                get
                {
                    // A null name reads as TargetPriority1, and any other name is resolved with
                    // GetByName. A row that never had a constraint set therefore behaves as
                    // TargetPriority1.
                    return BestmixFeedingSheetNutrientConstraintName == null ? BestmixFeedingSheetNutrientConstraint.TargetPriority1 : BestmixFeedingSheetNutrientConstraint.GetByName(BestmixFeedingSheetNutrientConstraintName);
                }
                set
                {
                    // The comparison is against the derived value. Assigning TargetPriority1 while
                    // the name is null returns early and leaves the name null.
                    if (Equals(BestmixFeedingSheetNutrientConstraint, value))
                        return;
                    // Writing through the name setter keeps the name as the single stored state
                    // and lets that setter announce DomainKey. Assigning null stores a null name,
                    // which reads back as TargetPriority1.
                    BestmixFeedingSheetNutrientConstraintName = value?.Name;
                    NotifyOfPropertyChange(nameof(ReportBestmixFeedingSheetNutrientConstraint));
                    NotifyOfPropertyChange(nameof(BestmixFeedingSheetNutrientConstraint));
                }
            }

            public bool Show
            {
                get { return show; }
                set
                {
                    if (show == value)
                        return;
                    show = value;
                    NotifyOfPropertyChange(nameof(Show));
                }
            }
            bool show;

            public double? Target
            {
                get { return target; }
                set
                {
                    if (Nullable.Equals(target, value))
                        return;
                    target = value;
                    NotifyOfPropertyChange(nameof(NutrientTargetFormatted));
                    NotifyOfPropertyChange(nameof(Target));
                }
            }
            double? target;

            /// <summary>
            /// Minimum and Maximum are stored as given and have no formatted counterparts, so they
            /// announce only themselves.
            /// </summary>
            public double? Minimum
            {
                get { return minimum; }
                set
                {
                    if (Nullable.Equals(minimum, value))
                        return;
                    minimum = value;
                    NotifyOfPropertyChange(nameof(Minimum));
                }
            }
            double? minimum;

            public double? Maximum
            {
                get { return maximum; }
                set
                {
                    if (Nullable.Equals(maximum, value))
                        return;
                    maximum = value;
                    NotifyOfPropertyChange(nameof(Maximum));
                }
            }
            double? maximum;

            public double? Value
            {
                // In the getter, value names the field. In the setter, value is the incoming
                // argument, so the field has to be written as this.value.
                get { return value; }
                set
                {
                    if (Nullable.Equals(this.value, value))
                        return;
                    this.value = value;
                    NotifyOfPropertyChange(nameof(NutrientValueFormatted));
                    NotifyOfPropertyChange(nameof(Value));
                }
            }
            double? value;

            /// <summary>
            /// NutrientDecimals, NutrientUnit and ReportNutrientDecimals each choose their absolute
            /// or weight-base variant from this flag. Both formatted strings follow
            /// ReportNutrientDecimals, so all five are announced with it.
            /// </summary>
            public bool Absolute
            {
                get { return absolute; }
                set
                {
                    if (absolute == value)
                        return;
                    absolute = value;
                    NotifyOfPropertyChange(nameof(NutrientDecimals));
                    NotifyOfPropertyChange(nameof(NutrientUnit));
                    NotifyOfPropertyChange(nameof(ReportNutrientDecimals));
                    NotifyOfPropertyChange(nameof(NutrientValueFormatted));
                    NotifyOfPropertyChange(nameof(NutrientTargetFormatted));
                    NotifyOfPropertyChange(nameof(Absolute));
                }
            }
            bool absolute;

            /// <summary>
            /// OnProduct, OnDryMatter and OnReference are independent flags. Setting one does not
            /// change the others in this class.
            /// </summary>
            public bool OnProduct
            {
                get { return onProduct; }
                set
                {
                    if (onProduct == value)
                        return;
                    onProduct = value;
                    NotifyOfPropertyChange(nameof(OnProduct));
                }
            }
            bool onProduct;

            public bool OnDryMatter
            {
                get { return onDryMatter; }
                set
                {
                    if (onDryMatter == value)
                        return;
                    onDryMatter = value;
                    NotifyOfPropertyChange(nameof(OnDryMatter));
                }
            }
            bool onDryMatter;

            public bool OnReference
            {
                get { return onReference; }
                set
                {
                    if (onReference == value)
                        return;
                    onReference = value;
                    NotifyOfPropertyChange(nameof(OnReference));
                }
            }
            bool onReference;

            /// <summary>
            /// Chooses the unit system whose formatter supplies units and decimals. A change
            /// re-announces the formatter and every property that reads through it.
            /// </summary>
            public int? UnitSystemId
            {
                get { return unitSystemId; }
                set
                {
                    if (Nullable.Equals(unitSystemId, value))
                        return;
                    unitSystemId = value;
                    NotifyOfPropertyChange(nameof(FeedingSheetNutrientDisplayFormatter));
                    NotifyOfPropertyChange(nameof(NutrientDecimals));
                    NotifyOfPropertyChange(nameof(NutrientUnit));
                    NotifyOfPropertyChange(nameof(ReportNutrientDecimals));
                    NotifyOfPropertyChange(nameof(NutrientValueFormatted));
                    NotifyOfPropertyChange(nameof(NutrientTargetFormatted));
                    NotifyOfPropertyChange(nameof(UnitSystemId));
                }
            }
            int? unitSystemId;

            /// <summary>
            /// The on-screen decimal count comes from the formatter's absolute setting when
            /// Absolute is set, and from its weight-base setting otherwise. It is null when no
            /// formatter is found.
            /// </summary>
            [JsonIgnore]
            public int? NutrientDecimals => Absolute ? FeedingSheetNutrientDisplayFormatter?.AbsoluteNumberOfDecimals : FeedingSheetNutrientDisplayFormatter?.WeightBaseNumberOfDecimals;

            /// <summary>
            /// Resolved from NutrientId on each read, with no cached copy.
            /// </summary>
            [JsonIgnore]
            public ListNutrient ReportNutrient => GetListObject<ListNutrient>(NutrientId);

            /// <summary>
            /// Looks up the unit system by UnitSystemId and asks it for this nutrient's formatter.
            /// The null-conditional makes the result null when the lookup returns null. Every unit
            /// and decimals property reads through here, so the lookup repeats on each read.
            /// </summary>
            [JsonIgnore]
            public NutrientDisplayFormatter FeedingSheetNutrientDisplayFormatter => GetListObject<ListUnitSystem>(UnitSystemId)?.GetFormatter(NutrientId);

            /// <summary>
            /// Same Absolute switch as NutrientDecimals, choosing between the formatter's absolute
            /// unit and its weight-base unit.
            /// </summary>
            [JsonIgnore]
            public ListUnit NutrientUnit => Absolute ? FeedingSheetNutrientDisplayFormatter?.AbsoluteUnit : FeedingSheetNutrientDisplayFormatter?.WeightBaseUnit;

            /// <summary>
            /// A report-specific decimal count, kept separate from NutrientDecimals. It uses the
            /// same Absolute switch.
            /// </summary>
            [JsonIgnore]
            public int? ReportNutrientDecimals => Absolute ? FeedingSheetNutrientDisplayFormatter?.AbsoluteNumberOfDecimalsOnReport : FeedingSheetNutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport;

            /// <summary>
            /// Formatted with ReportNutrientDecimals, not NutrientDecimals, which is why Value,
            /// Absolute, UnitSystemId and NutrientId all announce this property.
            /// </summary>
            [JsonIgnore]
            public string NutrientValueFormatted => Value.FormatWithNumberOfDecimals(ReportNutrientDecimals);

            /// <summary>
            /// Uses the same report decimal count as the value, so a target and a value on one row
            /// are formatted with the same number of decimals.
            /// </summary>
            [JsonIgnore]
            public string NutrientTargetFormatted => Target.FormatWithNumberOfDecimals(ReportNutrientDecimals);

            /// <summary>
            /// Reads through the derived constraint, so a row with no constraint name shows the
            /// TargetPriority1 text.
            /// </summary>
            [JsonIgnore]
            public string ReportBestmixFeedingSheetNutrientConstraint => BestmixFeedingSheetNutrientConstraint.TranslateToken.TokenTranslatedValue;
        }

        /// <summary>
        /// One material line, identified by an id plus a type name. The name is resolved to a
        /// domain type so that the id can be looked up as a list object.
        /// </summary>
        public class IndividualAnimalFeedingResultMaterialRow : BlobValue
        {
            /// <summary>
            /// The type name is part of the key, so the same numeric id under two different type
            /// names gives two distinct rows.
            /// </summary>
            [JsonIgnore]
            public override string DomainKey => CreateDomainKey(Id, MaterialTypeName);

            [DomainKeyField(1)]
            public int Id
            {
                get { return id; }
                set
                {
                    if (id == value)
                        return;
                    id = value;
                    // MaterialTypedId, Material and ReportMaterial are all built from Id, so each
                    // is re-announced with it.
                    NotifyOfPropertyChange(nameof(DomainKey));
                    NotifyOfPropertyChange(nameof(MaterialTypedId));
                    NotifyOfPropertyChange(nameof(Material));
                    NotifyOfPropertyChange(nameof(ReportMaterial));
                    NotifyOfPropertyChange(nameof(Id));
                }
            }
            int id;

            [DomainKeyField(2)]
            public string MaterialTypeName
            {
                get { return materialTypeName; }
                set
                {
                    if (string.Equals(materialTypeName, value, StringComparison.Ordinal))
                        return;
                    // A new type name invalidates everything resolved through it: MaterialType,
                    // MaterialTypedId, Material and ReportMaterial.
                    materialTypeName = value;
                    NotifyOfPropertyChange(nameof(DomainKey));
                    NotifyOfPropertyChange(nameof(MaterialType));
                    NotifyOfPropertyChange(nameof(Material));
                    NotifyOfPropertyChange(nameof(ReportMaterial));
                    NotifyOfPropertyChange(nameof(MaterialTypedId));
                    NotifyOfPropertyChange(nameof(MaterialTypeName));
                }
            }
            string materialTypeName;

            /// <summary>
            /// Resolved from MaterialTypeName on every read, so only the name is serialized.
            /// </summary>
            [JsonIgnore]
            public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

            /// <summary>
            /// Pairs the raw type name with Id, so it changes whenever either key field does.
            /// </summary>
            [JsonIgnore]
            public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, Id);

            /// <summary>
            /// Looks up the list object of MaterialType with Id on every read. Both key fields feed
            /// this lookup, which is why both setters announce Material and ReportMaterial.
            /// </summary>
            [JsonIgnore]
            public IListObject Material => GetListObject(MaterialType, Id);

            public double? VisualAmountAbsolute
            {
                get { return visualAmountAbsolute; }
                set
                {
                    if (Nullable.Equals(visualAmountAbsolute, value))
                        return;
                    visualAmountAbsolute = value;
                    NotifyOfPropertyChange(nameof(VisualAmountAbsolute));
                }
            }
            double? visualAmountAbsolute;

            public bool IsPlaceHolder
            {
                get { return isPlaceHolder; }
                set
                {
                    if (isPlaceHolder == value)
                        return;
                    isPlaceHolder = value;
                    NotifyOfPropertyChange(nameof(IsPlaceHolder));
                }
            }
            bool isPlaceHolder;

            /// <summary>
            /// The parent's HasPendingChangesForMaterialAmounts reads this flag, but a change here
            /// notifies only this row and not the parent.
            /// </summary>
            public bool HasPendingChanges
            {
                get { return hasPendingChanges; }
                set
                {
                    if (hasPendingChanges == value)
                        return;
                    hasPendingChanges = value;
                    NotifyOfPropertyChange(nameof(HasPendingChanges));
                }
            }
            bool hasPendingChanges;

            public string IngredientOverlayDescription
            {
                get { return ingredientOverlayDescription; }
                set
                {
                    if (string.Equals(ingredientOverlayDescription, value, StringComparison.Ordinal))
                        return;
                    ingredientOverlayDescription = value;
                    // ReportMaterial copies this text, so it is re-announced as well.
                    NotifyOfPropertyChange(nameof(ReportMaterial));
                    NotifyOfPropertyChange(nameof(IngredientOverlayDescription));
                }
            }
            string ingredientOverlayDescription;

            public int? Sequence
            {
                get { return sequence; }
                set
                {
                    if (Nullable.Equals(sequence, value))
                        return;
                    sequence = value;
                    // ReportMaterial copies Sequence, so it is re-announced as well.
                    NotifyOfPropertyChange(nameof(ReportMaterial));
                    NotifyOfPropertyChange(nameof(Sequence));
                }
            }
            int? sequence;

            /// <summary>
            /// Builds a new ReportMaterial on every read from Material,
            /// IngredientOverlayDescription and Sequence. The as cast gives a null Material when
            /// the looked-up object does not implement IMaterial or the lookup returned null.
            /// </summary>
            [JsonIgnore]
            public ReportMaterial ReportMaterial => new() { Material = Material as IMaterial, IngredientOverlayDescription = IngredientOverlayDescription, Sequence = Sequence };
        }
    }
}
