/*
 * Builds one solver sub-model for an entity that can be optimized. The constructor reads the
 * application settings from the shared business services and keeps them in fields. BuildSubModel
 * first rejects entities that cannot be optimized and converts include overlay prices into the
 * working currency and price-weight unit. It then creates the variables and adds the entity and
 * include constraints in a fixed order. Any failure is left in subModel.Error and the method
 * returns null instead of throwing. Small helpers classify relax types by cost and sub-optimality,
 * and pick the optimization-on level for concentrates.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.SharedFunctions;
using Norrorel.Framework.Tracking;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Customer;
using Bestmix.Domain.Blobs.Swing;
using Bestmix.Domain.Blobs.Swing.Constraints;
using Bestmix.Domain.Blobs.Swing.Deviations;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Optimization;
using Bestmix.Optimization.Solvers;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Business.Solver
{
    public sealed partial class Optimizer
    {
        #region Constants & static readonly

        private const double _tol = 0.000001d;
        private const double _bigM = 1000d;
        #endregion

        private readonly IBestmixSharedBusinessServices _businessServices;
        public UnitConverter UnitConverter { get; }
        private readonly UnitConverterPrice _unitConverterPrice;
        private readonly NutrientExpressionHelper _nutrientExpressionHelper;
        private readonly int? _referenceExternalConstraintId;
        private readonly IDictionary<int, ExternalConstraint> _externalConstraintsById;
        private readonly Dictionary<int, Nutrient> _nutrientsById;
        private readonly int? _overrideCurrencyId;
        private readonly int? _overridePriceWeightUnitId;
        private readonly int? _nutrientDryMatterId;
        private readonly int? _nutrientMoistureId;
        private readonly bool _rationUseSubRecipeOverlayPriceDuringOptimization;
        private readonly bool _rationReportUnavailableMaterials;
        private readonly bool _recipeReportUnavailableMaterials;
        private readonly bool _productionOrderReportUnavailableMaterials;
        private readonly bool _isRootOptimization;
        private readonly HasMinMaxLowerUpperLimit _hasMaterialMinMaxLowerUpperLimit;
        private readonly HasMinMaxLowerUpperLimit _hasMinMaxLowerUpperLimit;

        /// <summary>
        /// Working data set captured once at construction; BuildSubModel reads WorkingDataSet again
        /// from the business services into a local variable rather than using this field.
        /// </summary>
        private readonly WorkingDataSet _wds;

        /// <summary>
        /// Flags the configured dry matter and moisture nutrients and builds two limit helpers; the
        /// flags are set on the Nutrient objects inside the caller's dictionary, so anyone else
        /// holding that dictionary sees them too.
        /// </summary>
        public Optimizer(IBestmixSharedBusinessServices businessServices, UnitConverter unitConverter, UnitConverterPrice unitConverterPrice, IDictionary<int, ExternalConstraint> externalConstraintsById, Dictionary<int, Nutrient> nutrientsById, OptimizationType optimizationType, int? overrideCurrencyId = null, int? overridePriceWeightUnitId = null, bool? useLocalLowerUpperLimits = null)
        {
            _businessServices = businessServices;
            _wds = _businessServices.WorkingDataSet;
            UnitConverter = unitConverter;
            _unitConverterPrice = unitConverterPrice;
            _nutrientExpressionHelper = new NutrientExpressionHelper(_businessServices);
            var appSettings = _businessServices.ApplicationSettings;
            _referenceExternalConstraintId = appSettings.ReferenceExternalConstraintId;
            _externalConstraintsById = externalConstraintsById;
            _nutrientsById = nutrientsById;
            _nutrientDryMatterId = appSettings.SystemNutrientDryMatterId; // If defined, this nutrient contains a percentage and needs to take some percentages into account (if the used ingredient is not hundred percent dry matter).
            // Indexing the dictionary directly throws KeyNotFoundException when the configured dry
            // matter id is not one of the supplied nutrients.
            if (_nutrientDryMatterId.HasValue)
                _nutrientsById[_nutrientDryMatterId.Value].RecalculateDryMatter = true;
            _nutrientMoistureId = appSettings.SystemNutrientMoistureId; // If defined, this nutrient contains a percentage and needs to take some percentages into account (if the used ingredient is not hundred percent moisture).
            // The moisture nutrient gets the same RecalculateDryMatter flag as dry matter, with
            // the same lookup rule.
            if (_nutrientMoistureId.HasValue)
                _nutrientsById[_nutrientMoistureId.Value].RecalculateDryMatter = true;
            _rationUseSubRecipeOverlayPriceDuringOptimization = appSettings.RationUseSubRecipeOverlayPriceDuringOptimization;
            _rationReportUnavailableMaterials = appSettings.RationReportMaterialAvailability;
            _recipeReportUnavailableMaterials = appSettings.RecipeReportMaterialAvailability;
            _productionOrderReportUnavailableMaterials = appSettings.ProcisionReportUnavailableMaterials;
            // Two helpers are built with identical arguments so that BuildSubModel can switch
            // ApplyMinMaxRestrictions on the material helper alone, while both share the excluded
            // limit type.
            _hasMaterialMinMaxLowerUpperLimit = new HasMinMaxLowerUpperLimit(_businessServices, optimizationType, useLocalLowerUpperLimits);
            _hasMinMaxLowerUpperLimit = new HasMinMaxLowerUpperLimit(_businessServices, optimizationType, useLocalLowerUpperLimits);
            // A root optimization later turns off swing constraints and skips declaration
            // constraints in BuildSubModel.
            _isRootOptimization = optimizationType.IsRoot();
            _overrideCurrencyId = overrideCurrencyId;
            _overridePriceWeightUnitId = overridePriceWeightUnitId;
        }

        /// <summary>
        /// Some relaxes need a very high costs. Others don't. For example, if you don't want to meet
        /// the lowerlimit of a directive anymore, it doesn't need to cost anything to set it to zero again.
        /// But if you want to meet the lowerlimit of a directive, it needs to cost a lot
        /// because otherwise the model wouldn't prioritize the nutrient.
        /// </summary>
        /// <param name="relaxType"></param>
        /// <returns></returns>
        private bool RelaxNeedsHighCost(RelaxType relaxType)
        {
            return relaxType != RelaxType.None // If you want to un-relax, you wish to set a nutrient to zero. That doesn't need a high cost. This is priority number 1. 
                   && relaxType != RelaxType.Hard; // If you want to meet a directive (hard), you don't mind extra costs. This is priority number 2.
                                                   // The remaining priorities don't need a very high costs.
        }

        /// <summary>
        /// True for every relax type except None, Hard, UpperLimitLower and LowerLimitHigher, so
        /// those last two still count as high cost in RelaxNeedsHighCost but are not treated as
        /// sub-optimal.
        /// </summary>
        private bool RelaxIsSubOptimal(RelaxType relaxType)
        {
            return
                relaxType != RelaxType.None
                && relaxType != RelaxType.Hard
                && relaxType != RelaxType.UpperLimitLower
                && relaxType != RelaxType.LowerLimitHigher;
        }
        #region Build
        /// <summary>
        /// Returns the created solver columns, or null with subModel.Error set; the optional
        /// dictionaries and collections are only passed on to the variable and constraint builders.
        /// </summary>
        public List<SolverColumn> BuildSubModel(SolverModel model, SolverSubModel subModel, int? mappedDimensionId, ICanOptimize mainEntity, bool relative, bool absolutePrice, bool setPriceMainLevel, ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, PriceData>>>> pricesCacheByCustomerSiteAndPriceListId, List<IngredientAnalysisValues> analysis, double toleranceOnTotal, bool applySwingConstraints, int fixedCompositionScaleFactor = 1, bool applyIntegerConstraintsDuringOptimization = true, bool applyProductionParameters = true, bool applyMaterialMinMaxRestrictions = true, int? excludedLimitTypeId = null, bool addPrefix = false, bool pricesWithCosts = true, HashSet<NorrorelTypedId> optimizableRecipesThatOccurMultipleTimes = null, ConcurrentBag<SolverColumnsForFormula> allSolverColumnsForIncludedRecipesThatOccurMultipleTimes = null, ConcurrentDictionary<SolverVariable, (int? IncludeNorrorelId, int Year, int CustomerSiteId, double Price, double VisualOverlayPrice)> overlayPrices = null, List<SlackMaterialConstraint> slackMaterialConstraints = null, Func<NorrorelTypedId, NorrorelTypedId> determineMaterialTypedIdGroup = null, ConcurrentDictionary<RestartLocalMaterialKey, RestartLocalMaterialData> restartLocalMaterialDatas = null, ConcurrentDictionary<RestartLocalMaterialKey, RestartLocalSwingData> restartLocalMaterialSwingDatas = null, ConcurrentDictionary<RestartLocalConsolidatedMaterialKey, RestartLocalConsolidatedMaterialData> restartLocalConsolidatedMaterialDatas = null, ConcurrentDictionary<RestartLocalNutrientKey, RestartLocalNutrientData> restartLocalNutrientDatas = null, ConcurrentDictionary<RestartLocalNutrientKey, RestartLocalSwingData> restartLocalNutrientSwingDatas = null, SwingDeviations swingDeviations = null, List<FormulaNoRelaxConstraint> formulaNoRelaxConstraints = null, ConcurrentQueue<FormulaMessageRow> unavailableMaterialsToReport = null, MaterialDiscountsCollection materialDiscounts = null, Dictionary<int, List<Contract>> contractsByIngredientId = null)
        {
            // At least one material constraint must be in use, otherwise there is nothing to mix.
            if (!mainEntity.MaterialConstraints.Any(x => x.Use))
            {
                subModel.Error = new TokenWithParameters(BestmixToken.ErrMsg_CannotOptimizeNoMaterials);
                return null;
            }
            // An absolute (non-percentual) formula cannot be combined with evaporation-till.
            if (!mainEntity.IsPercentual && mainEntity.HasEvaporationTill)
            {
                subModel.Error = new TokenWithParameters(BestmixToken.ErrMsg_OptimizeAbsoluteFormulaAndEvaporationTill);
                return null;
            }

            // These settings are stored on the shared helper instances and stay in effect until
            // the next BuildSubModel call on this optimizer overwrites them.
            _hasMaterialMinMaxLowerUpperLimit.ApplyMinMaxRestrictions = applyMaterialMinMaxRestrictions;
            _hasMaterialMinMaxLowerUpperLimit.ExcludedLimitTypeId = excludedLimitTypeId;
            _hasMinMaxLowerUpperLimit.ExcludedLimitTypeId = excludedLimitTypeId;

            // Groups the no-relax constraints by formula into sets of (RelaxType,
            // DomainKeyConstraint); grouping keeps the keys unique and the set drops repeated
            // pairs, and a null input gives a null dictionary.
            var formulaNoRelaxConstraintsDictionary = formulaNoRelaxConstraints
                ?.GroupBy(x => x.FormulaTypedId)
                .ToDictionary(x => x.Key, x => x.Select(y => (y.RelaxType, y.DomainKeyConstraint)).ToHashSet());

            var wds = _businessServices.WorkingDataSet;

            // Create single overlayprice values and convert if units are changed
            foreach (var include in mainEntity.Includes.OfType<IHasHistoricalPriceData>())
            {
                // Only includes with a historical price and no visual overlay price get a computed
                // override; the price goes from the include's currency to base, then to the
                // override or working currency.
                if (((IHasHistoricalPrice)include).HasHistoricalPrice && include.VisualOverlayPrice == null)
                {
                    var overlayPriceValueInBaseUnit = UnitConverter.ConvertValueFromUnitToBase(include.TotalPriceOnProduct, include.CurrencyId, false);
                    var overlayPriceValue = UnitConverter.ConvertValueFromBaseToUnit(overlayPriceValueInBaseUnit, _overrideCurrencyId ?? wds.CurrencyId, false);

                    // Dividing by the base-to-unit factor of 1 gives a price per price-weight
                    // unit, e.g. a converted price of 250 with a factor of 1000 becomes 0.25.
                    var priceWeightFactor = UnitConverter.ConvertValueFromBaseToUnit(1, _overridePriceWeightUnitId ?? wds.PriceWeightUnitId, false);
                    include.VisualOverlayPriceOverride = overlayPriceValue / priceWeightFactor;
                }
                else
                {
                    // Clearing the override keeps a value from an earlier build from lingering on
                    // includes that no longer qualify.
                    include.VisualOverlayPriceOverride = null;
                }
            }

            // Integer constraints stay on only if the caller asked for them, the working data set
            // does not set them to false (null still allows them), and the integer optimization
            // feature is permitted.
            applyIntegerConstraintsDuringOptimization &= wds.ApplyIntegerConstraintsDuringOptimization != false && _businessServices.Context.Permissions.HasFeature(BestmixFeature.IntegerOptimization);

            if (_isRootOptimization)
                applySwingConstraints = false;

            using (var timer = new StopWatchTimer("Optimizer.BuildModel END", NorrorelTrackCategory.Optimization))
            {
                timer.IntermediateResult("Optimizer.BuildModel START");
                var originalCostsSelections = new List<(string ConstraintOriginFormulaTypedIdAsStringWithQuotes, NorrorelTypedId MainEntityTypedId, bool OverlayPriceForSubs, bool IgnoreUpperLimit, bool IgnoreLowerLimit, bool ApplyConstraintByProxyFormulaCollection)>();
                var restartLocalPriceCalculationData = new List<Tuple<string, NorrorelTypedId>>();
                var restartLocalCostCalculationData = new List<Tuple<string, NorrorelTypedId>>();
                // For example, mapped dimension 5 gives the prefix "Dim_5_"; without a dimension
                // the prefix is null.
                var variablePrefix = mappedDimensionId.HasValue ? $"Dim_{mappedDimensionId}_" : null;

                // The objective factor is set on the sub-model before any variables are created.
                DetermineObjectiveFactor(subModel, mainEntity, absolutePrice);

                // Null when swings are disabled or the entity has none; otherwise holds the active
                // swing constraints that have a minimum or maximum, keyed by material (a repeated
                // material id makes ToDictionary throw).
                var swingConstraintsPerMaterialTypedId = !applySwingConstraints || mainEntity.SwingConstraints?.MaterialConstraints == null ? null :
                    mainEntity.SwingConstraints.MaterialConstraints
                        .Where(x => (x.Minimum != null || x.Maximum != null) && x.Active)
                        .ToDictionary(x => x.MaterialTypedId, x => x);

                timer.IntermediateResult("Optimizer.BuildModel CreateVariables START");
                // originalCostsSelections and the restart lists are empty when passed in, so any
                // entries the constraint loop below visits are added by CreateVariables.
                var variables = CreateVariables(subModel, mappedDimensionId, mainEntity, mainEntity, null, null, 0, "", mainEntity, null, false, false, false, [], false, swingConstraintsPerMaterialTypedId, pricesCacheByCustomerSiteAndPriceListId, analysis, originalCostsSelections, restartLocalPriceCalculationData, restartLocalCostCalculationData, relative, absolutePrice, setPriceMainLevel, false, false, addPrefix, variablePrefix, pricesWithCosts, optimizableRecipesThatOccurMultipleTimes, allSolverColumnsForIncludedRecipesThatOccurMultipleTimes, overlayPrices, determineMaterialTypedIdGroup, restartLocalMaterialDatas, restartLocalMaterialSwingDatas, unavailableMaterialsToReport, materialDiscounts, contractsByIngredientId);
                timer.IntermediateResult("Optimizer.BuildModel CreateVariables END");

                // Stops before adding constraints if variable creation reported an error.
                if (subModel.Error != null) return null;

                CreatePhytaseEnzymeVariablesAndConstraints(model, subModel, variables, mainEntity, relative);

                AddReferenceNutrientObjective(model, subModel, variables, mainEntity);

                // Slack material constraints are looked up by their material constraint; two
                // entries with the same material constraint make ToDictionary throw.
                var materialConstraintByMaterialConstraint = slackMaterialConstraints?.ToDictionary(x => x.MaterialConstraint);

                timer.IntermediateResult("Optimizer.BuildModel CreateEntityConstraints START");
                var mainEntityTypedId = mainEntity.GetTypedId();
                // The main entity gets constraints over all variables and the swing constraints,
                // while each include only sees the variables it uses, found through UsedByEntity,
                // and gets no swing constraints.
                foreach (var norrorelTypedIds in originalCostsSelections)
                {
                    var selfOrInclude = mainEntity.GetSelfOrInclude(norrorelTypedIds.MainEntityTypedId);
                    var isMainEntity = norrorelTypedIds.MainEntityTypedId == mainEntityTypedId;
                    CreateConstraints(model, subModel, variables, isMainEntity ? variables : variables.Where(x => x.UsedByEntity(norrorelTypedIds.ConstraintOriginFormulaTypedIdAsStringWithQuotes, norrorelTypedIds.MainEntityTypedId)).ToList(), mainEntity, norrorelTypedIds.ConstraintOriginFormulaTypedIdAsStringWithQuotes, selfOrInclude, mappedDimensionId, isMainEntity ? swingConstraintsPerMaterialTypedId : null, norrorelTypedIds.OverlayPriceForSubs, relative, norrorelTypedIds.IgnoreUpperLimit, norrorelTypedIds.IgnoreLowerLimit, norrorelTypedIds.ApplyConstraintByProxyFormulaCollection, applyIntegerConstraintsDuringOptimization, applyProductionParameters, addPrefix, variablePrefix, materialConstraintByMaterialConstraint, restartLocalMaterialDatas, restartLocalMaterialSwingDatas, restartLocalConsolidatedMaterialDatas, restartLocalNutrientDatas, restartLocalNutrientSwingDatas, applySwingConstraints, swingDeviations, formulaNoRelaxConstraintsDictionary, fixedCompositionScaleFactor);

                    // The first include that fails ends the build, so later includes get no
                    // constraints.
                    if (subModel.Error != null) return null;
                }

                // Target optimization adds target constraints for every nutrient constraint except
                // the in-concentrate type.
                if (mainEntity.OptimizationType == BestmixFormulaOptimizationType.Target)
                    CreateTargetConstraints(subModel, variables, mainEntity, mainEntity, mappedDimensionId, mainEntity.NutrientConstraints.Where(x => x.ConstraintTypeName != BestmixFormulaNutrientValueType.InConcentrate.Name).ToList(), relative, variablePrefix);

                CreatePhytateNutrientConstraints(subModel, variables, mainEntity, mainEntity, mappedDimensionId, variablePrefix);
                if (!_isRootOptimization)
                    // Declarations are intended to control the actual result of the animal individual, although some directive rules also apply to formulas (mixes). Therefore, the declarations may not be considered when determining a sub result.
                    CreateDeclarationConstraints(model, subModel, mappedDimensionId, mainEntity, variables, toleranceOnTotal, variablePrefix, subModel.SubOptimal, formulaNoRelaxConstraintsDictionary);

                // Catches an error reported by the phytate or declaration steps before the total
                // constraint is added.
                if (subModel.Error != null) return null;
                // When the total is handled on a sub level, no total constraint is added for the
                // main entity here.
                if (!mainEntity.HasTotalOnSub)
                    CreateTotalConstraint(subModel, mainEntity, mappedDimensionId, variables, toleranceOnTotal, variablePrefix, null);

                // Partial evaporation material constraints are added last, after the total
                // constraint.
                CreatePartialEvaporationMaterialConstraints(subModel, mainEntity, mappedDimensionId, variables, variablePrefix);
                timer.IntermediateResult("Optimizer.BuildModel CreateEntityConstraints END");
                return variables;
            }
        }

        /// <summary>
        /// Only a formula formulated as a concentrate uses its own optimization-on setting; any
        /// other formula falls back to OptimizationOnTotal.
        /// </summary>
        private BestmixFormulaOptimizationOn OptimizationOn(ICanOptimize mainEntity)
        {
            return mainEntity.FormulateAsConcentrate
                ? mainEntity.OptimizationOn // The other formula is concentrate? Then the optimization on rule must be respected for interaction.
                : BestmixFormulaOptimizationOn.OptimizationOnTotal; // Optimization on level is only applicable for interaction of concentrates. Therefore, implicitly use OptimizationOnTotal.
        }
        #endregion
    }
}
