/*
 * Holds a formula's summary figures (prices, reference-nutrient amounts, batch weight, density,
 * volume, inclusion rates, evaporation, costs, status and forecast), its model animal group, its
 * links to four equations and a few calculation flags, all as change-notifying properties. Every
 * setter here works the same way: it compares the new value with the backing field, returns early
 * when they are equal, and otherwise stores the value and raises NotifyOfPropertyChange. Some
 * setters also announce other members whose values come from the stored one. ModelAnimalGroup,
 * ReportModelAnimalGroup, the four equation objects and RecalculateTotalTo100Percent store nothing
 * of their own and are recomputed on every read.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.ExtraInformationValues;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Linq;
using ModelAnimalGroup = Bestmix.Domain.NorrorelEnums.BestmixModelAnimalGroup;

namespace Bestmix.Domain.DomainObjects.Formulas
{
    /// <summary>
    ///     Superclass with shared properties and methods for Formula classes
    /// </summary>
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
        #region Extra information

        #region ExtraInformationValues

        /// <summary>
        ///     Price of the volume of the formula's reference nutrient.
        /// </summary>
        public ExtraInformationTypedValue VisualBasisPricePerReferenceNutrientOnTop
        {
            get => _visualBasisPricePerReferenceNutrientOnTop;
            set
            {
                // Static object.Equals returns true when both sides are null and otherwise calls
                // the value's own Equals. Assigning the same instance, or an equal one if
                // ExtraInformationTypedValue overrides Equals, therefore raises no event. Without
                // this guard every repeated assignment would fire a change notification and
                // re-trigger bindings.
                if (Equals(_visualBasisPricePerReferenceNutrientOnTop, value)) return;

                // The field is written before the notification, so handlers that read the property
                // inside NotifyOfPropertyChange already see the new value.
                _visualBasisPricePerReferenceNutrientOnTop = value;
                // nameof ties the announced name to the property, so renaming the property cannot
                // leave listeners waiting on an outdated string.
                NotifyOfPropertyChange(nameof(VisualBasisPricePerReferenceNutrientOnTop));
            }
        }

        /// <summary>
        ///     Price of the volume of the concentrate's reference nutrient.
        /// </summary>
        public ExtraInformationTypedValue VisualConcentratePricePerReferenceNutrientOnTop
        {
            get => _visualConcentratePricePerReferenceNutrientOnTop;
            set
            {
                // Null is accepted and compares equal to a null field. Clearing an already-cleared
                // value therefore raises nothing, while clearing a set value raises exactly one
                // notification.
                if (Equals(_visualConcentratePricePerReferenceNutrientOnTop, value)) return;

                _visualConcentratePricePerReferenceNutrientOnTop = value;
                // Only this property's own name is announced. Members that combine this price with
                // others are not told to refresh from here.
                NotifyOfPropertyChange(nameof(VisualConcentratePricePerReferenceNutrientOnTop));
            }
        }

        /// <summary>
        ///     Total price of all ingredients.
        /// </summary>
        public ExtraInformationTypedValue VisualTotalPriceOnProductOnTop
        {
            get => _visualTotalPriceOnProductOnTop;
            set
            {
                // The total price is stored exactly as the caller assigns it. This getter does not
                // sum the ingredients, so the value stays unchanged until something assigns a new
                // one.
                if (Equals(_visualTotalPriceOnProductOnTop, value)) return;

                _visualTotalPriceOnProductOnTop = value;
                NotifyOfPropertyChange(nameof(VisualTotalPriceOnProductOnTop));
            }
        }

        /// <summary>
        ///     Total price of all ingredients excluding ingredients where exclude price from total is checked.
        /// </summary>
        public ExtraInformationTypedValue VisualProductPriceOnTop
        {
            get => _visualProductPriceOnTop;
            set
            {
                // This value is kept apart from VisualTotalPriceOnProductOnTop, and neither setter
                // announces the other. Bindings on one are not refreshed when only the other is
                // assigned.
                if (Equals(_visualProductPriceOnTop, value)) return;

                _visualProductPriceOnTop = value;
                NotifyOfPropertyChange(nameof(VisualProductPriceOnTop));
            }
        }

        /// <summary>
        ///     Total price of ingredients tagged as concentrate excluding ingredients where exclude price from total is checked
        /// </summary>
        public ExtraInformationTypedValue VisualConcentrateProductPriceOnTop
        {
            get => _visualConcentrateProductPriceOnTop;
            set
            {
                // Like the product price above, this concentrate share only announces itself.
                // Assigning it leaves VisualProductPriceOnTop and the concentrate
                // per-reference-nutrient price untouched.
                if (Equals(_visualConcentrateProductPriceOnTop, value)) return;

                _visualConcentrateProductPriceOnTop = value;
                NotifyOfPropertyChange(nameof(VisualConcentrateProductPriceOnTop));
            }
        }

        /// <summary>
        ///     Total price of all the mineral blocks in this formula.
        /// </summary>
        public ExtraInformationTypedValue VisualMBPriceOnTop
        {
            get => _visualMBPriceOnTop;
            set
            {
                // The mineral-block total goes through the same null-tolerant equality guard as
                // the other typed values.
                if (Equals(_visualMBPriceOnTop, value)) return;

                _visualMBPriceOnTop = value;
                NotifyOfPropertyChange(nameof(VisualMBPriceOnTop));
            }
        }

        /// <summary>
        ///     Total price of the overlays of ingredients in this formula
        /// </summary>
        public ExtraInformationTypedValue VisualOverlayPriceOnTop
        {
            get => _visualOverlayPriceOnTop;
            set
            {
                // The overlay total is stored as given. Nothing here checks that it is part of, or
                // fits within, the total price.
                if (Equals(_visualOverlayPriceOnTop, value)) return;

                _visualOverlayPriceOnTop = value;
                NotifyOfPropertyChange(nameof(VisualOverlayPriceOnTop));
            }
        }

        /// <summary>
        ///     Price of the volume of non-constrained ingredients.
        /// </summary>
        public ExtraInformationTypedValue VisualBasisPriceOnProductOnTop
        {
            get => _visualBasisPriceOnProductOnTop;
            set
            {
                // The basis price on product and the concentrate price on product below have
                // separate backing fields. Nothing here keeps them adding up to any total.
                if (Equals(_visualBasisPriceOnProductOnTop, value)) return;

                _visualBasisPriceOnProductOnTop = value;
                NotifyOfPropertyChange(nameof(VisualBasisPriceOnProductOnTop));
            }
        }

        /// <summary>
        ///     Price of the volume of constrained ingredients.
        /// </summary>
        public ExtraInformationTypedValue VisualConcentratePriceOnProductOnTop
        {
            get => _visualConcentratePriceOnProductOnTop;
            set
            {
                // The equality guard keeps an unchanged concentrate price from notifying.
                // Assigning a new instance that is not equal to the old one still notifies, even
                // when it represents the same figure.
                if (Equals(_visualConcentratePriceOnProductOnTop, value)) return;

                _visualConcentratePriceOnProductOnTop = value;
                NotifyOfPropertyChange(nameof(VisualConcentratePriceOnProductOnTop));
            }
        }

        /// <summary>
        ///     The total evaporation of concentrate.
        /// </summary>
        public ExtraInformationTypedValue VisualConcentrateEvaporationOnTop
        {
            get => _visualConcentrateEvaporationOnTop;
            set
            {
                // Concentrate evaporation is independent of VisualEvaporationOnTop. Changing one
                // does not announce the other.
                if (Equals(_visualConcentrateEvaporationOnTop, value)) return;

                _visualConcentrateEvaporationOnTop = value;
                NotifyOfPropertyChange(nameof(VisualConcentrateEvaporationOnTop));
            }
        }

        /// <summary>
        ///     Only used after optimizing to display whether an optimization complies to its evaluation equation given boundaries.
        /// </summary>
        public ExtraInformationTypedValue OptimizationStatusOnTop
        {
            get => _optimizationStatusOnTop;
            set
            {
                // The status is only stored and announced here. The compliance check against the
                // evaluation equation is not made by this property.
                if (Equals(_optimizationStatusOnTop, value)) return;

                _optimizationStatusOnTop = value;
                NotifyOfPropertyChange(nameof(OptimizationStatusOnTop));
            }
        }

        /// <summary>
        ///     Reference nutrient of the formula.
        /// </summary>
        [JsonIgnore]
        public ExtraInformationTypedValue ReferenceNutrientOnTop
        {
            // JsonIgnore makes Json.NET skip this value when serializing, so after deserialization
            // it keeps its field default until it is assigned again.
            get => _referenceNutrientOnTop;
            set
            {
                if (Equals(_referenceNutrientOnTop, value)) return;

                _referenceNutrientOnTop = value;
                NotifyOfPropertyChange(nameof(ReferenceNutrientOnTop));
            }
        }

        /// <summary>
        ///     Reference nutrient amount in formula.
        /// </summary>
        [JsonIgnore]
        public ExtraInformationTypedValue ReferenceNutrientAbsoluteOnTop
        {
            // This absolute amount is the first of four reference-nutrient amounts that Json.NET
            // skips. Each has its own field, and none of their setters announces the others.
            get => _referenceNutrientAbsoluteOnTop;
            set
            {
                if (Equals(_referenceNutrientAbsoluteOnTop, value)) return;

                _referenceNutrientAbsoluteOnTop = value;
                NotifyOfPropertyChange(nameof(ReferenceNutrientAbsoluteOnTop));
            }
        }

        /// <summary>
        ///     Reference nutrient amount in product.
        /// </summary>
        [JsonIgnore]
        public ExtraInformationTypedValue ReferenceNutrientOnProductOnTop
        {
            // The product-based amount is not recomputed from ReferenceNutrientAbsoluteOnTop. Both
            // must be assigned for both to change.
            get => _referenceNutrientOnProductOnTop;
            set
            {
                if (Equals(_referenceNutrientOnProductOnTop, value)) return;

                _referenceNutrientOnProductOnTop = value;
                NotifyOfPropertyChange(nameof(ReferenceNutrientOnProductOnTop));
            }
        }

        /// <summary>
        ///     Reference nutrient amount in dry matter.
        /// </summary>
        [JsonIgnore]
        public ExtraInformationTypedValue ReferenceNutrientOnDryMatterOnTop
        {
            // The dry-matter amount follows the same guard, store and notify steps, and it is
            // likewise excluded from JSON output.
            get => _referenceNutrientOnDryMatterOnTop;
            set
            {
                if (Equals(_referenceNutrientOnDryMatterOnTop, value)) return;

                _referenceNutrientOnDryMatterOnTop = value;
                NotifyOfPropertyChange(nameof(ReferenceNutrientOnDryMatterOnTop));
            }
        }

        /// <summary>
        ///     Reference nutrient volume
        /// </summary>
        [JsonIgnore]
        public ExtraInformationTypedValue ReferenceNutrientOnVolumeOnTop
        {
            // The volume-based amount is also skipped by Json.NET. Assigning null is allowed and
            // compares equal to a null field.
            get => _referenceNutrientOnVolumeOnTop;
            set
            {
                if (Equals(_referenceNutrientOnVolumeOnTop, value)) return;

                _referenceNutrientOnVolumeOnTop = value;
                NotifyOfPropertyChange(nameof(ReferenceNutrientOnVolumeOnTop));
            }
        }

        /// <summary>
        ///     The batch weight of the formula. Including addditions.
        /// </summary>
        public ExtraInformationTypedValue VisualBatchWeightOnTop
        {
            get => _visualBatchWeightOnTop;
            set
            {
                // This batch weight is a separate figure from the formula's other batch-weight
                // members. Setting it announces only this property.
                if (Equals(_visualBatchWeightOnTop, value)) return;

                _visualBatchWeightOnTop = value;
                NotifyOfPropertyChange(nameof(VisualBatchWeightOnTop));
            }
        }

        /// <summary>
        ///     The Density (kg/m3)
        /// </summary>
        public ExtraInformationTypedValue VisualDensityOnTop
        {
            get => _visualDensityOnTop;
            set
            {
                // The density is stored as given. No unit conversion or range check happens here.
                if (Equals(_visualDensityOnTop, value)) return;

                _visualDensityOnTop = value;
                NotifyOfPropertyChange(nameof(VisualDensityOnTop));
            }
        }

        /// <summary>
        ///     Represents the volume of the complete assortment after mixing (minus evaporation)
        /// </summary>
        public ExtraInformationTypedValue VisualTotalVolumeOnTop
        {
            get => _visualTotalVolumeOnTop;
            set
            {
                // As in every setter, an equal value returns before either notification, so
                // neither of the two names below is announced.
                if (Equals(_visualTotalVolumeOnTop, value)) return;

                _visualTotalVolumeOnTop = value;
                // VisualTotalVolume is announced as well, so bindings on that member re-read it
                // every time this value changes. Removing this line would leave them showing the
                // previous volume.
                NotifyOfPropertyChange(nameof(VisualTotalVolume));
                NotifyOfPropertyChange(nameof(VisualTotalVolumeOnTop));
            }
        }

        /// <summary>
        ///     The percent of constrained ingredients in the batch
        /// </summary>
        public ExtraInformationTypedValue VisualInclusionRateOnTop
        {
            get => _visualInclusionRateOnTop;
            set
            {
                // The inclusion rate on the batch and the dry-matter rate below are stored
                // independently. Nothing here derives one from the other or checks either against
                // 0 to 100.
                if (Equals(_visualInclusionRateOnTop, value)) return;

                _visualInclusionRateOnTop = value;
                NotifyOfPropertyChange(nameof(VisualInclusionRateOnTop));
            }
        }

        /// <summary>
        ///     The percent of constrained ingredients in dry matter.
        /// </summary>
        public ExtraInformationTypedValue VisualInclusionRateDMOnTop
        {
            get => _visualInclusionRateDMOnTop;
            set
            {
                // Assigning the dry-matter rate does not announce VisualInclusionRateOnTop, and
                // the reverse is also true.
                if (Equals(_visualInclusionRateDMOnTop, value)) return;

                _visualInclusionRateDMOnTop = value;
                NotifyOfPropertyChange(nameof(VisualInclusionRateDMOnTop));
            }
        }

        /// <summary>
        ///     Total evaporation of the formula.
        /// </summary>
        public ExtraInformationTypedValue VisualEvaporationOnTop
        {
            get => _visualEvaporationOnTop;
            set
            {
                // Total evaporation is kept apart from the concentrate evaporation and from the
                // weight after evaporation. Each announces only its own name.
                if (Equals(_visualEvaporationOnTop, value)) return;

                _visualEvaporationOnTop = value;
                NotifyOfPropertyChange(nameof(VisualEvaporationOnTop));
            }
        }

        /// <summary>
        ///     What is the weight of the batch after watering till/evaporation.
        /// </summary>
        public ExtraInformationTypedValue VisualEvaporationTillOnTop
        {
            get => _visualEvaporationTillOnTop;
            set
            {
                // The weight after watering or evaporation is stored as assigned. This setter does
                // not subtract VisualEvaporationOnTop from any batch weight.
                if (Equals(_visualEvaporationTillOnTop, value)) return;

                _visualEvaporationTillOnTop = value;
                NotifyOfPropertyChange(nameof(VisualEvaporationTillOnTop));
            }
        }

        /// <summary>
        ///     Percent of concentrate in product
        /// </summary>
        public ExtraInformationTypedValue VisualPercentageConcentrateOnProduct
        {
            get => _visualPercentageConcentrateOnProduct;
            set
            {
                // The concentrate percentage on product and the dry-matter percentage below are
                // separate. Nothing makes them consistent, for example 40 on product does not set
                // any value in dry matter.
                if (Equals(_visualPercentageConcentrateOnProduct, value)) return;

                _visualPercentageConcentrateOnProduct = value;
                NotifyOfPropertyChange(nameof(VisualPercentageConcentrateOnProduct));
            }
        }

        /// <summary>
        ///     Percent of concentrate in dry matter
        /// </summary>
        public ExtraInformationTypedValue VisualPercentageConcentrateInDm
        {
            get => _visualPercentageConcentrateInDm;
            set
            {
                // Only this dry-matter percentage is announced. Views bound to the product-based
                // percentage are not refreshed by this assignment.
                if (Equals(_visualPercentageConcentrateInDm, value)) return;

                _visualPercentageConcentrateInDm = value;
                NotifyOfPropertyChange(nameof(VisualPercentageConcentrateInDm));
            }
        }

        /// <summary>
        ///     Boolean for the floater that tells use the constraints in this formula, and not in it's customer version.
        /// </summary>
        public ExtraInformationTypedValue UseSwingConstraintsOnTop
        {
            get => _useSwingConstraintsOnTop;
            set
            {
                // The flag is carried as an ExtraInformationTypedValue, so this equality guard
                // compares that object and not a plain bool.
                if (Equals(_useSwingConstraintsOnTop, value)) return;

                _useSwingConstraintsOnTop = value;
                NotifyOfPropertyChange(nameof(UseSwingConstraintsOnTop));
            }
        }

        /// <summary>
        ///     For which animal was this formula generated.
        /// </summary>
        [JsonIgnore]
        public ExtraInformationTypedValue AnimalTypeOnTop
        {
            get => _animalTypeOnTop;
            set
            {
                // The animal type is skipped by Json.NET. Assigning it does not announce
                // ModelAnimalGroupName, ModelAnimalGroup or AnimalGroup.
                if (Equals(_animalTypeOnTop, value)) return;

                _animalTypeOnTop = value;
                NotifyOfPropertyChange(nameof(AnimalTypeOnTop));
            }
        }

        /// <summary>
        ///     The formula weighted average of all the historical ingredient prices.
        /// </summary>
        public ExtraInformationTypedValue VisualHistoricalProductPriceOnTop
        {
            get => _visualHistoricalProductPriceOnTop;
            set
            {
                // The historical price is stored as assigned. The weighting over ingredient prices
                // is not computed here.
                if (Equals(_visualHistoricalProductPriceOnTop, value)) return;

                _visualHistoricalProductPriceOnTop = value;
                NotifyOfPropertyChange(nameof(VisualHistoricalProductPriceOnTop));
            }
        }

        /// <summary>
        ///     Production cost plus added cost of addition
        /// </summary>
        public ExtraInformationTypedValue VisualProductionCostOnTop
        {
            get => _visualProductionCostOnTop;
            set
            {
                // Production cost, added costs and margin each have their own field. Assigning one
                // never announces the others, so a margin shown next to a changed cost stays as it
                // was until assigned too.
                if (Equals(_visualProductionCostOnTop, value)) return;

                _visualProductionCostOnTop = value;
                NotifyOfPropertyChange(nameof(VisualProductionCostOnTop));
            }
        }

        /// <summary>
        ///     Difference between sales value excl. VAT and production cost.
        /// </summary>
        public ExtraInformationTypedValue VisualMarginOnTop
        {
            get => _visualMarginOnTop;
            set
            {
                // The margin is not derived from VisualProductionCostOnTop in this getter. It
                // returns whatever was last assigned.
                if (Equals(_visualMarginOnTop, value)) return;

                _visualMarginOnTop = value;
                NotifyOfPropertyChange(nameof(VisualMarginOnTop));
            }
        }

        /// <summary>
        ///     Cost of adding ingredients
        /// </summary>
        public ExtraInformationTypedValue VisualAddedCostOnTop
        {
            get => _visualAddedCostOnTop;
            set
            {
                // Added cost and added concentrate cost below are separate values with separate
                // notifications.
                if (Equals(_visualAddedCostOnTop, value)) return;

                _visualAddedCostOnTop = value;
                NotifyOfPropertyChange(nameof(VisualAddedCostOnTop));
            }
        }

        /// <summary>
        ///     Costs of adding concentrate
        /// </summary>
        public ExtraInformationTypedValue VisualAddedCostConcentrateOnTop
        {
            get => _visualAddedCostConcentrateOnTop;
            set
            {
                // The concentrate-only added cost follows the same guard, store and notify steps.
                if (Equals(_visualAddedCostConcentrateOnTop, value)) return;

                _visualAddedCostConcentrateOnTop = value;
                NotifyOfPropertyChange(nameof(VisualAddedCostConcentrateOnTop));
            }
        }

        /// <summary>
        ///     The value from the forecast
        /// </summary>
        public ExtraInformationTypedValue ForecastValueOnTop
        {
            get => _forecastValueOnTop;
            set
            {
                // The forecast value is stored as given, and the same equality guard applies.
                if (Equals(_forecastValueOnTop, value)) return;

                _forecastValueOnTop = value;
                NotifyOfPropertyChange(nameof(ForecastValueOnTop));
            }
        }

        #endregion

        #region ModelAnimalGroup

        /// <summary>
        /// represent the ModelAnimalGroup Name in the db
        /// </summary>
        [DatabaseField]
        [AlwaysAvailableField]
        [EnumNameField(nameof(ModelAnimalGroup))]
        [FieldToken("Field_ModelAnimalGroup")]
        public string ModelAnimalGroupName
        {
            get => _modelAnimalGroupName;
            set
            {
                // The comparison is ordinal, so it is case- and culture-sensitive: changing "Abc"
                // to "abc" counts as a change and notifies. Two nulls compare equal, so clearing
                // twice raises nothing the second time.
                if (String.Equals(_modelAnimalGroupName, value, StringComparison.Ordinal)) return;

                _modelAnimalGroupName = value;
                // ModelAnimalGroup and ReportModelAnimalGroup look the group up from this string
                // on every read, so announcing them makes bindings fetch the new group. If that
                // lookup yields null, ReportModelAnimalGroup's null-conditional access also yields
                // null instead of throwing.
                NotifyOfPropertyChange(nameof(ModelAnimalGroup));
                NotifyOfPropertyChange(nameof(ReportModelAnimalGroup));
                // AnimalGroup is announced too, so its bindings refresh whenever the stored group
                // name changes. The name itself is announced last, after all of these.
                NotifyOfPropertyChange(nameof(AnimalGroup));
                NotifyOfPropertyChange(nameof(ModelAnimalGroupName));
            }
        }

        /// <summary>
        /// Api for the <see cref="ModelAnimalGroupName"/>
        /// </summary>
        [JsonIgnore]
        [FieldToken("Field_ModelAnimalGroup")]
        public ModelAnimalGroup ModelAnimalGroup => ModelAnimalGroup.GetByName(ModelAnimalGroupName);

        /// <summary>
        /// Curently a duplicate of <see cref="ModelAnimalGroup"/> made then displaying is easier in reporting
        /// </summary>
        [JsonIgnore]
        public string ReportModelAnimalGroup => ModelAnimalGroup?.TranslateToken.TokenTranslatedValue;

        #endregion

        /// <summary>
        ///     Id of the equation that governs this formula.
        /// </summary>
        [JsonIgnore]
        public int? EquationId => default;

        /// <summary>
        ///     Full governing equation object.
        /// </summary>
        [JsonIgnore]
        public ListEquation Equation => null;

        /// <summary>
        ///     Id of one of the equations that governs this formula.
        /// </summary>
        public int? RequirementsEquationId
        {
            get => _requirementsEquationId;
            set
            {
                // Nullable.Equals treats two nulls as equal and null versus a value as different.
                // Setting 5 over null notifies, while setting null over null returns here.
                if (Nullable.Equals(_requirementsEquationId, value)) return;

                _requirementsEquationId = value;
                // RequirementsEquation resolves this id through GetListObject on every read and
                // does not cache the result. Announcing it is what makes bound views load the
                // equation for the new id.
                NotifyOfPropertyChange(nameof(RequirementsEquation));
                NotifyOfPropertyChange(nameof(RequirementsEquationId));
            }
        }

        /// <summary>
        ///     Id of one of the equations that governs this formula.
        /// </summary>
        public int? EvaluationEquationId
        {
            get => _evaluationEquationId;
            set
            {
                // The evaluation id has the same null handling as the requirements id. Each of the
                // four equation ids is stored and announced independently.
                if (Nullable.Equals(_evaluationEquationId, value)) return;

                _evaluationEquationId = value;
                // EvaluationEquation is announced before its id, so listeners for the object and
                // for the id are told in the same assignment.
                NotifyOfPropertyChange(nameof(EvaluationEquation));
                NotifyOfPropertyChange(nameof(EvaluationEquationId));
            }
        }

        /// <summary>
        ///     Id of one of the equations that governs this formula.
        /// </summary>
        public int? FinancialEquationId
        {
            get => _financialEquationId;
            set
            {
                // An unchanged financial equation id returns early, so no new equation lookup is
                // triggered through the notification.
                if (Nullable.Equals(_financialEquationId, value)) return;

                _financialEquationId = value;
                // FinancialEquation is read fresh from this id by GetListObject. Without this
                // notification a bound view would keep showing the old equation.
                NotifyOfPropertyChange(nameof(FinancialEquation));
                NotifyOfPropertyChange(nameof(FinancialEquationId));
            }
        }

        /// <summary>
        ///     Id of one of the equations that governs this formula.
        /// </summary>
        public int? OptimizationEquationId
        {
            get => _optimizationEquationId;
            set
            {
                // The optimization equation id follows the same guard. EquationId and Equation
                // above always return null and are not affected by any of these four setters.
                if (Nullable.Equals(_optimizationEquationId, value)) return;

                _optimizationEquationId = value;
                // OptimizationEquation is re-announced here so that code or views reading it after
                // the change resolve it again from the new id.
                NotifyOfPropertyChange(nameof(OptimizationEquation));
                NotifyOfPropertyChange(nameof(OptimizationEquationId));
            }
        }

        /// <summary>
        ///     Full governing equation object for <see cref="RequirementsEquationId"/>.
        /// </summary>
        [JsonIgnore]
        public ListEquation RequirementsEquation => this.GetListObject<ListEquation>(RequirementsEquationId, true);

        /// <summary>
        ///     Full governing equation object for <see cref="EvaluationEquationId"/>.
        /// </summary>
        [JsonIgnore]
        public ListEquation EvaluationEquation => this.GetListObject<ListEquation>(EvaluationEquationId, true);

        /// <summary>
        ///     Full governing equation object for <see cref="FinancialEquationId"/>.
        /// </summary>
        [JsonIgnore]
        public ListEquation FinancialEquation => this.GetListObject<ListEquation>(FinancialEquationId, true);

        /// <summary>
        ///     Full governing equation object for <see cref="OptimizationEquationId"/>.
        /// </summary>
        [JsonIgnore]
        public ListEquation OptimizationEquation => this.GetListObject<ListEquation>(OptimizationEquationId, true);

        /// <summary>
        ///     Should the formula also calculate requirements and evaluations when optimizing.
        /// </summary>
        public bool ExecuteEvaluationBeforeOptimize
        {
            get => _executeEvaluationBeforeOptimize;
            set
            {
                // A plain bool comparison, so only a real flip between true and false notifies.
                if (_executeEvaluationBeforeOptimize == value) return;

                _executeEvaluationBeforeOptimize = value;
                NotifyOfPropertyChange(nameof(ExecuteEvaluationBeforeOptimize));
            }
        }
        /// <summary>
        ///     Extra variables used to calculate the equations.
        /// </summary>
        [JsonIgnore]
        public FormulaIngredientsCache IngredientsCache
        {
            get => _ingredientsCache;
            set
            {
                // The cache is skipped by Json.NET. Assigning a different instance notifies even
                // when its contents match, unless FormulaIngredientsCache overrides Equals.
                if (Equals(_ingredientsCache, value)) return;

                _ingredientsCache = value;
                NotifyOfPropertyChange(nameof(IngredientsCache));
            }
        }
        /// <summary>
        ///     The sort-order of this formula.
        /// </summary>
        [DatabaseField]
        [FieldToken("Field_Sequence")]
        [AlwaysAvailableField]
        public int? Sequence
        {
            get => _sequence;
            set
            {
                // Nullable.Equals lets null and equal numbers return early. Moving from 3 to 4, or
                // from 3 to null, notifies.
                if (Nullable.Equals(_sequence, value)) return;

                _sequence = value;
                // ReportSequence and ReportSequenceValue are announced before Sequence itself, so
                // report bindings refresh together with the sort order.
                NotifyOfPropertyChange(nameof(ReportSequence));
                NotifyOfPropertyChange(nameof(ReportSequenceValue));
                NotifyOfPropertyChange(nameof(Sequence));
            }
        }

        // The flag is also announced through RecalculateTotalTo100Percent, because that member
        // reads this value directly.
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_AutocorrectHighestAmount")]
        [RequiredField]
        public bool AutocorrectHighestAmount
        {
            get => _autocorrectHighestAmount;
            set
            {
                if (_autocorrectHighestAmount == value) return;

                _autocorrectHighestAmount = value;
                // Without this line, views bound to RecalculateTotalTo100Percent would keep the
                // old result after the flag flips, for example still showing false after
                // autocorrection is switched on.
                NotifyOfPropertyChange(nameof(RecalculateTotalTo100Percent));
                NotifyOfPropertyChange(nameof(AutocorrectHighestAmount));
            }
        }


        // True when any one term holds: autocorrection on, a floater set, or the formula not
        // percentual. With AutocorrectHighestAmount false, FloaterId null and IsPercentual true
        // the result is false; setting FloaterId to any value makes it true. It is recomputed on
        // every read and skipped by Json.NET.
        [JsonIgnore]
        public bool RecalculateTotalTo100Percent => AutocorrectHighestAmount || FloaterId != null || !IsPercentual;

        // A plain bool whose change makes listeners re-read a wide set of constraint, overlay and
        // floater members, plus RecalculateTotalTo100Percent.
        public bool UseDimensionMaterialConstraints
        {
            get => _useDimensionMaterialConstraints;
            set
            {
                // Only a real flip proceeds. Re-assigning the same value skips all thirteen
                // notifications below.
                if (_useDimensionMaterialConstraints == value) return;

                _useDimensionMaterialConstraints = value;
                // Five material-constraint collections and IngredientOverlays are announced first,
                // then the floater members and swing constraints. The property's own name comes
                // last, so all of them are told in one assignment.
                NotifyOfPropertyChange(nameof(MaterialConstraints));
                NotifyOfPropertyChange(nameof(MainMaterialConstraints));
                NotifyOfPropertyChange(nameof(ConsolidatedMaterialConstraints));
                NotifyOfPropertyChange(nameof(ExternalMaterialConstraints));
                NotifyOfPropertyChange(nameof(InternalMaterialConstraints));
                NotifyOfPropertyChange(nameof(IngredientOverlays));
                NotifyOfPropertyChange(nameof(FloaterId));
                // RecalculateTotalTo100Percent is announced after FloaterId because its result
                // includes the FloaterId != null term.
                NotifyOfPropertyChange(nameof(RecalculateTotalTo100Percent));
                NotifyOfPropertyChange(nameof(LoadingSheetFloaterTypedId));
                NotifyOfPropertyChange(nameof(FloaterTypeName));
                NotifyOfPropertyChange(nameof(FloaterIsConcentrate));
                NotifyOfPropertyChange(nameof(SwingUseConstraints));
                NotifyOfPropertyChange(nameof(UseDimensionMaterialConstraints));
            }
        }

        #endregion
    }
}
