/*
 * Builds the grid rows of a production order's list-of-ingredients declaration for one label
 * definition, declaration set and layout component, plus the row count of priorities, the flags
 * and the total. It picks the matching settings, turns the configured detail rows into rows with
 * parent links and sibling positions, and fills descriptions from cached list objects. It then
 * computes declaration values over an optimization tree made of the order and its nested
 * production orders, and copies those values onto the rows. After that it can rescale the rows to
 * a base of 100, pads every row's priorities up to the highest priority, and may append extra
 * rows. Lookups come from the ProductionOrderSharedState passed in, and the executor adds any
 * layout components it has to load to that state.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Procision.ProductionOrders;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using Norrorel.Framework.NorrorelEnums;
using static Bestmix.Business.Helpers.DeclarationOptimizationHelper;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders
{
    [ExecutesSharedFunction("ProductionOrderBuildDeclarationListIngredientsRows", false)]
    public class ProductionOrderBuildDeclarationListIngredientsRows : BestmixSharedFunctionExecutor<ProductionOrder>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            Ensure.That(BusinessServices.Context is INorrorelClientContext, "ProductionOrderSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");

            Ensure.NotNull(args.PassThroughObject, "SharedFunction ProductionOrderBuildDeclarationListIngredientsRows requires ProductionOrderSharedState");

            var arg = args.Json.FromJson<ProductionOrderBuildDeclarationListIngredientsArg>();
            var sharedState = (ProductionOrderSharedState)args.PassThroughObject!;
            var detailsForDeclarationId = arg.LabelDefinitionId;
            var declarationSetId = arg.DeclarationSetId;
            var layoutComponentId = arg.LayoutComponentId;

            var rows = new ProductionOrderDeclarationListIngredientsRowCollection();
            var maxPrio = 0;
            var usesForOptimization = false;
            var recalculateToHundred = false;
            double sum = 0;
            // Only the first setting that matches both label definition and declaration set is
            // used. If there is none, or no component details match below, the result has an empty
            // collection, maxPrio 0, both flags false and sum 0.
            var listIngredientsSetting = Entity.ProductionOrderListIngredientsSettings.FirstOrDefault(x => x.LabelDefinitionId == detailsForDeclarationId && x.DeclarationSetId == declarationSetId);

            if (listIngredientsSetting != null)
            {
                var labelingComponentSettingsIngredientDetails = listIngredientsSetting.Collection.FirstOrDefault(x => x.LayoutComponentId == layoutComponentId);
                if (labelingComponentSettingsIngredientDetails != null)
                {
                    usesForOptimization = labelingComponentSettingsIngredientDetails.Settings.UseForOptimization;
                    recalculateToHundred = labelingComponentSettingsIngredientDetails.Details.RecalculateToHundred;
                    var detailRows = labelingComponentSettingsIngredientDetails.Details.DetailRows;
                    // Running counter given as the first constructor argument of every row. The
                    // extra rows at the end continue from it, so the numbers stay distinct across
                    // the whole collection.
                    var i = 0;
                    foreach (var labelingListOfIngredientDetailRow in detailRows)
                    {
                        int? parentId = null; // null is for root, can be index as well
                        if (labelingListOfIngredientDetailRow.Parent != null)
                        {
                            // For now parentId holds the position of the parent in detailRows.
                            // When no row has the matching ParentHierarchicalId the lookup gives
                            // -1 and the row is skipped below.
                            var index = detailRows.IndexOf(detailRows.FirstOrDefault(x => x.HierarchicalId == labelingListOfIngredientDetailRow.ParentHierarchicalId));
                            parentId = index;
                        }
                        // Root rows keep a null parentId, which is not -1, so they are always
                        // added.
                        if (parentId != -1)
                        {
                            rows.Add(new ProductionOrderDeclarationListIngredientsRow(++i, parentId, labelingListOfIngredientDetailRow));
                        }
                    }

                    rows.ForEach(x =>
                    {
                        // A second pass is needed because a parent may come later in detailRows
                        // than its child. The stored index becomes the HierarchicalId of the row
                        // built from that detail row, and roots get 0. For example, a child of the
                        // detail row at index 0 ends up pointing to the HierarchicalId of the row
                        // built from it.
                        x.ParentId = !x.ParentId.HasValue ? 0 : rows.First(y => y.LabelingListOfIngredientDetailRow == detailRows[x.ParentId.Value]).HierarchicalId; // will get normalized
                    });
                    // Within each parent, including the root group 0, siblings are numbered 0, 1,
                    // 2 in collection order.
                    rows.GroupBy(x => x.ParentId).ForEach(x =>
                    {
                        var siblingPosition = 0;
                        x.ForEach(y => y.SiblingPosition = siblingPosition++);
                    });


                    var declarationCategoryIds = rows.Select(x => x.DeclarationCategoryId).Where(x => x.HasValue).Select(x => x!.Value).Distinct().ToList();
                    // Each kind of list object is fetched with one cache call for its distinct
                    // ids, then keyed by Id for the loop below.
                    var declarationCategoriesById = BusinessServices.ListObjectCache.Get<ListDeclarationCategory>(declarationCategoryIds).ToDictionary(x => x.Id);
                    var declarationIngredientsIds = rows.Select(x => x.DeclarationIngredientId).Where(x => x.HasValue).Select(x => x!.Value).Distinct().ToList();
                    var declarationIngredientsById = BusinessServices.ListObjectCache.Get<ListDeclarationIngredient>(declarationIngredientsIds).ToDictionary(x => x.Id);
                    foreach (var row in rows)
                    {
                        // A category id wins over an ingredient id when a row has both. An id that
                        // the cache did not return leaves Description null.
                        if (row.DeclarationCategoryId != null)
                        {
                            row.Description = declarationCategoriesById.GetValueOrDefault(row.DeclarationCategoryId.Value)?.DescriptionOrNoDescription;
                        }
                        else if (row.DeclarationIngredientId != null)
                        {
                            row.Description = declarationIngredientsById.GetValueOrDefault(row.DeclarationIngredientId.Value)?.DescriptionOrNoDescription;
                        }
                    }
                    // Refreshes the shared-state declaration dictionaries for all list-ingredients
                    // settings of the order. The lookups below index those dictionaries directly
                    // by declaration set id, so this call must run first.
                    await new DeclarationOptimizationHelper(BusinessServices).UpdateDeclarationData(Entity.ProductionOrderListIngredientsSettings.ToList(), sharedState.DeclarationIngredientsByIdByDeclarationSetId, sharedState.DeclarationCategoriesByIdByDeclarationSetId, sharedState.DeclarationSetsById, sharedState.LayoutComponentsById);

                    var declarationSet = sharedState.DeclarationSetsById[listIngredientsSetting.DeclarationSetId];

                    var layoutComponent = sharedState.LayoutComponentsById.GetValueOrDefault(labelingComponentSettingsIngredientDetails.LayoutComponentId);
                    // On a miss, the layout component is loaded from the domain object cache and
                    // stored in the shared state so later calls reuse it.
                    if (layoutComponent == null)
                    {
                        layoutComponent = await BusinessServices.DomainObjectCache.Cache<LayoutComponent>(labelingComponentSettingsIngredientDetails.LayoutComponentId, true);
                        sharedState.LayoutComponentsById.Add(labelingComponentSettingsIngredientDetails.LayoutComponentId, layoutComponent);
                    }

                    var productionOrderCanOptimize = CreateProductionOrderCanOptimize(Entity, sharedState.Product, Entity.IngredientPricelistId, Entity.OptimizationType, Entity.AllowedDeviation, sharedState.ProductionOrdersById, sharedState.ProductsById, sharedState.LotsById);

                    var declarationAllergens = new List<LabelingListOfIngredientDetailRow>();
                    // declarationAllergens starts empty and is filled by the helper with detail
                    // rows that carry computed values. The join below matches them to the grid
                    // rows by HierarchicalId.
                    DeclarationRowsBuilder.HydrateDeclarationRows(productionOrderCanOptimize, declarationAllergens, declarationSet, listIngredientsSetting.AlternativeSetId,
                        false, labelingComponentSettingsIngredientDetails.Settings.LabelingDeclareAsName, labelingComponentSettingsIngredientDetails.Settings.SplitCategory, layoutComponent.LayoutSettingsComposition.QuidRule, sharedState.DeclarationIngredientsByIdByDeclarationSetId[listIngredientsSetting.DeclarationSetId], sharedState.DeclarationCategoriesByIdByDeclarationSetId[listIngredientsSetting.DeclarationSetId], sharedState.ProcisionFormulaCache.IngredientsById);


                    // Inner join: rows without a computed counterpart keep their Visual values
                    // unchanged.
                    rows.Join(declarationAllergens, x => x.LabelingListOfIngredientDetailRow.HierarchicalId, y => y.HierarchicalId, (x, y) => (x, y)).ForEach(x =>
                    {
                        x.x.VisualValue = x.y.Value;
                        x.x.VisualNonHydratedValue = x.y.NonHydratedValue;
                        x.x.VisualNonWaterHydratedValue = x.y.NonWaterHydratedValue;
                        x.x.VisualNonWaterValue = x.y.NonWaterValue;

                    });
                    // Only root rows are summed. With no root rows, DefaultIfEmpty yields a single
                    // null and Sum skips it, giving 0 rather than null, so .Value has a value.
                    sum = rows.Where(x => x.ParentId == 0).Select(x => x.VisualValue).DefaultIfEmpty().Sum()!.Value;
                    var sumNonWater = rows.Where(x => x.ParentId == 0).Select(x => x.VisualNonWaterHydratedValue).DefaultIfEmpty().Sum()!.Value;

                    // recalculate base100
                    if (recalculateToHundred)
                    {
                        // Example: if the root values sum to 80, the factor is 1.25 and a row of
                        // 40 becomes 50. A zero sum keeps the factor at 1. Every row, children
                        // included, is scaled by the root totals. VisualNonWaterValue is not
                        // rescaled.
                        var factor = sum == 0 ? 1 : 100 / sum;
                        var factorTotalNonWaterHydratedValue = sumNonWater == 0 ? 1 : 100 / sumNonWater;
                        rows.ForEach(x =>
                        {
                            x.VisualValue *= factor;
                            x.VisualNonHydratedValue *= factor;
                            x.VisualNonWaterHydratedValue *= factorTotalNonWaterHydratedValue;
                        });
                        // The reported total becomes 100 only when scaling actually took place,
                        // and a zero total stays 0.
                        if (sum != 0)
                        {
                            sum = 100;
                        }
                    }

                    // maxPrio is the highest priority key over all rows. A row without priorities
                    // adds 0 through DefaultIfEmpty.
                    rows.ForEach(x => maxPrio = Math.Max(maxPrio, x.Priorities.Keys.DefaultIfEmpty().Max()));
                    rows.ForEach(x =>
                    {
                        // extra normaliuzation for prio
                        for (int prio = 1; prio <= maxPrio; prio++)
                        {
                            // Fills gaps from 1 to maxPrio with editable integer cells. For
                            // example, a row with key 2 and maxPrio 3 gains keys 1 and 3, while
                            // existing entries are left as they are.
                            if (!x.Priorities.ContainsKey(prio))
                            {
                                x.Priorities.Add(prio, new ProductionOrderPriorityData() { DataTypeName = NorrorelDataType.NumericInt.Name, NumberOfDecimals = 0, IsReadOnly = false });
                            }
                        }
                    });

                    // Extra rows are added after the priority padding, so they are not padded. The
                    // first one has no priorities and no description.
                    if (layoutComponent.LayoutSettingsComposition.QuidRule != BestmixQuidRule.IngoingWeightOverEvaporatedWeight.Name)
                    {


                        // rows of extra data:
                        var row = new ProductionOrderDeclarationListIngredientsRow(++i, 0)
                        {
                            DisplaySequence = 1,
                        };

                        rows.Add(row);

                        // The second extra row shows the minimum difference percentage for each
                        // extra constraint.
                        row = new ProductionOrderDeclarationListIngredientsRow(++i, 0)
                        {
                            DisplaySequence = 2,
                        };
                        row.Description = BestmixToken.Field_MinimumDifferencePerc.TokenDefaultValue;

                        foreach (var labelingListOfIngredientDetailExtraConstraint in labelingComponentSettingsIngredientDetails.Details.ExtraConstraints)
                        {
                            // One read-only numeric cell with 4 decimals per extra constraint,
                            // keyed by that constraint's PriorityId.
                            row.Priorities.Add(labelingListOfIngredientDetailExtraConstraint.PriorityId, new ProductionOrderPriorityData() { DataTypeName = NorrorelDataType.Numeric.Name, NumberOfDecimals = 4, IsReadOnly = true, Value = labelingListOfIngredientDetailExtraConstraint.VisualMinimumDifferencePerc });

                        }
                        rows.Add(row);
                    }
                }
            }

            // sum is the root total, or 100 after a rescale with a non-zero total. rows also
            // includes any extra rows.
            var ret = new ProductionOrderBuildDeclarationListIngredientsResult(rows, maxPrio, usesForOptimization, recalculateToHundred, sum);
            await Task.CompletedTask;
            return FunctionResponse.Ok((CustomFunctionArgument)ret);
        }


        /// <summary>
        /// Builds the optimization tree: a root node for the order and a single flat Includes list
        /// holding every nested production order found depth-first. Each node's Composition comes
        /// from its include composition plus its lot amounts. A null pricelist id becomes 0 for
        /// every node.
        /// </summary>
        private static ProductionOrderCanOptimize CreateProductionOrderCanOptimize(ProductionOrder productionOrder, Product product, int? ingredientPricelistId, BestmixFormulaOptimizationType optimizationType, double? allowedDeviation, ConcurrentDictionary<int, ProductionOrder> productionOrdersById, IDictionary<int, Product> productsById, Dictionary<int, Lot> lotsById)
        {
            var retNew = new ProductionOrderCanOptimize(productionOrder, product, ingredientPricelistId ?? 0, optimizationType, allowedDeviation);
            // Includes is cast to List<ICanOptimize> so that children can be appended to it
            // directly. Nested levels all append to this one list rather than to their own node.
            var includes = (List<ICanOptimize>)retNew.Includes;
            void CreateRecursive(ProductionOrderCanOptimize productionOrderCanOptimize, int? ingredientPricelistId, BestmixFormulaOptimizationType optimizationType, double? allowedDeviation, ConcurrentDictionary<int, ProductionOrder> productionOrdersById, IDictionary<int, Product> productsById, List<ICanOptimize> includes)
            {
                var productionOrderBase = productionOrderCanOptimize.ProductionOrder;
                // Only constraints flagged IsProductionOrder recurse. Each child order is looked
                // up by id, along with its product, and added to the list before its own children,
                // which gives pre-order.
                foreach (var x in productionOrderBase.ProductionOrderMaterialConstraintsWithAddedMaterialConstraints().Where(x => x.IsProductionOrder))
                {
                    var childProductionOrder = productionOrdersById[x.Id];
                    var childProduct = productsById[childProductionOrder.ProductId];
                    var child = new ProductionOrderCanOptimize(childProductionOrder, childProduct, ingredientPricelistId ?? 0, optimizationType, allowedDeviation);
                    includes.Add(child);

                    CreateRecursive(child, ingredientPricelistId, optimizationType, allowedDeviation, productionOrdersById, productsById, includes);

                }
                // Composition is set once all children have been processed, starting from a copy
                // of the order's include composition.
                productionOrderCanOptimize.Composition = new CompositionValueCollection(productionOrderBase.ProductionOrderIncludeComposition);
                // lotsById comes from the enclosing method rather than a parameter. Lot amounts
                // are summed per linked material: two lots linked to the same material with 3 and
                // 2 give one value of 5.
                productionOrderBase.ProductionOrderLotComposition.Select(x => (x, lotsById[x.Id]))
                    .GroupBy(x => x.Item2.LinkedMaterialTypedId).ForEach(x =>
                    {
                        productionOrderCanOptimize.Composition.Add(new CompositionValue(x.Key, false) { AmountOnBase = x.Sum(y => y.Item1.AmountOnBase) });
                    });
            }

            CreateRecursive(retNew, ingredientPricelistId, optimizationType, allowedDeviation, productionOrdersById, productsById, includes);
            return retNew;
        }
    }
}
