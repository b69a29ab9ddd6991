/*
 * Holds a formula's reference-nutrient choice, its display-side totals and prices, its
 * optimization status and its included sub-formulas. Most members wrap a backing field. Each
 * setter returns early when the value is unchanged, then raises change notifications for the
 * derived properties that read that field, so bound views refresh computed values such as report
 * strings and validity flags. Reference-nutrient figures are read from Analysis by
 * ReferenceNutrientId and formatted with the decimals of the formatter that the UnitSystemId unit
 * system gives for that nutrient. The lock helpers at the end walk Includes recursively to collect
 * sub-recipe ids and recipe dimensions.
 */
using Newtonsoft.Json;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Domain.DomainObjects.Formulas
{
    using Bestmix.Domain.Dtos.ExtraInformationValues;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Norrorel.Framework.Attributes;
    using Norrorel.Framework.Attributes.DomainPropertyAttributes;
    using Norrorel.Framework.Core;
    using Norrorel.Framework.DomainObjectInterfaces;
    using Norrorel.Framework.DomainObjects.Common;
    using Norrorel.Framework.DomainObjects.Domainkeys;
    using Norrorel.Framework.Extensions;
    using Norrorel.Framework.ListObjects;
    using Bestmix.Domain.NorrorelEnums;
    using Bestmix.Domain.Blobs;
    using Bestmix.Domain.DomainObjectInterfaces;
    using Bestmix.Domain.ListObjects;
    using Enums;

    public abstract partial class Formula : DomainObjectWithCodeDescFolder
        , IHasHistoricalPrice
        , IHasCustomer, IHasCustomerId
        , IHasReportCustomer
        , IHasSite, IHasSiteId
        , IHasBatchWeightOverride, IHasBatchWeightOnTop
        , IHasMaterialTypeName
        , IHasVersion
        , IHasDomainSubType
        , IHasModelAnimalGroup
        , IHasEquation
        , IHasParametersFromTemplate
        , IHasParameterValues
        , IHasParameterSelectionValuesFromTemplate
        , IOverwritable
        , IHasCustomerParameterValues
        , IHasCustomerCheck
        , IHasInputResultOnTopParameters
        , IHasAnalysis
        , IHasReferenceNutrient
        , IHasDensity
        , IHasNutrientConstraints
        , IHasSnapshot
        , IHasAddIngredientsFromProductMaster
        , IHasFormulateAsConcentrate
        , IHasReportData
        , IHasTemplate
        , IHasDefaultBatchWeight
        , ICanOptimize
        , IHasCustomerIdAndSiteId
        , IHasCosts
        , IHasPermissionVersion
        , IHasEvaporation
        , IHasInclusionRate
        , IHasFloater
        , IHasLibraryValues
        , IDeclarationMainFormula
        , IHasLiquidRecipe
    {
        /// <summary>
        /// Display-side total weight. The setter raises ReportTotalWeight before its own change, so
        /// views bound to either one refresh together.
        /// </summary>
        [FieldToken(nameof(BestmixToken.Field_TotalWeight))]
        public double? VisualTotalWeight
        {
            get
            {
                return _visualTotalWeight;
            }

            set
            {
                // Nullable.Equals treats two nulls as equal and otherwise compares the values, so
                // assigning the same value again, null included, raises no notifications. The
                // other nullable setters in this class use the same guard.
                if (Nullable.Equals(_visualTotalWeight, value))
                    return;
                _visualTotalWeight = value;
                NotifyOfPropertyChange(nameof(ReportTotalWeight));
                NotifyOfPropertyChange(nameof(VisualTotalWeight));
            }

        }

        [FieldToken(nameof(BestmixToken.Field_TotalWeightDM))]
        public double? VisualTotalWeightDM
        {
            get
            {
                return _visualTotalWeightDM;
            }

            set
            {
                if (Nullable.Equals(_visualTotalWeightDM, value))
                    return;
                _visualTotalWeightDM = value;
                NotifyOfPropertyChange(nameof(VisualTotalWeightDM));
            }

        }

        [DatabaseField]
        [FieldTokenAttribute(nameof(BestmixToken.Field_ReferenceNutrient))]
        [AlwaysAvailableField]
        public int? ReferenceNutrientId
        {
            get
            {
                return _referenceNutrientId;
            }

            set
            {
                if (Nullable.Equals(_referenceNutrientId, value))
                    return;
                // Every property raised below reads ReferenceNutrientId in its getter: the lookup,
                // the formatter, the four report strings, the validity flags and the
                // analysis-based values. A new getter that depends on the id needs its own
                // notification added here.
                _referenceNutrientId = value;
                NotifyOfPropertyChange(nameof(ReferenceNutrient));
                NotifyOfPropertyChange(nameof(ReferenceNutrientDisplayFormatter));
                NotifyOfPropertyChange(nameof(ReportReferenceNutrientValue));
                NotifyOfPropertyChange(nameof(ReportReferenceNutrientAbsoluteValue));
                NotifyOfPropertyChange(nameof(ReportReferenceNutrientOnDryMatterValue));
                NotifyOfPropertyChange(nameof(ReportReferenceNutrientOnProductValue));
                NotifyOfPropertyChange(nameof(HasInvalidReferenceNutrientAndValue));
                NotifyOfPropertyChange(nameof(HasValidReferenceNutrientAndValue));
                NotifyOfPropertyChange(nameof(ReferenceNutrientAnalysisValue));
                NotifyOfPropertyChange(nameof(HasInvalidReferenceNutrient));
                NotifyOfPropertyChange(nameof(ReferenceNutrientAbsoluteValue));
                NotifyOfPropertyChange(nameof(ReferenceNutrientOnDryMatterValue));
                NotifyOfPropertyChange(nameof(ReferenceNutrientOnVolumeValue));
                NotifyOfPropertyChange(nameof(ReferenceNutrientOnProductValue));
                NotifyOfPropertyChange(nameof(ReferenceNutrientId));
            }

        }

        [FieldTokenAttribute(nameof(BestmixToken.Field_ReferenceNutrient))]
        [JsonIgnore]
        public ListNutrient ReferenceNutrient
        {
            get
            {
                // Not stored. It is looked up from ReferenceNutrientId on every read, which is why
                // the id setter raises this property's change.
                return GetListObject<ListNutrient>(ReferenceNutrientId, true);
            }
        }

        [DatabaseField]
        [FieldTokenAttribute(nameof(BestmixToken.Field_ReferenceNutrientValue))]
        [AlwaysAvailableField]
        public double? ReferenceNutrientValue
        {
            get
            {
                return _referenceNutrientValue;
            }

            set
            {
                if (Nullable.Equals(_referenceNutrientValue, value))
                    return;
                // Only the validity flags and the analysis value depend on this persisted value.
                // The report strings read VisualReferenceNutrientValue instead, so they are not
                // raised here.
                _referenceNutrientValue = value;
                NotifyOfPropertyChange(nameof(ReferenceNutrientBase));
                NotifyOfPropertyChange(nameof(HasInvalidReferenceNutrientAndValue));
                NotifyOfPropertyChange(nameof(HasValidReferenceNutrientAndValue));
                NotifyOfPropertyChange(nameof(ReferenceNutrientAnalysisValue));
                NotifyOfPropertyChange(nameof(ReferenceNutrientValue));
            }

        }

        /// <summary>
        /// Shares its field token with ReferenceNutrientValue but is not a database field. This is
        /// the value that ReportReferenceNutrientValue formats.
        /// </summary>
        [FieldTokenAttribute(nameof(BestmixToken.Field_ReferenceNutrientValue))]
        public double? VisualReferenceNutrientValue
        {
            get
            {
                return _visualReferenceNutrientValue;
            }

            set
            {
                if (Nullable.Equals(_visualReferenceNutrientValue, value))
                    return;
                _visualReferenceNutrientValue = value;
                NotifyOfPropertyChange(nameof(ReportReferenceNutrientValue));
                NotifyOfPropertyChange(nameof(VisualReferenceNutrientValue));
            }

        }

        [JsonIgnore]
        public string ReportReferenceNutrientValue
        {
            // Null when the visual value is null. Otherwise the number of decimals comes from the
            // formatter's WeightBaseNumberOfDecimalsOnReport.
            get
            {
                // Without a unit system the value is formatted with no set number of decimals.
                return VisualReferenceNutrientValue?.FormatWithNumberOfDecimals(ReferenceNutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);
            }
        }

        public int? UnitSystemId
        {
            get
            {
                return _unitSystemId;
            }

            set
            {
                if (Nullable.Equals(_unitSystemId, value))
                    return;
                // The formatter is resolved through this unit system, and each of the four report
                // strings takes its decimals from that formatter, so all of them are raised.
                _unitSystemId = value;
                NotifyOfPropertyChange(nameof(ReferenceNutrientDisplayFormatter));
                NotifyOfPropertyChange(nameof(ReportReferenceNutrientValue));
                NotifyOfPropertyChange(nameof(ReportReferenceNutrientAbsoluteValue));
                NotifyOfPropertyChange(nameof(ReportReferenceNutrientOnDryMatterValue));
                NotifyOfPropertyChange(nameof(ReportReferenceNutrientOnProductValue));
                NotifyOfPropertyChange(nameof(UnitSystemId));
            }
        }

        [JsonIgnore]
        public NutrientDisplayFormatter ReferenceNutrientDisplayFormatter
        {
            // Null when the unit system lookup yields null. GetFormatter receives the nutrient id
            // as it stands, which may be null.
            get { return GetListObject<ListUnitSystem>(UnitSystemId)?.GetFormatter(ReferenceNutrientId); }
        }

        [JsonIgnore]
        public bool HasInvalidReferenceNutrientAndValue { get { return !ReferenceNutrientId.HasValue || !ReferenceNutrientValue.HasValue; } }
        [JsonIgnore]
        public bool HasValidReferenceNutrientAndValue { get { return !HasInvalidReferenceNutrientAndValue; } }
        /// <summary>
        /// Checks the id only. The absolute, dry-matter, volume and product values need just the
        /// id, so they can hold numbers while ReferenceNutrientValue is still null.
        /// </summary>
        [JsonIgnore]
        public bool HasInvalidReferenceNutrient { get { return !ReferenceNutrientId.HasValue; } }
        [JsonIgnore]
        public AnalysisValue ReferenceNutrientAnalysisValue
        {
            get
            {
                // This guard is what makes ReferenceNutrientId.Value safe on the next line.
                if (HasInvalidReferenceNutrientAndValue) return null;
                return Analysis.GetByNutrientId(ReferenceNutrientId.Value);
            }
        }

        [JsonIgnore]
        public double? ReferenceNutrientAbsoluteValue { get { return HasInvalidReferenceNutrient ? null : Analysis.DisplayValueAbsolute(ReferenceNutrientId.Value); } }

        [JsonIgnore]
        public string ReportReferenceNutrientAbsoluteValue
        {
            // Like ReportReferenceNutrientValue, this formats with no set number of decimals when
            // the UnitSystemId cannot be resolved.
            get { return ReferenceNutrientAbsoluteValue?.FormatWithNumberOfDecimals(ReferenceNutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport); }
        }

        /// <summary>
        /// Follows the same pattern as the absolute value, using the dry-matter basis of Analysis.
        /// </summary>
        [JsonIgnore]
        public double? ReferenceNutrientOnDryMatterValue { get { return HasInvalidReferenceNutrient ? null : Analysis.DisplayValueOnDryMatter(ReferenceNutrientId.Value); } }

        /// <summary>
        /// Volume basis. It has no report string here, so the UnitSystemId setter does not raise
        /// it, while the id setter does.
        /// </summary>
        [JsonIgnore]
        public double? ReferenceNutrientOnVolumeValue { get { return HasInvalidReferenceNutrient ? null : Analysis.DisplayValueOnVolume(ReferenceNutrientId.Value); } }

        [JsonIgnore]
        public string ReportReferenceNutrientOnDryMatterValue
        {
            get { return ReferenceNutrientOnDryMatterValue?.FormatWithNumberOfDecimals(ReferenceNutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport); }
        }

        /// <summary>
        /// Product basis. It feeds ReportReferenceNutrientOnProductValue below.
        /// </summary>
        [JsonIgnore]
        public double? ReferenceNutrientOnProductValue { get { return HasInvalidReferenceNutrient ? null : Analysis.DisplayValueOnProduct(ReferenceNutrientId.Value); } }

        [JsonIgnore]
        public string ReportReferenceNutrientOnProductValue
        {
            get { return ReferenceNutrientOnProductValue?.FormatWithNumberOfDecimals(ReferenceNutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport); }
        }

        [DatabaseField]
        [FieldTokenAttribute(nameof(BestmixToken.Field_OptimizeMinPricePerRefNutr))]
        [AlwaysAvailableField]
        public virtual bool OptimizeMinPricePerRefNutr
        {
            get
            {
                return _optimizeMinPricePerRefNutr;
            }

            set
            {
                if (_optimizeMinPricePerRefNutr == value)
                    return;
                // Raises the front-end twin as well, because that twin's getter simply returns
                // this value.
                _optimizeMinPricePerRefNutr = value;
                NotifyOfPropertyChange(nameof(OptimizeMinPricePerRefNutrFrontEnd));
                NotifyOfPropertyChange(nameof(OptimizeMinPricePerRefNutr));
            }
        }

        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_OptimizeMinPricePerRefNutr))]
        public bool OptimizeMinPricePerRefNutrFrontEnd
        {
            get { return OptimizeMinPricePerRefNutr; }
            // Unlike the persisted property, writing through here also reapplies the bold flags.
            // Setting OptimizeMinPricePerRefNutr directly leaves the on-top bold state as it was.
            set
            {
                if (OptimizeMinPricePerRefNutrFrontEnd == value)
                    return;

                OptimizeMinPricePerRefNutr = value;
                SetVisualPricesOnTopBold();
                NotifyOfPropertyChange(nameof(OptimizeMinPricePerRefNutrFrontEnd));
            }
        }

        /// <summary>
        /// When optimizing for minimum price per reference nutrient, only the
        /// per-reference-nutrient price is bold. Otherwise the total price is bold when
        /// HasAbsoluteComposition is true, and the product price is bold when IsPercentual is true.
        /// Example: flag false, absolute composition true, percentual false gives a bold total
        /// price only.
        /// </summary>
        public void SetVisualPricesOnTopBold()
        {
            VisualTotalPriceOnTop.DisplayAsBold = (!OptimizeMinPricePerRefNutr && HasAbsoluteComposition);
            VisualTotalPriceOnProductOnTop.DisplayAsBold = (!OptimizeMinPricePerRefNutr && IsPercentual);
            VisualPricePerReferenceNutrientOnTop.DisplayAsBold = (OptimizeMinPricePerRefNutr);
        }

        /// <summary>
        /// Copies SwingUseConstraints into the on-top display item once. Later changes to the
        /// source are not reflected until this is called again.
        /// </summary>
        public void SetSwingOnTop()
        {
            UseSwingConstraintsOnTop.VisualValue = SwingUseConstraints;
        }

        /// <summary>
        /// Dereferences AnimalType, so AnimalType must be set before this is called.
        /// </summary>
        public void SetAnimalTypeOnTop()
        {
            AnimalTypeOnTop.VisualValue = AnimalType.DescriptionOrNoDescription;
        }

        public bool IsOpenedAsIncludedSubFormula
        {
            get
            {
                return _isOpenedAsIncludedSubFormula;
            }

            set
            {
                if (_isOpenedAsIncludedSubFormula == value)
                    return;
                _isOpenedAsIncludedSubFormula = value;
                NotifyOfPropertyChange(nameof(IsOpenedAsIncludedSubFormula));
            }
        }

        /// <summary>
        /// Private storage for the status name, held in pde. The ordinal comparison means a change
        /// in letter case counts as a change. Both the name and the derived status are raised,
        /// because the status is looked up from the name.
        /// </summary>
        private string _optimizationStatusName
        {
            get
            {
                return pde;
            }

            set
            {
                if (String.Equals(pde, value, StringComparison.Ordinal))
                    return;
                pde = value;
                NotifyOfPropertyChange(nameof(OptimizationStatusName));
                NotifyOfPropertyChange(nameof(OptimizationStatus));
                NotifyOfPropertyChange(nameof(_optimizationStatusName));
            }
        }

        [EnumNameField(nameof(OptimizationStatus))]
        public string OptimizationStatusName
        {
            get
            {
                return _optimizationStatusName;
            }

            set
            {
                // Only this public setter updates OptimizationStatusOnTop. Writing the private
                // property directly stores the name but leaves the on-top display as it was.
                if (String.Equals(OptimizationStatusName, value, StringComparison.Ordinal))
                    return;
                _optimizationStatusName = value;
                var status = OptimizationStatus;
                OptimizationStatusOnTop.VisualValue = status?.DisplayValue;
                // The status is bold only for Suboptimal or Infeasible. A null status, which the
                // ?. above allows for, clears the on-top value and leaves it not bold.
                OptimizationStatusOnTop.DisplayAsBold = status == BestmixFormulaOptimizationStatus.Suboptimal || status == BestmixFormulaOptimizationStatus.Infeasible;
                NotifyOfPropertyChange(nameof(OptimizationStatus));
                NotifyOfPropertyChange(nameof(OptimizationStatusName));
            }
        }

        [JsonIgnore]
        public BestmixFormulaOptimizationStatus OptimizationStatus
        {
            // Not stored. It is resolved from the name by GetByName on every read.
            get { return BestmixFormulaOptimizationStatus.GetByName(OptimizationStatusName); }
            set
            {
                if (Equals(OptimizationStatus, value)) return;
                // Goes through the name setter, so setting the status also refreshes the on-top
                // display.
                OptimizationStatusName = value.Name;
                NotifyOfPropertyChange(nameof(OptimizationStatus));
            }
        }

        /// <summary>
        /// Kept separate from the current status name, and its setter never touches
        /// OptimizationStatusOnTop. Changing the current status therefore leaves the persisted one
        /// as it was.
        /// </summary>
        public string OptimizationStatusPersistedName
        {
            get
            {
                return _optimizationStatusPersistedName;
            }

            set
            {
                if (String.Equals(_optimizationStatusPersistedName, value, StringComparison.Ordinal))
                    return;
                _optimizationStatusPersistedName = value;
                NotifyOfPropertyChange(nameof(OptimizationStatusPersisted));
                NotifyOfPropertyChange(nameof(OptimizationStatusPersistedName));
            }
        }

        [JsonIgnore]
        public BestmixFormulaOptimizationStatus OptimizationStatusPersisted
        {
            get { return BestmixFormulaOptimizationStatus.GetByName(OptimizationStatusPersistedName); }
            set
            {
                if (Equals(OptimizationStatusPersisted, value)) return;
                OptimizationStatusPersistedName = value.Name;
                NotifyOfPropertyChange(nameof(OptimizationStatusPersisted));
            }
        }

        [JsonIgnore]
        public double? TotalPriceEq
        {
            // Replaces null with 0 so that consumers of the equation value get a number. For
            // example, VisualTotalPrice null gives TotalPriceEq 0. The declared type stays
            // nullable, but this getter never returns null.
            get { return VisualTotalPrice ?? 0; }
        }

        public double? VisualTotalPrice
        {
            get
            {
                return _visualTotalPrice;
            }

            set
            {
                if (Nullable.Equals(_visualTotalPrice, value))
                    return;
                _visualTotalPrice = value;
                // Raises both values derived from the total price, the equation value and the
                // report string.
                NotifyOfPropertyChange(nameof(TotalPriceEq));
                NotifyOfPropertyChange(nameof(ReportTotalPrice));
                NotifyOfPropertyChange(nameof(VisualTotalPrice));
            }

        }

        /// <summary>
        /// The basis and concentrate price figures are plain display values that raise only their
        /// own change.
        /// </summary>
        public double? VisualBasisPrice
        {
            get
            {
                return _visualBasisPrice;
            }

            set
            {
                if (Nullable.Equals(_visualBasisPrice, value))
                    return;
                _visualBasisPrice = value;
                NotifyOfPropertyChange(nameof(VisualBasisPrice));
            }

        }

        public double? VisualConcentratePrice
        {
            get
            {
                return _visualConcentratePrice;
            }

            set
            {
                if (Nullable.Equals(_visualConcentratePrice, value))
                    return;
                _visualConcentratePrice = value;
                NotifyOfPropertyChange(nameof(VisualConcentratePrice));
            }

        }

        [JsonIgnore]
        public double? VisualTotalPricePerReferenceNutrientEq
        {
            // Uses the same null-to-0 substitution as TotalPriceEq, here for the price per
            // reference nutrient.
            get { return VisualPricePerReferenceNutrient ?? 0; }
        }

        public double? VisualPricePerReferenceNutrient
        {
            get
            {
                return _visualPricePerReferenceNutrient;
            }

            set
            {
                if (Nullable.Equals(_visualPricePerReferenceNutrient, value))
                    return;
                _visualPricePerReferenceNutrient = value;
                NotifyOfPropertyChange(nameof(VisualTotalPricePerReferenceNutrientEq));
                NotifyOfPropertyChange(nameof(VisualPricePerReferenceNutrient));
            }

        }

        /// <summary>
        /// Plain display value that raises only its own change.
        /// </summary>
        public double? VisualTotalPricePerRefNutrRelativeToTotalWeight
        {
            get
            {
                return _visualTotalPricePerRefNutrRelativeToTotalWeight;
            }

            set
            {
                if (Nullable.Equals(_visualTotalPricePerRefNutrRelativeToTotalWeight, value))
                    return;
                _visualTotalPricePerRefNutrRelativeToTotalWeight = value;
                NotifyOfPropertyChange(nameof(VisualTotalPricePerRefNutrRelativeToTotalWeight));
            }

        }

        public double? VisualBasisPricePerReferenceNutrient
        {
            get
            {
                return _visualBasisPricePerReferenceNutrient;
            }

            set
            {
                if (Nullable.Equals(_visualBasisPricePerReferenceNutrient, value))
                    return;
                _visualBasisPricePerReferenceNutrient = value;
                NotifyOfPropertyChange(nameof(VisualBasisPricePerReferenceNutrient));
            }

        }

        public double? VisualConcentratePricePerReferenceNutrient
        {
            get
            {
                return _visualConcentratePricePerReferenceNutrient;
            }

            set
            {
                if (Nullable.Equals(_visualConcentratePricePerReferenceNutrient, value))
                    return;
                _visualConcentratePricePerReferenceNutrient = value;
                NotifyOfPropertyChange(nameof(VisualConcentratePricePerReferenceNutrient));
            }

        }

        [JsonIgnore]
        public double? TotalPriceOnProductEq
        {
            // Uses the same null-to-0 substitution, for the price on product.
            get { return VisualTotalPriceOnProduct ?? 0; }
        }

        public double? VisualTotalPriceOnProduct
        {
            get
            {
                return _visualTotalPriceOnProduct;
            }

            set
            {
                if (Nullable.Equals(_visualTotalPriceOnProduct, value))
                    return;
                _visualTotalPriceOnProduct = value;
                // Raises both values derived from the price on product, the equation value and the
                // per-price-weight-unit report string.
                NotifyOfPropertyChange(nameof(TotalPriceOnProductEq));
                NotifyOfPropertyChange(nameof(ReportTotalPricePerPriceWeightUnit));
                NotifyOfPropertyChange(nameof(VisualTotalPriceOnProduct));
            }

        }

        public double? VisualBasisPriceOnProduct
        {
            get
            {
                return _visualBasisPriceOnProduct;
            }

            set
            {
                if (Nullable.Equals(_visualBasisPriceOnProduct, value))
                    return;
                _visualBasisPriceOnProduct = value;
                NotifyOfPropertyChange(nameof(VisualBasisPriceOnProduct));
            }

        }

        public double? VisualConcentratePriceOnProduct
        {
            get
            {
                return _visualConcentratePriceOnProduct;
            }

            set
            {
                if (Nullable.Equals(_visualConcentratePriceOnProduct, value))
                    return;
                _visualConcentratePriceOnProduct = value;
                NotifyOfPropertyChange(nameof(VisualConcentratePriceOnProduct));
            }

        }

        [ParticipatesInHasChanges]
        public OverwritableCollection<Recipe> IncludedSubRecipes
        {
            get
            {
                return _includedSubRecipes;
            }

            set
            {
                // Notifications fire only when the collection itself is replaced. Adding items to
                // or removing items from the existing collection does not pass through this
                // setter.
                if (Equals(_includedSubRecipes, value))
                    return;
                _includedSubRecipes = value;
                NotifyOfPropertyChange(nameof(IncludedSubFormulas));
                NotifyOfPropertyChange(nameof(AnalysisBaseValue));
                NotifyOfPropertyChange(nameof(Includes));
                NotifyOfPropertyChange(nameof(IncludedSubRecipes));
            }

        }

        [ParticipatesInHasChanges]
        public OverwritableCollection<Product> IncludedSubProducts
        {
            get
            {
                return _includedSubProducts;
            }

            set
            {
                if (Equals(_includedSubProducts, value))
                    return;
                _includedSubProducts = value;
                // Products feed the same combined sequence as recipes, so the same three derived
                // members are raised.
                NotifyOfPropertyChange(nameof(IncludedSubFormulas));
                NotifyOfPropertyChange(nameof(AnalysisBaseValue));
                NotifyOfPropertyChange(nameof(Includes));
                NotifyOfPropertyChange(nameof(IncludedSubProducts));
            }

        }

        /// <summary>
        /// Recipes come first, then products. The sequence is evaluated lazily, so enumerating it
        /// later reflects the current contents of the two collections that were captured when it
        /// was read. It is null when IncludedSubRecipes is null.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<RecipeBase> IncludedSubFormulas => IncludedSubRecipes?.OfType<RecipeBase>()?.Concat(IncludedSubProducts);

        /// <summary>
        /// Exposes the same combined sequence typed as ICanOptimize.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<ICanOptimize> Includes => IncludedSubFormulas;

        /// <summary>
        /// Always null for a formula.
        /// </summary>
        [JsonIgnore]
        public Dictionary<int, double> AmountsByContractId => null;

        /// <summary>
        /// For each include, adds its own typed id and then, recursively, the ids of its own
        /// includes. Ids of zero or below are dropped, and Distinct removes a sub-recipe that is
        /// reached through two parents. Example: this formula includes B and C, and B includes C,
        /// which gives B, C, C and finally B, C. Each include is cast to Formula.
        /// </summary>
        public List<NorrorelTypedId> GetSubRecipeIdsToLock(bool includeFixed = false) => Includes
            .SelectMany(inclFormula => Enumerable.Concat<NorrorelTypedId>(new List<NorrorelTypedId> { inclFormula.GetTypedId() }, ((Formula)inclFormula).GetSubRecipeIdsToLock(includeFixed)))
            .Where(x => x.Id > 0).Distinct().ToList();

        /// <summary>
        /// Maps the collected dimensions to typed ids and removes duplicate ids.
        /// </summary>
        public List<NorrorelTypedId> GetSubRecipeDimensionIdsToLock(HashSet<NorrorelTypedId> subRecipesToSave, bool includeFixed = false) =>
            GetSubRecipeDimensionsToLock(subRecipesToSave, includeFixed).Select(x => x.GetTypedId()).Distinct().ToList();

        /// <summary>
        /// The current dimension of this formula when it is a recipe that is about to be saved; a
        /// fixed recipe only when includeFixed is set.
        /// </summary>
        public List<RecipeDimension> GetRecipeDimensionsToLock(HashSet<NorrorelTypedId> subRecipesToSave, bool includeFixed = false) =>
            this is Recipe recipe && recipe.RecipeDimension != null && subRecipesToSave.Contains(GetTypedId()) && (includeFixed || !recipe.IsFixed)
                ? new List<RecipeDimension> { recipe.RecipeDimension }
                : new List<RecipeDimension>();

        /// <summary>
        /// Collects dimensions from includes only, never from this formula itself. For each include
        /// it takes that include's own dimension and then its descendants' dimensions. Example:
        /// recipe B, in the save set and not fixed, includes product P. B contributes its dimension
        /// and P contributes none because it is not a Recipe, so the result holds only B's
        /// dimension.
        /// </summary>
        public List<RecipeDimension> GetSubRecipeDimensionsToLock(HashSet<NorrorelTypedId> subRecipesToSave, bool includeFixed = false) => Includes
            .SelectMany(inclFormula => Enumerable.Concat<RecipeDimension>(((Formula)inclFormula).GetRecipeDimensionsToLock(subRecipesToSave, includeFixed), ((Formula)inclFormula).GetSubRecipeDimensionsToLock(subRecipesToSave, includeFixed)))
            .Distinct().ToList();
    }
}
