/*
 * Prepares data for the production-order optimizer and adds quantity limits to its solver matrix.
 * CreateProductionOrderCanOptimize flattens each order's sub-orders into its Includes list, which
 * DetermineOptimizableProductionOrdersThatOccurMultipleTimes then scans so that repeated products
 * clone from their first order. The two relax-type converters switch constraints between their
 * user-facing and solver-facing relax types, using the shared static _productionOrderKey. Lot and
 * material limits are built by summing solver columns per lot or per material, and
 * AvailableQuantity caps lot stock. The remaining helpers build a nested price lookup, declaration
 * constraint sets from labeling settings, and the set of allowed status ids.
 */
namespace Bestmix.Business.Helpers.Procision.ProductionOrders
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using Norrorel.Framework.Blobs;
    using Norrorel.Framework.Core;
    using Norrorel.Framework.DomainObjects;
    using Norrorel.Framework.Extensions;

    using Bestmix.Domain.NorrorelEnums;
    using Bestmix.Domain.Blobs;
    using Bestmix.Domain.Blobs.Labels;
    using Bestmix.Domain.DomainObjects;
    using Bestmix.Domain.DomainObjects.Procision;
    using Bestmix.Domain.Dtos.Solver;
    using Bestmix.Optimization.Solvers;

    public partial class ProductionOrdersOptimizer
    {
        /// <summary>
        /// Rewrites relax types before solving: plain non-structural constraints not keyed on a
        /// production order become solution constraints, and fixed ones become plain
        /// non-structural; a null collection is left alone.
        /// </summary>
        private static void ConvertRelaxTypesToInternal<T>(bool allowMultilevel, IEnumerable<T> collection) where T: Bestmix.Domain.DomainObjectInterfaces.IHasRelaxType, Bestmix.Domain.DomainObjectInterfaces.IHasDomainKeyConstraint
        {
            if (collection != null)
            {
                // The multilevel flag only decides which of the two solution-constraint kinds is
                // used, and ConvertRelaxTypesToUser must be given the same flag to find them
                // again.
                Bestmix.Domain.Dtos.Solver.RelaxType relaxType = allowMultilevel ? RelaxType.ConstraintIsConvertedToSolutionConstraintAndIsMultilevel : RelaxType.ConstraintIsConvertedToSolutionConstraintAndIgnoresLotLevel;
                // Base constraints which are for production orders, should be restricted at lot level and are not converted to solution constraints
                collection.Where(x => x.RelaxType == RelaxType.ConstraintIsNonStructuralConstraint && !x.DomainKeyConstraint.Contains(_productionOrderKey)).ForEach(x => x.RelaxType = relaxType);
                // This runs after the conversion above; in the other order, fixed items would
                // first turn plain and then be converted to solution constraints as well.
                collection.Where(x => x.RelaxType == RelaxType.ConstraintIsNonStructuralFixedConstraint).ForEach(x => x.RelaxType = RelaxType.ConstraintIsNonStructuralConstraint);
            }
        }

        /// <summary>
        /// Reverses ConvertRelaxTypesToInternal; for an item whose domain key lacks the production
        /// order key, calling Internal then User with the same flag restores its original relax
        /// type.
        /// </summary>
        private static void ConvertRelaxTypesToUser<T>(bool allowMultilevel, IEnumerable<T> collection) where T: Bestmix.Domain.DomainObjectInterfaces.IHasRelaxType, Bestmix.Domain.DomainObjectInterfaces.IHasDomainKeyConstraint
        {
            if (collection != null)
            {
                // Plain ones are marked fixed before converted ones are made plain, so that
                // converted items are not caught by this step.
                collection.Where(x => x.RelaxType == RelaxType.ConstraintIsNonStructuralConstraint && !x.DomainKeyConstraint.Contains(_productionOrderKey)).ForEach(x => x.RelaxType = RelaxType.ConstraintIsNonStructuralFixedConstraint);
                Bestmix.Domain.Dtos.Solver.RelaxType relaxType = allowMultilevel ? RelaxType.ConstraintIsConvertedToSolutionConstraintAndIsMultilevel : RelaxType.ConstraintIsConvertedToSolutionConstraintAndIgnoresLotLevel;
                collection.Where(x => x.RelaxType == relaxType).ForEach(x => x.RelaxType = RelaxType.ConstraintIsNonStructuralConstraint);
            }
        }

        /// <summary>
        /// Detects products reached more than once across the includes of all given orders, using
        /// one product map for the whole list so that repeats across different orders count.
        /// Example: if order A includes P1 and order B includes P2, both for product 5, P2 gets
        /// CloneFromId P1.Id and the set receives P1's typed id. Only includes are scanned, not the
        /// top-level orders themselves.
        /// </summary>
        private static HashSet<NorrorelTypedId> DetermineOptimizableProductionOrdersThatOccurMultipleTimes(List<ProductionOrderCanOptimize> productionOrdersCanOptimize)
        {
            HashSet<NorrorelTypedId> optimizableProductionOrdersThatOccurMultipleTimes = [];
            // Maps a product id to the Id of the first include seen for it.
            Dictionary<int, int> products = [];
            foreach (ProductionOrderCanOptimize productionOrderCanOptimize in productionOrdersCanOptimize)
            {
                productionOrderCanOptimize.Includes.OfType<ProductionOrderCanOptimize>().ForEach(x =>
                {
                    if (products.TryGetValue(x.Product.Id, out int productionOrderId))
                    {
                        // The set records the first include that was found, not the repeat; a
                        // third repeat adds the same id, which the HashSet ignores.
                        optimizableProductionOrdersThatOccurMultipleTimes.Add(NorrorelTypedId.Create(x.ProductionOrder.GetMappedDomainType(), productionOrderId));
                        x.CloneFromId = productionOrderId;
                    }
                    else
                    {
                        // The first occurrence stores its own Id and clears CloneFromId, so a
                        // value left over from an earlier run is reset.
                        products.Add(x.Product.Id, productionOrderId = x.Id);
                        x.CloneFromId = 0;
                    }
                });
            }

            return optimizableProductionOrdersThatOccurMultipleTimes;
        }

        /// <summary>
        /// Builds the top-level optimizable order with the leading weight name, then appends every
        /// nested sub-order to its Includes list in depth-first order.
        /// </summary>
        private static ProductionOrderCanOptimize CreateProductionOrderCanOptimize(ProductionOrder productionOrder, Bestmix.Domain.DomainObjects.Formulas.Product product, int? ingredientPricelistId, BestmixFormulaOptimizationType optimizationType, double? allowedDeviation, ConcurrentDictionary<int, ProductionOrder> productionOrdersById, IDictionary<int, Bestmix.Domain.DomainObjects.Formulas.Product> productsById, string leadingWeightName)
        {
            void CreateIncludesRecursive(ProductionOrder productionOrder, int? ingredientPricelistId, BestmixFormulaOptimizationType optimizationType, double? allowedDeviation, ConcurrentDictionary<int, ProductionOrder> productionOrdersById, IDictionary<int, Bestmix.Domain.DomainObjects.Formulas.Product> productsById, List<Bestmix.Domain.DomainObjectInterfaces.ICanOptimize> includes)
            {
                // Only material constraints flagged as production orders lead to sub-orders; an
                // order reached through two parents is added once per path.
                foreach (MaterialConstraint subProductionOrderc in productionOrder.ProductionOrderMaterialConstraintsWithAddedMaterialConstraints().Where(x => x.IsProductionOrder))
                {
                    // The constraint Id is used as the production order id, and a missing id in
                    // either dictionary throws KeyNotFoundException.
                    ProductionOrder subProductionOrder = productionOrdersById[subProductionOrderc.Id];
                    Bestmix.Domain.DomainObjects.Formulas.Product subProduct = productsById[subProductionOrder.ProductId];
                    // Sub-orders get a null leading weight name, and a null pricelist id becomes 0
                    // here, just as it does for the root order.
                    ProductionOrderCanOptimize productionOrderCanOptimize = new(subProductionOrder, subProduct, ingredientPricelistId.GetValueOrDefault(), optimizationType, allowedDeviation, null);
                    includes.Add(productionOrderCanOptimize);
                    CreateIncludesRecursive(subProductionOrder, ingredientPricelistId, optimizationType, allowedDeviation, productionOrdersById, productsById, includes);
                }
            }

            ProductionOrderCanOptimize productionOrderCanOptimize = new(productionOrder, product, ingredientPricelistId.GetValueOrDefault(), optimizationType, allowedDeviation, leadingWeightName);

            CreateIncludesRecursive(productionOrder, ingredientPricelistId, optimizationType, allowedDeviation, productionOrdersById, productsById, productionOrderCanOptimize.Includes);

            return productionOrderCanOptimize;
        }

        /// <summary>
        /// Indexes prices as customer, then site, then ingredient pricelist, then material typed
        /// id; a null collection yields an empty cache.
        /// </summary>
        private static ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, Bestmix.Domain.Dtos.PriceData>>>> PricesCacheByCustomerSiteAndPriceListId(Norrorel.Framework.Core.OverwritableCollection<Bestmix.Domain.Dtos.PriceData> prices)
        {
            ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, Bestmix.Domain.Dtos.PriceData>>>> pricesCacheByCustomerSiteAndPriceListId = [];
            if (prices != null)
            {
                // Only prices with a visual price on the product are cached.
                prices.Where(x => x.VisualPriceOnProduct.HasValue).GroupBy(x => x.CustomerId).ForEach(c =>
                {
                    ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, Bestmix.Domain.Dtos.PriceData>>> pricesCacheBySiteAndPriceListId = [];

                    // Group keys are distinct, so TryAdd adds each customer and each site once,
                    // and the inner dictionary is filled after it has been added.
                    pricesCacheByCustomerSiteAndPriceListId.TryAdd(c.Key, pricesCacheBySiteAndPriceListId);

                    c.GroupBy(x => x.SiteId).ForEach(x =>
                    {
                        pricesCacheBySiteAndPriceListId.TryAdd(x.Key, x.GroupBy(x => x.IngredientPricelistId).ToConcurrentDictionary(x => x.Key, x => x.ToConcurrentDictionary(x => x.MaterialTypedId)));
                    });
                });
            }
            return pricesCacheByCustomerSiteAndPriceListId;
        }

        /// <summary>
        /// Returns one declaration constraint set per labeling detail that is flagged for
        /// optimization, or an empty list when the order has no list-of-ingredients settings.
        /// </summary>
        private async Task<List<DeclarationConstraintSet>> GetDeclarationConstraintSets(ProductionOrderCanOptimize productionOrder, Bestmix.Domain.Dtos.Formulas.FormulaCache formulaCache, Dictionary<int, Dictionary<int, Bestmix.Domain.DomainObjects.DeclarationIngredient>> declarationIngredientsByIdByDeclarationSetId, Dictionary<int, Dictionary<int, Bestmix.Domain.DomainObjects.DeclarationCategory>> declarationCategoriesByIdByDeclarationSetId, Dictionary<int, Bestmix.Domain.DomainObjects.DeclarationSet> declarationSetsById, Dictionary<int, Bestmix.Domain.DomainObjects.LayoutComponent> layoutComponentsById)
        {
            List<DeclarationConstraintSet> declarationConstraintSets = [];

            var listIngredientsSettingValuesForOptimization = productionOrder.ListIngredientsSettingValuesForOptimization();
            if (listIngredientsSettingValuesForOptimization != null && listIngredientsSettingValuesForOptimization.Any())
            {
                // This runs before the loop, which looks up sets, components, ingredients and
                // categories in these same dictionaries by id.
                await new DeclarationOptimizationHelper(_businessServices).UpdateDeclarationData(listIngredientsSettingValuesForOptimization, declarationIngredientsByIdByDeclarationSetId, declarationCategoriesByIdByDeclarationSetId, declarationSetsById, layoutComponentsById);
                // Pairs each setting value with each of its detail entries, so a setting with
                // three details yields three pairs.
                var declarationAndLabelingSettings = listIngredientsSettingValuesForOptimization.SelectMany(x => x.Collection, (ListIngredientsSettingValue, LabelingComponentSettingsIngredientDetailsValue) => (ListIngredientsSettingValue, LabelingComponentSettingsIngredientDetailsValue));
                foreach ((ListIngredientsSettingValue ListIngredientsSettingValue, LabelingComponentSettingsIngredientDetailsValue LabelingComponentSettingsIngredientDetailsValue) in declarationAndLabelingSettings.Where(x => x.LabelingComponentSettingsIngredientDetailsValue.Settings.UseForOptimization))
                {
                    DeclarationSet declarationSet = declarationSetsById[ListIngredientsSettingValue.DeclarationSetId];
                    LayoutComponent layoutComponent = layoutComponentsById[LabelingComponentSettingsIngredientDetailsValue.LayoutComponentId];

                    List<LabelingListOfIngredientDetailRow> listIngredientsDetailRows = [];
                    // The rows start empty and are filled by this call; the set's ingredient and
                    // category maps are selected by the setting's declaration set id.
                    DeclarationRowsBuilder.HydrateDeclarationRows(productionOrder, listIngredientsDetailRows, declarationSet, ListIngredientsSettingValue.AlternativeSetId, false, LabelingComponentSettingsIngredientDetailsValue.Settings.LabelingDeclareAsName, LabelingComponentSettingsIngredientDetailsValue.Settings.SplitCategory, layoutComponent.LayoutSettingsComposition.QuidRule, declarationIngredientsByIdByDeclarationSetId[ListIngredientsSettingValue.DeclarationSetId], declarationCategoriesByIdByDeclarationSetId[ListIngredientsSettingValue.DeclarationSetId], formulaCache.IngredientsById, true);

                    List<DeclarationConstraint> declarationConstraints = DeclarationRowsBuilder.CreateDeclarationConstraints(LabelingComponentSettingsIngredientDetailsValue, listIngredientsDetailRows);

                    declarationConstraintSets.Add(new DeclarationConstraintSet(layoutComponent.LayoutSettingsComposition.QuidRule, declarationConstraints, LabelingComponentSettingsIngredientDetailsValue.Details.ExtraConstraints));
                }
            }

            return declarationConstraintSets;
        }

        /// <summary>
        /// Limits the total use of each lot across all its solver columns to the lot's available
        /// quantity minus totalWeight. Only lots that have an entry in
        /// productionOrderLotConstraintsDic get a constraint.
        /// </summary>
        private static void CreateLotQuantityConstraints(ISolverMatrix solverMatrix, Bestmix.Domain.Dtos.Solver.SubOptimal subOptimal, double totalWeight, Dictionary<int, Bestmix.Domain.DomainObjects.Procision.Lot> allLotsById, Dictionary<int, List<SolverColumn>> globalLotColumnsById, Dictionary<int, MaterialConstraint> productionOrderLotConstraintsDic)
        {
            globalLotColumnsById.ForEach(allLotQuantity =>
            {
                // Every lot id that has columns must be known, otherwise the whole build stops
                // with an exception.
                if (allLotsById.TryGetValue(allLotQuantity.Key, out var lot))
                {
                    if (productionOrderLotConstraintsDic.TryGetValue(allLotQuantity.Key, out var lotConstraint))
                    {
                        // With no maximum passed, AvailableQuantity keeps the lot's stock capped
                        // by the constraint maximum. Example: stock 500, lot maximum 300 and
                        // totalWeight 100 give an upper bound of 200.
                        double availableQuantity = AvailableQuantity(lot.AvailableQuantity, null, lotConstraint) - totalWeight;
                        SolverTerm rawMaterialTerm = null;
                        allLotQuantity.Value.ForEach(variable =>
                        {
                            SolverTerm.Add(ref rawMaterialTerm, variable.SolverVariable);
                        });
                        // The term starts as null and gathers one variable per column, so the
                        // bound applies to their sum.
                        solverMatrix.AddConstraint($"|LotCumulativeBalance|{lot.Code}|{lot.Id}|", 0 <= rawMaterialTerm <= availableQuantity);
                    }
                }
                else
                {
                    throw new InvalidOperationException($"The LotId: {allLotQuantity.Key} is unknown");
                }
            });
        }

        /// <summary>
        /// For each material constraint with a restriction, bounds the sum of all lot columns whose
        /// lot is linked to that material by the constraint's Minimum and Maximum.
        /// </summary>
        private void CreateMaterialQuantityConstraints<T>(ISolverMatrix solverMatrix, Dictionary<int, Domain.DomainObjects.Procision.Lot> allLotsById, IEnumerable<(SolverColumn, Domain.DomainObjects.Procision.Lot)> solverColumnsWithLots, IEnumerable<T> materialConstraints, string name) where T: Bestmix.Domain.DomainObjectInterfaces.IHasMaterialTypedId, Bestmix.Domain.DomainObjectInterfaces.IHasUseMinMaxLowerUpperLimit
        {
            if (materialConstraints != null)
            {
                // A constraint is kept only when _hasMinMaxLowerUpperLimit reports a restriction
                // for it.
                var materialConstraintsWithRestriction = materialConstraints.Where(x => _hasMinMaxLowerUpperLimit.HasRestriction(x, true)).ToList();
                if (materialConstraintsWithRestriction.Any())
                {
                    // Groups the columns once by material, so each constraint needs only a
                    // dictionary lookup.
                    Dictionary<NorrorelTypedId, List<SolverColumn>> groupedSolverColumnsByMaterialTypedId = solverColumnsWithLots.GroupBy(x => x.Item2.LinkedMaterialTypedId).ToDictionary(x => x.Key, x => x.Select(x => x.Item1).ToList());
                    foreach (T materialConstraint in materialConstraintsWithRestriction)
                    {
                        groupedSolverColumnsByMaterialTypedId.TryGetValue(materialConstraint.MaterialTypedId, out List<SolverColumn> solverColumnsByMaterialTypedId);
                        // A material with no lot columns gets an empty list, so the lookup miss
                        // does not throw and the loop goes on.
                        solverColumnsByMaterialTypedId ??= [];
                        SolverTerm rawMaterialTerm = null;
                        solverColumnsByMaterialTypedId.ForEach(y => SolverTerm.Add(ref rawMaterialTerm, y.SolverVariable));
                        double? minimum = materialConstraint.Minimum;
                        double? maximum = materialConstraint.Maximum;
                        // The name joins the given prefix, the material type name and the id, so
                        // it is unique per material within one prefix.
                        solverMatrix.AddConstraint($"{name}{materialConstraint.MaterialTypeName}{materialConstraint.MaterialTypedId.Id}", minimum <= rawMaterialTerm <= maximum);
                    }
                }
            }
        }

        /// <summary>
        /// Clamps a stock quantity: values below _tol become 0, values above 110% of
        /// maximumQuantity are cut to that level, and a lot constraint maximum can lower it
        /// further.
        /// </summary>
        private static double AvailableQuantity(double? availableQuantity, double? maximumQuantity, MaterialConstraint lotConstraint)
        {
            if (availableQuantity.HasValue && availableQuantity.Value < _tol)
            {
                availableQuantity = 0d;
            }

            // A null maximum stays null, and comparisons with null are false, so a known quantity
            // is then left unchanged.
            maximumQuantity = maximumQuantity * 1.1;

            // Example: stock 120 and maximum 100 give a cap of 110, so the result is 110. An
            // unknown stock takes the scaled maximum, or 0 when both are null.
            if (!availableQuantity.HasValue || availableQuantity.Value > maximumQuantity)
            {
                availableQuantity = maximumQuantity.GetValueOrDefault();
            }

            if (lotConstraint != null)
            {
                if (lotConstraint.Maximum < availableQuantity && lotConstraint.Maximum.HasValue)
                {
                    availableQuantity = lotConstraint.Maximum.Value;
                }
            }

            // The step above always leaves a value here, so .Value cannot throw.
            return availableQuantity.Value;
        }

        /// <summary>
        /// Collects the entity ids from every rule definition of rules whose sub-type is Allowed; a
        /// null rule list gives an empty set.
        /// </summary>
        private static HashSet<int?> DetermineAllowedStatuses(List<ProductionRule> productionRules)
        {
            HashSet<int?> allowedStatuses = [];

            if (productionRules != null)
            {
                allowedStatuses = productionRules.Where(x => x.DomainSubTypeName == BestmixProductionRuleSubType.Allowed.Name).SelectMany(x => x.RuleDefinitions, (x, y) => (int?)y.EntityId).ToHashSet();
            }

            return allowedStatuses;
        }
    }
}
