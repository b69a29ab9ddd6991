/*
 * Decides which site-specific ingredient constraints apply in a multiblend optimization and turns
 * them into solver bounds or relaxation constraints. SetSiteConstraints filters the constraints
 * through GetMaterialConstraints, which asks UseMaterial whether each material may be used at its
 * site and dimension. UseMaterial checks availability flags that can be set for one site and
 * dimension or for every site or dimension (-1). The market, stock and contract-stock wrappers
 * pass one consumption type and a fixed label to CreateGlobalConstraints, together with the shared
 * relaxation list and constraint map.
 */
using Norrorel.Framework.Extensions;
using Bestmix.Business.Solver;
using Bestmix.Domain;
using Bestmix.Domain.Blobs;
using Bestmix.Optimization.Solvers;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.DomainObjects;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Norrorel.Framework;
using Norrorel.Framework.Core;

namespace Bestmix.Business.Helpers.Multiblend
{
  public partial class MultiblendOptimizer
  {
    /// <summary>
    /// Builds one bound per matching consumption variable. Each bound is either applied directly
    /// or, in sub-optimal mode, added as a relaxation constraint through CreateRelaxConstraint,
    /// using the shared relaxVariables and globalConstraintsAsConstraint collections.
    /// </summary>
    private void SetSiteConstraints<T>(
      ISolver solver,
      SolverSubModel subModel,
      int? mappedDimensionId,
      Dictionary<MultiblendOptimizer.MultiblendOptimizerDimensionGlobalUsedMaterial, MultiblendOptimizer.NotAvailableMaterial> notAvailableMaterials,
      bool marketOnly,
      IEnumerable<T> materialConstraints,
      MultiblendOptimizerGlobalConsumptionMaterialDataType multiblendOptimizerGlobalConsumptionMaterialDataType,
      bool subOptimal,
      Optimizer optimizer,
      double maxCost,
      List<SolverVariable> relaxVariables,
      Dictionary<SolverVariable,
      SolverConstraint> globalConstraintsAsConstraint,
      List<MultiblendOptimizerGlobalConsumptionMaterialData> globalConsumptionMaterialDatas)
      where T : IHasMaterialTypedId, IHasSite, IHasDimension, IHasUseMinMaxLowerUpperLimit
    {
      // Only ingredients with a real site take part here; SiteId -1 is the all-sites wildcard used
      // in UseMaterial keys. No stock or contract data is passed, so when notAvailableMaterials is
      // non-empty and marketOnly is false, every item is filtered out.
      List<T> list = this.GetMaterialConstraints(mappedDimensionId, materialConstraints.Where(x => x.MaterialTypedId.IsIngredient() && x.SiteId != -1), notAvailableMaterials, marketOnly).ToList();
      // Nothing to bound, so the solver is left untouched.
      if (!list.Any())
        return;
      // A constraint with neither an actual minimum nor an actual maximum is dropped before the
      // join.
      List<SolverVariableBound> list2 = list.Select(materialConstraint => new
      {
        materialConstraint = materialConstraint,
        minimum = _hasMinMaxLowerUpperLimit.ActualMinimum(materialConstraint),
        maximum = _hasMinMaxLowerUpperLimit.ActualMaximum(materialConstraint)
      }).Where(a =>
      {
        double? nullable = a.minimum;
        if (nullable.HasValue)
          return true;
        nullable = a.maximum;
        return nullable.HasValue;
      }).Join(globalConsumptionMaterialDatas, a => new
      {
        a.materialConstraint.MaterialTypedId,
        a.materialConstraint.SiteId,
        MultiblendOptimizerGlobalConsumptionMaterialDataType = multiblendOptimizerGlobalConsumptionMaterialDataType
      }, globalConsumptionMaterialData => new
      {
        globalConsumptionMaterialData.MaterialTypedId,
        globalConsumptionMaterialData.SiteId,
        globalConsumptionMaterialData.MultiblendOptimizerGlobalConsumptionMaterialDataType
      }, (a, globalConsumptionMaterialData) => new
      {
        dimension = a,
        globalConsumptionMaterialData = globalConsumptionMaterialData
      }).Select(a => new
      {
        a = a,
        solverVariable = a.globalConsumptionMaterialData.SolverVariable
      }).Where(a => a.solverVariable != null).Select(a => new SolverVariableBound(a.solverVariable, a.a.dimension.minimum, a.a.dimension.maximum)).ToList();
      // Hard mode: the bounds restrict the consumption variables directly, so a conflicting bound
      // can make the model infeasible.
      if (!subOptimal)
      {
        solver.SetVariablesBound(list2);
      }
      else
      {
        // Sub-optimal mode turns each bound into a relaxable constraint instead of a hard variable
        // bound.
        using (List<SolverVariableBound>.Enumerator enumerator = list2.GetEnumerator())
        {
          while (enumerator.MoveNext())
          {
            SolverVariableBound current = enumerator.Current;
            MultiblendOptimizer.CreateRelaxConstraint(current.SolverVariable, current.Minimum, current.Maximum, subModel, optimizer, maxCost, relaxVariables, globalConstraintsAsConstraint);
          }
        }
      }
    }

    /// <summary>
    /// The optional arguments give the defaults used by callers that filter without availability
    /// data: a null map and market checking off.
    /// </summary>
    private List<T> GetMaterialConstraints<T>(
      int? mappedDimensionId,
      IEnumerable<T> materialConstraints,
      Dictionary<MultiblendOptimizer.MultiblendOptimizerDimensionGlobalUsedMaterial, MultiblendOptimizer.NotAvailableMaterial> notAvailableMaterials = null,
      bool marketOnly = false)
      where T : IHasUseMinMaxLowerUpperLimit, IHasMaterialTypedId, IHasSite, IHasDimension
    {
      return materialConstraints.Where(x => MultiblendOptimizer.UseMaterial(x.MaterialTypedId, mappedDimensionId, x.SiteId, notAvailableMaterials, marketOnly)).ToList();
    }

    /// <summary>
    /// Returns true when no availability data is given at all; otherwise it tries market, then
    /// stock, then contract stock, then contract prices, and stops at the first source that allows
    /// the material.
    /// </summary>
    private static bool UseMaterial(
      NorrorelTypedId materialTypedId,
      int? mappedDimensionId,
      int siteId,
      Dictionary<MultiblendOptimizer.MultiblendOptimizerDimensionGlobalUsedMaterial, MultiblendOptimizer.NotAvailableMaterial> notAvailableMaterials,
      bool checkMarket,
      Dictionary<MultiblendOptimizer.MultiblendOptimizerDimensionGlobalUsedMaterial, MultiblendOptimizer.StockData> stockDataByMaterialTypedIdAndSiteIdAndDimensionId = null,
      Dictionary<MultiblendOptimizer.MultiblendOptimizerDimensionGlobalUsedMaterial, MultiblendOptimizer.StockData> contractStockDataByMaterialTypedIdAndSiteIdAndDimensionId = null,
      Dictionary<int, List<Contract>> contractsByIngredientId = null)
    {
      bool useMaterial = true;
      // With every source null or empty, the material is usable by default.
      if (notAvailableMaterials.IsNotNullOrEmpty() || stockDataByMaterialTypedIdAndSiteIdAndDimensionId != null || contractStockDataByMaterialTypedIdAndSiteIdAndDimensionId != null || contractsByIngredientId != null)
      {
        // Lookup keys act as wildcards. For material M, dimension 5 and site 3, the keys are
        // (M,5,3), (M,5,-1), (M,-1,3) and (M,-1,-1), so a flag on (M,-1,-1) blocks M everywhere.
        MultiblendOptimizer.MultiblendOptimizerDimensionGlobalUsedMaterial key = new MultiblendOptimizer.MultiblendOptimizerDimensionGlobalUsedMaterial(materialTypedId, mappedDimensionId, siteId);
        MultiblendOptimizer.MultiblendOptimizerDimensionGlobalUsedMaterial materialAllSites = new MultiblendOptimizer.MultiblendOptimizerDimensionGlobalUsedMaterial(materialTypedId, mappedDimensionId, -1);
        MultiblendOptimizer.NotAvailableMaterial notAvailable = notAvailableMaterials.GetValueForKey(key);
        MultiblendOptimizer.NotAvailableMaterial notAvailableAllSites = notAvailableMaterials.GetValueForKey(materialAllSites);
        MultiblendOptimizer.NotAvailableMaterial notAvailableAllDimensions = null;
        MultiblendOptimizer.NotAvailableMaterial notAvailableAllDimensionsAllSites = null;
        // The all-dimensions keys are built only for a mapped dimension; otherwise the two
        // remaining lookups stay null and count as "not blocked".
        if (mappedDimensionId.HasValue)
        {
          MultiblendOptimizer.MultiblendOptimizerDimensionGlobalUsedMaterial usedMaterial = new MultiblendOptimizer.MultiblendOptimizerDimensionGlobalUsedMaterial(materialTypedId, new int?(-1), siteId);
          MultiblendOptimizer.MultiblendOptimizerDimensionGlobalUsedMaterial materialAllDimensionsAllSites = new MultiblendOptimizer.MultiblendOptimizerDimensionGlobalUsedMaterial(materialTypedId, new int?(-1), -1);
          notAvailableAllDimensions = notAvailableMaterials.GetValueForKey(usedMaterial);
          notAvailableAllDimensionsAllSites = notAvailableMaterials.GetValueForKey(materialAllDimensionsAllSites);
        }
        // Market use is allowed only if none of the up to four matching entries sets
        // NotAvailableMarket; a null entry or a false flag does not block. With market checking
        // off, the later sources decide.
        if (checkMarket)
          useMaterial = notAvailable?.NotAvailableMarket != true
            && notAvailableAllSites?.NotAvailableMarket != true
            && notAvailableAllDimensions?.NotAvailableMarket != true
            && notAvailableAllDimensionsAllSites?.NotAvailableMarket != true;
        else
          useMaterial = false;
        // Stock is considered only if at least one stock entry is marked Use. Even then, the exact
        // material, dimension and site entry must exist and be Available, and the wildcard keys
        // are not looked up here.
        if (!useMaterial && stockDataByMaterialTypedIdAndSiteIdAndDimensionId != null && stockDataByMaterialTypedIdAndSiteIdAndDimensionId.Any(x => x.Value.Use))
        {
          useMaterial = notAvailable?.NotAvailableStock != true
            && notAvailableAllSites?.NotAvailableStock != true
            && notAvailableAllDimensions?.NotAvailableStock != true
            && notAvailableAllDimensionsAllSites?.NotAvailableStock != true;
          if (useMaterial)
            useMaterial = stockDataByMaterialTypedIdAndSiteIdAndDimensionId.GetValueForKey(key)?.Available ?? false;
        }
        // Contract stock follows the same rules as stock, with its own flags and its own
        // dictionary.
        if (!useMaterial && contractStockDataByMaterialTypedIdAndSiteIdAndDimensionId != null && contractStockDataByMaterialTypedIdAndSiteIdAndDimensionId.Any(x => x.Value.Use))
        {
          useMaterial = notAvailable?.NotAvailableContractStock != true
            && notAvailableAllSites?.NotAvailableContractStock != true
            && notAvailableAllDimensions?.NotAvailableContractStock != true
            && notAvailableAllDimensionsAllSites?.NotAvailableContractStock != true;
          if (useMaterial)
            useMaterial = contractStockDataByMaterialTypedIdAndSiteIdAndDimensionId.GetValueForKey(key)?.Available ?? false;
        }
        List<Contract> contracts;
        // As a last resort, the material is usable if any contract for its ingredient Id has a
        // cost line for this exact site. Availability flags are not checked for this case.
        if (!useMaterial && contractsByIngredientId != null && contractsByIngredientId.TryGetValue(materialTypedId.Id, out contracts) && contracts.Any(x => x.PriceData.Costs.Any(y => y.SiteId == siteId)))
          useMaterial = true;
      }
      return useMaterial;
    }

    /// <summary>
    /// Market constraints are the only ones that pass the availability map, and they pass true for
    /// what CreateGlobalConstraints takes in the marketOnly position.
    /// </summary>
    private void CreateGlobalMarketConstraints(
      SolverModel model,
      SolverSubModel subModel,
      int? mappedDimensionId,
      int siteId,
      Dictionary<MultiblendOptimizer.MultiblendOptimizerDimensionGlobalUsedMaterial, MultiblendOptimizer.NotAvailableMaterial> notAvailableMaterials,
      IEnumerable<FormulaProjectMaterialMarketConstraint> materialMarketConstraints,
      List<MultiblendOptimizerGlobalConsumptionMaterialData> globalConsumptionMaterialDatas,
      bool subOptimal,
      Optimizer optimizer,
      double maxCost,
      List<SolverVariable> relaxVariables,
      Dictionary<SolverVariable,
      SolverConstraint> globalConstraintsAsConstraint)
    {
      // The label selector ignores its argument and always returns "Market".
      this.CreateGlobalConstraints(model, subModel, mappedDimensionId, siteId, notAvailableMaterials, true, globalConsumptionMaterialDatas, materialMarketConstraints, MultiblendOptimizerGlobalConsumptionMaterialDataType.Market, _ => "Market", subOptimal, optimizer, maxCost, relaxVariables, globalConstraintsAsConstraint);
    }

    /// <summary>
    /// Stock constraints pass a null availability map and false, so they do no market filtering;
    /// they differ from the contract-stock variant only in their data type and label.
    /// </summary>
    private void CreateGlobalStockConstraints(
      SolverModel model,
      SolverSubModel subModel,
      int? mappedDimensionId,
      int siteId,
      IEnumerable<FormulaProjectMaterialStockConstraint> materialStockConstraints,
      List<MultiblendOptimizerGlobalConsumptionMaterialData> globalConsumptionMaterialDatas,
      bool subOptimal,
      Optimizer optimizer,
      double maxCost,
      List<SolverVariable> relaxVariables,
      Dictionary<SolverVariable,
      SolverConstraint> globalConstraintsAsConstraint)
    {
      // A null collection means stock constraints are not in use; an empty collection is still
      // passed on.
      if (materialStockConstraints == null)
        return;
      this.CreateGlobalConstraints(model, subModel, mappedDimensionId, siteId, null, false, globalConsumptionMaterialDatas, materialStockConstraints, MultiblendOptimizerGlobalConsumptionMaterialDataType.Stock, _ => "Stock", subOptimal, optimizer, maxCost, relaxVariables, globalConstraintsAsConstraint);
    }

    private void CreateGlobalContractStockConstraints(
      SolverModel model,
      SolverSubModel subModel,
      int? mappedDimensionId,
      int siteId,
      IEnumerable<FormulaProjectMaterialStockConstraint> materialContractStockConstraints,
      List<MultiblendOptimizerGlobalConsumptionMaterialData> globalConsumptionMaterialDatas,
      bool subOptimal,
      Optimizer optimizer,
      double maxCost,
      List<SolverVariable> relaxVariables,
      Dictionary<SolverVariable,
      SolverConstraint> globalConstraintsAsConstraint)
    {
      // Same null guard as for stock: null skips contract-stock constraints, while an empty
      // collection is passed on.
      if (materialContractStockConstraints == null)
        return;
      // Tagging the constraints with ContractStock keeps them joined to contract-stock consumption
      // variables rather than stock ones.
      this.CreateGlobalConstraints(model, subModel, mappedDimensionId, siteId, null, false, globalConsumptionMaterialDatas, materialContractStockConstraints, MultiblendOptimizerGlobalConsumptionMaterialDataType.ContractStock, _ => "ContractStock", subOptimal, optimizer, maxCost, relaxVariables, globalConstraintsAsConstraint);
    }
  }
}
