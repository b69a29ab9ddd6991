/*
 * Exposes a formula's report values and loading-sheet settings as bindable properties. Report
 * prices and totals are read from the on-top visual values, the reference values and ReportData,
 * and most price values return null when the current permission set hides prices. Totals are
 * scaled by ReportPercentageFactor or ReportBatchFactor. Each stored setter skips unchanged
 * values, then raises change notifications for the computed properties that read it and finally
 * for itself, so bound views refresh the derived values. Loading-sheet amounts are stored as
 * fractions and shown through percent views, and batch-weight ranges have stored, visual and
 * override forms that refresh different report outputs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Norrorel.Framework;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Security;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.ExtraInformationValues;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using Bestmix.Domain.Dtos.Report;

namespace Bestmix.Domain.DomainObjects.Formulas
{
    public abstract partial class Formula : DomainObjectWithCodeDescFolder,
        ICanBeSaved,
        IHasId,
        IHasAuditFields,
        IMaterial,
        IHasMaterialTypeName,
        IHasDisplayValue,
        IHasImage,
        IHasCode,
        IHasDescription,
        IHasExtendedDescription,
        IHasHistoricalPrice,
        IHasCustomer,
        IHasCustomerId,
        IHasReportCustomer,
        IHasSite,
        IHasSiteId,
        IHasBatchWeightOverride,
        IHasBatchWeightOnTop,
        IHasBatchWeight,
        IHasVersion,
        IHasDomainSubType,
        IHasModelAnimalGroup,
        IHasEquation,
        IHasParametersFromTemplate,
        IHasDomainKey,
        IHasParameterValues,
        IHasParameterSelectionValuesFromTemplate,
        IDomainObject,
        IHasDisplayToken,
        IOverwritable,
        IHasAuditUIFields,
        INorrorelErrorInfo,
        IDataErrorInfo,
        IHasFieldErrors,
        IMapsToDomainType,
        IMetaModelObject,
        IHasSecurityKey,
        IHasCustomerParameterValues,
        IHasCustomerCheck,
        IHasInputResultOnTopParameters,
        IHasAnalysis,
        IHasReferenceNutrient,
        IHasDensity,
        IHasNutrientConstraints,
        IHasSnapshot,
        IHasTotalWeight,
        IHasAddIngredientsFromProductMaster,
        IHasFormulateAsConcentrate,
        IHasReportData,
        IHasTemplate,
        IHasDefaultBatchWeight,
        IUsesClientSideBusinessLogic,
        ICanOptimize,
        IHasCustomerIdAndSiteId,
        IHasCosts,
        IBackupable,
        IHasPermissionVersion,
        IHasEvaporation,
        IHasSiteDescription,
        IHasInclusionRate,
        IHasFloater,
        IHasLibraryValues,
        IDeclarationMainFormula,
        IDeclarationFormula,
        IHasLiquidRecipe,
        IHasVersionInformation
    {
        #region Report properties

        [JsonIgnore]
        public double? ReportTotalAmount
        {
            get
            {
                // Price gate: while ShowPrices is off, the result is null whatever values are
                // present.
                if (!PermissionSet.Current.ShowPrices) return default(double?);
                var tv = this.VisualTotalAmountOnTop;
                // The null-conditional makes the result null when there is no on-top total value.
                var nullableTotalAmount = tv?.VisualValue.ToNullableDouble();
                // Nullable multiplication keeps a null total null; otherwise the total is scaled,
                // e.g. 1000 × 0.5 = 500. The factor starts at 0, so a present total reports 0
                // until a factor is set.
                return (nullableTotalAmount * this.ReportPercentageFactor);
            }
        }

        [JsonIgnore]
        public double? ReportTotalBatch
        {
            get
            {
                if (!PermissionSet.Current.ShowPrices) return default(double?);
                var tv = this.VisualTotalAmountOnTop;
                // Reads the same on-top total as ReportTotalAmount; the two results differ only by
                // the factor applied.
                var nullableTotalBatch = tv?.VisualValue.ToNullableDouble();
                // Scaled by the batch factor, e.g. a total of 1000 with factor 2 gives 2000; a
                // null total stays null.
                return (nullableTotalBatch * this.ReportBatchFactor);
            }
        }

        // Defaults to 0.0, so scaled report totals come out as 0 rather than unscaled until a
        // factor is assigned.
        private double _reportPercentageFactor;
        public double ReportPercentageFactor
        {
            get => _reportPercentageFactor;
            set
            {
                // Exact double equality; setting the same value raises no notifications.
                if (_reportPercentageFactor == value) return;
                _reportPercentageFactor = value;
                // ReportTotalAmount and ReportReferenceVisualTotalAmount both multiply by this
                // factor, so they are refreshed before the factor itself.
                this.NotifyOfPropertyChange(() => ReportTotalAmount);
                this.NotifyOfPropertyChange(nameof(ReportReferenceVisualTotalAmount));
                this.NotifyOfPropertyChange(() => ReportPercentageFactor);
            }
        }

        // Companion factor for the batch views; it follows the same change rules as
        // ReportPercentageFactor.
        private double _reportBatchFactor;
        public double ReportBatchFactor
        {
            get => _reportBatchFactor;
            set
            {
                if (_reportBatchFactor == value) return;
                _reportBatchFactor = value;
                // Both batch-scaled views read this factor and need refreshing when it changes.
                this.NotifyOfPropertyChange(() => ReportTotalBatch);
                this.NotifyOfPropertyChange(nameof(ReportReferenceVisualTotalBatch));
                this.NotifyOfPropertyChange(() => ReportBatchFactor);
            }
        }

        [JsonIgnore]
        public double? ReportReferenceVisualTotalAmount
        {
            get
            {
                if (!PermissionSet.Current.ShowPrices) return default(double?);
                // ReferenceValuesOnTop is dereferenced without a null check, so it must be set
                // before this is read. A null reference total gives a null result.
                var nullableTotalAmountOnProduct = ReferenceValuesOnTop.ReferenceVisualTotalAmount;
                return nullableTotalAmountOnProduct * ReportPercentageFactor;
            }
        }

        [JsonIgnore]
        public double? ReportReferenceVisualTotalBatch
        {
            get
            {
                if (!PermissionSet.Current.ShowPrices) return default(double?);
                // Uses the same reference total amount as the percentage view, so the two
                // reference totals differ only by factor.
                var nullableTotalAmountOnProduct = ReferenceValuesOnTop.ReferenceVisualTotalAmount;
                return nullableTotalAmountOnProduct * ReportBatchFactor;
            }
        }

        // The 'as double?' cast yields null when VisualValue is null or holds a boxed type other
        // than double, such as an int.
        [JsonIgnore]
        public double? ReportPricePerReferenceNutrient => PermissionSet.Current.ShowPrices ? (VisualPricePerReferenceNutrientOnTop.VisualValue as double?) : default(double?);

        // Same pattern as the per-nutrient price above, applied to the total price per reference
        // nutrient.
        [JsonIgnore]
        public double? ReportTotalPricePerReferenceNutrient => PermissionSet.Current.ShowPrices ? (VisualTotalPricePerReferenceNutrientOnTop.VisualValue as double?) : default(double?);

        // Not price-gated, because it reports the reference basis weight rather than a price.
        [JsonIgnore]
        public double? ReportReferenceVisualTotalWeight => ReferenceValuesOnTop.ReferenceVisualBasisWeight;
        
        [JsonIgnore]
        public double? ReportReferenceVisualTotalPrice
        {
            get
            {
                if (!PermissionSet.Current.ShowPrices) return default(double?);
                // Returned unscaled; neither report factor applies to the reference total price.
                return ReferencePricesOnTop.ReferenceVisualTotalPrice;
            }
        }

        [JsonIgnore]
        public double? ReportReferenceVisualTotalPricePerReferenceNutrient
        {
            get
            {
                // Only the getter is gated. A value set while prices are hidden is still stored
                // and appears once ShowPrices is on.
                if (!PermissionSet.Current.ShowPrices) return default(double?);
                return _reportReferenceVisualTotalPricePerReferenceNutrient;
            }
            set
            {
                // Nullable comparison: null equals null, so assigning null twice raises only one
                // notification.
                if (_reportReferenceVisualTotalPricePerReferenceNutrient == value) return;
                _reportReferenceVisualTotalPricePerReferenceNutrient = value;
                this.NotifyOfPropertyChange(() => ReportReferenceVisualTotalPricePerReferenceNutrient);
            }
        }

        [JsonIgnore]
        public int? ReportSequence => SequenceOverride ?? Sequence;

        // Same value as ReportSequence; SequenceOverride notifies both so that bindings to either
        // refresh.
        [JsonIgnore]
        public int? ReportSequenceValue => ReportSequence;

        [JsonIgnore]
        [ReportDataSourceCategory("Analysis")]
        public ReportFormulaMaterialAnalysis ReportMaterialAnalysis => ReportData.ReportMaterialAnalysis;

        // A per-report sequence override that leaves Sequence itself unchanged.
        private int? _sequenceOverride;
        public int? SequenceOverride
        {
            get => _sequenceOverride;
            set
            {
                // Unchanged values are skipped; otherwise both sequence views are notified before
                // the override itself.
                if (_sequenceOverride == value) return;
                _sequenceOverride = value;
                this.NotifyOfPropertyChange(() => ReportSequence);
                this.NotifyOfPropertyChange(() => ReportSequenceValue);
                this.NotifyOfPropertyChange(() => SequenceOverride);
            }
        }

        private string _reportAnalysisBaseDisplayValue;
        [ReportDataSourceCategory("Analysis")]
        public string ReportAnalysisBaseDisplayValue
        {
            get => _reportAnalysisBaseDisplayValue;
            set
            {
                // Ordinal comparison, so a change in letter case counts as a change and raises a
                // notification.
                if (string.Equals(_reportAnalysisBaseDisplayValue, value, StringComparison.Ordinal)) return;
                _reportAnalysisBaseDisplayValue = value;
                this.NotifyOfPropertyChange(() => ReportAnalysisBaseDisplayValue);
            }
        }


        [JsonIgnore]
        public int? ReportIngredientPricelistId =>
            !ReportData.HasPricelistAssigned ? IngredientPricelistId : ReportData.Pricelist1Id;

        // The second and third pricelist ids have no fallback; they come only from ReportData.
        [JsonIgnore]
        public int? ReportIngredientPricelist2Id => ReportData.Pricelist2Id;


        [JsonIgnore]
        public int? ReportIngredientPricelist3Id => ReportData.Pricelist3Id;


        // Resolves the list object for the chosen first pricelist id, so it follows the same
        // fallback rule as ReportIngredientPricelistId.
        [JsonIgnore]
        public ListIngredientPricelist ReportIngredientPricelist => base.GetListObject<ListIngredientPricelist>(ReportIngredientPricelistId, true);

        // Resolved from ReportData's second pricelist id only.
        [JsonIgnore]
        public ListIngredientPricelist ReportIngredientPricelist2 => base.GetListObject<ListIngredientPricelist>(ReportIngredientPricelist2Id, true);

        // Resolved from ReportData's third pricelist id only.
        [JsonIgnore]
        public ListIngredientPricelist ReportIngredientPricelist3 => base.GetListObject<ListIngredientPricelist>(ReportIngredientPricelist3Id, true);

        [JsonIgnore]
        public double? ReportTotalPrice
        {
            get
            {
                if (!PermissionSet.Current.ShowPrices) return default(double?);
                // Mirrors the pricelist fallback: the formula's VisualTotalPrice when no pricelist
                // is assigned, else ReportData's TotalPrice1. This keeps the price in step with
                // ReportIngredientPricelist.
                return !ReportData.HasPricelistAssigned ? this.VisualTotalPrice : ReportData.TotalPrice1;
            }
        }

        [JsonIgnore]
        public double? ReportTotalPrice2
        {
            get
            {
                if (!PermissionSet.Current.ShowPrices) return default(double?);
                // Second-pricelist total taken straight from ReportData, with no fallback.
                return ReportData.TotalPrice2;
            }
        }

        [JsonIgnore]
        public double? ReportTotalPrice3
        {
            get
            {
                if (!PermissionSet.Current.ShowPrices) return default(double?);
                // Third-pricelist total, taken straight from ReportData like the second.
                return ReportData.TotalPrice3;
            }
        }

        [JsonIgnore]
        public double? ReportTotalPricePerPriceWeightUnit
        {
            get
            {
                if (!PermissionSet.Current.ShowPrices) return default(double?);
                // Per price-weight-unit variant of the same fallback: VisualTotalPriceOnProduct
                // without an assigned pricelist, else TotalPriceOnProduct1.
                return !ReportData.HasPricelistAssigned ? this.VisualTotalPriceOnProduct : ReportData.TotalPriceOnProduct1;
            }
        }

        [JsonIgnore]
        public double? ReportTotalPricePerPriceWeightUnit2
        {
            get
            {
                if (!PermissionSet.Current.ShowPrices) return default(double?);
                // Second-pricelist per-unit price, taken straight from ReportData.
                return ReportData.TotalPriceOnProduct2;
            }
        }

        [JsonIgnore]
        public double? ReportTotalPricePerPriceWeightUnit3
        {
            get
            {
                if (!PermissionSet.Current.ShowPrices) return default(double?);
                // Third-pricelist per-unit price, taken straight from ReportData.
                return ReportData.TotalPriceOnProduct3;
            }
        }
        
        #endregion

        #region Loadingsheet

        // Stores the composition choice by name; LoadingSheetCompositionBy resolves it to an
        // object on each read.
        private string _loadingSheetCompositionByName;
        public virtual string LoadingSheetCompositionByName
        {
            get => _loadingSheetCompositionByName;
            set
            {
                // Default string equality (ordinal), so null to null is no change.
                if (string.Equals(_loadingSheetCompositionByName, value)) return;
                _loadingSheetCompositionByName = value;
                // The report from/till/step values and their visual and report forms are refreshed
                // together with both composition views, because they all depend on the chosen
                // composition. The name itself is notified last.
                this.NotifyOfPropertyChange(() => OverrideLoadingSheetCompositionByName);
                this.NotifyOfPropertyChange(() => LoadingSheetReportFrom);
                this.NotifyOfPropertyChange(() => LoadingSheetReportTill);
                this.NotifyOfPropertyChange(() => LoadingSheetReportStep);
                this.NotifyOfPropertyChange(() => VisualLoadingSheetReportFrom);
                this.NotifyOfPropertyChange(() => VisualLoadingSheetReportTill);
                this.NotifyOfPropertyChange(() => VisualLoadingSheetReportStep);
                this.NotifyOfPropertyChange(() => LoadingSheetCompositionBy);
                this.NotifyOfPropertyChange(() => ReportLoadingSheetCompositionBy);
                this.NotifyOfPropertyChange(() => ReportLoadingSheetFrom);
                this.NotifyOfPropertyChange(() => ReportLoadingSheetTill);
                this.NotifyOfPropertyChange(() => ReportLoadingSheetStep);
                this.NotifyOfPropertyChange(() => LoadingSheetCompositionByName);
            }
        }

        [JsonIgnore]
        [ReportDataSourceCategory("LoadingSheet")]
        public string ReportLoadingSheetCompositionBy => LoadingSheetCompositionBy?.TranslateToken.TokenTranslatedValue;

        [JsonIgnore]
        [FieldToken("Field_LoadingSheetCompositionBy")]
        public BestmixLoadingSheetCompositionBy LoadingSheetCompositionBy => BestmixLoadingSheetCompositionBy.GetByName(this.LoadingSheetCompositionByName);

        // Stored as a fraction; VisualLoadingSheetAmountFed presents it as a percentage.
        private double? _loadingSheetAmountFed;
        public virtual double? LoadingSheetAmountFed
        {
            get => _loadingSheetAmountFed;
            set
            {
                if (_loadingSheetAmountFed == value) return;
                // The percent view is notified along with the stored value, since it is computed
                // from this field.
                _loadingSheetAmountFed = value;
                this.NotifyOfPropertyChange(() => VisualLoadingSheetAmountFed);
                this.NotifyOfPropertyChange(() => LoadingSheetAmountFed);
            }
        }

        [JsonIgnore]
        [ReportDataSourceCategory("LoadingSheet")]
        public double? VisualLoadingSheetAmountFed
        {
            // Fraction to percent, e.g. 0.85 → 85; null stays null.
            get => LoadingSheetAmountFed * 100;
            set
            {
                // Compared against the current percent view, so setting the same percentage is a
                // no-op.
                if (VisualLoadingSheetAmountFed == value) return;
                // Percent to fraction, e.g. 85 → 0.85. Clearing the field (null) resets the stored
                // fraction to 1, i.e. 100 % fed, not to null.
                LoadingSheetAmountFed = value != null
                            ? value / 100 : 1;
                this.NotifyOfPropertyChange(() => VisualLoadingSheetAmountFed);
            }
        }

        // Stored as a fraction; VisualLoadingSheetRefusal presents it as a percentage.
        private double? _loadingSheetRefusal;
        public virtual double? LoadingSheetRefusal
        {
            get => _loadingSheetRefusal;
            set
            {
                if (_loadingSheetRefusal == value) return;
                _loadingSheetRefusal = value;
                this.NotifyOfPropertyChange(() => VisualLoadingSheetRefusal);
                this.NotifyOfPropertyChange(() => LoadingSheetRefusal);
            }
        }

        [JsonIgnore]
        [ReportDataSourceCategory("LoadingSheet")]
        public double? VisualLoadingSheetRefusal
        {
            // Fraction to percent, e.g. 0.05 → 5; null stays null.
            get => LoadingSheetRefusal * 100;
            set
            {
                if (VisualLoadingSheetRefusal == value) return;
                // Percent to fraction, e.g. 5 → 0.05. Clearing the field resets refusal to 0.0,
                // i.e. no refusal, not null.
                LoadingSheetRefusal = value != null
                            ? value / 100 : 0.0;
                this.NotifyOfPropertyChange(() => VisualLoadingSheetRefusal);
            }
        }

        private int? _loadingSheetNumberOfAnimals;
        public virtual int? LoadingSheetNumberOfAnimals
        {
            get => _loadingSheetNumberOfAnimals;
            set
            {
                // Only the count itself is notified; no report range reads it.
                if (_loadingSheetNumberOfAnimals == value) return;
                _loadingSheetNumberOfAnimals = value;
                this.NotifyOfPropertyChange(() => LoadingSheetNumberOfAnimals);
            }
        }

        private int? _loadingSheetNumberOfAnimalsFrom;
        public virtual int? LoadingSheetNumberOfAnimalsFrom
        {
            get => _loadingSheetNumberOfAnimalsFrom;
            set
            {
                // The animal-count start feeds the report "from" value in its stored, visual and
                // report forms, so all three are refreshed.
                if (_loadingSheetNumberOfAnimalsFrom == value) return;
                _loadingSheetNumberOfAnimalsFrom = value;
                this.NotifyOfPropertyChange(() => LoadingSheetReportFrom);
                this.NotifyOfPropertyChange(() => VisualLoadingSheetReportFrom);
                this.NotifyOfPropertyChange(() => ReportLoadingSheetFrom);
                this.NotifyOfPropertyChange(() => LoadingSheetNumberOfAnimalsFrom);
            }
        }

        private int? _loadingSheetNumberOfAnimalsTill;
        public virtual int? LoadingSheetNumberOfAnimalsTill
        {
            get => _loadingSheetNumberOfAnimalsTill;
            set
            {
                // Same pattern for the range end: the three "till" views are refreshed.
                if (_loadingSheetNumberOfAnimalsTill == value) return;
                _loadingSheetNumberOfAnimalsTill = value;
                this.NotifyOfPropertyChange(() => LoadingSheetReportTill);
                this.NotifyOfPropertyChange(() => VisualLoadingSheetReportTill);
                this.NotifyOfPropertyChange(() => ReportLoadingSheetTill);
                this.NotifyOfPropertyChange(() => LoadingSheetNumberOfAnimalsTill);
            }
        }

        private int? _loadingSheetNumberOfAnimalsStep;
        public virtual int? LoadingSheetNumberOfAnimalsStep
        {
            get => _loadingSheetNumberOfAnimalsStep;
            set
            {
                // Same pattern for the step: the three "step" views are refreshed.
                if (_loadingSheetNumberOfAnimalsStep == value) return;
                _loadingSheetNumberOfAnimalsStep = value;
                this.NotifyOfPropertyChange(() => LoadingSheetReportStep);
                this.NotifyOfPropertyChange(() => VisualLoadingSheetReportStep);
                this.NotifyOfPropertyChange(() => ReportLoadingSheetStep);
                this.NotifyOfPropertyChange(() => LoadingSheetNumberOfAnimalsStep);
            }
        }

        // Independent of VisualLoadingSheetBatchWeight; setting one neither changes nor notifies
        // the other.
        private double? _loadingSheetBatchWeight;
        public virtual double? LoadingSheetBatchWeight
        {
            get => _loadingSheetBatchWeight;
            set
            {
                if (_loadingSheetBatchWeight == value) return;
                _loadingSheetBatchWeight = value;
                this.NotifyOfPropertyChange(() => LoadingSheetBatchWeight);
            }
        }

        // Its own stored value, not derived from LoadingSheetBatchWeight, so callers must keep the
        // two in step themselves.
        private double? _visualLoadingSheetBatchWeight;
        [ReportDataSourceCategory("LoadingSheet")]
        public virtual double? VisualLoadingSheetBatchWeight
        {
            get => _visualLoadingSheetBatchWeight;
            set
            {
                if (_visualLoadingSheetBatchWeight == value) return;
                _visualLoadingSheetBatchWeight = value;
                this.NotifyOfPropertyChange(() => VisualLoadingSheetBatchWeight);
            }
        }

        // The stored batch-weight start refreshes only LoadingSheetReportFrom. The visual and
        // report "from" forms are refreshed by VisualLoadingSheetBatchWeightFrom instead.
        private double? _loadingSheetBatchWeightFrom;
        public virtual double? LoadingSheetBatchWeightFrom
        {
            get => _loadingSheetBatchWeightFrom;
            set
            {
                if (_loadingSheetBatchWeightFrom == value) return;
                _loadingSheetBatchWeightFrom = value;
                this.NotifyOfPropertyChange(() => LoadingSheetReportFrom);
                this.NotifyOfPropertyChange(() => LoadingSheetBatchWeightFrom);
            }
        }

        private double? _visualLoadingSheetBatchWeightFrom;
        public double? VisualLoadingSheetBatchWeightFrom
        {
            get => _visualLoadingSheetBatchWeightFrom;
            set
            {
                // The visual start refreshes the visual and report "from" values, not
                // LoadingSheetReportFrom.
                if (_visualLoadingSheetBatchWeightFrom == value) return;
                _visualLoadingSheetBatchWeightFrom = value;
                this.NotifyOfPropertyChange(() => VisualLoadingSheetReportFrom);
                this.NotifyOfPropertyChange(() => ReportLoadingSheetFrom);
                this.NotifyOfPropertyChange(() => VisualLoadingSheetBatchWeightFrom);
            }
        }

        // Setting either override end refreshes all three LoadingSheetReport values and
        // OverrideLoadingSheetCompositionByName, since any override can change the whole range.
        private double? _overrideLoadingSheetBatchWeightFrom;
        public double? OverrideLoadingSheetBatchWeightFrom
        {
            get => _overrideLoadingSheetBatchWeightFrom;
            set
            {
                if (_overrideLoadingSheetBatchWeightFrom == value) return;
                _overrideLoadingSheetBatchWeightFrom = value;
                this.NotifyOfPropertyChange(() => OverrideLoadingSheetCompositionByName);
                this.NotifyOfPropertyChange(() => LoadingSheetReportFrom);
                this.NotifyOfPropertyChange(() => LoadingSheetReportTill);
                this.NotifyOfPropertyChange(() => LoadingSheetReportStep);
                this.NotifyOfPropertyChange(() => OverrideLoadingSheetBatchWeightFrom);
            }
        }

        // The stored range end refreshes only LoadingSheetReportTill.
        private double? _loadingSheetBatchWeightTill;
        public virtual double? LoadingSheetBatchWeightTill
        {
            get => _loadingSheetBatchWeightTill;
            set
            {
                if (_loadingSheetBatchWeightTill == value) return;
                _loadingSheetBatchWeightTill = value;
                this.NotifyOfPropertyChange(() => LoadingSheetReportTill);
                this.NotifyOfPropertyChange(() => LoadingSheetBatchWeightTill);
            }
        }

        private double? _visualLoadingSheetBatchWeightTill;
        public double? VisualLoadingSheetBatchWeightTill
        {
            get => _visualLoadingSheetBatchWeightTill;
            set
            {
                // The visual range end refreshes the visual and report "till" values.
                if (_visualLoadingSheetBatchWeightTill == value) return;
                _visualLoadingSheetBatchWeightTill = value;
                this.NotifyOfPropertyChange(() => VisualLoadingSheetReportTill);
                this.NotifyOfPropertyChange(() => ReportLoadingSheetTill);
                this.NotifyOfPropertyChange(() => VisualLoadingSheetBatchWeightTill);
            }
        }

        private double? _overrideLoadingSheetBatchWeightTill;
        public double? OverrideLoadingSheetBatchWeightTill
        {
            get => _overrideLoadingSheetBatchWeightTill;
            set
            {
                // Same refresh set as the start override, so the from/till/step outputs update
                // together whichever end changes.
                if (_overrideLoadingSheetBatchWeightTill == value) return;
                _overrideLoadingSheetBatchWeightTill = value;
                this.NotifyOfPropertyChange(() => OverrideLoadingSheetCompositionByName);
                this.NotifyOfPropertyChange(() => LoadingSheetReportFrom);
                this.NotifyOfPropertyChange(() => LoadingSheetReportTill);
                this.NotifyOfPropertyChange(() => LoadingSheetReportStep);
                this.NotifyOfPropertyChange(() => OverrideLoadingSheetBatchWeightTill);
            }
        }

        private double? _loadingSheetBatchWeightStep;
        public virtual double? LoadingSheetBatchWeightStep
        {
            get => _loadingSheetBatchWeightStep;
            set
            {
                // The stored step refreshes only LoadingSheetReportStep.
                if (_loadingSheetBatchWeightStep == value) return;
                _loadingSheetBatchWeightStep = value;
                this.NotifyOfPropertyChange(() => LoadingSheetReportStep);
                this.NotifyOfPropertyChange(() => LoadingSheetBatchWeightStep);
            }
        }

        private double? _visualLoadingSheetBatchWeightStep;
        public double? VisualLoadingSheetBatchWeightStep
        {
            get => _visualLoadingSheetBatchWeightStep;
            set
            {
                // The visual step refreshes the visual and report "step" values.
                if (_visualLoadingSheetBatchWeightStep == value) return;
                _visualLoadingSheetBatchWeightStep = value;
                this.NotifyOfPropertyChange(() => VisualLoadingSheetReportStep);
                this.NotifyOfPropertyChange(() => ReportLoadingSheetStep);
                this.NotifyOfPropertyChange(() => VisualLoadingSheetBatchWeightStep);
            }
        }
        #endregion Loadingsheet

        #region Report part 2

        [JsonIgnore]
        [ReportDataSourceCategory("SubFormulas")]
        public List<ReportSubFormula> ReportSubFormulas => ReportData.ReportSubFormulas;

        #endregion Report part 2
    }
}
