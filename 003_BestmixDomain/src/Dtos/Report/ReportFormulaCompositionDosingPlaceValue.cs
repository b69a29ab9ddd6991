/*
 * Holds one report row for a material at one dosing place within a formula composition. Amounts,
 * prices and dry-matter figures are read from the wrapped CompositionValue and scaled by a factor:
 * PercentageFactor, BatchFactor, or OptionFactor, which picks between them by DisplayTypeName.
 * Each figure is then scaled by DosingPlaceFactor. Every settable input returns early when
 * unchanged, otherwise it raises change notifications for each derived property that reads it and
 * then for itself. CompositionValue must be set before most derived properties are read, since
 * they dereference it without a null check. IsConsolidated turns several per-material figures into
 * null.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Report
{
    public class ReportFormulaCompositionDosingPlaceValue : BlobValue, ICanHaveDosingPlace
    {
        #region Properties

        #region Domain Key
        /// <summary>
        /// The key combines DosingPlaceIngredientId (DomainKeyField 1) and MaterialTypeName
        /// (DomainKeyField 2), both read from CompositionValue, so replacing CompositionValue
        /// changes the key and that setter notifies DomainKey.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(DosingPlaceIngredientId, MaterialTypeName);
        #endregion

        #region Backing Fields

        /// <summary>
        /// Starts at 1 so multiplying by it leaves composition figures unscaled until a caller sets
        /// a factor.
        /// </summary>
        private double percentageFactor = 1;
        /// <summary>
        /// Starts at 1 for the same reason: Batch values equal the plain composition percentage
        /// times DosingPlaceFactor until a batch factor is set.
        /// </summary>
        private double batchFactor = 1;
        private string displayTypeName;
        private string reportConstraintTypeName;
        private Blobs.CompositionValue compositionValue;
        private Formulas.ProductCompositionValue productCompositionValue;
        private CompositionRemarkValue compositionRemarkValue;
        private DosingPlaceValue dosingPlaceValue;
        private MaterialConstraint materialConstraint;
        /// <summary>
        /// Nullable; a null here flows into MaterialDMValueFormatted and
        /// MaterialDMValueUnformatted.
        /// </summary>
        private double? materialDMValue;
        private NutrientDisplayFormatter referenceNutrientDisplayFormatter;
        private IMaterial material;
        private int unitSystemId;
        private int? dryMatterNutrientId;
        private bool isConsolidated;

        #endregion

        #region Property Changed Propagating

        public Formulas.ProductCompositionValue ProductCompositionValue
        {
            get => productCompositionValue;
            set
            {
                // Returning early on an equal value avoids raising notifications when nothing
                // changed.
                if (Equals(productCompositionValue, value)) return;
                productCompositionValue = value;
                // ProductPercentage multiplies this value's percentage, so bound views must
                // re-read it.
                NotifyOfPropertyChange(nameof(ProductPercentage));
                NotifyOfPropertyChange();
            }
        }

        public DosingPlaceValue DosingPlaceValue
        {
            get => dosingPlaceValue;
            set
            {
                // Same early return as the other setters; an equal dosing place raises no
                // notifications.
                if (Equals(dosingPlaceValue, value))
                    return;
                dosingPlaceValue = value;
                // Each property notified below multiplies by DosingPlaceFactor. A new property
                // that uses that factor must be added to this list, or bound views keep showing
                // the old figure.
                NotifyOfPropertyChange(nameof(DosingPlaceFactor));
                NotifyOfPropertyChange(nameof(AmountDM));
                NotifyOfPropertyChange(nameof(AmountOption));
                NotifyOfPropertyChange(nameof(AmountDMOption));
                NotifyOfPropertyChange(nameof(AmountRefOption));
                NotifyOfPropertyChange(nameof(Batch));
                NotifyOfPropertyChange(nameof(BatchDM));
                NotifyOfPropertyChange(nameof(BatchRef));
                NotifyOfPropertyChange(nameof(FeedingRate));
                NotifyOfPropertyChange(nameof(FeedingRateDM));
                NotifyOfPropertyChange(nameof(Absolute));
                NotifyOfPropertyChange(nameof(OnRef));
                NotifyOfPropertyChange(nameof(RoundedWeight));
                NotifyOfPropertyChange(nameof(VisualAmountOnType));
                NotifyOfPropertyChange(nameof(VisualOnTypeOption));
                NotifyOfPropertyChange(nameof(VisualBatchOnType));
                NotifyOfPropertyChange(nameof(ProductPercentage));
                NotifyOfPropertyChange();
            }
        }

        #endregion

        #region Calculations


        #region Calculations - Merged ListObjects

        /// <summary>
        /// Material is cast with "as", so a material without a customer, or no material at all,
        /// passes a null id to GetListObject.
        /// </summary>
        [JsonIgnore]
        public ListCustomer MaterialCustomer =>
            GetListObject<ListCustomer>((Material as IHasCustomer)?.CustomerId);
        /// <summary>
        /// Same pattern as MaterialCustomer, using the folder id when Material implements
        /// IHasFolder.
        /// </summary>
        [JsonIgnore]
        public ListFolder MaterialFolder =>
            GetListObject<ListFolder>((Material as IHasFolder)?.FolderId);
        /// <summary>
        /// Same pattern, using the site id when Material implements IHasSite.
        /// </summary>
        [JsonIgnore]
        public ListSite MaterialSite =>
            GetListObject<ListSite>((Material as IHasSite)?.SiteId);
        /// <summary>
        /// Same pattern, using the article id when Material implements IHasArticle.
        /// </summary>
        [JsonIgnore]
        public ListArticle MaterialArticle =>
            GetListObject<ListArticle>((Material as IHasArticle)?.ArticleId);

        #endregion

        #region Calculations - CompositionValue

        #region Calculations - CompositionValue - JsonIgnored

        /// <summary>
        /// Looked up from MaterialTypeName on every read; nothing is cached.
        /// </summary>
        [JsonIgnore]
        public Norrorel.Framework.NorrorelEnums.NorrorelDomainType MaterialType => Norrorel.Framework.NorrorelEnums.NorrorelDomainType.GetByName(MaterialTypeName);
        /// <summary>
        /// Example: a dry-matter percentage of 20, with PercentageFactor 1 and a dosing place
        /// Percentage of 0.5, gives 10. A null composition figure gives null through lifted
        /// arithmetic.
        /// </summary>
        [JsonIgnore]
        public double? AmountDM => CompositionValue.VisualAmountPercentageDMMain * PercentageFactor * DosingPlaceFactor;
        /// <summary>
        /// The three Option variants use OptionFactor, so they follow either the percentage or the
        /// batch scale, depending on DisplayTypeName.
        /// </summary>
        [JsonIgnore]
        public double? AmountOption => CompositionValue.VisualAmountPercentageMain * OptionFactor * DosingPlaceFactor;
        [JsonIgnore]
        public double? AmountDMOption => CompositionValue.VisualAmountPercentageDMMain * OptionFactor * DosingPlaceFactor;
        [JsonIgnore]
        public double? AmountRefOption => CompositionValue.VisualAmountPercentageRefMain * OptionFactor * DosingPlaceFactor;
        /// <summary>
        /// Example: a composition percentage of 25, with BatchFactor 40 and no dosing place (factor
        /// 1), gives 1000.
        /// </summary>
        [JsonIgnore]
        public double? Batch => CompositionValue.VisualAmountPercentageMain * BatchFactor * DosingPlaceFactor;
        [JsonIgnore]
        public double? BatchDM => CompositionValue.VisualAmountPercentageDMMain * BatchFactor * DosingPlaceFactor;
        [JsonIgnore]
        public double? BatchRef => CompositionValue.VisualAmountPercentageRefMain * BatchFactor * DosingPlaceFactor;

        /// <summary>
        /// Consolidated rows report no dry-matter figure, since the value belongs to a single
        /// material.
        /// </summary>
        [JsonIgnore]
        public double? DMMaterial => IsConsolidated 
            ? null 
            : CompositionValue.VisualDMMaterial;

        /// <summary>
        /// Feeding rates and Absolute are scaled only by the dosing place, never by the percentage
        /// or batch factors.
        /// </summary>
        [JsonIgnore]
        public double? FeedingRate => CompositionValue.VisualFeedingRate * DosingPlaceFactor;
        [JsonIgnore]
        public double? FeedingRateDM => CompositionValue.VisualFeedingRateDM * DosingPlaceFactor;
        [JsonIgnore]
        public double? Absolute => CompositionValue.VisualAmountAbsoluteMain * DosingPlaceFactor;

        /// <summary>
        /// This is the only member that tolerates a null CompositionValue. It is false when the row
        /// is consolidated, when CompositionValue is null, or when neither the analysis customer id
        /// nor the site id is set.
        /// </summary>
        [JsonIgnore]
        public bool IngredientHasSiteCustomerOverlays => !IsConsolidated
                                                         &&((CompositionValue?.IngredientAnalysisCustomerId.HasValue ?? false)
                                                         || (CompositionValue?.IngredientAnalysisSiteId.HasValue ?? false));
        /// <summary>
        /// Null for consolidated rows, like the other per-ingredient prices.
        /// </summary>
        [JsonIgnore]
        public double? IngredientPriceOnDM => IsConsolidated 
            ? null 
            : CompositionValue.VisualPriceOnDM;
        [JsonIgnore]
        public double? IngredientPriceOnPercentageDM => IsConsolidated 
            ? null 
            : CompositionValue.VisualPriceOnPercentDM;
        /// <summary>
        /// False when no MaterialConstraint is attached.
        /// </summary>
        [JsonIgnore]
        public bool Available => MaterialConstraint?.AvailableForOptimizer ?? false;
        /// <summary>
        /// EnumNameField ties this name to MaterialType. DomainKeyField(2) makes it the second part
        /// of DomainKey.
        /// </summary>
        [JsonIgnore]
        [DomainKeyField(2)]
        [EnumNameField(nameof(MaterialType))]
        public string MaterialTypeName => CompositionValue.MaterialTypeName;
        /// <summary>
        /// A hard cast: Material must be set and implement IHasCode, or reading this throws.
        /// </summary>
        [JsonIgnore]
        public string MaterialCode => ((IHasCode)Material).Code;
        /// <summary>
        /// The overlay text is used only for ingredients whose overlay description is not blank.
        /// Every other case falls back to the material's own description. That fallback is null
        /// when Material is null, and the read throws when Material does not implement
        /// IHasDescription.
        /// </summary>
        [JsonIgnore]
        public IMultiLanguageTextRead ReportMaterialDescription => MaterialTypeName != DomainTypes.BestmixDomainType.Ingredient.Name || string.IsNullOrWhiteSpace(IngredientOverlayDescription)
            ? ((IHasDescription) Material)?.Description 
            : new LanguageIndependentMultiLanguageTextRead(IngredientOverlayDescription);

        /// <summary>
        /// Unlike MaterialDMValueUnformatted, this string is not cleared for consolidated rows. The
        /// number of decimals comes from the dry-matter formatter resolved through UnitSystemId and
        /// DryMatterNutrientId.
        /// </summary>
        [JsonIgnore]
        public string MaterialDMValueFormatted =>
            MaterialDMValue.FormatWithNumberOfDecimals(DryMatterNutrientDisplayFormatter?.AbsoluteNumberOfDecimalsOnReport);

        /// <summary>
        /// Returns the raw MaterialDMValue, or null when the row is consolidated.
        /// </summary>
        [JsonIgnore]
        public double? MaterialDMValueUnformatted => IsConsolidated ? null : MaterialDMValue;

        /// <summary>
        /// A hard cast like MaterialCode, so Material must implement IHasExtendedDescription.
        /// </summary>
        [JsonIgnore]
        public IMultiLanguageTextRead ReportMaterialExtendedDescription =>
            ((IHasExtendedDescription)Material).ExtendedDescription;

        [JsonIgnore]
        public double? MaterialPrice => CompositionValue.VisualPrice;
        /// <summary>
        /// Null when Material is null or lacks IHasVersion.
        /// </summary>
        [JsonIgnore]
        public int? Version => (Material as IHasVersion)?.Version;
        [JsonIgnore]
        [DomainKeyField(1)]
        public int DosingPlaceIngredientId => CompositionValue.DosingPlaceIngredientId;
        /// <summary>
        /// The null-conditional guards the scaled product. A null absolute reference amount gives a
        /// null string instead of a formatted one. Decimals come from
        /// ReferenceNutrientDisplayFormatter.
        /// </summary>
        [JsonIgnore]
        public string OnRef => (CompositionValue.VisualAmountAbsoluteRefMain * DosingPlaceFactor)?
            .FormatWithNumberOfDecimals(ReferenceNutrientDisplayFormatter?.AbsoluteNumberOfDecimalsOnReport);
        /// <summary>
        /// Scaled only by the dosing place, like FeedingRate.
        /// </summary>
        [JsonIgnore]
        public double? RoundedWeight => CompositionValue.VisualRoundedWeight * DosingPlaceFactor;
        /// <summary>
        /// The percentage factor applies only when the report constraint type is a percent or batch
        /// constraint; other types keep the on-type amount, scaled only by the dosing place.
        /// Example: on-type 30, a percent constraint, PercentageFactor 2 and dosing Percentage 0.5
        /// give 30.
        /// </summary>
        [JsonIgnore]
        public double? VisualAmountOnType => IsConsolidated
                                             ? null
                                             : CompositionValue.VisualAmountOnType
                                               * (ReportConstraintType.IsPercentOrBatchConstraint()
                                                   ? PercentageFactor
                                                   : 1)
                                               * DosingPlaceFactor;
        /// <summary>
        /// Same rule as VisualAmountOnType, using OptionFactor, so it follows DisplayTypeName as
        /// well as ReportConstraintTypeName.
        /// </summary>
        [JsonIgnore]
        public double? VisualOnTypeOption => IsConsolidated
                                             ? null
                                             : CompositionValue.VisualAmountOnType
                                               * (ReportConstraintType.IsPercentOrBatchConstraint()
                                                   ? OptionFactor
                                                   : 1)
                                               * DosingPlaceFactor;
        /// <summary>
        /// Same rule as VisualAmountOnType, using BatchFactor for percent or batch constraints.
        /// </summary>
        [JsonIgnore]
        public double? VisualBatchOnType => IsConsolidated
                                            ? null
                                            : CompositionValue.VisualAmountOnType
                                              * (ReportConstraintType.IsPercentOrBatchConstraint()
                                                  ? BatchFactor
                                                  : 1)
                                              * DosingPlaceFactor;
        /// <summary>
        /// Null when no ProductCompositionValue is set, since the null-conditional short-circuits
        /// the multiplication.
        /// </summary>
        [JsonIgnore]
        public double? ProductPercentage => ProductCompositionValue?.VisualAmountPercentage * PercentageFactor * DosingPlaceFactor;
        /// <summary>
        /// CompositionRemarkValue must be set before this is read.
        /// </summary>
        [JsonIgnore]
        public string Remark => CompositionRemarkValue.Value;
        [JsonIgnore]
        public string IngredientOverlayDescription => CompositionValue.IngredientOverlayDescription;
        /// <summary>
        /// Looks up the unit system list object by UnitSystemId, then its formatter for
        /// DryMatterNutrientId. For that reason, setting either id notifies this property and
        /// MaterialDMValueFormatted.
        /// </summary>
        [JsonIgnore]
        public NutrientDisplayFormatter DryMatterNutrientDisplayFormatter =>
            GetListObject<ListUnitSystem>(UnitSystemId).GetFormatter(DryMatterNutrientId);
        /// <summary>
        /// Parsed from ReportConstraintTypeName on every read. It drives the factor choice in the
        /// three on-type values.
        /// </summary>
        [JsonIgnore]
        public NorrorelEnums.BestmixFormulaMaterialConstraintType ReportConstraintType => NorrorelEnums.BestmixFormulaMaterialConstraintType.GetByName(ReportConstraintTypeName);
        /// <summary>
        /// Decided from MaterialTypeName, so it changes when CompositionValue is replaced.
        /// </summary>
        [JsonIgnore]
        public bool IsIngredient => DomainTypeHelper.IsIngredient(MaterialTypeName);
        [JsonIgnore]
        public double? MaterialConsumption => CompositionValue.MaterialConsumption;

        #endregion

        #region Calculations - CompositionValue - JsonSet and JsonIgnored

        public int UnitSystemId
        {
            get => unitSystemId;
            set
            {
                // Changing the unit system changes which formatter supplies decimals, so the
                // formatted dry-matter string is notified too.
                if (unitSystemId == value) return;
                unitSystemId = value;
                NotifyOfPropertyChange(nameof(DryMatterNutrientDisplayFormatter));
                NotifyOfPropertyChange(nameof(MaterialDMValueFormatted));
                NotifyOfPropertyChange();
            }
        }

        public int? DryMatterNutrientId
        {
            get => dryMatterNutrientId;
            set
            {
                // Equals on the nullable int treats two nulls as equal, so null to null raises
                // nothing.
                if (Equals(dryMatterNutrientId, value)) return;
                dryMatterNutrientId = value;
                NotifyOfPropertyChange(nameof(DryMatterNutrientDisplayFormatter));
                NotifyOfPropertyChange(nameof(MaterialDMValueFormatted));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Besides its direct users, OptionFactor and every Option value are notified, because
        /// OptionFactor returns this factor unless the display type is OnBatchWeight.
        /// </summary>
        public double PercentageFactor
        {
            get => percentageFactor;
            set
            {
                // An exact double comparison; any different value, however small the difference,
                // raises the notifications.
                if (percentageFactor == value) return;
                percentageFactor = value;
                NotifyOfPropertyChange(nameof(AmountDM));
                NotifyOfPropertyChange(nameof(VisualAmountOnType));
                NotifyOfPropertyChange(nameof(ProductPercentage));
                NotifyOfPropertyChange(nameof(OptionFactor));
                NotifyOfPropertyChange(nameof(AmountOption));
                NotifyOfPropertyChange(nameof(AmountDMOption));
                NotifyOfPropertyChange(nameof(AmountRefOption));
                NotifyOfPropertyChange(nameof(VisualOnTypeOption));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// The Option values are notified because OptionFactor returns this factor when the display
        /// type is OnBatchWeight.
        /// </summary>
        public double BatchFactor
        {
            get => batchFactor;
            set
            {
                if (batchFactor == value) return;
                batchFactor = value;
                NotifyOfPropertyChange(nameof(Batch));
                NotifyOfPropertyChange(nameof(BatchDM));
                NotifyOfPropertyChange(nameof(BatchRef));
                NotifyOfPropertyChange(nameof(VisualBatchOnType));
                NotifyOfPropertyChange(nameof(OptionFactor));
                NotifyOfPropertyChange(nameof(AmountOption));
                NotifyOfPropertyChange(nameof(AmountDMOption));
                NotifyOfPropertyChange(nameof(AmountRefOption));
                NotifyOfPropertyChange(nameof(VisualOnTypeOption));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// The display type affects only which factor OptionFactor returns, so only OptionFactor
        /// and the values built on it are notified.
        /// </summary>
        public string DisplayTypeName
        {
            get => displayTypeName;
            set
            {
                if (string.Equals(displayTypeName, value)) return;
                displayTypeName = value;
                NotifyOfPropertyChange(nameof(OptionFactor));
                NotifyOfPropertyChange(nameof(AmountOption));
                NotifyOfPropertyChange(nameof(AmountDMOption));
                NotifyOfPropertyChange(nameof(AmountRefOption));
                NotifyOfPropertyChange(nameof(VisualOnTypeOption));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// EnumNameField links this stored name to the ReportConstraintType enum property.
        /// </summary>
        [EnumNameField("ReportConstraintType")]
        public string ReportConstraintTypeName
        {
            get => reportConstraintTypeName;
            set
            {
                // Changing the name can change whether the on-type values are scaled, so all three
                // are notified.
                if (string.Equals(reportConstraintTypeName, value)) return;
                reportConstraintTypeName = value;
                NotifyOfPropertyChange(nameof(ReportConstraintType));
                NotifyOfPropertyChange(nameof(VisualAmountOnType)); 
                NotifyOfPropertyChange(nameof(VisualOnTypeOption));
                NotifyOfPropertyChange(nameof(VisualBatchOnType));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Nearly every derived value reads CompositionValue, including DomainKey and the material
        /// type. Replacing it therefore notifies all of them.
        /// </summary>
        public CompositionValue CompositionValue
        {
            get => compositionValue;
            set
            {
                if (Equals(compositionValue, value)) return;
                compositionValue = value;
                NotifyOfPropertyChange(nameof(AmountDM));
                NotifyOfPropertyChange(nameof(AmountOption));
                NotifyOfPropertyChange(nameof(AmountDMOption));
                NotifyOfPropertyChange(nameof(AmountRefOption));
                NotifyOfPropertyChange(nameof(Batch));
                NotifyOfPropertyChange(nameof(BatchDM));
                NotifyOfPropertyChange(nameof(BatchRef));
                NotifyOfPropertyChange(nameof(DMMaterial));
                NotifyOfPropertyChange(nameof(FeedingRate));
                NotifyOfPropertyChange(nameof(FeedingRateDM));
                NotifyOfPropertyChange(nameof(Absolute));
                NotifyOfPropertyChange(nameof(IngredientHasSiteCustomerOverlays));
                NotifyOfPropertyChange(nameof(IngredientPriceOnDM));
                NotifyOfPropertyChange(nameof(IngredientPriceOnPercentageDM));
                NotifyOfPropertyChange(nameof(MaterialPrice));
                NotifyOfPropertyChange(nameof(OnRef));
                NotifyOfPropertyChange(nameof(RoundedWeight));
                NotifyOfPropertyChange(nameof(VisualAmountOnType));
                NotifyOfPropertyChange(nameof(VisualOnTypeOption));
                NotifyOfPropertyChange(nameof(VisualBatchOnType));
                NotifyOfPropertyChange(nameof(MaterialTypeName));
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(MaterialType));
                NotifyOfPropertyChange(nameof(ReportMaterialDescription));
                NotifyOfPropertyChange(nameof(IsIngredient));
                NotifyOfPropertyChange(nameof(IngredientOverlayDescription));
                NotifyOfPropertyChange(nameof(DosingPlaceIngredientId));
                NotifyOfPropertyChange(nameof(MaterialConsumption));
                NotifyOfPropertyChange();
            }
        }

        public CompositionRemarkValue CompositionRemarkValue
        {
            get => compositionRemarkValue;
            set
            {
                // Only Remark reads this value.
                if (Equals(compositionRemarkValue, value)) return;
                compositionRemarkValue = value;
                NotifyOfPropertyChange(nameof(Remark));
                NotifyOfPropertyChange();
            }
        }

        public MaterialConstraint MaterialConstraint
        {
            get => materialConstraint;
            set
            {
                // Only Available reads the constraint.
                if (Equals(materialConstraint, value))
                    return;
                materialConstraint = value;
                NotifyOfPropertyChange(nameof(Available));
                NotifyOfPropertyChange();
            }
        }

        public double? MaterialDMValue
        {
            get => materialDMValue;
            set
            {
                // Equals on the nullable double compares the values, so setting the same figure
                // again raises nothing.
                if (Equals(materialDMValue, value)) return;
                materialDMValue = value;
                NotifyOfPropertyChange(nameof(MaterialDMValueFormatted));
                NotifyOfPropertyChange(nameof(MaterialDMValueUnformatted));
                NotifyOfPropertyChange();
            }
        }

        public NutrientDisplayFormatter ReferenceNutrientDisplayFormatter
        {
            get => referenceNutrientDisplayFormatter;
            set
            {
                // Only OnRef uses this formatter, for its number of decimals.
                if (Equals(referenceNutrientDisplayFormatter, value)) return;
                referenceNutrientDisplayFormatter = value;
                NotifyOfPropertyChange(nameof(OnRef));
                NotifyOfPropertyChange();
            }
        }


        #endregion

        #region Calculations - DosingPlaceValue

        /// <summary>
        /// No dosing place gives factor 1, so the row's figures are reported unsplit. Example:
        /// Percentage 0.5 halves every figure scaled by this factor.
        /// </summary>
        [JsonIgnore]
        public double DosingPlaceFactor => DosingPlaceValue?.Percentage ?? 1;

        #endregion


        #endregion

        #region Calculations - ProductCompositionValue & Option

        /// <summary>
        /// Example: with DisplayTypeName OnBatchWeight and BatchFactor 40, it returns 40. Any other
        /// name, or a null name, returns PercentageFactor.
        /// </summary>
        [JsonIgnore]
        public double OptionFactor
            => DisplayTypeName == NorrorelEnums.BestmixCompositionDisplayType.OnBatchWeight.Name
                ? BatchFactor
                : PercentageFactor;

        #endregion

        #endregion

        #region IHasMaterial

        /// <summary>
        /// Marked JsonIgnore, so a deserialized row has no material until SetMaterial or this
        /// setter supplies one. The code, description, version and list-object lookups depend on
        /// it.
        /// </summary>
        [JsonIgnore]
        public IMaterial Material
        {
            get => material;
            set
            {
                if (Equals(material, value))
                    return;
                material = value;
                // Each property notified below reads Material, either through a cast or through an
                // id lookup.
                NotifyOfPropertyChange(nameof(MaterialCustomer));
                NotifyOfPropertyChange(nameof(MaterialFolder));
                NotifyOfPropertyChange(nameof(MaterialSite));
                NotifyOfPropertyChange(nameof(MaterialArticle));
                NotifyOfPropertyChange(nameof(MaterialCode));
                NotifyOfPropertyChange(nameof(ReportMaterialDescription));
                NotifyOfPropertyChange(nameof(ReportMaterialExtendedDescription));
                NotifyOfPropertyChange(nameof(Version));
                NotifyOfPropertyChange();
            }
        }

        #endregion

        #region Consolidation to single objects

        /// <summary>
        /// When set, the per-material figures return null. The properties notified here are exactly
        /// those that check this flag.
        /// </summary>
        public bool IsConsolidated
        {
            get => isConsolidated;
            set
            {
                if (isConsolidated == value) return;
                isConsolidated = value;
                NotifyOfPropertyChange(nameof(DMMaterial));
                NotifyOfPropertyChange(nameof(IngredientHasSiteCustomerOverlays));
                NotifyOfPropertyChange(nameof(IngredientPriceOnDM));
                NotifyOfPropertyChange(nameof(IngredientPriceOnPercentageDM));
                NotifyOfPropertyChange(nameof(MaterialDMValueUnformatted));
                NotifyOfPropertyChange(nameof(VisualAmountOnType));
                NotifyOfPropertyChange(nameof(VisualOnTypeOption));
                NotifyOfPropertyChange(nameof(VisualBatchOnType));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Delegates to the Material setter, so the same equality check and notifications apply.
        /// </summary>
        public void SetMaterial(IMaterial material)
        {
            Material = material;
        }

        #endregion

        #endregion
    }
}
