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
            get => per;
            set
            {
                // object.Equals also copes with null on either side, so assigning the same value,
                // or null over null, raises no change notice. Every value property in this region
                // follows this guard-then-notify pattern.
                if (Equals(per, value)) return;

                per = value;
                NotifyOfPropertyChange(nameof(VisualBasisPricePerReferenceNutrientOnTop));
            }
        }

        /// <summary>
        ///     Price of the volume of the concentrate's reference nutrient.
        /// </summary>
        public ExtraInformationTypedValue VisualConcentratePricePerReferenceNutrientOnTop
        {
            get => pes;
            set
            {
                if (Equals(pes, value)) return;

                pes = value;
                NotifyOfPropertyChange(nameof(VisualConcentratePricePerReferenceNutrientOnTop));
            }
        }

        /// <summary>
        ///     Total price of all ingredients.
        /// </summary>
        public ExtraInformationTypedValue VisualTotalPriceOnProductOnTop
        {
            get => pet;
            set
            {
                if (Equals(pet, value)) return;

                pet = value;
                NotifyOfPropertyChange(nameof(VisualTotalPriceOnProductOnTop));
            }
        }

        /// <summary>
        ///     Total price of all ingredients excluding ingredients where exclude price from total is checked.
        /// </summary>
        public ExtraInformationTypedValue VisualProductPriceOnTop
        {
            get => peu;
            set
            {
                if (Equals(peu, value)) return;

                peu = value;
                NotifyOfPropertyChange(nameof(VisualProductPriceOnTop));
            }
        }

        /// <summary>
        ///     Total price of ingredients tagged as concentrate excluding ingredients where exclude price from total is checked
        /// </summary>
        public ExtraInformationTypedValue VisualConcentrateProductPriceOnTop
        {
            get => pev;
            set
            {
                if (Equals(pev, value)) return;

                pev = value;
                NotifyOfPropertyChange(nameof(VisualConcentrateProductPriceOnTop));
            }
        }

        /// <summary>
        ///     Total price of all the mineral blocks in this formula.
        /// </summary>
        public ExtraInformationTypedValue VisualMBPriceOnTop
        {
            get => pew;
            set
            {
                if (Equals(pew, value)) return;

                pew = value;
                NotifyOfPropertyChange(nameof(VisualMBPriceOnTop));
            }
        }

        /// <summary>
        ///     Total price of the overlays of ingredients in this formula
        /// </summary>
        public ExtraInformationTypedValue VisualOverlayPriceOnTop
        {
            get => pex;
            set
            {
                if (Equals(pex, value)) return;

                pex = value;
                NotifyOfPropertyChange(nameof(VisualOverlayPriceOnTop));
            }
        }

        /// <summary>
        ///     Price of the volume of non-constrained ingredients.
        /// </summary>
        public ExtraInformationTypedValue VisualBasisPriceOnProductOnTop
        {
            get => pey;
            set
            {
                if (Equals(pey, value)) return;

                pey = value;
                NotifyOfPropertyChange(nameof(VisualBasisPriceOnProductOnTop));
            }
        }

        /// <summary>
        ///     Price of the volume of constrained ingredients.
        /// </summary>
        public ExtraInformationTypedValue VisualConcentratePriceOnProductOnTop
        {
            get => pez;
            set
            {
                if (Equals(pez, value)) return;

                pez = value;
                NotifyOfPropertyChange(nameof(VisualConcentratePriceOnProductOnTop));
            }
        }

        /// <summary>
        ///     The total evaporation of concentrate.
        /// </summary>
        public ExtraInformationTypedValue VisualConcentrateEvaporationOnTop
        {
            get => pfa;
            set
            {
                if (Equals(pfa, value)) return;

                pfa = value;
                NotifyOfPropertyChange(nameof(VisualConcentrateEvaporationOnTop));
            }
        }

        /// <summary>
        ///     Only used after optimizing to display whether an optimization complies to its evaluation equation given boundaries.
        /// </summary>
        public ExtraInformationTypedValue OptimizationStatusOnTop
        {
            get => pfb;
            set
            {
                // Set only after optimizing; an unchanged status raises no notice.
                if (Equals(pfb, value)) return;

                pfb = value;
                NotifyOfPropertyChange(nameof(OptimizationStatusOnTop));
            }
        }

        /// <summary>
        ///     Reference nutrient of the formula.
        /// </summary>
        [JsonIgnore]
        public ExtraInformationTypedValue ReferenceNutrientOnTop
        {
            get => pfc;
            set
            {
                if (Equals(pfc, value)) return;

                pfc = value;
                NotifyOfPropertyChange(nameof(ReferenceNutrientOnTop));
            }
        }

        /// <summary>
        ///     Reference nutrient amount in formula.
        /// </summary>
        [JsonIgnore]
        public ExtraInformationTypedValue ReferenceNutrientAbsoluteOnTop
        {
            get => pfd;
            set
            {
                if (Equals(pfd, value)) return;

                pfd = value;
                NotifyOfPropertyChange(nameof(ReferenceNutrientAbsoluteOnTop));
            }
        }

        /// <summary>
        ///     Reference nutrient amount in product.
        /// </summary>
        [JsonIgnore]
        public ExtraInformationTypedValue ReferenceNutrientOnProductOnTop
        {
            get => pfe;
            set
            {
                if (Equals(pfe, value)) return;

                pfe = value;
                NotifyOfPropertyChange(nameof(ReferenceNutrientOnProductOnTop));
            }
        }

        /// <summary>
        ///     Reference nutrient amount in dry matter.
        /// </summary>
        [JsonIgnore]
        public ExtraInformationTypedValue ReferenceNutrientOnDryMatterOnTop
        {
            get => pff;
            set
            {
                if (Equals(pff, value)) return;

                pff = value;
                NotifyOfPropertyChange(nameof(ReferenceNutrientOnDryMatterOnTop));
            }
        }

        /// <summary>
        ///     Reference nutrient volume
        /// </summary>
        [JsonIgnore]
        public ExtraInformationTypedValue ReferenceNutrientOnVolumeOnTop
        {
            get => pfg;
            set
            {
                if (Equals(pfg, value)) return;

                pfg = value;
                NotifyOfPropertyChange(nameof(ReferenceNutrientOnVolumeOnTop));
            }
        }

        /// <summary>
        ///     The batch weight of the formula. Including addditions.
        /// </summary>
        public ExtraInformationTypedValue VisualBatchWeightOnTop
        {
            get => pfh;
            set
            {
                if (Equals(pfh, value)) return;

                pfh = value;
                NotifyOfPropertyChange(nameof(VisualBatchWeightOnTop));
            }
        }

        /// <summary>
        ///     The Density (kg/m3)
        /// </summary>
        public ExtraInformationTypedValue VisualDensityOnTop
        {
            get => pfi;
            set
            {
                if (Equals(pfi, value)) return;

                pfi = value;
                NotifyOfPropertyChange(nameof(VisualDensityOnTop));
            }
        }

        /// <summary>
        ///     Represents the volume of the complete assortment after mixing (minus evaporation)
        /// </summary>
        public ExtraInformationTypedValue VisualTotalVolumeOnTop
        {
            get => pfj;
            set
            {
                if (Equals(pfj, value)) return;

                pfj = value;
                // VisualTotalVolume is announced as well as this property, so screens bound to
                // VisualTotalVolume refresh when this value changes.
                NotifyOfPropertyChange(nameof(VisualTotalVolume));
                NotifyOfPropertyChange(nameof(VisualTotalVolumeOnTop));
            }
        }

        /// <summary>
        ///     The percent of constrained ingredients in the batch
        /// </summary>
        public ExtraInformationTypedValue VisualInclusionRateOnTop
        {
            get => pfk;
            set
            {
                if (Equals(pfk, value)) return;

                pfk = value;
                NotifyOfPropertyChange(nameof(VisualInclusionRateOnTop));
            }
        }

        /// <summary>
        ///     The percent of constrained ingredients in dry matter.
        /// </summary>
        public ExtraInformationTypedValue VisualInclusionRateDMOnTop
        {
            get => pfl;
            set
            {
                if (Equals(pfl, value)) return;

                pfl = value;
                NotifyOfPropertyChange(nameof(VisualInclusionRateDMOnTop));
            }
        }

        /// <summary>
        ///     Total evaporation of the formula.
        /// </summary>
        public ExtraInformationTypedValue VisualEvaporationOnTop
        {
            get => pfm;
            set
            {
                if (Equals(pfm, value)) return;

                pfm = value;
                NotifyOfPropertyChange(nameof(VisualEvaporationOnTop));
            }
        }

        /// <summary>
        ///     What is the weight of the batch after watering till/evaporation.
        /// </summary>
        public ExtraInformationTypedValue VisualEvaporationTillOnTop
        {
            get => pfn;
            set
            {
                if (Equals(pfn, value)) return;

                pfn = value;
                NotifyOfPropertyChange(nameof(VisualEvaporationTillOnTop));
            }
        }

        /// <summary>
        ///     Percent of concentrate in product
        /// </summary>
        public ExtraInformationTypedValue VisualPercentageConcentrateOnProduct
        {
            get => pfo;
            set
            {
                if (Equals(pfo, value)) return;

                pfo = value;
                NotifyOfPropertyChange(nameof(VisualPercentageConcentrateOnProduct));
            }
        }

        /// <summary>
        ///     Percent of concentrate in dry matter
        /// </summary>
        public ExtraInformationTypedValue VisualPercentageConcentrateInDm
        {
            get => pfp;
            set
            {
                if (Equals(pfp, value)) return;

                pfp = value;
                NotifyOfPropertyChange(nameof(VisualPercentageConcentrateInDm));
            }
        }

        /// <summary>
        ///     Boolean for the floater that tells use the constraints in this formula, and not in it's customer version.
        /// </summary>
        public ExtraInformationTypedValue UseSwingConstraintsOnTop
        {
            get => pfq;
            set
            {
                if (Equals(pfq, value)) return;

                pfq = value;
                NotifyOfPropertyChange(nameof(UseSwingConstraintsOnTop));
            }
        }

        /// <summary>
        ///     For which animal was this formula generated.
        /// </summary>
        [JsonIgnore]
        public ExtraInformationTypedValue AnimalTypeOnTop
        {
            get => pfr;
            set
            {
                if (Equals(pfr, value)) return;

                pfr = value;
                NotifyOfPropertyChange(nameof(AnimalTypeOnTop));
            }
        }

        /// <summary>
        ///     The formula weighted average of all the historical ingredient prices.
        /// </summary>
        public ExtraInformationTypedValue VisualHistoricalProductPriceOnTop
        {
            get => pfs;
            set
            {
                if (Equals(pfs, value)) return;

                pfs = value;
                NotifyOfPropertyChange(nameof(VisualHistoricalProductPriceOnTop));
            }
        }

        /// <summary>
        ///     Production cost plus added cost of addition
        /// </summary>
        public ExtraInformationTypedValue VisualProductionCostOnTop
        {
            get => pft;
            set
            {
                if (Equals(pft, value)) return;

                pft = value;
                NotifyOfPropertyChange(nameof(VisualProductionCostOnTop));
            }
        }

        /// <summary>
        ///     Difference between sales value excl. VAT and production cost.
        /// </summary>
        public ExtraInformationTypedValue VisualMarginOnTop
        {
            get => pfu;
            set
            {
                if (Equals(pfu, value)) return;

                pfu = value;
                NotifyOfPropertyChange(nameof(VisualMarginOnTop));
            }
        }

        /// <summary>
        ///     Cost of adding ingredients
        /// </summary>
        public ExtraInformationTypedValue VisualAddedCostOnTop
        {
            get => pfv;
            set
            {
                if (Equals(pfv, value)) return;

                pfv = value;
                NotifyOfPropertyChange(nameof(VisualAddedCostOnTop));
            }
        }

        /// <summary>
        ///     Costs of adding concentrate
        /// </summary>
        public ExtraInformationTypedValue VisualAddedCostConcentrateOnTop
        {
            get => pfw;
            set
            {
                if (Equals(pfw, value)) return;

                pfw = value;
                NotifyOfPropertyChange(nameof(VisualAddedCostConcentrateOnTop));
            }
        }

        /// <summary>
        ///     The value from the forecast
        /// </summary>
        public ExtraInformationTypedValue ForecastValueOnTop
        {
            get => pfx;
            set
            {
                if (Equals(pfx, value)) return;

                pfx = value;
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
            get => pfy;
            set
            {
                // The ordinal comparison is case-sensitive, so a name differing only in letter
                // case counts as a change and is stored and announced.
                if (String.Equals(pfy, value, StringComparison.Ordinal)) return;

                pfy = value;
                // ModelAnimalGroup, ReportModelAnimalGroup and AnimalGroup are announced because
                // they are read from this name. The stored name itself is announced last.
                NotifyOfPropertyChange(nameof(ModelAnimalGroup));
                NotifyOfPropertyChange(nameof(ReportModelAnimalGroup));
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
            get => pfz;
            set
            {
                // Nullable.Equals treats two nulls as equal, so clearing an id that is already
                // empty raises nothing.
                if (Nullable.Equals(pfz, value)) return;

                pfz = value;
                // RequirementsEquation is looked up from this id on every read, so it is announced
                // along with the id so that bound screens fetch the new equation.
                NotifyOfPropertyChange(nameof(RequirementsEquation));
                NotifyOfPropertyChange(nameof(RequirementsEquationId));
            }
        }

        /// <summary>
        ///     Id of one of the equations that governs this formula.
        /// </summary>
        public int? EvaluationEquationId
        {
            get => pga;
            set
            {
                if (Nullable.Equals(pga, value)) return;

                pga = value;
                // EvaluationEquation is looked up from this id, so it is announced together with
                // the id.
                NotifyOfPropertyChange(nameof(EvaluationEquation));
                NotifyOfPropertyChange(nameof(EvaluationEquationId));
            }
        }

        /// <summary>
        ///     Id of one of the equations that governs this formula.
        /// </summary>
        public int? FinancialEquationId
        {
            get => pgb;
            set
            {
                if (Nullable.Equals(pgb, value)) return;

                pgb = value;
                // FinancialEquation is looked up from this id, so it is announced together with
                // the id.
                NotifyOfPropertyChange(nameof(FinancialEquation));
                NotifyOfPropertyChange(nameof(FinancialEquationId));
            }
        }

        /// <summary>
        ///     Id of one of the equations that governs this formula.
        /// </summary>
        public int? OptimizationEquationId
        {
            get => pgc;
            set
            {
                if (Nullable.Equals(pgc, value)) return;

                pgc = value;
                // OptimizationEquation is looked up from this id, so it is announced together with
                // the id.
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
            get => pgd;
            set
            {
                // A plain value comparison is enough for bool; an unchanged value raises no
                // notice.
                if (pgd == value) return;

                pgd = value;
                NotifyOfPropertyChange(nameof(ExecuteEvaluationBeforeOptimize));
            }
        }
        /// <summary>
        ///     Extra variables used to calculate the equations.
        /// </summary>
        [JsonIgnore]
        public FormulaIngredientsCache IngredientsCache
        {
            get => pge;
            set
            {
                // Equals compares with the type's own equality, which is reference equality unless
                // FormulaIngredientsCache overrides it. Assigning the same cache again raises no
                // notice.
                if (Equals(pge, value)) return;

                pge = value;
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
            get => pgf;
            set
            {
                if (Nullable.Equals(pgf, value)) return;

                pgf = value;
                // Both report members derived from Sequence are announced before the sort order
                // itself, so reports track the new order.
                NotifyOfPropertyChange(nameof(ReportSequence));
                NotifyOfPropertyChange(nameof(ReportSequenceValue));
                NotifyOfPropertyChange(nameof(Sequence));
            }
        }

        // Whether the highest amount is corrected automatically. This field is required and always
        // available, and it feeds RecalculateTotalTo100Percent.
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_AutocorrectHighestAmount")]
        [RequiredField]
        public bool AutocorrectHighestAmount
        {
            get => pgg;
            set
            {
                if (pgg == value) return;

                pgg = value;
                // RecalculateTotalTo100Percent depends on this flag, so it is announced together
                // with it.
                NotifyOfPropertyChange(nameof(RecalculateTotalTo100Percent));
                NotifyOfPropertyChange(nameof(AutocorrectHighestAmount));
            }
        }


        // True when any one of these holds: autocorrection is on, a floater is set, or the formula
        // is not percentual. For example, a percentual formula with no floater and autocorrection
        // off gives false, while turning autocorrection on gives true. Changes to FloaterId or
        // IsPercentual must also announce this property.
        [JsonIgnore]
        public bool RecalculateTotalTo100Percent => AutocorrectHighestAmount || FloaterId != null || !IsPercentual;

        // Switches the formula between constraint sets. Every member listed in the setter depends
        // on this flag and is re-announced when it changes.
        public bool UseDimensionMaterialConstraints
        {
            get => pgh;
            set
            {
                if (pgh == value) return;

                pgh = value;
                // The flag changes which material constraints, overlays and floater settings
                // apply, so every dependent member is announced before the flag itself. A new
                // member that reads this flag must be added to this list, or bound screens will
                // show stale values.
                NotifyOfPropertyChange(nameof(MaterialConstraints));
                NotifyOfPropertyChange(nameof(MainMaterialConstraints));
                NotifyOfPropertyChange(nameof(ConsolidatedMaterialConstraints));
                NotifyOfPropertyChange(nameof(ExternalMaterialConstraints));
                NotifyOfPropertyChange(nameof(InternalMaterialConstraints));
                NotifyOfPropertyChange(nameof(IngredientOverlays));
                NotifyOfPropertyChange(nameof(FloaterId));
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
