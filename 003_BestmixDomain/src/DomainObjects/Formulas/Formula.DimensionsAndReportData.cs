/*
 * Picks whether each area of formula data (constraints, floater settings, reference values on top,
 * analysis and composition) is read from and written to the active FormulaDimension or the
 * formula's own stored values. Each area is switched by its own UseDimension flag, or by the mere
 * presence of a dimension. It also builds display and version text, forwards values from
 * ReportData, and derives loading-sheet ranges for reports. Setters write to the same target their
 * getter reads, then raise change notifications for every computed property that depends on that
 * value, so bindings re-read through the new source.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Linq.Expressions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Security;
using Norrorel.Framework.Utilities;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.ExtraInformationValues;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects.Formulas
{
    public abstract partial class Formula : DomainObjectWithCodeDescFolder

        , IHasCustomer, IHasCustomerId
        , IHasSite, IHasSiteId
        , IHasBatchWeight
        , IHasBatchWeightOverride
        , IHasBatchWeightOnTop
        , IHasReportCustomer
        , IHasTotalWeight
        , IHasModelAnimalGroup
        , IHasAnalysis
        , IHasReferenceNutrient
        , IHasNutrientConstraints
        , IHasInputResultOnTopParameters
        , IHasEquation
        , IHasCustomerCheck
        , IHasParameterSelectionValuesFromTemplate
        , IHasParametersFromTemplate
        , IHasCustomerParameterValues
        , IHasAddIngredientsFromProductMaster
        , IHasFormulateAsConcentrate
        , IHasReportData
        , IHasHistoricalPrice
        , IHasDensity
        , IHasTemplate
        , IHasDefaultBatchWeight
        , ICanOptimize
        , IHasCustomerIdAndSiteId
        , IHasCosts
        , IBackupable
        , IHasPermissionVersion
        , IHasEvaporation
        , IHasInclusionRate
        , IDeclarationMainFormula
        , IHasLibraryValues
        , IHasFloater
        , IHasLiquidRecipe
    {

        #region /-- Dimensions --

        // UseDimensionNutrientConstraints

        public bool UseDimensionNutrientConstraints
        {
            get => _useDimensionNutrientConstraints;
            set
            {
                // The early return skips a second round of change notifications when the flag is
                // set to the value it already has.
                if (_useDimensionNutrientConstraints == value) return;
                _useDimensionNutrientConstraints = value;
                // NutrientConstraints and SwingUseConstraints both read this flag to choose their
                // source, so they must be re-read when it changes.
                NotifyOfPropertyChange(() => NutrientConstraints);
                NotifyOfPropertyChange(() => SwingUseConstraints);
                NotifyOfPropertyChange(() => UseDimensionNutrientConstraints);
            }
        }


        // UseDimensionParameters

        public bool UseDimensionParameters
        {
            get => _useDimensionParameters;
            set
            {
                if (_useDimensionParameters == value) return;
                _useDimensionParameters = value;
                // Every property notified here chooses between the dimension and the formula using
                // this flag, or is built from one that does.
                NotifyOfPropertyChange(() => ParameterValues);
                NotifyOfPropertyChange(() => TableParameters);
                // Raised by its fully qualified name, the form an explicitly implemented interface
                // member carries, which a lambda on this class cannot refer to.
                NotifyOfPropertyChange("Bestmix.Domain.DomainObjectInterfaces.IHasParameterValues.ParameterValues");
                NotifyOfPropertyChange(() => ReportParameterValues);
                NotifyOfPropertyChange(() => ReportInputParameterValues);
                NotifyOfPropertyChange(() => ReportResultParameterValues);
                NotifyOfPropertyChange(() => ReportParameterOnTopValues);
                NotifyOfPropertyChange(() => ReferenceValuesOnTop);
                NotifyOfPropertyChange(() => ReportReferenceVisualTotalAmount);
                NotifyOfPropertyChange(() => ReportReferenceVisualTotalBatch);
                NotifyOfPropertyChange(() => ReportReferenceVisualTotalWeight);
                NotifyOfPropertyChange(() => UseDimensionParameters);
            }
        }

        #endregion


        #region /-- Calculatie normen --


        /// <summary>
        /// No flag is checked here: a present dimension always supplies these collections. If the
        /// dimension is null, or its collection is null, the ?? falls back to the formula's own
        /// collection.
        /// </summary>
        [JsonIgnore] public AnalysisValueCollection Analysis => FormulaDimension?.Analysis ?? FormulaAnalysis;
        [JsonIgnore] public CompositionValueCollection Composition => FormulaDimension?.Composition ?? FormulaComposition;

        // FormulaConsolidatedComposition

        [DatabaseField][RefMapIgnore]
        public ConsolidatedComposition FormulaConsolidatedComposition
        {
            get => _formulaConsolidatedComposition;
            set
            {
                // Static Equals treats two nulls as equal and copes with either side being null,
                // so clearing an already null value raises no notification.
                if (Equals(_formulaConsolidatedComposition, value)) return;
                _formulaConsolidatedComposition = value;
                NotifyOfPropertyChange(() => ConsolidatedComposition);
                NotifyOfPropertyChange(() => FormulaConsolidatedComposition);
            }
        }

        
        // IsConsolidatedCompositionRecalculated

        public bool IsConsolidatedCompositionRecalculated
        {
            get => _isConsolidatedCompositionRecalculated;
            set
            {
                if (_isConsolidatedCompositionRecalculated == value) return;
                _isConsolidatedCompositionRecalculated = value;
                NotifyOfPropertyChange(() => IsConsolidatedCompositionRecalculated);
            }
        }


        // ConsolidatedComposition

        [JsonIgnore]
        public ConsolidatedComposition ConsolidatedComposition
        {
            // Unlike Analysis, there is no fallback here: with a dimension present, a null
            // dimension value is returned as null rather than the formula's value.
            get => FormulaDimension != null ? FormulaDimension.ConsolidatedComposition : FormulaConsolidatedComposition;
            set
            {
                if (Equals(ConsolidatedComposition, value)) return;
                // The write goes to the same target the getter reads from, so a read right after
                // the set returns the new value.
                if (FormulaDimension != null) FormulaDimension.ConsolidatedComposition = value; else FormulaConsolidatedComposition = value;
                NotifyOfPropertyChange(() => ConsolidatedComposition);
            }
        }


        #region /-- Activate per dimension --

        /// <summary>
        /// Shared pattern: with the flag off, the conditional yields null and the formula's
        /// collection is used. With the flag on but no dimension, or a dimension whose collection
        /// is null, the formula's collection is used as well.
        /// </summary>
        [JsonIgnore]
        public MaterialConstraintCollection MaterialConstraints =>
            (UseDimensionMaterialConstraints ? FormulaDimension?.MaterialConstraints : null) ?? FormulaMaterialConstraints;

        [JsonIgnore]
        public MainMaterialConstraintCollection MainMaterialConstraints =>
            (UseDimensionMaterialConstraints ? FormulaDimension?.MainMaterialConstraints : null) ?? FormulaMainMaterialConstraints;

        [JsonIgnore]
        public NutrientConstraintCollection NutrientConstraints =>
            (UseDimensionNutrientConstraints ? FormulaDimension?.NutrientConstraints : null) ?? FormulaNutrientConstraints;

        [JsonIgnore]
        public ConsolidatedMaterialConstraintCollection ConsolidatedMaterialConstraints =>
            (UseDimensionMaterialConstraints ? FormulaDimension?.ConsolidatedMaterialConstraints : null) ?? FormulaConsolidatedMaterialConstraints;

        [JsonIgnore]
        public ExternalMaterialConstraintCollection ExternalMaterialConstraints =>
            (UseDimensionMaterialConstraints ? FormulaDimension?.ExternalMaterialConstraints : null) ?? FormulaExternalMaterialConstraints;

        /// <summary>
        /// Like Analysis, this follows the dimension whenever one exists, without checking
        /// UseDimensionMaterialConstraints.
        /// </summary>
        [JsonIgnore] public ExternalMaterialValueCollection ExternalMaterialValues => FormulaDimension?.ExternalMaterialValues ?? FormulaExternalMaterialValues;

        [JsonIgnore]
        public InternalMaterialConstraintCollection InternalMaterialConstraints =>
            (UseDimensionMaterialConstraints ? FormulaDimension?.InternalMaterialConstraints : null) ?? FormulaInternalMaterialConstraints;

        [JsonIgnore]
        public EntityIngredientOverlaysCollection IngredientOverlays =>
            (UseDimensionMaterialConstraints ? FormulaDimension?.IngredientOverlays : null) ?? FormulaIngredientOverlays;

        [JsonIgnore]        
        public FormulaReferenceValuesOnTop ReferenceValuesOnTop
        {
            get
            {
                // Chosen by UseDimensionParameters and not by the material or nutrient flags, with
                // the same fallback to the formula's value.
                var rvot = (UseDimensionParameters ? FormulaDimension?.ReferenceValuesOnTop : null) ?? FormulaReferenceValuesOnTop;
                return rvot;
            }
            set
            {
                if (Equals(ReferenceValuesOnTop, value)) return;
                // With UseDimensionParameters on and no dimension, nothing is written, and the
                // getter keeps returning FormulaReferenceValuesOnTop; the notifications below
                // still fire.
                if (UseDimensionParameters)
                {
                    if (FormulaDimension != null) FormulaDimension.ReferenceValuesOnTop = value;
                }
                else FormulaReferenceValuesOnTop = value;
                // The reference visual totals are derived from these on-top values, so they are
                // notified before the property itself.
                NotifyOfPropertyChange(() => ReportReferenceVisualTotalAmount);
                NotifyOfPropertyChange(() => ReportReferenceVisualTotalBatch);
                NotifyOfPropertyChange(() => ReportReferenceVisualTotalWeight);
                NotifyOfPropertyChange(() => ReferenceValuesOnTop);
            }
        }

        // FloaterId

        [JsonIgnore]
        public int? FloaterId
        {
            // There is no fallback here: with the flag on and no dimension, FloaterId reads null
            // even when FormulaFloaterId holds a value, unlike FloaterTypeName.
            get => UseDimensionMaterialConstraints 
                ? FormulaDimension?.FloaterId 
                : FormulaFloaterId;
            set
            {
                // The comparison on int? is lifted, so null equals null, and null against any
                // number counts as a change.
                if (FloaterId == value) return;
                if (UseDimensionMaterialConstraints)
                {
                    if (FormulaDimension != null) FormulaDimension.FloaterId = value;
                }
                else FormulaFloaterId = value;
                // RecalculateTotalTo100Percent and LoadingSheetFloaterTypedId are notified because
                // they depend on the floater.
                NotifyOfPropertyChange(() => RecalculateTotalTo100Percent);
                NotifyOfPropertyChange(() => LoadingSheetFloaterTypedId);
                NotifyOfPropertyChange(() => FloaterId);
            }
        }


        // FloaterTypeName

        [JsonIgnore]
        public string FloaterTypeName
        {
            // Falls back to FormulaFloaterTypeName when the dimension is missing or its name is
            // null, even with the flag on.
            get => (UseDimensionMaterialConstraints ? FormulaDimension?.FloaterTypeName : null) ?? FormulaFloaterTypeName;

            set
            {
                // The ordinal comparison treats a change that differs only in letter case as a
                // real change.
                if (string.Equals(FloaterTypeName, value, StringComparison.Ordinal)) return;

                if (UseDimensionMaterialConstraints)
                {
                    if (FormulaDimension != null) FormulaDimension.FloaterTypeName = value;
                }
                else FormulaFloaterTypeName = value;

                NotifyOfPropertyChange(() => LoadingSheetFloaterTypedId);
                NotifyOfPropertyChange(() => FloaterTypeName);
            }
        }

        // FloaterIsConcentrate

        [JsonIgnore]
        public bool FloaterIsConcentrate
        {
            // The conditional yields a nullable bool, so a missing dimension gives null and the ??
            // returns FormulaFloaterIsConcentrate.
            get => (UseDimensionMaterialConstraints ? FormulaDimension?.FloaterIsConcentrate : null) ?? FormulaFloaterIsConcentrate;
            set
            {
                if (FloaterIsConcentrate == value) return;
                if (UseDimensionMaterialConstraints)
                {
                    if (FormulaDimension != null) FormulaDimension.FloaterIsConcentrate = value;
                }
                else FormulaFloaterIsConcentrate = value;
                NotifyOfPropertyChange(() => FloaterIsConcentrate);
            }
        }

        /// <summary>
        /// Built fresh on each read from FloaterTypeName and FloaterId, which is why both of their
        /// setters notify it.
        /// </summary>
        [JsonIgnore]
        public NorrorelTypedId LoadingSheetFloaterTypedId => NorrorelTypedId.Create(FloaterTypeName, FloaterId);


        [JsonIgnore]
        public bool SwingUseConstraints
        {
            get
            {
                // Either dimension flag routes this to the dimension. The trailing ?? returns
                // FormulaSwingUseConstraints when the dimension is absent or holds null, e.g.
                // material flag on and FormulaDimension null gives the formula's own setting.
                var useConstraints = (UseDimensionMaterialConstraints || UseDimensionNutrientConstraints
                        ? FormulaDimension?.SwingUseConstraints
                        : FormulaSwingUseConstraints)
                    ?? FormulaSwingUseConstraints;
                return useConstraints;
            }
            set
            {
                if (SwingUseConstraints == value) return;
                // The same either-flag rule as the getter decides where the value is written.
                if (UseDimensionMaterialConstraints || UseDimensionNutrientConstraints)
                {
                    if (FormulaDimension != null)
                        FormulaDimension.SwingUseConstraints = value;
                }
                else
                    FormulaSwingUseConstraints = value;
                // Runs whether or not a value was stored above, so the on-top swing parameter
                // follows the requested value, with VisualValue updated before Value.
                UseSwingConstraintsOnTop.VisualValue = value;
                UseSwingConstraintsOnTop.Value = value;
                NotifyOfPropertyChange(() => SwingUseConstraints);
            }
        }


        #endregion


        #endregion


        #region /-- Run-time system info --

        /// <summary>
        /// Static, so it is shared by every Formula instance and switches version text on or off
        /// for all of them at once.
        /// </summary>
        [JsonIgnore] public static bool UseRecipeVersions { get; set; }

        /// <summary>
        /// Three outcomes. Versions off gives an empty string. Versions on with Version 0 gives
        /// null. Otherwise, with Version 3, it gives "- " plus the translated version label, then "
        /// 3 ".
        /// </summary>
        [JsonIgnore]
        public virtual string VersionDisplayValue => UseRecipeVersions 
            ? Version != 0                        
                ? $"- {NorrorelTranslateToken.Field_Version.TokenTranslatedValue} {Version} "
                : null
                : string.Empty;

        /// <summary>
        /// Concatenation treats a null VersionDisplayValue as empty. With versions off this yields
        /// code, " - ", the description, " - ", then the translated site label and the site
        /// description. With Version 3, the version text sits before the site dash. CustomerId -1
        /// drops the customer part entirely.
        /// </summary>
        [JsonIgnore]
        public override string DisplayValue =>
            Code + " - " +
            DescriptionOrNoDescription + " " +
            VersionDisplayValue +
            "- " + BestmixToken.Field_Site.TokenTranslatedValue + " " + Site?.DescriptionOrNoDescription +
            (CustomerId == -1 ? "" : " - " + BestmixToken.Field_Customer.TokenTranslatedValue + " " + Customer?.DescriptionOrNoDescription);

        #endregion


        #region /-- Report --

        /// <summary>
        /// A Version of 0 is reported as null, so reports show no version rather than zero.
        /// </summary>
        [JsonIgnore]
        public virtual int? ReportVersion => Version != 0 ? Version : (int?)null;

        [JsonIgnore]
        public virtual int? ReportVersionValue => ReportVersion;

        /// <summary>
        /// Yields null when there is no customer, the customer has no locations, or no location
        /// matches LocationCode.
        /// </summary>
        [JsonIgnore]
        public BlobValueWithCodeDesc Location => Customer?.Locations?.GetByDomainKey(LocationCode);

        /// <summary>
        /// First tries the composite key built from AnimalGroupCode and ModelAnimalGroupName. If
        /// that finds nothing, it takes the first of the customer's animal groups whose Code
        /// matches AnimalGroupCode.
        /// </summary>
        [JsonIgnore]
        public BlobValueWithCodeDesc AnimalGroup => 
            (Customer?.AnimalGroups?.GetByDomainKey(OverwritableObject.CreateDomainKey(AnimalGroupCode, ModelAnimalGroupName)) 
                ?? Customer?.AnimalGroups?.FirstOrDefault(x => x.Code == AnimalGroupCode));


        /// <summary>
        /// These four lists are rebuilt on each read from their id lists through
        /// GetSelectedParameters; the UseDimensionParameters setter notifies all of them.
        /// </summary>
        [JsonIgnore]
        [ReportDataSourceCategory("Parameters")]
        public ParameterValueCollection ReportParameterValues => GetSelectedParameters(ReportParameterIds);

        [JsonIgnore]
        [ReportDataSourceCategory("Parameters")]
        public ParameterValueCollection ReportInputParameterValues => GetSelectedParameters(ReportInputParameterIds);
        [JsonIgnore]
        [ReportDataSourceCategory("Parameters")]
        public ParameterValueCollection ReportResultParameterValues => GetSelectedParameters(ReportResultParameterIds);

        [JsonIgnore]
        [ReportDataSourceCategory("Parameters")]
        public ParameterValueCollection ReportParameterOnTopValues => GetSelectedParameters(ReportParameterOnTopIds);

        /// <summary>
        /// Reads straight through ReportData, so it is notified whenever ReportData is replaced.
        /// </summary>
        [JsonIgnore]
        [ReportDataSourceCategory("Parameters")]
        public ParameterValueCollection ReportMainParameterValues => ReportData.MainParameterValues;

        // ReportData
        public ReportFormulaData ReportData
        {
            get => _reportData;
            set
            {
                // Assigning an equal report data object changes nothing and raises no
                // notifications.
                if (Equals(_reportData, value)) return;
                _reportData = value;
                // Every property that forwards a value out of ReportData is notified, so bindings
                // pick up the new object's values.
                NotifyOfPropertyChange(() => ReportMainParameterValues);
                NotifyOfPropertyChange("Bestmix.Domain.DomainObjectInterfaces.IHasReportData.ReportData");

                NotifyOfPropertyChange(() => ReportLoadingSheet);
                NotifyOfPropertyChange(() => ReportMoistureSheet);

                // /-- Forwarded/mapped properties uit reportdata
                NotifyOfPropertyChange(() => ReportMaterialAnalysis);
                NotifyOfPropertyChange(() => ReportIngredientPricelistId);
                NotifyOfPropertyChange(() => ReportIngredientPricelist);
                NotifyOfPropertyChange(() => ReportIngredientPricelist2Id);
                NotifyOfPropertyChange(() => ReportIngredientPricelist2);
                NotifyOfPropertyChange(() => ReportIngredientPricelist3Id);
                NotifyOfPropertyChange(() => ReportIngredientPricelist3);

                NotifyOfPropertyChange(() => ReportTotalPrice);
                NotifyOfPropertyChange(() => ReportTotalPrice2);
                NotifyOfPropertyChange(() => ReportTotalPrice3);
                NotifyOfPropertyChange(() => ReportTotalPricePerPriceWeightUnit);
                NotifyOfPropertyChange(() => ReportTotalPricePerPriceWeightUnit2);
                NotifyOfPropertyChange(() => ReportTotalPricePerPriceWeightUnit3);

                NotifyOfPropertyChange(() => ReportSubFormulas);
                NotifyOfPropertyChange(() => ReportData);
                
            }
        }

        /// <summary>
        /// Explicit interface implementation that forwards to the typed ReportData property.
        /// </summary>
        IReportData IHasReportData.ReportData
        {
            get => ReportData;
            set
            {
                if (Equals(ReportData, value)) return;
                // The cast uses as, so an IReportData that is not a ReportFormulaData makes
                // ReportData null.
                ReportData = value as ReportFormulaData;
                NotifyOfPropertyChange("Bestmix.Domain.DomainObjectInterfaces.IHasReportData.ReportData");
            }
        }

        /// <summary>
        /// Both sheets come straight from ReportData and are refreshed by its setter's
        /// notifications.
        /// </summary>
        [JsonIgnore]
        public List<ReportLoadingSheetRow> ReportLoadingSheet => ReportData.ReportLoadingSheet;

        [JsonIgnore]
        public List<ReportLoadingSheetRow> ReportMoistureSheet => ReportData.ReportMoistureSheet;

        /// <summary>
        /// Setting any one of the three batch-weight overrides forces batch-weight mode. E.g. only
        /// OverrideLoadingSheetBatchWeightStep set to 50 yields the BatchWeight name, whatever
        /// LoadingSheetCompositionByName holds.
        /// </summary>
        [JsonIgnore]
        public string OverrideLoadingSheetCompositionByName =>
            OverrideLoadingSheetBatchWeightFrom == null &&
            OverrideLoadingSheetBatchWeightTill == null &&
            OverrideLoadingSheetBatchWeightStep == null
                ? LoadingSheetCompositionByName
                : BestmixLoadingSheetCompositionBy.BatchWeight.Name;

        /// <summary>
        /// In number-of-animals mode the animal count is widened to double, and null stays null.
        /// Otherwise the override wins over the base value, e.g. override null and
        /// LoadingSheetBatchWeightFrom 500 gives 500.
        /// </summary>
        [JsonIgnore]
        public double? LoadingSheetReportFrom => OverrideLoadingSheetCompositionByName == BestmixLoadingSheetCompositionBy.NumberOfAnimals.Name
            ? LoadingSheetNumberOfAnimalsFrom != null
                ? (double) LoadingSheetNumberOfAnimalsFrom
                : (double?) null
            : OverrideLoadingSheetBatchWeightFrom ?? LoadingSheetBatchWeightFrom;

        /// <summary>
        /// Same choice as LoadingSheetReportFrom, applied to the upper bound.
        /// </summary>
        [JsonIgnore]
        public double? LoadingSheetReportTill => OverrideLoadingSheetCompositionByName == BestmixLoadingSheetCompositionBy.NumberOfAnimals.Name
            ? LoadingSheetNumberOfAnimalsTill != null
                ? (double)LoadingSheetNumberOfAnimalsTill
                : (double?) null
            : OverrideLoadingSheetBatchWeightTill ?? LoadingSheetBatchWeightTill;

        /// <summary>
        /// Same choice as LoadingSheetReportFrom, applied to the step size.
        /// </summary>
        [JsonIgnore]
        public double? LoadingSheetReportStep => OverrideLoadingSheetCompositionByName == BestmixLoadingSheetCompositionBy.NumberOfAnimals.Name
            ? LoadingSheetNumberOfAnimalsStep != null 
                ? (double)LoadingSheetNumberOfAnimalsStep
                : (double?) null
            : OverrideLoadingSheetBatchWeightStep ?? LoadingSheetBatchWeightStep;


        /// <summary>
        /// The visual variants ignore the overrides: the mode comes from
        /// LoadingSheetCompositionByName itself, and batch-weight mode reads the visual batch
        /// weight values.
        /// </summary>
        [JsonIgnore]
        public double? VisualLoadingSheetReportFrom => LoadingSheetCompositionByName == BestmixLoadingSheetCompositionBy.NumberOfAnimals.Name
            ? LoadingSheetNumberOfAnimalsFrom != null 
                ? (double)LoadingSheetNumberOfAnimalsFrom
                : (double?) null
            : VisualLoadingSheetBatchWeightFrom;

        [JsonIgnore]
        public double? VisualLoadingSheetReportTill => LoadingSheetCompositionByName == BestmixLoadingSheetCompositionBy.NumberOfAnimals.Name
            ? LoadingSheetNumberOfAnimalsTill != null
                ? (double)LoadingSheetNumberOfAnimalsTill
                : (double?) null
            : VisualLoadingSheetBatchWeightTill;

        [JsonIgnore]
        public double? VisualLoadingSheetReportStep => LoadingSheetCompositionByName == BestmixLoadingSheetCompositionBy.NumberOfAnimals.Name
            ? LoadingSheetNumberOfAnimalsStep != null
                ? (double)LoadingSheetNumberOfAnimalsStep
                : (double?) null
            : VisualLoadingSheetBatchWeightStep;


        #region /-- Reference information as part of report --

        /// <summary>
        /// Hidden as null unless the current permission set allows prices to be shown.
        /// </summary>
        [JsonIgnore]
        public double? ReportReferenceVisualTotalPriceOnProduct =>
            PermissionSet.Current.ShowPrices ? ReferencePricesOnTop.ReferenceVisualTotalPriceOnProduct : (double?)null;

        /// <summary>
        /// Prefers VisualTotalWeight. When that is null, it uses the on-top weight's visual value
        /// converted to a nullable double, and stays null if the on-top object is missing.
        /// </summary>
        [JsonIgnore]
        public double? ReportTotalWeight =>
            VisualTotalWeight ?? VisualTotalWeightOnTop?.VisualValue.ToNullableDouble();

        #endregion

        #endregion

    }
}
