/*
 * Holds a formula's loading-sheet print options, its loading-sheet floater reference, its report
 * customer, snapshot data, and its cost, margin and inclusion-rate values. Each stored value sits
 * in a backing field behind a property whose setter returns early when the new value equals the
 * old one. Otherwise the setter stores the value and raises change notifications for itself and
 * for the computed properties that read it, so bound views refresh them. The computed properties
 * have no setters and recompute on every read. They combine an override with a base value and a
 * default, pick between two ranges, or turn null into zero.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects.Formulas
{
    public abstract partial class Formula : DomainObjectWithCodeDescFolder, IHasModelAnimalGroup, IHasInclusionRate, IHasFloater, IHasLibraryValues, IHasDisplayToken, IHasReportCustomer, IHasDensity, IHasNutrientConstraints
    {
        #region Properties

        public double? OverrideLoadingSheetBatchWeightStep
        {
            get
            {
                return _overrideLoadingSheetBatchWeightStep;
            }
            set
            {
                // Equals on boxed nullables treats two nulls as equal, and double.Equals treats
                // NaN as equal to NaN, so reassigning either one does nothing and raises no
                // notification.
                if(Equals(_overrideLoadingSheetBatchWeightStep, value))
                {
                    return;
                }

                _overrideLoadingSheetBatchWeightStep = value;
                // Before its own notification, the setter also raises the composition-by name and
                // the loading-sheet report range names, so bindings on those re-read after the
                // override step changes.
                NotifyOfPropertyChange("OverrideLoadingSheetCompositionByName");
                NotifyOfPropertyChange("LoadingSheetReportFrom");
                NotifyOfPropertyChange("LoadingSheetReportTill");
                NotifyOfPropertyChange("LoadingSheetReportStep");
                NotifyOfPropertyChange("OverrideLoadingSheetBatchWeightStep");
            }
        }

        [ReportDataSourceCategory("LoadingSheet")]
        [JsonIgnore]
        public double? ReportLoadingSheetFrom
        {
            get
            {
                // Chooses the range by comparing names as strings. When
                // LoadingSheetCompositionByName equals the BatchWeight entry's Name, the visual
                // batch-weight start is returned. Any other name, including null, falls through to
                // the number-of-animals start.
                if (LoadingSheetCompositionByName == BestmixLoadingSheetCompositionBy.BatchWeight.Name) 
                    return VisualLoadingSheetBatchWeightFrom;

                return LoadingSheetNumberOfAnimalsFrom;
            }
        }

        [ReportDataSourceCategory("LoadingSheet")]
        [JsonIgnore]
        public double? ReportLoadingSheetTill
        {
            get
            {
                // Uses the same name test as ReportLoadingSheetFrom, so From, Till and Step always
                // come from the same range.
                if (LoadingSheetCompositionByName == BestmixLoadingSheetCompositionBy.BatchWeight.Name)
                    return VisualLoadingSheetBatchWeightTill;

                return LoadingSheetNumberOfAnimalsTill;
            }
        }

        [ReportDataSourceCategory("LoadingSheet")]
        [JsonIgnore]
        public double? ReportLoadingSheetStep
        {
            get
            {
                // Uses the same name test as the From and Till properties. A report therefore
                // never mixes a batch-weight step with a number-of-animals range.
                if (LoadingSheetCompositionByName == BestmixLoadingSheetCompositionBy.BatchWeight.Name)
                    return VisualLoadingSheetBatchWeightStep;

                return LoadingSheetNumberOfAnimalsStep;
            }
        }

        /// <summary>
        /// This is the base print-amounts flag. The setter raises ReportLoadingSheetPrintAmounts,
        /// because that property reads this value whenever the override is null.
        /// </summary>
        public virtual bool? LoadingSheetPrintAmounts
        {
            get
            {
                return _loadingSheetPrintAmounts;
            }
            set
            {
                if (Equals(_loadingSheetPrintAmounts, value))
                {
                    return;
                }

                _loadingSheetPrintAmounts = value;
                NotifyOfPropertyChange("ReportLoadingSheetPrintAmounts");
                NotifyOfPropertyChange("LoadingSheetPrintAmounts");
            }
        }

        /// <summary>
        /// A non-null override wins over the base flag in ReportLoadingSheetPrintAmounts. Setting
        /// it back to null lets the base flag apply again.
        /// </summary>
        public bool? OverrideLoadingSheetPrintAmounts
        {
            get
            {
                return _overrideLoadingSheetPrintAmounts;
            }
            set
            {
                if (Equals(_overrideLoadingSheetPrintAmounts, value))
                {
                    return;
                }

                _overrideLoadingSheetPrintAmounts = value;
                NotifyOfPropertyChange("ReportLoadingSheetPrintAmounts");
                NotifyOfPropertyChange("OverrideLoadingSheetPrintAmounts");
            }
        }

        [ReportDataSourceCategory("LoadingSheet")]
        [JsonIgnore]
        public bool ReportLoadingSheetPrintAmounts
        {
            get
            {
                // Resolves in three steps. With override false and base true, the result is false.
                // With override null and base true, it is true. With both null, it is false.
                return OverrideLoadingSheetPrintAmounts ?? LoadingSheetPrintAmounts ?? false;
            }
        }

        /// <summary>
        /// This is the base accumulated-amounts flag. The setter raises the Report property that
        /// falls back to it.
        /// </summary>
        public virtual bool? LoadingSheetPrintAccumulatedAmounts
        {
            get
            {
                return _loadingSheetPrintAccumulatedAmounts;
            }
            set
            {
                if (Equals(_loadingSheetPrintAccumulatedAmounts, value))
                {
                    return;
                }

                _loadingSheetPrintAccumulatedAmounts = value;
                NotifyOfPropertyChange("ReportLoadingSheetPrintAccumulatedAmounts");
                NotifyOfPropertyChange("LoadingSheetPrintAccumulatedAmounts");
            }
        }

        /// <summary>
        /// A non-null override takes precedence over LoadingSheetPrintAccumulatedAmounts when the
        /// report value is computed.
        /// </summary>
        public bool? OverrideLoadingSheetPrintAccumulatedAmounts
        {
            get
            {
                return _overrideLoadingSheetPrintAccumulatedAmounts;
            }
            set
            {
                if (Equals(_overrideLoadingSheetPrintAccumulatedAmounts, value))
                {
                    return;
                }

                _overrideLoadingSheetPrintAccumulatedAmounts = value;
                NotifyOfPropertyChange("ReportLoadingSheetPrintAccumulatedAmounts");
                NotifyOfPropertyChange("OverrideLoadingSheetPrintAccumulatedAmounts");
            }
        }

        [ReportDataSourceCategory("LoadingSheet")]
        [JsonIgnore]
        public bool ReportLoadingSheetPrintAccumulatedAmounts
        {
            get
            {
                // Uses the same override, then base, then false order as the print-amounts flag.
                // For example, override null and base null gives false.
                return OverrideLoadingSheetPrintAccumulatedAmounts ?? LoadingSheetPrintAccumulatedAmounts ?? false;
            }
        }

        /// <summary>
        /// This is the base print-totals flag. The setter raises ReportLoadingSheetPrintTotals so
        /// the resolved value refreshes.
        /// </summary>
        public virtual bool? LoadingSheetPrintTotals
        {
            get
            {
                return _loadingSheetPrintTotals;
            }
            set
            {
                if (Equals(_loadingSheetPrintTotals, value))
                {
                    return;
                }

                _loadingSheetPrintTotals = value;
                NotifyOfPropertyChange("ReportLoadingSheetPrintTotals");
                NotifyOfPropertyChange("LoadingSheetPrintTotals");
            }
        }

        /// <summary>
        /// A non-null override replaces the base print-totals flag in the report value.
        /// </summary>
        public bool? OverrideLoadingSheetPrintTotals
        {
            get
            {
                return _overrideLoadingSheetPrintTotals;
            }
            set
            {
                if (Equals(_overrideLoadingSheetPrintTotals, value))
                {
                    return;
                }

                _overrideLoadingSheetPrintTotals = value;
                NotifyOfPropertyChange("ReportLoadingSheetPrintTotals");
                NotifyOfPropertyChange("OverrideLoadingSheetPrintTotals");
            }
        }

        [ReportDataSourceCategory("LoadingSheet")]
        [JsonIgnore]
        public bool ReportLoadingSheetPrintTotals
        {
            get
            {
                // The override wins when set, and the base flag applies otherwise. When neither is
                // set, the result is false, so the report value is never null.
                return OverrideLoadingSheetPrintTotals ?? LoadingSheetPrintTotals ?? false;
            }
        }

        /// <summary>
        /// Together with FormulaFloaterTypeName, this identifies the floater material. The setter
        /// raises FloaterId, RecalculateTotalTo100Percent and LoadingSheetFloaterTypedId, since
        /// those are reported as depending on this id.
        /// </summary>
        [DatabaseField]
        public int? FormulaFloaterId
        {
            get
            {
                return _formulaFloaterId;
            }
            set
            {
                if (Equals(_formulaFloaterId, value))
                {
                    return;
                }

                _formulaFloaterId = value;
                NotifyOfPropertyChange("FloaterId");
                NotifyOfPropertyChange("RecalculateTotalTo100Percent");
                NotifyOfPropertyChange("LoadingSheetFloaterTypedId");
                NotifyOfPropertyChange("FormulaFloaterId");
            }
        }

        [DatabaseField]
        public string FormulaFloaterTypeName
        {
            get
            {
                return _formulaFloaterTypeName;
            }
            set
            {
                // Comparison is ordinal, so a change in letter case alone counts as a change and
                // triggers notifications.
                if (string.Equals(_formulaFloaterTypeName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _formulaFloaterTypeName = value;
                // Raises the resolved type and floater properties, because both are looked up from
                // this name on every read.
                NotifyOfPropertyChange("FloaterTypeName");
                NotifyOfPropertyChange("LoadingSheetFloaterTypedId");
                NotifyOfPropertyChange("FormulaLoadingSheetFloaterType");
                NotifyOfPropertyChange("FormulaLoadingSheetFloater");
                NotifyOfPropertyChange("FormulaFloaterTypeName");
            }
        }

        [DatabaseField]
        public bool FormulaFloaterIsConcentrate
        {
            get
            {
                return _formulaFloaterIsConcentrate;
            }
            set
            {
                // A plain bool, so == is enough to detect a change.
                if (_formulaFloaterIsConcentrate == value)
                {
                    return;
                }

                _formulaFloaterIsConcentrate = value;
                NotifyOfPropertyChange("FloaterIsConcentrate");
                NotifyOfPropertyChange("FormulaFloaterIsConcentrate");
            }
        }

        [JsonIgnore]
        public NorrorelDomainType FormulaLoadingSheetFloaterType
        {
            get
            {
                // Resolved by name on each read rather than cached. A new FormulaFloaterTypeName
                // therefore takes effect at once.
                return NorrorelDomainType.GetByName(FormulaFloaterTypeName);
            }
        }
        
        [JsonIgnore]
        public IMaterial FormulaLoadingSheetFloater
        {
            get
            {
                // Looks up the list object by type and id. The as cast yields null when the object
                // found is not an IMaterial, so callers must handle null.
                return GetListObject(FormulaLoadingSheetFloaterType, FormulaFloaterId) as IMaterial;
            }
        }

        /// <summary>
        /// Selects a customer for reports separately from the formula's own Customer. The setter
        /// raises ReportCustomer and CustomerForReport, which both derive from this id.
        /// </summary>
        [DatabaseField]
        [FieldToken("Field_ReportCustomer")]
        [AlwaysAvailableField]
        public int? ReportCustomerId
        {
            get
            {
                return _reportCustomerId;
            }
            set
            {
                if (Equals(_reportCustomerId, value))
                {
                    return;
                }

                _reportCustomerId = value;
                NotifyOfPropertyChange("ReportCustomer");
                NotifyOfPropertyChange("CustomerForReport");
                NotifyOfPropertyChange("ReportCustomerId");
            }
        }

        [JsonIgnore]
        [FieldToken("Field_ReportCustomer")]
        [OverviewField(16, new[] { "DescriptionOrNoDescription" })]
        public ListCustomer ReportCustomer
        {
            get
            {
                // Looked up from ReportCustomerId on every read, so it stays consistent with the
                // id without a cached copy.
                return GetListObject<ListCustomer>(ReportCustomerId, true);
            }
        }

        [JsonIgnore]
        public ListCustomer CustomerForReport
        {
            get
            {
                // Prefers the explicit report customer and falls back to Customer only when that
                // is null. The chosen customer is then passed through
                // DomainReportHelper.GetCustomerForReport.
                return DomainReportHelper.GetCustomerForReport(ReportCustomer ?? Customer);
            }
        }

        /// <summary>
        /// List of the snapshot times
        /// </summary>
        public List<DateTime?> SnapshotTimes
        {
            get
            {
                return _snapshotTimes;
            }
            set
            {
                // List<T> does not override Equals, so this is a reference check. Assigning a
                // different list with identical contents still replaces the list and notifies.
                // Changing the existing list in place raises nothing.
                if (Equals(_snapshotTimes, value))
                {
                    return;
                }

                _snapshotTimes = value;
                NotifyOfPropertyChange("SnapshotTimes");
            }
        }

        /// <summary>
        /// Data of the snapshots
        /// </summary>
        [IgnoreWhenDiffPatching]
        public List<SnapshotData> Snapshots
        {
            get
            {
                return _snapshots;
            }
            set
            {
                // This is a reference comparison as well. Adding to or removing from the current
                // list will not notify bindings; assign a new list to signal a change.
                if (Equals(_snapshots, value))
                {
                    return;
                }

                _snapshots = value;
                NotifyOfPropertyChange("Snapshots");
            }
        }

        /// <summary>
        /// DateTime of the previously saved solution
        /// </summary>
        public DateTime PreviousSolutionDateTime
        {
            get
            {
                return _previousSolutionDateTime;
            }
            set
            {
                // DateTime equality compares ticks only. A value that differs only in Kind counts
                // as equal and is not stored.
                if (DateTime.Equals(_previousSolutionDateTime, value))
                {
                    return;
                }

                _previousSolutionDateTime = value;
                NotifyOfPropertyChange("PreviousSolutionDateTime");
            }
        }

        /// <summary>
        /// A non-nullable flag, so a new formula starts with the default false.
        /// </summary>
        public bool CalculateBasisAnalysis
        {
            get
            {
                return _calculateBasisAnalysis;
            }
            set
            {
                if (_calculateBasisAnalysis == value)
                {
                    return;
                }

                _calculateBasisAnalysis = value;
                NotifyOfPropertyChange("CalculateBasisAnalysis");
            }
        }

        /// <summary>
        /// Nullable, so "not set" stays separate from an explicit false.
        /// </summary>
        public bool? BasisAnalysisNeededOnTop
        {
            get
            {
                return _basisAnalysisNeededOnTop;
            }
            set
            {
                if (Equals(_basisAnalysisNeededOnTop, value))
                {
                    return;
                }

                _basisAnalysisNeededOnTop = value;
                NotifyOfPropertyChange("BasisAnalysisNeededOnTop");
            }
        }

        [JsonIgnore]
        public bool IsConcentrate
        {
            get
            {
                // Has no setter and is derived only from FolderId. It is true only when FolderId
                // is exactly int.MinValue.
                return FolderId == int.MinValue;
            }
        }

        [JsonIgnore]
        [FieldToken("Field_Currency")]
        public ListUnit Currency
        {
            get
            {
                // Resolved from CurrencyId on each read, so it always matches the current id.
                return GetListObject<ListUnit>(CurrencyId, true);
            }
        }
        
        /// <summary>
        /// Stored apart from VisualOverlayPrice. Setting one does not change or notify the other.
        /// </summary>
        public virtual double? OverlayPrice
        {
            get
            {
                return _overlayPrice;
            }
            set
            {
                if (object.Equals(_overlayPrice, value))
                {
                    return;
                }
                _overlayPrice = value;
                NotifyOfPropertyChange("OverlayPrice");
            }
        }

        /// <summary>
        /// Notifies only itself. Nothing in this part derives a value from it.
        /// </summary>
        public virtual double? OverlayPriceOnProduct
        {
            get
            {
                return _overlayPriceOnProduct;
            }
            set
            {
                if (object.Equals(_overlayPriceOnProduct, value))
                {
                    return;
                }
                _overlayPriceOnProduct = value;
                NotifyOfPropertyChange("OverlayPriceOnProduct");
            }
        }

        
        [JsonIgnore]
        public double? VisualOverlayPriceEq
        {
            get
            {
                // Turns a missing visual overlay price into zero. For example, null gives 0 and
                // 12.5 gives 12.5, so this value is never null even though its type is nullable.
                return VisualOverlayPrice ?? 0;
            }
        }

        public double? VisualOverlayPrice
        {
            get
            {
                return _visualOverlayPrice;
            }
            set
            {
                if (object.Equals(_visualOverlayPrice, value))
                {
                    return;
                }

                // Raises the Eq variant first, because that variant reads this field and must
                // refresh whenever it changes.
                _visualOverlayPrice = value;
                NotifyOfPropertyChange("VisualOverlayPriceEq");
                NotifyOfPropertyChange("VisualOverlayPrice");
            }
        }

        /// <summary>
        /// Notifies only itself. The overlay-price Eq value reads VisualOverlayPrice, not this
        /// override.
        /// </summary>
        public double? VisualOverlayPriceOverride
        {
            get
            {
                return _visualOverlayPriceOverride;
            }
            set
            {
                if (object.Equals(_visualOverlayPriceOverride, value))
                {
                    return;
                }
                _visualOverlayPriceOverride = value;
                NotifyOfPropertyChange("VisualOverlayPriceOverride");
            }
        }

        /// <summary>
        /// This is the persisted production cost. It is independent of VisualProductionCost, and
        /// neither setter updates the other.
        /// </summary>
        [DatabaseField]
        [FieldToken("Field_ProductionCost")]
        [AlwaysAvailableField]
        public double? ProductionCost
        {
            get
            {
                return _productionCost;
            }
            set
            {
                if (Equals(_productionCost, value))
                {
                    return;
                }

                _productionCost = value;
                NotifyOfPropertyChange("ProductionCost");
            }
        }
        
        [JsonIgnore]
        public double? VisualProductionCostEq
        {
            get
            {
                // Maps a null VisualProductionCost to 0 for callers that need a number. For
                // example, null gives 0 and 3.2 gives 3.2.
                return VisualProductionCost ?? 0;
            }
        }

        [FieldToken("Field_ProductionCost")]
        public double? VisualProductionCost
        {
            get
            {
                return _visualProductionCost;
            }
            set
            {
                if (Equals(_visualProductionCost, value))
                {
                    return;
                }

                // Raises the Eq variant along with this property, since it is computed from this
                // field.
                _visualProductionCost = value;
                NotifyOfPropertyChange("VisualProductionCostEq");
                NotifyOfPropertyChange("VisualProductionCost");
            }
        }

        /// <summary>
        /// This is the persisted margin value. It is separate from VisualMargin, which is what
        /// ReportMargin exposes.
        /// </summary>
        [DatabaseField]
        [FieldToken("Field_Margin")]
        [AlwaysAvailableField]
        public double? Margin
        {
            get
            {
                return _margin;
            }
            set
            {
                if (Equals(_margin, value))
                {
                    return;
                }

                _margin = value;
                NotifyOfPropertyChange("Margin");
            }
        }

        [JsonIgnore]
        public double? VisualMarginEq
        {
            get
            {
                // Returns 0 when VisualMargin is null and the margin itself otherwise.
                return VisualMargin ?? 0;
            }
        }

        [FieldToken("Field_Margin")]
        public double? VisualMargin
        {
            get
            {
                return _visualMargin;
            }
            set
            {
                if (Equals(_visualMargin, value))
                {
                    return;
                }

                _visualMargin = value;
                NotifyOfPropertyChange("VisualMarginEq");
                // Also raises ReportMargin, which simply returns this field, so report bindings
                // update as well.
                NotifyOfPropertyChange("ReportMargin");
                NotifyOfPropertyChange("VisualMargin");
            }
        }

        [JsonIgnore]
        public double? ReportMargin
        {
            get
            {
                // Returns the visual margin unchanged, nulls included. Unlike VisualMarginEq, it
                // does not replace null with zero.
                return VisualMargin;
            }
        }

        /// <summary>
        /// This is the persisted added cost, kept apart from its visual counterpart. Setting it
        /// raises only its own name.
        /// </summary>
        [DatabaseField]
        [FieldToken("Field_AddedCost")]
        [AlwaysAvailableField]
        public double? AddedCost
        {
            get
            {
                return _addedCost;
            }
            set
            {
                if (Equals(_addedCost, value))
                {
                    return;
                }

                _addedCost = value;
                NotifyOfPropertyChange("AddedCost");
            }
        }

        [JsonIgnore]
        public double? VisualAddedCostEq
        {
            get
            {
                // Returns 0 when VisualAddedCost is null. For example, null gives 0 and 1.75 gives
                // 1.75.
                return VisualAddedCost ?? 0;
            }
        }

        [FieldToken("Field_AddedCost")]
        public double? VisualAddedCost
        {
            get
            {
                return _visualAddedCost;
            }
            set
            {
                if (Equals(_visualAddedCost, value))
                {
                    return;
                }

                // The Eq variant depends on this field, so it is notified on every accepted
                // change.
                _visualAddedCost = value;
                NotifyOfPropertyChange("VisualAddedCostEq");
                NotifyOfPropertyChange("VisualAddedCost");
            }
        }

        /// <summary>
        /// Virtual and, unlike AddedCost, not marked as a database field. Setting it raises only
        /// its own name.
        /// </summary>
        [FieldToken("Field_AddedCostConcentrate")]
        public virtual double? AddedCostConcentrate
        {
            get
            {
                return _addedCostConcentrate;
            }
            set
            {
                if (Equals(_addedCostConcentrate, value))
                {
                    return;
                }

                _addedCostConcentrate = value;
                NotifyOfPropertyChange("AddedCostConcentrate");
            }
        }

        [JsonIgnore]
        public double? VisualAddedCostConcentrateEq
        {
            get
            {
                // Returns 0 for a null VisualAddedCostConcentrate and the value itself otherwise.
                return VisualAddedCostConcentrate ?? 0;
            }
        }

        [FieldToken("Field_AddedCostConcentrate")]
        public double? VisualAddedCostConcentrate
        {
            get
            {
                return _visualAddedCostConcentrate;
            }
            set
            {
                if (Equals(_visualAddedCostConcentrate, value))
                {
                    return;
                }

                // Raises the Eq variant together with this property, because that variant is
                // derived from this field.
                _visualAddedCostConcentrate = value;
                NotifyOfPropertyChange("VisualAddedCostConcentrateEq");
                NotifyOfPropertyChange("VisualAddedCostConcentrate");
            }
        }

        /// <summary>
        /// A plain flag compared with ==. It defaults to false.
        /// </summary>
        public bool ShowRoundedWeight
        {
            get
            {
                return _showRoundedWeight;
            }
            set
            {
                if (_showRoundedWeight == value)
                {
                    return;
                }

                _showRoundedWeight = value;
                NotifyOfPropertyChange("ShowRoundedWeight");
            }
        }

        /// <summary>
        /// Stores the composition state by name. The typed CompositionState is resolved from this
        /// string, so the setter raises both names.
        /// </summary>
        [FieldToken("Field_CompositionState")]
        [EnumNameField("CompositionState")]
        public virtual string CompositionStateName
        {
            get
            {
                return _compositionStateName;
            }
            set
            {
                if (string.Equals(_compositionStateName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _compositionStateName = value;
                NotifyOfPropertyChange("CompositionState");
                NotifyOfPropertyChange("CompositionStateName");
            }
        }

        [JsonIgnore]
        [FieldToken("Field_CompositionState")]
        public BestmixFormulaCompositionState CompositionState
        {
            get
            {
                // Resolved from CompositionStateName on every read, so it always matches the
                // stored name.
                return BestmixFormulaCompositionState.GetByName(CompositionStateName);
            }
        }

        /// <summary>
        /// Stores the inclusion-side composition state as a name. It uses the same ordinal
        /// comparison as CompositionStateName, and the setter raises the typed CompositionStateInc.
        /// </summary>
        [FieldToken("Field_AsSubrecipe")]
        [EnumNameField("CompositionStateInc")]
        public virtual string CompositionStateIncName
        {
            get
            {
                return _compositionStateIncName;
            }
            set
            {
                if (string.Equals(_compositionStateIncName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _compositionStateIncName = value;
                NotifyOfPropertyChange("CompositionStateInc");
                NotifyOfPropertyChange("CompositionStateIncName");
            }
        }

        [JsonIgnore]
        [FieldToken("Field_AsSubrecipe")]
        public BestmixFormulaCompositionState CompositionStateInc
        {
            get
            {
                // Looked up by name from CompositionStateIncName on each read, using the same
                // lookup as CompositionState.
                return BestmixFormulaCompositionState.GetByName(CompositionStateIncName);
            }
        }

        /// <summary>
        /// Virtual and nullable. Setting it notifies only itself, and it is separate from
        /// VisualInclusionRate and InclusionRateDM.
        /// </summary>
        public virtual double? InclusionRate
        {
            get
            {
                return _inclusionRate;
            }
            set
            {
                if (Equals(_inclusionRate, value))
                {
                    return;
                }

                _inclusionRate = value;
                NotifyOfPropertyChange("InclusionRate");
            }
        }

        /// <summary>
        /// Kept apart from InclusionRate. Neither setter updates or notifies the other.
        /// </summary>
        public virtual double? VisualInclusionRate
        {
            get
            {
                return _visualInclusionRate;
            }
            set
            {
                if (Equals(_visualInclusionRate, value))
                {
                    return;
                }

                _visualInclusionRate = value;
                NotifyOfPropertyChange("VisualInclusionRate");
            }
        }

        /// <summary>
        /// Held as its own nullable value. Nothing in this part derives it from InclusionRate, so
        /// callers set it separately.
        /// </summary>
        public virtual double? InclusionRateDM
        {
            get
            {
                return _inclusionRateDM;
            }
            set
            {
                if (Equals(_inclusionRateDM, value))
                {
                    return;
                }

                _inclusionRateDM = value;
                NotifyOfPropertyChange("InclusionRateDM");
            }
        }
        #endregion

    }
}
