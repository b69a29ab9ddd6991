/*
 * Adds mixed-integer constraints to a solver sub-model so that, for each ingredient and site, the
 * supply sources of one dimension are drawn on in a fixed order. Global consumption entries that
 * have a solver variable are grouped by their contract's ingredient and by site. Each group is
 * sorted into up to three tiers: a stock transfer entry, then market transfer entries with
 * agreement contracts, then option contracts. Between each pair of adjacent non-empty tiers, a
 * binary variable marks the earlier tier as fully used, and until it is set the later tier is
 * capped at its minimum. That minimum comes from tier bounds, fixed amounts held in shared state,
 * and positive transfer constraint minima gathered into lookup dictionaries up front.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.Exceptions;
using Bestmix.Optimization.Solvers;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers.Multiblend
{
    public partial class MultiblendOptimizer
    {
        /// <summary>
        /// Runs the asynchronous version and blocks the calling thread until it finishes, so
        /// callers outside async code get the same result and any exception it throws.
        /// </summary>
        private  List<SolverVariable> AddMaterialConstraints(SolverSubModel subModel,
            FormulaProjectInternalMaterialConstraintCollection internalMaterialConstraints,
            FormulaProjectMaterialConstraintCollection materialConsumptionConstraints,
            FormulaProjectMaterialMarketConstraintCollection materialMarketConstraints,
            int dimensionId,
            Func<int, bool> siteFilter,
            List<MultiblendOptimizerGlobalConsumptionMaterialData> globalConsumptionMaterialDatas,
            List<MultiblendFormulaIngredientData> formulaIngredientDatas,
            double totalForecast,
            int? mappedDimensionId,
            Func<int, int> site,
            Func<ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double>> getFixedConsolidatedAmountsMaterials)
            => AddMaterialConstraintsAsync(subModel,
            internalMaterialConstraints,
            materialConsumptionConstraints,
            materialMarketConstraints,
            dimensionId,
            siteFilter,
            globalConsumptionMaterialDatas,
            formulaIngredientDatas,
            totalForecast,
            mappedDimensionId,
            site,
            getFixedConsolidatedAmountsMaterials).GetAwaiter().GetResult();
        private async Task<List<SolverVariable>> AddMaterialConstraintsAsync(SolverSubModel subModel,
            FormulaProjectInternalMaterialConstraintCollection internalMaterialConstraints,
            FormulaProjectMaterialConstraintCollection materialConsumptionConstraints,
            FormulaProjectMaterialMarketConstraintCollection materialMarketConstraints,
            int dimensionId,
            Func<int, bool> siteFilter,
            List<MultiblendOptimizerGlobalConsumptionMaterialData> globalConsumptionMaterialDatas,
            List<MultiblendFormulaIngredientData> formulaIngredientDatas,
            double totalForecast,
            int? mappedDimensionId,
            Func<int, int> site,
            Func<ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double>> getFixedConsolidatedAmountsMaterials)
        {
            var solverVariables = new List<SolverVariable>();

            // A null DimensionId counts as -1, so each of these keeps only constraints with no
            // dimension or dimension -1 that carry some min/max or lower/upper restriction.
            var allFormulaStockMaterialConstraintDatas = internalMaterialConstraints.AllFormulaStockMaterialConstraintDatas
                .Where(x => x.DimensionId.GetValueOrDefault(-1)==-1
                             && _hasMinMaxLowerUpperLimit.HasRestriction(x));
            var allFormulaConsolidatedMaterialConstraintDatas = internalMaterialConstraints.AllFormulaConsolidatedMaterialConstraintDatas
                .Where(x => x.DimensionId.GetValueOrDefault(-1)==-1
                             && _hasMinMaxLowerUpperLimit.HasRestriction(x));
            var allFormulaExternalMaterialConstraintDatas = internalMaterialConstraints.AllFormulaExternalMaterialConstraintDatas
                .Where(x => x.DimensionId.GetValueOrDefault(-1)==-1
                             && _hasMinMaxLowerUpperLimit.HasRestriction(x));

            {
                // Fixed amounts recorded in shared state for the sites that pass siteFilter; they
                // later set a floor for the minimum of the tier tagged as stock transfer.
                var fixedAmountsMaterials = MultiblendOptimizer.MultiblendOptimizerSharedStateExtensions.GetAllFixedAmountsMaterialsNoLock(siteFilter, x => x.FixedAmountsMaterials);
                // Positive actual minima of in-use market transfer constraints leaving the mapped
                // dimension, grouped by source material. Every kept constraint has FromDimensionId
                // equal to mappedDimensionId, so the key's second part is always
                // mappedDimensionId, matching the lookups in the switch below. A material with two
                // such constraints of minima 10 and 5 maps to the sequence 10, 5.
                var materialMarketTransferConstraintsMinimaByMaterialAndSite = materialMarketConstraints.AllFormulaMaterialMarketTransferConstraints.Where(x=>x.FromDimensionId == mappedDimensionId && x.Use && _hasMinMaxLowerUpperLimit.ActualMinimum(x)>0)
                                                    .GroupBy(x=>(x.FromMaterialTypedId, x.FromDimensionId))
                                                    .ToDictionary(x=>x.Key, x=>x.Select(y=>_hasMinMaxLowerUpperLimit.ActualMinimum(y).Value));
                // Same grouping for stock transfer constraints of the Contract stock subtype;
                // these minima feed the market-tier branch of the switch, while the market minima
                // above feed the stock-transfer-tier branch.
                var materialContractStockTransferConstraintsMinimaByMaterialAndSite = materialConsumptionConstraints.AllFormulaMaterialStockTransferConstraints.Where(x=>x.DomainSubTypeName == BestmixStockSubType.Contract.Name
                                                                                                                                 && x.FromDimensionId == mappedDimensionId
                                                                                                                                 && x.Use
                                                                                                                                 && _hasMinMaxLowerUpperLimit.ActualMinimum(x)>0)
                                                    .GroupBy(x => (x.FromMaterialTypedId, x.FromDimensionId))
                                                    .ToDictionary(x => x.Key, x => x.Select(y => _hasMinMaxLowerUpperLimit.ActualMinimum(y).Value));

                // Only entries mapped to this dimension and holding a solver variable take part,
                // because every tier sum is built from SolverVariable. Each entry is paired with
                // its contract's ingredient, so entries of different contracts for one ingredient
                // at one site land in the same group.
                globalConsumptionMaterialDatas.Where(x=>x.MappedToDimensionId == mappedDimensionId && x.SolverVariable!=null)
                    .Select(x=>{
                        // The contract is looked up by the entry's material id, so every
                        // participating entry must have a contract in MultiblendContractsById.
                        var contract = _sharedState.GlobalFormulaRelatedData.MultiblendContractsById[x.MaterialTypedId.Id];
                        return (contract.IngredientTypedId, x.SiteId,x);
                    }
                    )
                                                                    .GroupBy(x=>(x.IngredientTypedId, x.SiteId), x=>x.x)
                                                                    .ToList()
                                                                    .ForEach(x=> {
                        // Only the first stock transfer entry and the first market transfer entry
                        // of the group are used; further entries of those types join no tier.
                        var stockConstraint = x.FirstOrDefault(x=>x.MultiblendOptimizerGlobalConsumptionMaterialDataType == MultiblendOptimizerGlobalConsumptionMaterialDataType.FormulaMaterialStockTransferConstraints);
                        var marketConstraint = x.FirstOrDefault(x=>x.MultiblendOptimizerGlobalConsumptionMaterialDataType == MultiblendOptimizerGlobalConsumptionMaterialDataType.FormulaMaterialMarketTransferConstraints);
                        // Consumption-target entries are split by contract subtype in the loop
                        // below.
                        var materials = x.Where(x=>x.MultiblendOptimizerGlobalConsumptionMaterialDataType == MultiblendOptimizerGlobalConsumptionMaterialDataType.MaterialConsumptionTarget)
                            .ToList();

                        var stockConstraintMaterial = x.FirstOrDefault(x=>x.MultiblendOptimizerGlobalConsumptionMaterialDataType == MultiblendOptimizerGlobalConsumptionMaterialDataType.FormulaMaterialStockTransferConstraints);

                        // Tiers in the order they are consumed: index 0 holds the stock transfer
                        // entry, index 1 the market transfer entry and agreement contracts, index
                        // 2 option contracts. The type tag of each tier is what the switch below
                        // reads when that tier is the later one of a pair.
                        var signals = new List<(MultiblendOptimizerGlobalConsumptionMaterialDataType, List<MultiblendOptimizerGlobalConsumptionMaterialData>)>{
                            (MultiblendOptimizerGlobalConsumptionMaterialDataType.MaterialConsumptionTarget, new List<MultiblendOptimizerGlobalConsumptionMaterialData>()),
                            (MultiblendOptimizerGlobalConsumptionMaterialDataType.FormulaMaterialMarketTransferConstraints, new List<MultiblendOptimizerGlobalConsumptionMaterialData>()),
                            (MultiblendOptimizerGlobalConsumptionMaterialDataType.FormulaMaterialStockTransferConstraints, new List<MultiblendOptimizerGlobalConsumptionMaterialData>()),
                            };

                        if(null != stockConstraint)
                            signals[0].Item2.Add(stockConstraint);
                        if(null != marketConstraint)
                            signals[1].Item2.Add(marketConstraint);
                        if(null != stockConstraintMaterial && !ReferenceEquals(stockConstraintMaterial, stockConstraint))
                            signals[2].Item2.Add(stockConstraintMaterial);

                        foreach(var material in materials)
                        {
                            var contract = _sharedState.GlobalFormulaRelatedData.MultiblendContractsById[material.MaterialTypedId.Id];
                            // A contract whose subtype is neither agreement nor option adds its
                            // entry to no tier.
                            if(contract.DomainSubTypeName == BestmixContractSubType.Agreement.Name)
                            {
                                signals[1].Item2.Add(material);
                            }
                            if(contract.DomainSubTypeName == BestmixContractSubType.Option.Name)
                            {
                                signals[2].Item2.Add(material);
                            }
                        }

                        // Empty tiers are dropped so each link joins the nearest non-empty
                        // neighbours; if only tiers 0 and 2 remain, one link joins them directly.
                        // A group with a single non-empty tier gets no variables or constraints.
                        signals.RemoveAll(x=>x.Item2.Count==0);

                        for (int i = 0; i < signals.Count - 1; i++)
                        {

                            var upper = signals[i + 1].Item1;
                            var demandType = string.Join("_", signals[i].Item2.Select(x=>x.SolverVariable.Name));

                            // Binary switch, integral once SetInteger is called, which may only be
                            // 1 when tier i is fully drawn.
                            var fullUseVariable = new SolverVariable(demandType + "_FullUse",
                                                                     0,
                                                                     1);
                            fullUseVariable.SetInteger();
                            subModel.SolverMatrix.AddVariable(fullUseVariable);
                            SolverTerm? solverTerm=null;
                            // Starts at 0.0 but is nullable: one variable with no Maximum makes
                            // the sum null, and the constraint then uses totalForecast as the cap
                            // instead.
                            double? maximum = 0.0;
                            signals[i].Item2
                                .ForEach(y =>
                                        {
                                            SolverTerm.Add(ref solverTerm, y.SolverVariable);
                                            maximum += y.SolverVariable.Maximum;
                                        });

                            // Sum of tier i minus its total maximum times FullUse must be
                            // non-negative. Example: maxima 100 and 50 give 150, so FullUse can be
                            // 1 only when tier i's variables add up to at least 150; with FullUse
                            // 0 it only requires the tier sum to be at least 0.
                            subModel.SolverMatrix.AddConstraint(fullUseVariable.Name,
                                                                solverTerm
                                                                 - maximum.GetValueOrDefault(totalForecast) * fullUseVariable >= 0);

                            double fixedAmount = 0.0;
                            // Fixed amounts apply only when the later tier carries the stock
                            // transfer tag, which is the option-contract tier; each entry is keyed
                            // by its material, the mapped dimension and its site.
                            if (upper == MultiblendOptimizerGlobalConsumptionMaterialDataType.FormulaMaterialStockTransferConstraints)
                            {
                                if(fixedAmountsMaterials.IsNotNullOrEmpty())
                                    signals[i+1].Item2
                                        .ForEach(y =>
                                    {
                                        var fixedAmountMaterial = new MultiblendOptimizerDimensionGlobalUsedMaterial(y.MaterialTypedId, mappedDimensionId, y.SiteId, null);
                                        fixedAmount += fixedAmountsMaterials.GetValueForKey(fixedAmountMaterial);
                                    });
                            }
                            // Totals for the later tier: missing minima count as 0, and maximum
                            // again turns null if any variable lacks one.
                            var minimum = 0.0;
                            maximum = 0.0;
                            solverTerm = null;
                            signals[i + 1].Item2
                                .ForEach(y =>
                            {
                                var variable = y.SolverVariable;
                                SolverTerm.Add(ref solverTerm, variable);
                                minimum += variable.Minimum.GetValueOrDefault();
                                maximum += variable.Maximum;
                            });

                            // Committed fixed amounts raise the floor: tier minima summing to 20
                            // with 35 fixed give a minimum of 35.
                            minimum = Math.Max(fixedAmount, minimum);

                            List<double>? nextMinimumValue;
                            // Picks which transfer minima can raise the floor further; they are
                            // looked up for every distinct material in the whole group, not only
                            // those in the later tier.
                            switch (upper)
                            {
                                // Tier 0 stays first after the removal, so the later tier of a
                                // pair never carries this tag.
                                case MultiblendOptimizerGlobalConsumptionMaterialDataType.MaterialConsumptionTarget:
                                    throw new NotImplementedException(
                                        $"It should not happen that stock is not the highest priority");
                                case MultiblendOptimizerGlobalConsumptionMaterialDataType.FormulaMaterialMarketTransferConstraints:
                                    IEnumerable<double>? stockMinima = x.Select(y => y.MaterialTypedId).Distinct()
                                        .SelectMany(m => materialContractStockTransferConstraintsMinimaByMaterialAndSite.GetValueForKey((m, mappedDimensionId)) ?? Enumerable.Empty<double>());
                                    var stocksMinimumValues = stockMinima?.ToList();
                                    nextMinimumValue = stocksMinimumValues;
                                    break;
                                case MultiblendOptimizerGlobalConsumptionMaterialDataType.FormulaMaterialStockTransferConstraints:
                                    IEnumerable<double>? consolidatedStockMinima = x.Select(y => y.MaterialTypedId).Distinct()
                                        .SelectMany(m => materialMarketTransferConstraintsMinimaByMaterialAndSite.GetValueForKey((m, mappedDimensionId)) ?? Enumerable.Empty<double>());
                                    var consolidatedStockMinimumValues = consolidatedStockMinima?.ToList();
                                    nextMinimumValue = consolidatedStockMinimumValues;
                                    break;
                                default:
                                    throw new NotImplementedException($"Unknown material constraint type ({upper})");
                            }
                            // The sum of all found minima replaces the floor if larger; minima 10
                            // and 5 against a floor of 12 give a minimum of 15.
                            if (nextMinimumValue.IsNotNullOrEmpty())
                            {
                                var sumMinimum = nextMinimumValue.Sum();
                                minimum = Math.Max(minimum,
                                                                   sumMinimum);
                            }
                            demandType = string.Join("_", signals[i + 1].Item2.Select(x=>x.SolverVariable.Name));
                            // Sum of the later tier minus (maximum - minimum) times FullUse must
                            // not exceed minimum. With minimum 20 and maximum 80, FullUse 0 caps
                            // the tier at 20 and FullUse 1 caps it at 80, so the later tier goes
                            // beyond its minimum only once tier i is fully used. A null maximum
                            // makes the difference null, and totalForecast replaces it.
                            subModel.SolverMatrix.AddConstraint(
                                demandType + "_CanUse",
                                solverTerm
                                 - (maximum - minimum).GetValueOrDefault(totalForecast) * fullUseVariable <= minimum);
                        }
                    });
            }

            return solverVariables;
        }
    }
}
