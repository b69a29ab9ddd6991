/*
 * Builds one solver model for a set of production orders, solves it and writes either the solution
 * or an error token into the result object that the caller passes in. Each order is first checked
 * and then turned into solver columns and constraints. Constraints that span orders come next: lot
 * quantities, material quantities, production-rule priorities, storage-bin outloading and an
 * optional caller hook. The model is then committed, given its objective, solved and mapped back.
 * Product customer ids, material Use flags and constraints, and product compositions are changed
 * for the run and restored afterwards. Small static helpers select stacked bins and lots under
 * negative constraints.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Tracking;
using Bestmix.Business.Helpers.Procision.Lots;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Calculation;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Business.Solver;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Exceptions;
using Bestmix.Optimization.Solvers;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Business.Helpers.Procision.ProductionOrders;

public partial class ProductionOrdersOptimizer
{
    /// <summary>
    /// Reports failures mostly through productionOrdersOptimizeResult.Token rather than by
    /// throwing. A NorrorelException with the GurobiOptimization code is rethrown, and any other
    /// NorrorelException raised while the model is built becomes a token. If the token is already
    /// set on entry, whether by the caller or by the checks below, the model is never built, but
    /// customer ids are still restored at the end. The optional trailing parameters may be null;
    /// the lot, material and consolidated constraint collections only add constraints when they are
    /// given.
    /// </summary>
    public async Task Optimize(
      int? ingredientPricelistId,
      IDictionary<int, Product> productsById,
      ConcurrentDictionary<int, ProductionOrder> productionOrdersById,
      Dictionary<int, Lot> allLotsById,
      IDictionary<int, ProductionOrderTemplate> productionOrderTemplatesById,
      BestmixFormulaOptimizationType optimizationType,
      Dictionary<int, ExternalConstraint> originalExternalConstraintsById,
      Dictionary<int, Nutrient> nutrientsById,
      List<FormulaNoRelaxConstraint> formulaNoRelaxConstraints,
      bool absolutePrice,
      bool allowMultilevel,
      List<ProductionOrder> productionOrders,
      List<ProductionRule> productionRules,
      ISolver solver,
      FormulaCache formulaCache,
      ProductionOrdersOptimizerOptimizeResult productionOrdersOptimizeResult,
      Dictionary<int, Dictionary<int, DeclarationIngredient>>
      declarationIngredientsByIdByDeclarationSetId = null,
      Dictionary<int, Dictionary<int, DeclarationCategory>>
      declarationCategoriesByIdByDeclarationSetId = null,
      Dictionary<int, DeclarationSet> declarationSetsById = null,
      Dictionary<int, LayoutComponent> layoutComponentsById = null,
      MaterialConstraintCollection? productionOrderLotConstraints = null,
      MaterialConstraintCollection? productionOrderMaterialConstraints = null,
      ConsolidatedMaterialConstraintCollection? productionOrderConsolidatedMaterialConstraints = null,
      double? allowedDeviation = null,
      ProductionOrdersOptimizerSettings? optimizerSettings = null,
      Action<SolverModel, SolverSubModel, Dictionary<int, List<SolverColumn>>>? createExtraConstraints = null)
    {
        // Maps product id to its original customer id so the loop at the end of the method can put
        // each value back after the run.
        var originalProductCustomerIdMap = new Dictionary<int, int>();
        // Only products whose customer is not -1 are recorded and cleared. For example, product 5
        // with customer 12 is stored as 5→12, set to -1 for the run, and set back to 12 at the
        // end. Products already at -1 are left out and are never touched.
        foreach (var keyValuePair in productsById.Where(x => x.Value.CustomerId != -1))
        {
            originalProductCustomerIdMap.Add(keyValuePair.Key, keyValuePair.Value.CustomerId);
            keyValuePair.Value.CustomerId = -1;
        }
        // Least cost per reference nutrient needs a valid reference nutrient and value on every
        // order, and allows only production rules of the Allowed subtype. The first failing check
        // sets the token, and no model is built.
        if (optimizationType == BestmixFormulaOptimizationType.LeastCostPerRefNutr)
        {
            if (productionOrders.Any(x => !x.HasValidReferenceNutrientAndValue))
                productionOrdersOptimizeResult.Token = new TokenWithParameters(BestmixToken.ErrMsg_OptimizeNotPossibleNoValidReferenceNutrientOptimizeMinPricePerRefNutr);
            else if (productionRules.Any(x => x.RuleSubType != BestmixProductionRuleSubType.Allowed))
                productionOrdersOptimizeResult.Token = new TokenWithParameters(BestmixToken.ErrMsg_OptimizeNotPossibleProductionRuleOptimizeMinPricePerRefNutr);
        }

        // Everything that builds and solves the model runs only when no error token exists yet.
        if (productionOrdersOptimizeResult.Token == null)
        {
            // The timer's own label is logged when it is disposed, which closes the timing of the
            // whole optimization. The IntermediateResult calls mark the steps in between.
            using (var stopWatchTimer = new StopWatchTimer("ProductionOrdersOptimizer.Optimize END", NorrorelTrackCategory.Optimize))
            {
                stopWatchTimer.IntermediateResult("ProductionOrdersOptimizer.Optimize START");
                // The list is cloned before its relax types are converted to the internal form, so
                // the caller's list keeps its user relax types. The clone is converted back to
                // user types after solving.
                if (formulaNoRelaxConstraints != null)
                {
                    formulaNoRelaxConstraints = NorrorelCloner.Clone(formulaNoRelaxConstraints);
                    ConvertRelaxTypesToInternal(allowMultilevel, formulaNoRelaxConstraints);
                }
                var applicationSettings = _businessServices.ApplicationSettings;
                // Flat list of every lot. The storage-bin, exhaustive-lot, consecutive-lot and
                // FIFO/FEFO steps all read it.
                var allLots = allLotsById.Values.ToList();
                // These three values stay null unless a StorageBinOutloading rule exists and at
                // least one bin with a positive outlet holds two or more lots. They are passed as
                // they are to the per-order outloading constraints and to SolutionModel.
                Dictionary<int, StorageBin> storageBinsById = null;
                List<IGrouping<int, Lot>> lotGroupedByStorageBin = null;
                Dictionary<int, List<LotPartExt>> lotPartsByStorageBins0 = null;
                // Storage-bin outloading data is prepared only when a rule of that subtype is
                // present.
                if (productionRules.Any(x => x.DomainSubTypeName == BestmixProductionRuleSubType.StorageBinOutloading.Name))
                {
                    var storageBinIds = allLots.Where(x => x.StorageBinId.HasValue).Select(x => x.StorageBinId.Value).Distinct().ToList();
                    if (storageBinIds.Any())
                    {
                        // Loads the storage bins of all lots that sit in a bin.
                        var storageBins = await _businessServices.DomainObjectCache.Cache<StorageBin>(storageBinIds);
                        // Only bins that have a StartOutlet value are kept, so a bin without one
                        // is later found missing and skipped.
                        storageBinsById = storageBins.Where(x => x.StartOutlet.HasValue).ToDictionary(x => x.Id);
                        // The rest of the preparation runs only if some bin has an outlet above
                        // zero.
                        if (storageBinsById.Values.Any(x => x.StartOutlet > 0))
                        {
                            // Lots in a bin, ordered by Available ascending. The order is kept
                            // inside each group, so the lot parts are worked out over lots in that
                            // order.
                            var orderedLots = allLots.Where(IsStockOrderOutloading).OrderBy(x => x.Available);
                            // A bin is kept only when it holds two or more lots.
                            lotGroupedByStorageBin = orderedLots.GroupBy(x => x.StorageBinId.Value).Where(HasStackedLotsInStorageBins).ToList();// zowel fillingstorageBins als outloadingstorageBins hebben stacked lots
                            if (lotGroupedByStorageBin.Any())
                            {
                                lotPartsByStorageBins0 = new Dictionary<int, List<LotPartExt>>();
                                foreach (var group in lotGroupedByStorageBin)
                                {
                                    var storageBinId = group.Key;
                                    var lots = group.ToList();
                                    // The lookup gives null for a bin that was dropped for lacking
                                    // a StartOutlet, and such a bin gets no lot parts.
                                    var storageBin = storageBinsById.GetValueForKey(storageBinId);
                                    if (storageBin != null)
                                    {
                                        // StartOutlet is compared with _tol rather than zero, so a
                                        // value within the tolerance counts as no outlet and the
                                        // bin gets no lot parts.
                                        if (storageBin.StartOutlet > _tol)
                                        {

                                            // Lot parts for the bin are wrapped as LotPartExt and
                                            // keyed by bin id.
                                            var lotParts0 = UnloadingHelper.DetermineLotParts(storageBin, lots).Select(x => new LotPartExt(x)).ToList();
                                            lotPartsByStorageBins0.Add(storageBinId, lotParts0);
                                        }
                                    }
                                }
                            }
                        }
                       
                    }
                }
                stopWatchTimer.IntermediateResult("ProductionOrdersOptimizer.Optimize Create SolverModel");

                // The solver option text from the application settings is passed by ref to each of
                // the following calls, so a call can change the value that the later calls and
                // CreateSolverModel see.
                var blobAnalyticsResult = applicationSettings.ProcisionOptimizationSolverOptions;
                SolverHelper.GetStringSolverOption("ProductionOrderSolver", ref blobAnalyticsResult);
                SolverHelper.GetStringSolverOption("ProductionOrderProjectSolver", ref blobAnalyticsResult);
                // When the option is absent the blend method falls back to FixedCompositionScaled.
                // Any integer found is cast to the enum as it is.
                var blendOptimizationMethod = (BlendOptimizationMethod)(SolverHelper.GetIntSolverOption("BlendOptimizationMethod", ref blobAnalyticsResult) ?? (int)BlendOptimizationMethod.FixedCompositionScaled);
                // Both scale factors fall back to the SolverHelper defaults when their options are
                // absent.
                var blendOptimizationScaleFactor = SolverHelper.GetIntSolverOption("BlendOptimizationScaleFactor", ref blobAnalyticsResult) ?? SolverHelper.BlendOptimizationScaleFactorDefault;
                var fixedCompositionScaleFactor = SolverHelper.GetIntSolverOption("FixedCompositionScaleFactor", ref blobAnalyticsResult) ?? SolverHelper.FixedCompositionScaleFactorDefault;
                // optimizerSettings is optional; without settings the default sub-optimal value is
                // used.
                using (var solverModel = SolverHelper.CreateSolverModel(solver, optimizerSettings?.SubOptimal ?? default, optimizationType == BestmixFormulaOptimizationType.LeastCostPerRefNutr, applicationSettings, ref blobAnalyticsResult))
                {
                    // Unit and unit-price converters are built once and shared by the price
                    // helpers and the Optimizer for every order.
                    var unitConverter = await UnitConverterFactory.BuildUnitConverter(_businessServices);

                    var unitPriceConverter = await UnitConverterFactory.BuildUnitPriceConverter(_businessServices);

                    // The Optimizer that builds the sub-model columns and constraints is created
                    // with default(OptimizationType), the enum's zero value.
                    var solverInterface = new Optimizer(_businessServices, unitConverter, unitPriceConverter, originalExternalConstraintsById, nutrientsById, default(OptimizationType));
                    // Pairs each order that gets past its checks with its per-lot price data.
                    // SolutionModel, the visual-price map and the sub-optimal constraint lookup
                    // read it after solving.
                    var solverColumnsPerProductionOrder = new List<(ProductionOrderCanOptimize, OverwritableCollection<PriceData>)>();
                    var productionOrderCalculateAnalysisHelper = new ProductionOrderCalculateAnalysisHelper(_businessServices);
                    // All orders share this one sub-model. Its Error property is the signal every
                    // step checks, and it is committed to the model only if no error was set.
                    using (var solverSubModel = new SolverSubModel(solverModel: solverModel, objectiveFactor: 1.0))
                    {
                        stopWatchTimer.IntermediateResult("ProductionOrdersOptimizer.Optimize Created SolverModel");
                        try
                        {
                            // Lot statuses that the production rules allow. They are used when lot
                            // use is restricted for each order.
                            var allowedStatuses = DetermineAllowedStatuses(productionRules);
                            var formulaCalculatePricesHelper = new FormulaCalculatePricesHelper(_businessServices);
                            // Only Formula products get their prices updated and their costs
                            // visualized.
                            var formulas = productsById.Values.OfType<Formula>().ToList();
                            // Product id maps to the product plus the composition and constraint
                            // materials it had before any were added, so the additions can be
                            // removed after the price update.
                            var originalCompositionMaterialsByProductId = new Dictionary<int, (Product product, HashSet<NorrorelTypedId> existingCompositionMaterials, HashSet<NorrorelTypedId> existingMaryConstraintsMaterials)>();
                            // Materials named in an order's added material constraints are added
                            // to its product's composition and constraints for a while, so
                            // UpdatePriceData also prices them. For example, a composition of A
                            // and B with an added constraint on C becomes A, B, C until the
                            // removal below.
                            foreach (var productionOrder in productionOrders)
                            {
                                var product = productsById[productionOrder.ProductId];
                                var existingCompositionMaterials = product.Composition.Select(x => x.MaterialTypedId).ToHashSet();
                                var addedCompositionValues = productionOrder.ProductionOrderAddedMaterialConstraints
                                    .Where(x => !existingCompositionMaterials.Contains(x.MaterialTypedId))
                                    .Select(x => new CompositionValue(x.MaterialTypedId, false)).ToList();
                                var existingConstraintsMaterials = product.MaterialConstraints.Select(x => x.MaterialTypedId).ToHashSet();
                                var addedMaterialConstraints = productionOrder.ProductionOrderAddedMaterialConstraints
                                    .Where(x => !existingConstraintsMaterials.Contains(x.MaterialTypedId))
                                    .Select(x => new MaterialConstraint(x.MaterialTypedId, false)).ToList();
                                if (addedCompositionValues.Any() || addedMaterialConstraints.Any())
                                {
                                    product.Composition.AddRange(addedCompositionValues);
                                    product.MaterialConstraints.AddRange(addedMaterialConstraints);
                                    // TryAdd keeps the first snapshot when several orders share a
                                    // product. That snapshot was taken before any additions, so
                                    // the removal strips the additions of every order.
                                    originalCompositionMaterialsByProductId.TryAdd(product.Id, (product, existingCompositionMaterials, existingConstraintsMaterials));
                                }
                            }
                            // Prices are updated while the temporary materials are still present.
                            await formulaCalculatePricesHelper.UpdatePriceData(formulas);
                            // The removal casts to NorrorelObservableCollection. If a composition
                            // or constraint list were some other collection type, the cast gives
                            // null and RemoveRange throws.
                            foreach (var (formula, existingCompositionMaterials, existingConstraintsMaterials) in originalCompositionMaterialsByProductId.Values)
                            {
                                (formula.Composition as NorrorelObservableCollection<CompositionValue>).RemoveRange(formula.Composition.Where(x => !existingCompositionMaterials.Contains(x.MaterialTypedId)).ToList());
                                (formula.MaterialConstraints as NorrorelObservableCollection<MaterialConstraint>).RemoveRange(formula.MaterialConstraints.Where(x => !existingConstraintsMaterials.Contains(x.MaterialTypedId)).ToList());
                            }
                            // Costs are visualized only after the temporary materials have been
                            // removed again.
                            foreach (var formula in formulas)
                                await formulaCalculatePricesHelper.VisualizeCosts(_businessServices.WorkingDataSet, formula);

                            var createRelatedFormulasHelper = CreateRelatedFormulasHelper.Create(_businessServices);
                            // Lot id maps to the solver columns of that lot across all orders.
                            // CreateLotQuantityConstraints uses it so that a lot's total use over
                            // all orders can be limited.
                            var globalLotColumnsById = new Dictionary<int, List<SolverColumn>>();

                            // Full packagings are looked up only when rules exist. While this
                            // stays null, no full-packaging constraints are made for any order.
                            Dictionary<int, LotPackaging>
                              fullPackagingsById = productionRules == null
                                ? null
                                : await GetFullPackagingsById(productionRules);

                            // These collections and the running totalQuantity are shared by all
                            // orders in the loop. The consecutive-lot and exhaustive-lot
                            // constraints of later orders build on the variables that earlier
                            // orders added.
                            var minimumBundles = new Dictionary<(int, int), SolverVariable>();
                            var maximumBundles = new Dictionary<int, List<SolverVariable>>();
                            var overallConstraintsByLot = DetermineExhaustiveLots(productionRules, allLots);
                            var rawMaterialCount0 = new Dictionary<int, List<SolverVariable>>();
                            var rawMaterialCountMinimumVars = new Dictionary<int, List<SolverVariable>>();
                            var weeningsVariablesByLotId = new Dictionary<int, SolverVariable>();
                            var totalQuantity = 0.0;

                            // Only lot constraints with Use set are kept, keyed by Id, so a
                            // duplicate Id makes ToDictionary throw. With no collection the result
                            // is an empty dictionary, not null.
                            var lotConstraintByMaterialConstraintIdUsed = productionOrderLotConstraints?.Where(x => x.Use).ToDictionary(x => x.Id) ?? new Dictionary<int, MaterialConstraint>();
                            // Filled per order by the outloading constraints and read once at the
                            // end by Create_StorageBinOutloadingOverall.
                            var allAutoMaterialTypedIdsByStorageBin = new Dictionary<int, List<SolverVariable[]>>();
                            var productionOrderCanOptimizes = new List<ProductionOrderCanOptimize>(productionOrders.Count);

                            // precalcualte ProductionOrderCanOptimizes otherwise some stuff like the blobs which are begin constructed by materialTypeId and customerId have unpredictable values depending on the ordering
                            foreach (var productionOrder in productionOrders)
                            {
                                // Both lookups use the indexer, so an order whose product or
                                // template is missing from the dictionaries throws
                                // KeyNotFoundException.
                                var product = productsById[productionOrder.ProductId];
                                var template = productionOrderTemplatesById[productionOrder.TemplateId];
                                var productionOrderCanOptimize = CreateProductionOrderCanOptimize(productionOrder, product, ingredientPricelistId, optimizationType, allowedDeviation, productionOrdersById, productsById, template.LeadingWeightName);
                                productionOrderCanOptimizes.Add(productionOrderCanOptimize);
                            }
                            // These three lookups need the full list of optimizable orders, which
                            // is why that list is built in a loop of its own first.
                            var consecutiveLotsByTemplateId = DetermineConsecutiveLots(productionOrderCanOptimizes, productionRules, allLots);
                            var ignoreFullPackagingsByLotId = GetIgnoreFullPackagingsByLotId(productionOrderCanOptimizes);
                            var optimizableProductionOrdersThatOccurMultipleTimes = DetermineOptimizableProductionOrdersThatOccurMultipleTimes(productionOrderCanOptimizes);
                            // BuildSubModel adds columns of includes that occur in more than one
                            // order to this bag. After the loop they become equal-composition
                            // constraints.
                            var equalCompositionsConstraintColumns = new ConcurrentBag<SolverColumnsForFormula>();
                            // Use flags and constraint values are saved here because the steps
                            // below overwrite them. They are put back right after the order loop,
                            // and that also happens when the loop stops early with break.
                            var originalUseAndMaterialConstraints = BackupUseAndConstraints(productionOrderCanOptimizes);
                            // With multilevel allowed, includes that occur more than once are
                            // grouped by their base id: CloneFromId when set, else their own Id.
                            if (allowMultilevel)
                            {
                                foreach (var group in productionOrderCanOptimizes
                                           .SelectMany(x => x.Includes)
                                           .GroupBy(x => x.CloneFromId != 0 ? x.CloneFromId : x.Id).Where(x => x.Count() > 1))
                                {
                                    // A material is collected when it is neither a product nor a
                                    // production order in any member of the group. It is then
                                    // disabled in every member with Use false and Maximum 0. For
                                    // example, if include X occurs in two orders and one copy
                                    // allows raw material M, M is blocked in both copies.
                                    var unavailableMaterials = group
                                       .SelectMany(x => x.MaterialConstraints)
                                       .Where(IsMaterialWhichIsNotUsableInDependantFormula)
                                       .Select(x => x.MaterialTypedId)
                                       .ToHashSet();
                                    if (unavailableMaterials.Any())
                                        group
                                          .SelectMany(x => x.MaterialConstraints)
                                          .Where(x => unavailableMaterials.Contains(x.MaterialTypedId))
                                          .ForEach(x =>
                                            {
                                              x.Use = false;
                                              x.Maximum = 0;
                                            }
                                          );

                                    bool IsMaterialWhichIsNotUsableInDependantFormula(MaterialConstraint materialConstraint)
                                    {
                                        return !(materialConstraint.IsProduct || materialConstraint.IsProductionOrder);
                                    }
                                }
                            }

                            var solverColumnsByProductionOrder = new Dictionary<int, List<SolverColumn>>();
                            // Per-order loop. Any failed check sets solverSubModel.Error and
                            // breaks, so the orders after it get no columns, and the error ends up
                            // in the result token.
                            foreach (var productionOrderCanOptimize in productionOrderCanOptimizes)
                            {
                                var productionOrder = productionOrderCanOptimize.ProductionOrder;
                                var product = productionOrderCanOptimize.Product;
                                var productionOrderTemplate = productionOrderTemplatesById[productionOrder.TemplateId];
                                // Orders whose template leads by basal weight keep their total on
                                // the sub level.
                                productionOrderCanOptimize.HasTotalOnSub = productionOrderTemplate.LeadingWeightName == BestmixProductionOrderLeadingWeight.BasalWeight.Name;
                                // The template's tolerance on total is used only when
                                // ToleranceOnTotalNeedsToBeApplied agrees. Otherwise it is 0, and
                                // quantity equals the total weight.
                                var toleranceOnTotal = GetToleranceOnTotal(productionOrderTemplate);
                                var applyTolerance = ToleranceOnTotalNeedsToBeApplied(toleranceOnTotal,
                                                                                      productionOrder.GetTypedId(),
                                                                                      fullPackagingsById,
                                                                                      ignoreFullPackagingsByLotId,
                                                                                      allLotsById);
                                toleranceOnTotal = applyTolerance
                                                     ? toleranceOnTotal
                                                     : 0;
                                // For basal leading weight, TotalWeight is rebuilt from the
                                // non-clone includes: each adds its product's basal parameter
                                // times RelativeQuantity / 100, and the sum is then multiplied by
                                // 10. For example, two includes with parameter 4 at 50 % add 2
                                // each, giving 4 and then 40. Without a basal parameter setting,
                                // TotalWeight stays 0.
                                if (productionOrderTemplate.LeadingWeightName == BestmixProductionOrderLeadingWeight.BasalWeight.Name)
                                {
                                    productionOrderCanOptimize.TotalWeight = 0;
                                    if (_businessServices.ApplicationSettings.ParameterForBasalId != null)// nog enkel die aanpassen die heelemaal vast staan, dus niet de computed fields
                                    {
                                        productionOrderCanOptimize.Includes
                                          .OfType<ProductionOrderCanOptimize>()
                                          .Where(x => x.CloneFromId == 0)
                                          .ForEach(SetProductProductionParametersForBasalBasedOnConversionParameters);
                                        productionOrderCanOptimize.TotalWeight = productionOrderCanOptimize.TotalWeight * 10;
                                    }
                                }
                                else
                                    productionOrderCanOptimize.TotalWeight = productionOrderCanOptimize.ProductionOrder.Quantity;
                                // A null TotalWeight counts as 0. A missing parameter value makes
                                // the nullable sum null, so such an order, like one without a
                                // basal setting, fails the quantity check below.
                                var totalWeight = productionOrderCanOptimize.TotalWeight ?? 0.0;
                                // Quantity includes the tolerance. For example, 1000 with
                                // tolerance 0.02 gives 1020.
                                var quantity = totalWeight * (1 + toleranceOnTotal);
                                // Running total over the orders handled so far, scaled by each
                                // order's evaporation factor. The exhaustive-lot constraints of an
                                // order see the total only up to that order, and the overall
                                // constraints after the loop see the full sum.
                                totalQuantity += quantity * productionOrderCanOptimize.OptimizationEvaporationFactor;
                                // Local function that adds one include's basal contribution to the
                                // TotalWeight of the order in the current iteration.
                                void SetProductProductionParametersForBasalBasedOnConversionParameters(ProductionOrderCanOptimize productToSetBasalValuesFor)
                                {
                                    Ensure.That(productToSetBasalValuesFor.CloneFromId == 0, "Only no clones should be given to SetProductProductionParametersForBasalBasedOnConversionParameters");
                                    productionOrderCanOptimize.TotalWeight += productToSetBasalValuesFor.Product.ParameterValues?.GetParameterValue(_businessServices.ApplicationSettings.ParameterForBasalId.Value)?.Value.ToNullableDouble() * productToSetBasalValuesFor.RelativeQuantity / 100.0;
                                }
                                // The lots this order may draw from.
                                var lots = GetLots(productionOrder, allLotsById, productionOrdersById);
                                // Counts the distinct linked materials among the lots. The maxima
                                // check below compares this count with the number of constraints.
                                var nrOfBatchesPartitions = lots.GroupBy(x => x.LinkedMaterialTypedId).Count();
                                // Products with evaporation-till are refused. The same check runs
                                // for the includes after clones are changed to base.
                                if (product.HasEvaporationTill)
                                {
                                    solverSubModel.Error = new TokenWithParameters(BestmixToken.ErrMsg_OptimizePOEvaporationTill);
                                    break;
                                }
                                // The checks run in order, and only the first one that fails sets
                                // the error.
                                if (quantity <= 0)
                                {
                                    solverSubModel.Error = new TokenWithParameters(BestmixToken.ErrMsg_OptimizeNoValidQuantity);
                                    break;
                                }
                                else if ((productionOrder.NrOfBatches ?? 0.0) <= 0)
                                {
                                    solverSubModel.Error = new TokenWithParameters(BestmixToken.ErrMsg_OptimizeNoValidNrOfBatches);
                                    break;
                                }
                                else if (!productionOrder.ProductionOrderLotConstraints.Any(x => x.Use) && !productionOrder.ProductionOrderMaterialConstraints.Any(x => x.Use && x.IsProductionOrder))
                                {
                                    solverSubModel.Error = new TokenWithParameters(BestmixToken.MsgBox_ThereAreNoLotsAvailableToOptimize);
                                    break;
                                }
                                else if (productionOrder.ProductionOrderMaterialConstraintsWithAddedMaterialConstraints().Where(x => x.Use).Sum(x => x.ConstraintTypeName == BestmixFormulaMaterialConstraintType.Amount.Name ? x.Minimum.GetValueOrDefault() : 0) > 1)
                                {
                                    solverSubModel.Error = new TokenWithParameters(BestmixToken.ErrMsg_OptimizeMaterialsSumMinimaGreaterThan100Error).WithParameter((productionOrder.ProductionOrderMaterialConstraintsWithAddedMaterialConstraints().Sum(x => x.ConstraintTypeName == BestmixFormulaMaterialConstraintType.Amount.Name ? x.Minimum.GetValueOrDefault() : 0) * 100).ToString());
                                    break;
                                }
                                else if (productionOrder.ProductionOrderMaterialConstraintsWithAddedMaterialConstraints().Count() == nrOfBatchesPartitions && productionOrder.ProductionOrderMaterialConstraintsWithAddedMaterialConstraints().Sum(x => x.ConstraintTypeName == BestmixFormulaMaterialConstraintType.Amount.Name ? x.Maximum.GetValueOrDefault(double.PositiveInfinity) : double.PositiveInfinity) < 1)
                                {
                                    solverSubModel.Error = new TokenWithParameters(BestmixToken.ErrMsg_OptimizeMaterialsSumMaximaLessThan100Error).WithParameter((productionOrder.ProductionOrderMaterialConstraintsWithAddedMaterialConstraints().Sum(x => x.ConstraintTypeName == BestmixFormulaMaterialConstraintType.Amount.Name ? x.Maximum.GetValueOrDefault(double.PositiveInfinity) : double.PositiveInfinity) * 100).ToString());
                                    break;
                                }
                                else if (productionOrder.ProductionOrderMaterialConstraintsWithAddedMaterialConstraints().Any(x => x.Use && x.Minimum > x.Maximum))
                                {
                                    solverSubModel.Error = new TokenWithParameters(BestmixToken.ErrMsg_OptimizeMaterialValidationError);
                                    break;
                                }
                                else if (productionOrderCanOptimize.Includes.OfType<ProductionOrderCanOptimize>().Append(productionOrderCanOptimize).SelectMany(x => GetLotsWithNegativeMaterialConstraints(x.ProductionOrder, lots).Concat(GetLotsWithNegativeLotConstraints(x.ProductionOrder, lots))).Any(x => !x.HasUnlimitedQuantity))
                                {
                                    solverSubModel.Error = new TokenWithParameters(BestmixToken.ErrMsg_OptimizeLimitedLotQuantityForNegativeMaterial);
                                    break;
                                }
                                else if (productionOrder.ProductionOrderLotConstraints.Where(x => x.Use).Sum(x => x.Minimum.GetValueOrDefault()) > quantity * product.EvaporationFactor)
                                {
                                    solverSubModel.Error = new TokenWithParameters(BestmixToken.ErrMsg_OptimizeSumMinimaLargerThanQuantity);
                                    break;
                                }
                                else if (productionOrder.ProductionOrderLotConstraints.Any(x => x.Use && x.Minimum > x.Maximum))
                                {
                                    solverSubModel.Error = new TokenWithParameters(BestmixToken.ErrMsg_OptimizeLotValidationError);
                                    break;
                                }
                                else if (productionOrder.ProductionOrderLotConstraints.Where(x => x.Use)
                                                                   .Join(lots, x => x.MaterialTypedId, x => x.MaterialTypedId, (materialConstraint, lot) => (materialConstraint, lot))
                                                                   .Any(x => x.lot.AvailableQuantity >= _tol && x.materialConstraint.Minimum > x.lot.AvailableQuantity))
                                {
                                    solverSubModel.Error = new TokenWithParameters(BestmixToken.ErrMsg_OptimizeSumMinimumLargerThanAvailableQuantity);
                                    break;
                                }
                                // SetTotalOnSub may set the sub-model error itself, and that is
                                // checked right after.
                                SetTotalOnSub(productionOrderCanOptimize, solverSubModel, applicationSettings.ParameterForBasalId);
                                if (solverSubModel.Error != null)
                                    break;

                                // Lot id maps to the material its columns are grouped under.
                                // BuildSubModel and the production-parameter constraints use it.
                                var lotIdToLinkedMaterialTypedIdMapper = new Dictionary<int, NorrorelTypedId>();
                                // Partition returns the lots that match IsIngredient first, and
                                // the others second.
                                var (intermediateLots, baseLots) = lots.Partition(lot => lot.IsIngredient);
                                // Each intermediate lot is mapped to a linked material. A lot
                                // linked to a product uses that product's base material; otherwise
                                // (an ingredient lot) its linked material is used.
                                intermediateLots.ForEach(lot =>
                                {
                                    lotIdToLinkedMaterialTypedIdMapper[lot.Id] = lot.LinkedMaterialTypedId.IsProduct()
                                      ? lot.LinkedBaseMaterialTypedId
                                      : lot.LinkedMaterialTypedId;
                                });

                                createRelatedFormulasHelper.ChangeAllClonesToBase(product, product, true);

                                // Lazily evaluated: the product materials are read from the
                                // composition when the dictionary below is built.
                                var linkedBaseMaterialTypedIds = product.Composition.Select(x => x.MaterialTypedId).Where(x => x.IsProduct());
                                // Keyed by ProductMasterId, so two composition products sharing a
                                // master id would make ToDictionary throw.
                                var materialProductByProductMasterId = linkedBaseMaterialTypedIds.Select(x => productsById[x.Id]).ToDictionary(x => x.ProductMasterId, x => x.GetTypedId());
                                // Each limited base lot is linked to the composition product whose
                                // master id equals the lot's material id, or to id 0 and no type
                                // when there is none. These Lot objects are the shared instances
                                // from allLotsById.
                                baseLots.Where(x => !x.HasUnlimitedQuantity).ForEach(x =>
                                {
                                    var materialTypedId = materialProductByProductMasterId.GetValueForKey(x.MaterialTypedId.Id);
                                    x.LinkedMaterialId = materialTypedId?.Id ?? 0;
                                    x.LinkedMaterialTypeName = materialTypedId?.DomainTypeName;
                                });

                                // Checked again here, after ChangeAllClonesToBase, so that
                                // includes are covered too.
                                if (productionOrderCanOptimize.Includes.Any(x => x.HasEvaporationTill))
                                {
                                    solverSubModel.Error = new TokenWithParameters(BestmixToken.ErrMsg_OptimizePOEvaporationTill);
                                    break;
                                }

                                var declarationConstraintSets = await GetDeclarationConstraintSets(productionOrderCanOptimize,
                                formulaCache,
                                declarationIngredientsByIdByDeclarationSetId,
                                declarationCategoriesByIdByDeclarationSetId,
                                declarationSetsById,
                                layoutComponentsById);
                                // Declaration constraint sets are stored on the order, where
                                // BuildSubModel can read them.
                                productionOrderCanOptimize.DeclarationConstraintSets = declarationConstraintSets;

                                // Visual price of each lot on this product. The lots are keyed by
                                // id, so duplicate lots in the list would throw.
                                var visualPricesByLotId = new ProductionOrderCalculatePricesHelper(_businessServices).GetVisualPricesByLotId(lots.ToDictionary(x => x.Id), product, unitConverter, unitPriceConverter, _businessServices.WorkingDataSet, true);
                                // One price entry per lot, carrying this order's customer, site
                                // and pricelist. A missing pricelist becomes 0.
                                var prices = new OverwritableCollection<PriceData>();
                                lots.ForEach(lot =>
                                {
                                    prices.Add(new PriceData
                                    {
                                        LotId = lot.Id,
                                        CustomerId = productionOrderCanOptimize.CustomerId,
                                        SiteId = productionOrderCanOptimize.SiteId,
                                        IngredientPricelistId = productionOrderCanOptimize.IngredientPricelistId.GetValueOrDefault(),
                                        VisualPriceOnProduct = visualPricesByLotId.GetValueForKey(lot.Id)
                                    });
                                });

                                // Nutrient analysis taken from the order's constraints. It is
                                // passed to BuildSubModel as the analysis.
                                var nutrientAnalysisResult = await productionOrderCalculateAnalysisHelper.GetAnalysisFromConstraints(productionOrder, lots, product, formulaCache, productsById, productionOrdersById);
                                // The order is recorded together with its prices before its
                                // columns are built.
                                solverColumnsPerProductionOrder.Add((productionOrderCanOptimize, prices));

                                if (_businessServices.ApplicationSettings.ProcisionReferenceNutrientId != null)
                                {
                                    // bij MinPricePerRefNutr gaat de solver met een negatieve variabele different value naar de reference nutrient tot dat eruit is
                                    // aangezien de clones NutrientAnalysisValues hebben die dit overroepen komt er te veel eruit => onderstaande regel is nodig
                                    // maw wat we hier doen is overroeping wegnemen zodat we totaal voorzien zijn op de ReferenceNutrient
                                    productionOrderCanOptimize.NutrientConstraints.Concat(productionOrderCanOptimize.Includes.SelectMany(x => x.NutrientConstraints))
                                                              .Where(IsReferenceNutrient)
                                                              .ForEach(x => x.SubOptimal = false);
                                }
                                // Lot quantity and use restrictions must be set before the
                                // material constraints are derived and the sub-model is built,
                                // because both read the Use flags and bounds.
                                SetLotQuantityAndUseRestrictions(productionOrderCanOptimize, allLotsById, lots, lotIdToLinkedMaterialTypedIdMapper, allowedStatuses, toleranceOnTotal, lotConstraintByMaterialConstraintIdUsed, storageBinsById);
                                CreateConstraintsFromProductionOrderInternalMaterialConstraints(productionOrderCanOptimize, optimizerSettings);
                                CreateConstraintsFromProductionOrderExternalMaterialConstraints(productionOrderCanOptimize, optimizerSettings);
                                CreateInternalMaterialConstraintsFromMaterialConstraints(applicationSettings, solverModel.SubOptimal, toleranceOnTotal, productionOrderCanOptimize, lots, lotIdToLinkedMaterialTypedIdMapper, nutrientsById, productionOrdersOptimizeResult);
                                // The objective factor is set back to 1.0 before each order's
                                // columns are built.
                                solverSubModel.ObjectiveFactor = 1.0;
                                // Builds this order's columns in absolute amounts. Columns for a
                                // lot are grouped under its mapped linked material, and other
                                // materials under themselves. Includes that occur more than once
                                // add their columns to the shared bag.
                                var solverColumns = solverInterface.BuildSubModel(solverModel,
                                  solverSubModel,
                                  mappedDimensionId: null,
                                  productionOrderCanOptimize,
                                  relative: false,
                                  absolutePrice: absolutePrice,
                                  setPriceMainLevel: true,
                                  pricesCacheByCustomerSiteAndPriceListId: PricesCacheByCustomerSiteAndPriceListId(prices),
                                  analysis: nutrientAnalysisResult,
                                  toleranceOnTotal: toleranceOnTotal,
                                  applySwingConstraints: productionOrderCanOptimize.SwingUseConstraints,
                                  optimizableRecipesThatOccurMultipleTimes: optimizableProductionOrdersThatOccurMultipleTimes,
                                  allSolverColumnsForIncludedRecipesThatOccurMultipleTimes: equalCompositionsConstraintColumns,
                                  determineMaterialTypedIdGroup: x => x.IsLot() ? lotIdToLinkedMaterialTypedIdMapper.GetValueForKey(x.Id) ?? x : x,
                                  formulaNoRelaxConstraints: formulaNoRelaxConstraints
                                );

                                if (solverSubModel.Error != null)
                                    break;

                                // Stored per order id for the createExtraConstraints hook.
                                solverColumnsByProductionOrder[productionOrder.Id] = solverColumns;
                                // One total constraint per distinct base typed id among the
                                // columns that have HasTotalOnSub. It covers all columns of that
                                // base and uses the matching order's BasalQuantity. The
                                // constraints are named Basal1, Basal2 and so on.
                                if (productionOrderCanOptimize.HasTotalOnSub)
                                {
                                    var basalColumns = solverColumns
                                                                                   .Where(x => x.HasTotalOnSub)
                                                                                   .Select(x => x.BaseTypedId)
                                                                                   .Distinct().Select(x => (x, solverColumns.Where(y => y.BaseTypedId == x).ToList()));

                                    var i = 0;
                                    foreach (var basalColumn in basalColumns)
                                    {
                                        var productionOrder2 = (productionOrderCanOptimize.GetSelfOrInclude(basalColumn.Item1) as ProductionOrderCanOptimize);
                                        solverInterface.CreateTotalConstraint(solverSubModel, productionOrderCanOptimize, null, basalColumn.Item2, toleranceOnTotal, null, productionOrder2.ProductionOrder.BasalQuantity, $"Basal{++i}");
                                    }
                                }
                                // Production minimum, capacity and step constraints all take the
                                // template's setting for production-parameter constraints in
                                // includes.
                                CreateProductionMinimumConstraints(solverModel, solverSubModel, solverColumns, solverInterface, productionOrderCanOptimize, lots, lotIdToLinkedMaterialTypedIdMapper, productionOrderTemplate.ProductionParameterConstraintsInIncludeName);
                                CreateCapacityConstraints(solverModel, solverSubModel, solverColumns, solverInterface, productionOrderCanOptimize, lots, lotIdToLinkedMaterialTypedIdMapper, productionOrderTemplate.ProductionParameterConstraintsInIncludeName);
                                CreateStepConstraints(solverModel, solverSubModel, solverColumns, solverInterface, productionOrderCanOptimize, lots, lotIdToLinkedMaterialTypedIdMapper, productionOrderTemplate.ProductionParameterConstraintsInIncludeName);
                                // Columns are matched to lots where the column's
                                // material-constraint id equals the lot id, then collected per lot
                                // across all orders.
                                var columnsPerLot = lots.Join(solverColumns, x => x.Id, x => x.MaterialConstraint.Id, (lot, solverColumn) => (lot, solverColumn));
                                columnsPerLot.ForEach(x =>
                                {
                                    if (!globalLotColumnsById.TryGetValue(x.lot.Id, out var lotColumns))
                                        globalLotColumnsById[x.lot.Id] = lotColumns = new List<SolverColumn>();
                                    lotColumns.Add(x.solverColumn);
                                });
                                // A full-packaging constraint set is added for each FullPackaging
                                // rule, but only when packagings were loaded.
                                if (fullPackagingsById != null)
                                    foreach (var productionRule in productionRules)
                                    {
                                        if (productionRule.DomainSubTypeName == "FullPackaging")
                                            CreateFullPackagingConstraints(solverModel,
                                                                           solverSubModel,
                                                                           solverColumns,
                                                                           solverInterface,
                                                                           productionOrderCanOptimize,
                                                                           lots,
                                                                           productionRule,
                                                                           fullPackagingsById);
                                    }
                                // Adds consecutive-lot constraints through the shared
                                // minimumBundles and maximumBundles dictionaries, so an order's
                                // constraints can depend on those of earlier orders.
                                if (solverSubModel.Error == null)
                                    CreateConsecutiveLotsConstraints(solverModel,
                                                                     solverSubModel,
                                                                     minimumBundles,
                                                                     consecutiveLotsByTemplateId,
                                                                     maximumBundles,
                                                                     productionOrder,
                                                                     lots,
                                                                     lotConstraintByMaterialConstraintIdUsed,
                                                                     solverColumns,
                                                                     toleranceOnTotal);
                                // Exhaustive-lot constraints are made only when there are three or
                                // more orders. They get the running totalQuantity, which includes
                                // this order and those before it.
                                if (solverSubModel.Error == null && productionOrderCanOptimizes.Count >= 3)
                                    CreateExhaustiveLotsConstraints(solverModel,
                                                                    solverSubModel,
                                                                    totalQuantity,
                                                                    minimumBundles,
                                                                    weeningsVariablesByLotId,
                                                                    overallConstraintsByLot,
                                                                    rawMaterialCount0,
                                                                    rawMaterialCountMinimumVars,
                                                                    productionOrder,
                                                                    lots,
                                                                    lotConstraintByMaterialConstraintIdUsed,
                                                                    solverColumns,
                                                                    toleranceOnTotal);

                                // Per-order outloading constraints. The bins' variables go into
                                // allAutoMaterialTypedIdsByStorageBin for the overall constraint
                                // after the loop.
                                if (solverSubModel.Error == null)
                                    Create_StorageBinOutloadingPerPO(solverModel, solverSubModel, solverColumns, productionOrderCanOptimize, lotConstraintByMaterialConstraintIdUsed, lotGroupedByStorageBin, lotPartsByStorageBins0, allAutoMaterialTypedIdsByStorageBin);
                                if (solverSubModel.Error != null)
                                    break;
                            }
                            // Puts back the Use flags and constraint values saved before the loop,
                            // whether it ended normally or with break.
                            RestoreUseAndConstraints(originalUseAndMaterialConstraints);
                            if (solverSubModel.Error == null)
                            {
                                var totalQuantityWithEvaporation = totalQuantity;
                                // Equal-composition constraints tie together the includes that
                                // occur more than once, but only when a blend method is chosen and
                                // such columns exist.
                                if (blendOptimizationMethod != BlendOptimizationMethod.None && equalCompositionsConstraintColumns.Any())
                                    solverInterface.CreateEqualCompositionsConstraints(solverModel, solverSubModel, equalCompositionsConstraintColumns, false, blendOptimizationMethod, blendOptimizationScaleFactor);
                                // Bounds each lot's total use over all orders, using the full
                                // evaporation-scaled quantity.
                                CreateLotQuantityConstraints(solverSubModel.SolverMatrix, solverModel.SubOptimal, totalQuantityWithEvaporation, allLotsById, globalLotColumnsById, lotConstraintByMaterialConstraintIdUsed);
                                if (productionOrderMaterialConstraints.IsNotNullOrEmpty() || productionOrderConsolidatedMaterialConstraints.IsNotNullOrEmpty())
                                {
                                    // A column is matched to its lot only when its material is a
                                    // lot. Other columns carry null for the lot.
                                    var lotSolverColumns = globalLotColumnsById.SelectMany(x => x.Value, (_, x) => (x, x.MaterialConstraint.MaterialTypedId.IsLot() ? allLotsById.GetValueForKey(x.MaterialConstraint.MaterialTypedId.Id) : null)).ToList();
                                    // Material quantity constraints use only columns whose entity
                                    // is the main entity, and only constraints that are not
                                    // production orders and are of Absolute type or have no type.
                                    if (productionOrderMaterialConstraints.IsNotNullOrEmpty())
                                    {
                                        var lotSolverColumnsForRaw = lotSolverColumns.Where(x => x.Item1.EntityTypedId == x.Item1.MainEntityTypedId);
                                        var materialConstraints = productionOrderMaterialConstraints.Where(x => !x.IsProductionOrder).Where(x => x.ConstraintTypeName == BestmixFormulaMaterialConstraintType.Absolute.Name || x.ConstraintTypeName == null);
                                        CreateMaterialQuantityConstraints(solverSubModel.SolverMatrix, allLotsById, lotSolverColumnsForRaw, materialConstraints, "MaterialQuantity");
                                    }
                                    if (productionOrderConsolidatedMaterialConstraints.IsNotNullOrEmpty())
                                    {
                                        // Consolidated constraints cover all lot columns,
                                        // including those of included entities.
                                        CreateMaterialQuantityConstraints(solverSubModel.SolverMatrix, allLotsById, lotSolverColumns, productionOrderConsolidatedMaterialConstraints, "ConsolidatedMaterialQuantity");
                                    }
                                }
                                // Production rules add priority and ordering constraints over the
                                // whole lot set once all orders are built.
                                if (productionRules != null)
                                {
                                    // Priority starts at -1. Each PrioStatus and PrioStart rule
                                    // returns the updated value, which goes to the next one and
                                    // finally to SetPriorities.
                                    var priority = -1;
                                    var priorityToObjectiveDummyMap = new Dictionary<SolverVariable, HashSet<int>>();
                                    // DefaultIfEmpty keeps Max and Min from throwing when no order
                                    // got as far as its price data.
                                    var nrOfBatchesPerProductionOrder = solverColumnsPerProductionOrder.Select(x => x.Item1.ProductionOrder.NrOfBatches.GetValueOrDefault()).DefaultIfEmpty(0).ToList();
                                    var maximumNrOfBatches = nrOfBatchesPerProductionOrder.Max();
                                    // True when every order has the same number of batches.
                                    var allNrOfBatchesEqual = nrOfBatchesPerProductionOrder.Min() == maximumNrOfBatches;
                                    // Dates for the priorities are measured from the first order's
                                    // production date, or from the current UTC time when there is
                                    // no order or no date.
                                    var dateOfToLeadingData = productionOrders.FirstOrDefault()?.ProductionDate ?? NorrorelDateTime.UtcNow;
                                    foreach (var productionRule in productionRules)// by cycling for each productionRule over the whole set of lots instead of each lot over all productionRules features are allowed like consuming starting lots first => quick considered to have minimal impact into optimization process
                                    {
                                        switch (productionRule.DomainSubTypeName)
                                        {
                                            case "Fifo":
                                                // FIFO orders lots by intake date.
                                                Create_FIFO_FEFO_Constraints(solverModel, solverSubModel, totalQuantityWithEvaporation, maximumNrOfBatches, allNrOfBatchesEqual, allLots, lotConstraintByMaterialConstraintIdUsed, priorityToObjectiveDummyMap, fullPackagingsById, ignoreFullPackagingsByLotId, BuildPriorityFunc(lot => lot.IntakeDate, productionRule.IntervalDetailValues, dateOfToLeadingData, false));
                                                break;
                                            case "Fefo":
                                                // FEFO orders lots by shelf-life date. A lot without
                                                // one gets a far-future default, so it ranks after
                                                // lots that have a date.
                                                var defaultFEFODate = new DateTime(9999, 12, 31);
                                                Create_FIFO_FEFO_Constraints(solverModel, solverSubModel, totalQuantityWithEvaporation, maximumNrOfBatches, allNrOfBatchesEqual, allLots, lotConstraintByMaterialConstraintIdUsed, priorityToObjectiveDummyMap, fullPackagingsById, ignoreFullPackagingsByLotId, BuildPriorityFunc(lot => lot.ShelflifeDate.GetValueOrDefault(defaultFEFODate), productionRule.IntervalDetailValues, dateOfToLeadingData, true));
                                                break;
                                            case "PrioStatus":
                                                priority = CreateStatusPriorities(solverModel, solverSubModel, allLots, productionRule, priority, priorityToObjectiveDummyMap);
                                                break;
                                            case "PrioStart":
                                                priority = CreateStartedLotsPriorities(solverModel, solverSubModel, allLots, priority, priorityToObjectiveDummyMap);
                                                break;
                                        }
                                        if (solverSubModel.Error != null)
                                            break;
                                    }
                                    if (solverSubModel.Error == null)
                                    {
                                        // The largest order quantity, or 0 with no orders, is
                                        // passed to SetPriorities along with the last priority
                                        // value.
                                        var maximumLotPriority = productionOrders.Select(x => x.Quantity.GetValueOrDefault()).DefaultIfEmpty(0.0).Max();
                                        SetPriorities(solverSubModel, maximumLotPriority, priority, priorityToObjectiveDummyMap);
                                    }
                                }
                                if (solverSubModel.Error == null)
                                    Create_StorageBinOutloadingOverall(solverSubModel, allAutoMaterialTypedIdsByStorageBin);
                                // Optional caller hook that can add more constraints, given the
                                // model, the sub-model and each order's columns.
                                if (solverSubModel.Error == null && createExtraConstraints != null)
                                    createExtraConstraints(solverModel, solverSubModel, solverColumnsByProductionOrder);
                            }
                            // On error, the sub-model is not committed, and the error becomes the
                            // result token, which also skips solving.
                            if (solverSubModel.Error != null)
                                productionOrdersOptimizeResult.Token = solverSubModel.Error;
                            else
                            {
                                stopWatchTimer.IntermediateResult("ProductionOrderOptimizer.Optimize CommitSubModel START");
                                // The sub-model is committed before the objective is set, so the
                                // objective covers the committed columns.
                                solverModel.CommitSubModel(solverSubModel);
                                stopWatchTimer.IntermediateResult("ProductionOrderOptimizer.Optimize CommitSubModel END");
                                stopWatchTimer.IntermediateResult("ProductionOrderOptimizer.Optimize SetObjective START");
                                solverInterface.SetObjective(solverModel);
                                stopWatchTimer.IntermediateResult("ProductionOrderOptimizer.Optimize SetObjective END");
                            }
                        }
                        catch (NorrorelException e) when (e.Code == NorrorelExceptionCode.GurobiOptimization)
                        {
                            // Exceptions with this code go to the caller. Any other
                            // NorrorelException is caught next and turned into a token.
                            throw;
                        }
                        catch (NorrorelException e)
                        {
                            productionOrdersOptimizeResult.Token = new TokenWithParameters(e.Message);
                        }
                    }

                    // Solving runs only when building the model left no token.
                    if (productionOrdersOptimizeResult.Token == null)
                    {
                        stopWatchTimer.IntermediateResult("ProductionOrderOptimizer.Optimize Log START");

                        // Writes the model out in MPS and LP form before solving.
                        solver.LogMPS();
                        solver.Loglp();

                        stopWatchTimer.IntermediateResult("ProductionOrderOptimizer.Optimize Log END");
                        stopWatchTimer.IntermediateResult("ProductionOrderOptimizer.Optimize Solve START");

                        SolverSolution solution;
                        try
                        {
                            // The time limit is 4 * 60 * 1000, that is 240000.
                            solution = solver.Solve(new SolverOptions { TimeLimit = 4 * 60 * 1000 });
                        }
                        catch
                        {
                            // Any exception from Solve is swallowed and leaves a null solution,
                            // which is passed on to SolutionModel.
                            solution = null;
                        }
                        stopWatchTimer.IntermediateResult("ProductionOrderOptimizer.Optimize Solve END");
                        stopWatchTimer.IntermediateResult("ProductionOrderOptimizer.Optimize SolutionModel START");
                        // Maps the solution back onto the orders and lots and fills the result.
                        await SolutionModel(solverModel, solverInterface, solverColumnsPerProductionOrder, storageBinsById, lotGroupedByStorageBin, productionOrdersById, solution, productionOrdersOptimizeResult, absolutePrice);
                        stopWatchTimer.IntermediateResult("ProductionOrderOptimizer.Optimize SolutionModel END");
                        // Lot id maps to the visual price from the first price entry found for
                        // that lot. Entries without a lot id are skipped.
                        var visualPriceOnProductByLotId = solverColumnsPerProductionOrder.SelectMany(t => t.Item2).Where(priceData => priceData.LotId != null).GroupBy(priceData => priceData.LotId!.Value).ToDictionary(group => group.Key, group => group.First().VisualPriceOnProduct);
                        productionOrdersOptimizeResult.LotVisualPriceOnProductByLotId = visualPriceOnProductByLotId.ToList();

                        var subOptimalConstraints = new List<SubOptimalConstraint>();
                        // Sub-optimal constraints are read only when the model allows
                        // sub-optimality. They are taken for the first recorded order and
                        // converted back to user relax types.
                        if (solverModel.SubOptimal != SubOptimal.None)
                        {
                            subOptimalConstraints.AddRange(solverInterface.SubOptimalConstraints(solverColumnsPerProductionOrder.First().Item1, solverModel, solution, formulaNoRelaxConstraints));
                            ConvertRelaxTypesToUser(allowMultilevel, subOptimalConstraints);
                        }
                        // Converts the cloned no-relax constraints back to user relax types before
                        // they are used for the infeasibility rows.
                        ConvertRelaxTypesToUser(allowMultilevel, formulaNoRelaxConstraints);
                        // Infeasible-constraint rows are built against the first production order.
                        var infeasibleMessages = new FormulaInfeasibleConstraintsHelper().CreateFormulaInfeasibleConstraintRows(entity: productionOrders.First(), subOptimalConstraints: subOptimalConstraints, formulaNoRelaxConstraints: formulaNoRelaxConstraints);

                        // Rows whose formula is not one of the main orders get the product of the
                        // order with the row's Id, or null when there is none.
                        var mainProductionOrders = productionOrders.Select(x => x.GetTypedId()).ToHashSet();
                        foreach (var x in infeasibleMessages.Where(x => !mainProductionOrders.Contains(x.FormulaTypedId)))
                        {
                            var productionOrder = productionOrdersById.GetValueForKey(x.Id);
                            x.ProductIdOverrule = productionOrder?.ProductId;
                        }
                        productionOrdersOptimizeResult.ProductionOrderInfeasibleConstraintRows = infeasibleMessages;
                    }
                }
                // Clears the solver after the model is disposed. This runs whether or not solving
                // happened.
                solver.ClearModel();
            }
        }
        // Restores each product's customer id that was cleared at the start, including when the
        // optimization stopped with a token.
        foreach (var keyValuePair in originalProductCustomerIdMap)
            productsById[keyValuePair.Key].CustomerId = keyValuePair.Value;
    }

    /// <summary>
    /// Only lots in a storage bin take part in storage-bin outloading.
    /// </summary>
    private static bool IsStockOrderOutloading(Lot lot) => lot.StorageBinId.HasValue;

    /// <summary>
    /// A bin holds stacked lots when more than one lot lies in it.
    /// </summary>
    private static bool HasStackedLotsInStorageBins(IGrouping<int, Lot> lotsInStorageBin) => lotsInStorageBin.Skip(1).Any();

    /// <summary>
    /// Lots of the order whose linked material has a used constraint with a negative minimum or
    /// maximum and which also have a used lot constraint; a lot can appear once per matching pair.
    /// </summary>
    private static IEnumerable<Lot> GetLotsWithNegativeMaterialConstraints(ProductionOrder po, List<Lot> lots) =>
        po.ProductionOrderMaterialConstraintsWithAddedMaterialConstraints().Where(x => x.Use).Where(x => x.Minimum < 0 || x.Maximum < 0)
            .Join(lots, x => x.MaterialTypedId, lot => lot.LinkedMaterialTypedId, (_, lot) => lot)
            .Join(po.ProductionOrderLotConstraints.Where(x => x.Use), x => x.MaterialTypedId, x => x.MaterialTypedId, (lot, _) => lot);

    /// <summary>
    /// Lots of the order under a used lot constraint with a negative minimum or maximum; lot
    /// constraints are matched to lots by id.
    /// </summary>
    private static IEnumerable<Lot> GetLotsWithNegativeLotConstraints(ProductionOrder po, List<Lot> lots) =>
        po.ProductionOrderLotConstraints.Where(x => x.Use).Where(x => x.Minimum < 0 || x.Maximum < 0)
            .Join(lots, x => x.Id, x => x.Id, (_, lot) => lot);

    /// <summary>
    /// A nutrient constraint counts as the reference nutrient when its nutrient id equals the
    /// configured reference nutrient id.
    /// </summary>
    private bool IsReferenceNutrient(NutrientConstraint nutrientConstraint) =>
        nutrientConstraint.NutrientId == _businessServices.ApplicationSettings.ProcisionReferenceNutrientId;
}
