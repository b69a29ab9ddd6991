/*
 * Builds the cost side of the solver model and several constraints that depend on recipe totals.
 * The objective factor is divided first, and the least-cost pass then uses it to scale each
 * column's cost. That pass takes a base price from an include's overlay price, a contract or the
 * price list, and adds added and production costs level by level up the column's entity tree. It
 * writes PriceCorrection and ExtraCosts back onto each column and adds one objective term per
 * priced column. SetObjective then adds big-M penalties for relax variables and hands a minimizing
 * objective to the solver. Target, total, non-evaporated-total and reference-nutrient pieces build
 * constraints or a denominator from the same columns.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Customer;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Ingredients;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Optimization.Solvers;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Business.Solver
{
    public sealed partial class Optimizer
    {
        /// <summary>
        /// Divides the current subModel.ObjectiveFactor rather than replacing it, so each call
        /// compounds: a factor of 1 with a percentual, absolute-composition entity of TotalWeight
        /// 1000 and relative prices becomes 0.001.
        /// </summary>
        private void DetermineObjectiveFactor(SolverSubModel subModel, ICanOptimize mainEntity, bool absolutePrice)
        {
            double objectiveFactor;

            if (mainEntity.HasAbsoluteComposition)
            {
                if (mainEntity.IsPercentual && !absolutePrice)
                {
                    objectiveFactor = mainEntity.TotalWeight.Value;
                }
                else
                {
                    // For absolute prices or non-percentual entities, divides by the base-unit
                    // value of one price weight unit, with the override unit taking precedence
                    // over the working data set unit.
                    objectiveFactor = UnitConverter.ConvertValueFromUnitToBase(1.0, _overridePriceWeightUnitId ?? _businessServices.WorkingDataSet.PriceWeightUnitId, false).Value;
                }

            }
            else
            {
                // Without an absolute composition the factor is left unchanged.
                objectiveFactor = 1.0;
            }

            subModel.ObjectiveFactor /= objectiveFactor;
        }

        /// <summary>
        /// Fills subModel.Objective with one cost term per priced column, records price corrections
        /// and extra costs on each column, and collects overlay prices per solver variable.
        /// </summary>
        private void CreateLeastCostObjective(SolverSubModel subModel, List<SolverColumn> solverColumns, ICanOptimize mainEntity, ICanOptimize entity,
            ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, PriceData>>>> pricesCacheByCustomerSiteAndPriceListId,
            bool absolutePrice, bool setPriceMainLevel, bool pricesWithCosts, int? mappedDimensionId,
            ConcurrentDictionary<SolverVariable, (int? mappedDimensionId, int materialId, int siteId, double objectiveFactor, double visualPriceOnProduct)> overlayPrices,
            MaterialDiscountsCollection materialDiscounts)
        {
            CostsHelper costsHelper = new CostsHelper(_businessServices, _unitConverterPrice, _overrideCurrencyId, _overridePriceWeightUnitId);

            NorrorelTypedId entityTypedId = entity.GetTypedId();
            NorrorelTypedId mainEntityTypedId = mainEntity.GetTypedId();

            // Per-call cache of resolved entities shared by every column through GetEntity.
            Dictionary<NorrorelTypedId, ICanOptimize> entities = new Dictionary<NorrorelTypedId, ICanOptimize>();
            // Null-propagating lookup by customer, site and price list id, where a missing price
            // list id is looked up as 0; any missing level leaves priceDatas null, so columns
            // without a contract or overlay get no price.
            ConcurrentDictionary<NorrorelTypedId, PriceData> priceDatas = pricesCacheByCustomerSiteAndPriceListId?
                        .GetValueForKey(entity.CustomerId)?.GetValueForKey(entity.SiteId)?
                        .GetValueForKey(entity.IngredientPricelistId.GetValueOrDefault());

            bool useSubRecipeOverlayPriceForRations = _rationUseSubRecipeOverlayPriceDuringOptimization && mainEntityTypedId.IsRation();

            SolverTerm objective = subModel.Objective;
            foreach (SolverColumn solverColumn in solverColumns)
            {
                double? overlayPrice;
                ICanOptimize overlayPriceRecipe = null;
                double? visualPriceOnProduct;
                visualPriceOnProduct = null;
                overlayPrice = null;
                bool absoluteForRecipe = false;
                double? visualPriceOnProduct2;
                // Slack columns get no base price, so initialCost starts null for them.
                if (!solverColumn.IsSlack)
                {
                    // Takes the first include other than the main entity that has an overlay
                    // price, with the override preferred over the computed overlay.
                    foreach (NorrorelTypedId relatedEntityTypedId in solverColumn.EntityIdTree.Select(x => x.Item2))
                    {
                        if (relatedEntityTypedId != mainEntityTypedId && relatedEntityTypedId.IsInclude())
                        {
                            ICanOptimize include = GetEntity(mainEntity, entities, relatedEntityTypedId);
                            overlayPrice = include.VisualOverlayPriceOverride ?? include.VisualOverlayPrice;
                            if (overlayPrice != null)
                            {
                                overlayPriceRecipe = include;
                                // A historical-price include is excluded from the overlayPrices
                                // record further down.
                                absoluteForRecipe |= include.HasHistoricalPrice;
                                break;
                            }
                        }
                    }
                    // The overlay price is used only for rations with the sub-recipe overlay
                    // setting or for a product include with a historical price; otherwise the
                    // recipe is cleared and the price comes from a contract or the price list.
                    if (overlayPriceRecipe != null && (useSubRecipeOverlayPriceForRations || (overlayPriceRecipe.IsProduct && overlayPriceRecipe.HasHistoricalPrice)))
                    {
                        visualPriceOnProduct = overlayPrice;
                    }
                    else
                    {
                        overlayPriceRecipe = null;
                        if (solverColumn.Contract != null)
                        {
                            // A contract price for the entity's site takes precedence over the
                            // price list.
                            visualPriceOnProduct = solverColumn.Contract.PriceData.VisualPriceForSite(entity.SiteId);
                        }
                        else
                        {
                            PriceData priceData = priceDatas?.GetValueForKey(solverColumn.MaterialTypedId);
                            // Discounts apply only to ingredient materials that have both price
                            // data and a discount collection; both entities are cast to Formula
                            // here.
                            if (priceData != null && materialDiscounts != null && solverColumn.MaterialTypedId.DomainTypeName == BestmixDomainType.Ingredient.Name)
                            {
                                visualPriceOnProduct = MaterialDiscountsHelper.ApplyDiscount(priceData.VisualPriceOnProduct, priceData.VisualPriceOnDM, priceData.VisualPriceOnPercentDM, priceData.DryMatterValue,
                                    solverColumn.MaterialTypedId.Id, priceData.PriceBaseName, materialDiscounts, (Formula)mainEntity, (Formula)entity, UnitConverter, GetPriceConverted).PriceOnProduct;
                            }
                            else
                            {
                                visualPriceOnProduct = priceData?.VisualPriceOnProduct;
                            }
                        }
                    }
                }
                
                // initialCost accumulates costs level by level, while visualPriceOnProduct keeps
                // the raw base price for the ExtraCosts difference.
                double? initialCost = visualPriceOnProduct;
                // Orders the levels as the column's entity first, then the tree ids in reverse
                // with duplicates dropped; entity A with tree [A, B, C] gives [A, C, B].
                List<NorrorelTypedId> entityTypedIds = [entityTypedId];
                HashSet<NorrorelTypedId> seenEntityIds = new HashSet<NorrorelTypedId>(entityTypedIds);
                foreach (NorrorelTypedId entityId2 in solverColumn.EntityIdTree.Select(x => x.Item2).Reverse())
                {
                    if (seenEntityIds.Add(entityId2))
                    {
                        entityTypedIds.Add(entityId2);
                    }
                }

                bool notAppliedAddedCostBecauseNoPrice = false;
                // With an overlay recipe, added and production costs are skipped until that recipe
                // has been processed, because the overlay price is taken to already cover those
                // levels.
                bool overlayPriceApplyAddedCosts = overlayPriceRecipe == null;
                foreach (NorrorelTypedId entityTypedId2 in entityTypedIds)
                {
                    ICanOptimize model = GetEntity(mainEntity, entities, entityTypedId2);
                    bool applied = false;
                    visualPriceOnProduct2 = (overlayPriceApplyAddedCosts ? costsHelper.ApplyAddedCost(model, initialCost, isPriceDefaultSelected: false, entityTypedId2 != entityTypedId, out applied) : initialCost);
                    // The out flag from every level is OR-ed into the column's flag.
                    notAppliedAddedCostBecauseNoPrice |= applied;
                    // At the column's own entity level the added-cost result replaces the running
                    // cost outright.
                    if (solverColumn.EntityTypedId == entityTypedId2)
                    {
                        initialCost = visualPriceOnProduct2;
                    }
                    else if (visualPriceOnProduct2 != null)
                    {
                        // At other levels only the increase counts, divided by the lower levels'
                        // evaporation factor: cost 10 rising to 12 with factor 0.8 adds 2.5,
                        // giving 12.5, and 2.5 also goes into PriceCorrection.
                        double d = EvaporationFactorLowerLevels(mainEntityTypedId, mainEntity, entities, entityTypedId2, model, solverColumn);
                        double num = ((visualPriceOnProduct2).GetValueOrDefault() - (initialCost).GetValueOrDefault()) / d;
                        initialCost = (initialCost ?? 0.0) + num;
                        solverColumn.PriceCorrection += num;
                    }
                    // Production cost applies at every level, and its increase is divided by this
                    // column's evaporation factor for that entity.
                    visualPriceOnProduct2 = (overlayPriceApplyAddedCosts ? costsHelper.ApplyProductionCost(model, initialCost) : initialCost);
                    if (visualPriceOnProduct2 != null)
                    {
                        double num2 = solverColumn.EvaporationFactors[entityTypedId2];
                        double num3 = ((visualPriceOnProduct2).GetValueOrDefault() - (initialCost).GetValueOrDefault()) / num2;
                        initialCost = (initialCost ?? 0.0) + num3;
                        solverColumn.PriceCorrection += num3;
                    }
                    if (model == overlayPriceRecipe)
                    {
                        overlayPriceApplyAddedCosts = true;
                    }
                }

                // True when prices are set at main level or the column belongs to a sub-entity
                // rather than the main entity.
                bool isNotMainUsage = setPriceMainLevel || solverColumn.EntityTypedId != solverColumn.MainEntityTypedId;
                // Only then, and only with a price cache, is a substitute for a missing ingredient
                // price requested; Item2 reports whether an amount was returned.
                var ap = (pricesCacheByCustomerSiteAndPriceListId == null || !isNotMainUsage)
                    ? (visualPriceOnProduct, false)
                    : costsHelper.ApplyPriceForMissingIngredientPriceIfRequired(entity.IngredientPricelistId.GetValueOrDefault(), visualPriceOnProduct, entityTypedId.DomainTypeName);
                if (ap.Item2)
                {
                    // The substitute is added to both the running cost and the raw price, so
                    // ExtraCosts stays unchanged by it.
                    initialCost = (initialCost ?? 0.0) + ap.Item1;
                    visualPriceOnProduct = (visualPriceOnProduct ?? 0.0) + ap.Item1;
                }
                // Columns whose total cost is null or zero add nothing to the objective and keep
                // their ExtraCosts untouched.
                if (initialCost != null && initialCost != 0.0)
                {
                    // Costs above the raw price, scaled: 12.5 against 10 with factor 0.001 gives
                    // 0.0025.
                    solverColumn.ExtraCosts = (initialCost!.Value - visualPriceOnProduct.GetValueOrDefault()) * subModel.ObjectiveFactor;
                    if (!pricesWithCosts)
                    {
                        solverColumn.PriceCorrection += solverColumn.ExtraCosts;
                    }
                    solverColumn.NotAppliedAddedCostBecauseNoPrice = notAppliedAddedCostBecauseNoPrice;
                    // For main-entity columns without main-level pricing the raw price is removed,
                    // so only the added costs enter the objective; if none remain, no term is
                    // added.
                    if (!isNotMainUsage)
                    {
                        initialCost -= visualPriceOnProduct.GetValueOrDefault();
                    }
                    if (initialCost != 0.0)
                    {
                        SolverTerm.Add(ref objective, (SolverTerm)((initialCost!.Value * subModel.ObjectiveFactor) * solverColumn.SolverVariable));
                        // Existing entries keep their dimension, material, site and factor and
                        // only sum the overlay price.
                        if (overlayPrices != null && overlayPrice.HasValue && !absoluteForRecipe)
                        {
                            overlayPrices.AddOrUpdate(solverColumn.SolverVariable, (mappedDimensionId, solverColumn.MaterialTypedId.Id, entity.SiteId, subModel.ObjectiveFactor, overlayPrice!.Value),
                                                        (key, current) => (current.Item1, current.Item2, current.Item3, current.Item4, current.Item5 + overlayPrice!.Value));
                        }
                    }
                }
            }
            subModel.Objective = objective;
        }

        /// <summary>
        /// Resolves each typed id once through GetSelfOrInclude and serves later requests from the
        /// per-call dictionary.
        /// </summary>
        private ICanOptimize GetEntity(ICanOptimize mainEntity, Dictionary<NorrorelTypedId, ICanOptimize> entities, NorrorelTypedId entityId)
            => entities.GetOrAddValueForKey(entityId, () => mainEntity.GetSelfOrInclude(entityId)!);

        /// <summary>
        /// Converts a price from its currency to base, then to the working data set currency, and
        /// divides by the base value of one price weight unit; a display price of 5 and unit value
        /// of 2 gives 2.5.
        /// </summary>
        private double? GetPriceConverted(double? price, int? currencyId, Helpers.UnitConverter.UnitConverter unitConverter)
        {
            double? basePrice = unitConverter.ConvertValueFromUnitToBase(price, currencyId, false);
            double? unitPrice = unitConverter.ConvertValueFromBaseToUnit(1.0, _wds.PriceWeightUnitId, false);
            if (unitPrice is double unitPriceValue)
            {
                double? displayPrice = unitConverter.ConvertValueFromBaseToUnit(basePrice, _wds.CurrencyId, false);
                if (displayPrice is double displayPriceValue)
                {
                    return displayPriceValue * (1 / unitPriceValue);
                }
            }
            // Returns null when either the unit or the display conversion yields no value.
            return null;
        }

        /// <summary>
        /// Penalizes only the relax variables whose relax type needs a high cost, then installs the
        /// minimizing objective under the name "obj".
        /// </summary>
        public void SetObjective(SolverModel model)
        {
            SolverTerm objective = model.Objective;
            var allRelaxVars = model.WithConstraint.Where(x => x.ConstraintResponse.Relax != null).SelectMany(x => x.ConstraintResponse.Relax!).ToList();
            var highCostVars = allRelaxVars.Where(x => RelaxNeedsHighCost(x.Item2)).ToList();
            if (highCostVars.Any())
            {
                // The big-M coefficient is measured on the objective before penalties are added,
                // so it scales with the largest cost term alone.
                double bigMObjective = DetermineMaxCost(model.Objective);
                foreach ((SolverVariable relaxVariable, RelaxType relaxType) in highCostVars)
                {
                    SolverTerm.Add(ref objective, bigMObjective * relaxVariable);
                }
            }
            model.Solver.SetObjective("obj", ObjectiveKind.Minimize, objective);
        }

        /// <summary>
        /// Walks the term chain for the largest coefficient, ignoring negatives since the result
        /// starts at 0: coefficients 3, 7 and -2 give 7 × _bigM, and an objective with no positive
        /// coefficient gives _bigM.
        /// </summary>
        public static double DetermineMaxCost(SolverTerm objective)
        {
            double result = 0.0;
            SolverTerm current = objective;
            while (current != null)
            {
                result = Math.Max(result, current.Coefficient);
                current = current.Next();
            }
            if (result == 0.0)
            {
                result = 1.0;
            }
            result *= _bigM;
            return result;
        }

        /// <summary>
        /// Entities with evaporation till are rejected with an error token on the sub-model,
        /// returning false.
        /// </summary>
        private bool CreateTargetConstraints(SolverSubModel subModel, List<SolverColumn> solverColumns, ICanOptimize mainEntity, ICanOptimize entity, int? mappedDimensionId, IEnumerable<NutrientConstraint> nutrientConstraints, bool relative, string dimensionPrefix)
        {
            if (entity.HasEvaporationTill)
            {
                subModel.Error = new TokenWithParameters(Bestmix.Domain.TranslateTokens.BestmixToken.ErrMsg_OptimizeTargetEvaporationTillError);
                return false;
            }

            bool isAbsolute = !entity.IsPercentual;
            // Only used constraints that have a target qualify, and absolute-type constraints are
            // skipped for percentual entities.
            foreach (NutrientConstraint constraint in nutrientConstraints.Where(x => x.Use && x.Target.HasValue && (isAbsolute || x.ConstraintTypeName != BestmixFormulaNutrientValueType.Absolute.Name)))
            {
                double? target = constraint.Target;
                // Min and max both equal the target, and relaxation is always upward; the first
                // failure returns false and leaves earlier constraints in the model.
                if (!CreateNutrientConstraint<WithConstraint>(subModel, solverColumns, mainEntity, entity, mappedDimensionId, constraint, target, target, dimensionPrefix, "Target", relative, SubOptimal.No, (string _) => RelaxType.Up, null, constraint).Success)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Percentual entities without evaporation till get an equality on their total: the
        /// explicit totalWeight or TotalWeight with an absolute composition, otherwise 1.0 for
        /// fractions.
        /// </summary>
        public void CreateTotalConstraint(SolverSubModel subModel, ICanOptimize mainEntity, int? mappedDimensionId, List<SolverColumn> solverColumns,
             double toleranceOnTotal, string prefix, double? totalWeight = null, string postfix = null)
        {
            if (mainEntity.IsPercentual && !mainEntity.HasEvaporationTill)
            {
                double? total = mainEntity.HasAbsoluteComposition ? (totalWeight ?? mainEntity.TotalWeight) : 1.0;
                double? min = total;
                double? max = total;
                bool isRelaxAllowed = false;
                // A tolerance above _tol allows relaxation both ways, bounding each relax variable
                // between 0 and the tolerance.
                if (toleranceOnTotal > _tol)
                {
                    isRelaxAllowed = true;
                }
                // Columns are weighted by ResolveInvEvaporationFactor; prefix "P" with entity id 5
                // gives the name "PRC5Total".
                var result = AddConstraintToModel<WithConstraint>(subModel, mainEntity, mappedDimensionId, $"{prefix}RC{mainEntity.Id}Total{postfix}",
                        false, min, max, 1.0, 1.0, true, isRelaxAllowed ? RelaxType.Both : RelaxType.No, null, null, mainEntity, null, null, solverColumns, ResolveInvEvaporationFactor);

                if (isRelaxAllowed && result.Relax != null)
                {
                    result.Relax.ForEach(x => subModel.SolverMatrix.SetVariableBound(x.Item1, 0.0, toleranceOnTotal));
                }
            }
        }


        /// <summary>
        /// For evaporating percentual recipes, caps the summed non-evaporated columns at the total
        /// weight or 1.0, with no lower bound, no relaxation and unit factors.
        /// </summary>
        private void CreatePartialEvaporationMaterialConstraints(SolverSubModel subModel, ICanOptimize mainEntity, int? mappedDimensionId, List<SolverColumn> solverColumns, string prefix)
        {
            if (mainEntity.IsPercentual && BestmixFormulaEvaporationMethod.Evaporate(mainEntity.EvaporationMethodName))
            {
                NorrorelTypedId mainEntityTypeId = mainEntity.GetTypedId();
                // Only the first concentrate include is treated alongside the main entity; with
                // none, the id is null.
                NorrorelTypedId? syrupEntityTypeId = mainEntity.Includes.FirstOrDefault(x => x.IsConcentrate)?.GetTypedId();

                List<SolverColumn> nonEvaporatedSolverColumns = new List<SolverColumn>();
                // The first-level entity is resolved again only when the id changes between
                // consecutive columns.
                NorrorelTypedId? curFirstLevelEntityId = null;
                ICanOptimize curFirstLevelEntity = null;
                foreach (SolverColumn solverColumn in solverColumns)
                {
                    if (solverColumn.EntityTypedId != mainEntityTypeId && solverColumn.EntityTypedId != syrupEntityTypeId)
                    {
                        if (solverColumn.FirstLevelEntityTypedId != curFirstLevelEntityId)
                        {
                            curFirstLevelEntity = mainEntity.GetSelfOrInclude(curFirstLevelEntityId = solverColumn.FirstLevelEntityTypedId);
                        }

                        // Columns under a first-level entity that uses none of the three
                        // main-recipe evaporation methods count as non-evaporated regardless of
                        // their Evaporate flag.
                        if (curFirstLevelEntity?.EvaporationMethodName != BestmixFormulaEvaporationMethod.MainRecipeEvaporation.Name
                            && curFirstLevelEntity?.EvaporationMethodName != BestmixFormulaEvaporationMethod.MainRecipeEvaporationAndEvaporation.Name
                            && curFirstLevelEntity?.EvaporationMethodName != BestmixFormulaEvaporationMethod.MainRecipeEvaporationAndEvaporationTill.Name)
                        {
                            nonEvaporatedSolverColumns.Add(solverColumn);
                            continue;
                        }

                        if (!solverColumn.Evaporate)
                        {
                            nonEvaporatedSolverColumns.Add(solverColumn);
                        }
                    }
                    else if (!solverColumn.Evaporate)
                    {
                        nonEvaporatedSolverColumns.Add(solverColumn);
                    }
                }

                if (nonEvaporatedSolverColumns.Any())
                {
                    double? max = (mainEntity.HasAbsoluteComposition ? mainEntity.TotalWeight : 1.0);
                    AddConstraintToModel<WithConstraint>(subModel, mainEntity, mappedDimensionId, $"{prefix}RC{mainEntity.Id}NonEvaTotal",
                             false, null, max, 1.0, 1.0, true, RelaxType.No, null, null, mainEntity, null, null, nonEvaporatedSolverColumns, ResolveOneFactor);
                }
            }
        }

        /// <summary>
        /// Sets a denominator only when the model asks for minimum price per reference nutrient.
        /// </summary>
        private void AddReferenceNutrientObjective(SolverModel model, SolverSubModel subModel, List<SolverColumn> solverColumns, ICanOptimize mainEntity)
        {
            if (model.OptimizeMinPricePerRefNutr)
            {
                SolverTerm denominator = CreateObjectiveDenominatorTerm(subModel, solverColumns, mainEntity, null);
                subModel.SolverMatrix.SetObjectiveDenominator(denominator);
            }
        }

        /// <summary>
        /// Scales the reference nutrient term by 1 / ReferenceNutrientValue, e.g. 0.05 for a value
        /// of 20; a null value throws when .Value is read.
        /// </summary>
        private SolverTerm CreateObjectiveDenominatorTerm(SolverSubModel subModel, List<SolverColumn> solverColumns, ICanOptimize mainEntity, object customData)
            => CreateLinearTerm(subModel, mainEntity, null, mainEntity.ReferenceNutrientId.ToString(), solverColumns, 1.0 / mainEntity.ReferenceNutrientValue!.Value, customData, ResolveNutrientValueFactor);
    }
}
