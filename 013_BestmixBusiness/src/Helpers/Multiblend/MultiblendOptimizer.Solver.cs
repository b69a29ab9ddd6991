/*
 * Holds private helper types for building the multiblend solver model, and a parametrics routine
 * that steps one global material constraint bound from a start value to an end value. The helpers
 * cover availability flags, dimension-aware used-material keys, stock data, constraint variable
 * descriptors, average prices, forecasts with an evaporation factor, and per-dimension model
 * state. The parametrics routine works on a cloned recipe. At each step it writes the bound into
 * the recipe and the model, solves, and records a step result, then restores the old bound, the
 * solver status and the original recipe. A static helper merges consumption and cost values from
 * an updated constraint list into an existing one and appends the entries that are missing.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.Solver;
using Bestmix.Business.SharedFunctionExecutors.Multiblend;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Parametrics;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.Trackers.Multiblend;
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
    /// Availability flags for one material: market, stock and contract stock, plus whether a market
    /// price was found.
    /// </summary>
    private class NotAvailableMaterial
    {
      public bool NotAvailableMarket { get; }
      public bool NotAvailableStock { get; }
      public bool NotAvailableContractStock { get; }
      public bool NoMarketPrice { get; }

      public NotAvailableMaterial(bool notAvailableMarket, bool notAvailableStock, bool notAvailableContractStock, bool noMarketPrice)
      {
        // A missing market price also counts as not available on the market, while NoMarketPrice
        // keeps that reason on its own; for example (false, false, false, true) gives
        // NotAvailableMarket true and NoMarketPrice true.
        NotAvailableMarket = notAvailableMarket || noMarketPrice;
        NotAvailableStock = notAvailableStock;
        NotAvailableContractStock = notAvailableContractStock;
        NoMarketPrice = noMarketPrice;
      }
    }

    /// <summary>
    /// Used-material key that adds the mapped dimension to the base key, so the same material at
    /// the same site is a separate key in each dimension.
    /// </summary>
    private class MultiblendOptimizerDimensionGlobalUsedMaterial : MultiblendOptimizerGlobalUsedMaterial
    {
      public int? MappedDimensionId { get; }

      public MultiblendOptimizerDimensionGlobalUsedMaterial(NorrorelTypedId materialTypedId, int? mappedDimensionId, int siteId, NorrorelTypedId ingredientTypedId = null)
        : base(materialTypedId, siteId, ingredientTypedId)
      {
        MappedDimensionId = mappedDimensionId;
      }

      public override int GetHashCode()
      {
        var result = base.GetHashCode();
        if (MappedDimensionId.HasValue)
        {
          // A null dimension leaves the base hash unchanged; dimension 3 adds 3 ^ 11 = 8.
          result += MappedDimensionId.Value ^ 11;
        }
        return result;
      }

      public override bool Equals(object obj)
      {
        // Equality needs base equality first and then equal mapped dimension ids, where two nulls
        // also count as equal.
        if (base.Equals(obj))
        {
          return ((MultiblendOptimizerDimensionGlobalUsedMaterial)obj).MappedDimensionId == MappedDimensionId;
        }
        return false;
      }
    }

    /// <summary>
    /// Pairs a dimension key with a no-market-price flag; hash and equality use only the key, so
    /// two entries that differ only in the flag collide as the same set or dictionary key.
    /// </summary>
    private class MultiblendOptimizerDimensionGlobalUsedMaterialWithNoMarketPrice
    {
      public MultiblendOptimizerDimensionGlobalUsedMaterial MultiblendOptimizerDimensionGlobalUsedMaterial { get; }
      public bool NoMarketPrice { get; }

      public MultiblendOptimizerDimensionGlobalUsedMaterialWithNoMarketPrice(NorrorelTypedId materialTypedId, int? mappedDimensionId,  int siteId, bool noMarketPrice)
      {
        // No ingredient typed id is passed, so the key takes the constructor's default null.
        MultiblendOptimizerDimensionGlobalUsedMaterial = new MultiblendOptimizerDimensionGlobalUsedMaterial(materialTypedId, mappedDimensionId, siteId);
        NoMarketPrice = noMarketPrice;
      }

      public override int GetHashCode()
      {
        return MultiblendOptimizerDimensionGlobalUsedMaterial.GetHashCode();
      }

      public override bool Equals(object obj)
      {
        return MultiblendOptimizerDimensionGlobalUsedMaterial.Equals(((MultiblendOptimizerDimensionGlobalUsedMaterialWithNoMarketPrice)obj).MultiblendOptimizerDimensionGlobalUsedMaterial);
      }
    }

    /// <summary>
    /// Immutable bundle of a project formula, its formula data and its forecast amount.
    /// </summary>
    private class MultiblendFormula
    {
      public FormulaProjectFormula FormulaProjectFormula { get; }
      public FormulaData FormulaData { get; }
      public double Forecast { get; }

      public MultiblendFormula(FormulaProjectFormula formulaProjectFormula, FormulaData formulaData, double forecast)
      {
        FormulaProjectFormula = formulaProjectFormula;
        FormulaData = formulaData;
        Forecast = forecast;
      }
    }

    /// <summary>
    /// Stock amount and price for a material, plus whether stock may be used.
    /// </summary>
    private class StockData
    {
      public double StockValue { get; }
      public double StockPrice { get; }
      public bool Use { get; }

      public bool HasStock
      {
        // Both amount and price must be non-zero; stock 100 at price 0 has no stock.
        get { return StockValue != 0 && StockPrice != 0; }
      }

      public bool Available
      {
        // Available needs the use flag as well, so existing stock with Use false is not available.
        get { return Use && HasStock;  }
      }

      public StockData(double stockValue, double stockPrice, bool use)
      {
        StockValue = stockValue;
        StockPrice = stockPrice;
        Use = use;
      }
    }

    /// <summary>
    /// Describes a total variable to create: a name, an optional minimum and maximum left null when
    /// not given, and a price that defaults to 0.
    /// </summary>
    private class CreateConstraintTotalVariable
    {
      public string Name { get; }
      public double? Minimum { get; }
      public double? Maximum { get; }
      public double Price { get; }

      public CreateConstraintTotalVariable(string name, double? minimum = null, double? maximum = null, double price = 0)
      {
        Name = name;
        Minimum = minimum;
        Maximum = maximum;
        Price = price;
      }
    }

    private class CreateConstraintVariable
    {
      public SolverVariable SolverVariable { get; }
      public Contract Contract { get; }
      public double Factor { get; }

      /// <summary>
      /// This overload leaves Contract null; the factor multiplies the variable in the constraint
      /// and defaults to 1.
      /// </summary>
      public CreateConstraintVariable(SolverVariable solverVariable, double factor = 1)
      {
        SolverVariable = solverVariable;
        Factor = factor;
      }

      public CreateConstraintVariable(SolverVariable solverVariable, Contract contract, double factor = 1)
      {
        SolverVariable = solverVariable;
        Contract = contract;
        Factor = factor;
      }
    }

    /// <summary>
    /// Mutable pair of a visual price and a consumption, filled step by step.
    /// </summary>
    private class AveragePriceData
    {
      public double VisualPrice { get; set; }
      public double Consumption { get; set; }
    }

    /// <summary>
    /// Forecast of one project formula; an init-set ForecastValue takes precedence, and the
    /// constructor's forecast is used at least when ForecastValue is null.
    /// </summary>
    private class ProjectFormulasWithForecast
    {
      private readonly double _forecastWithoutValue;
      /// <summary>
      /// The factor stays 1 for any evaporation method name other than the two handled below, so
      /// ForecastWithEvaporation then equals Forecast.
      /// </summary>
      private readonly double _evaporationFactor = 1;
      public FormulaProjectFormula FormulaProjectFormula { get; }
      public ForecastValue ForecastValue { get; init; }
      public NorrorelTypedId FormulaTypedId => FormulaProjectFormula.FormulaTypedId;
      public double Forecast => ForecastValue?.Value ?? _forecastWithoutValue;
      public double ForecastWithEvaporation => Forecast * _evaporationFactor;

      public ProjectFormulasWithForecast(FormulaProjectFormula formulaProjectFormula, double forecast)
      {
        FormulaProjectFormula = formulaProjectFormula;
        _forecastWithoutValue = forecast;
        // "Evaporation" takes its factor from EvaporationFactorHelper; "EvaporationTill" fixes it
        // at 2, so a forecast of 500 gives 1000 with evaporation.
        switch (formulaProjectFormula.Formula.EvaporationMethodName)
        {
          case "Evaporation":
            _evaporationFactor = EvaporationFactorHelper.EvaporationFactor(formulaProjectFormula.Formula.Evaporation);
            break;
          case "EvaporationTill":
            _evaporationFactor = 2;
            break;
        }
      }
    }

    /// <summary>
    /// Runs a parametric series on one global material bound and returns one step result per solved
    /// value, stopping early on a solver message and after at most 50 steps.
    /// </summary>
    public async Task<RecipeMultiblendParametricsResult> ParametricsGlobalMaterialConstraint(NorrorelTypedId materialTypedId, int? dimensionId, int siteId, BestmixMultiblendParametricsTarget parametricsTarget, FromTillStep fromTillStep, RecipeMultiblendOptimizeArg recipeMultiblendOptimizeArg)
    {
      var multiblendOptimizerResult = new RecipeMultiblendParametricsResult();
      // Stepping starts only from a clean, optimal optimization; otherwise the method returns just
      // a no-restart error token and changes nothing.
      if (_sharedState.ChangeManagement.SolverStatus.IsDirty(MultiblendSolverStatus.Optimization) || _sharedState.ProjectOptimizationStatus != BestmixFormulaOptimizationStatus.Optimal)
      {
        multiblendOptimizerResult.GlobalResult = new TokenWithParameters(BestmixToken.ErrMsg_NoRestart);
        return multiblendOptimizerResult;
      }
      // The old reference is kept and put back at the end, so the steps change only the object
      // returned by NorrorelCloner.Clone.
      var recipeMultiblendOld = _recipeMultiblend;
      _recipeMultiblend = NorrorelCloner.Clone(_recipeMultiblend);
      var parametricsTargetName = parametricsTarget.Name;
      var applyConsumption = ApplyConsumption();
      // Without applied consumption, the consumption targets are redirected to the matching market
      // targets, and every switch below then uses the market constraints.
      if (!applyConsumption)
      {
        switch(parametricsTargetName)
        {
          case nameof(BestmixMultiblendParametricsTarget.GlobalConsumptionMaterialMinimum):
            parametricsTargetName = BestmixMultiblendParametricsTarget.GlobalMarketMaterialMinimum.Name;
            break;
          case nameof(BestmixMultiblendParametricsTarget.GlobalConsumptionMaterialMaximum):
            parametricsTargetName = BestmixMultiblendParametricsTarget.GlobalMarketMaterialMaximum.Name;
            break;
        }
      }
      // Alternative solutions and sensitivity are turned off for the steps; the field is reset
      // from the original recipe at the end.
      _showAlternativeSolutions = _recipeMultiblend.ShowAlternativeSolutions = false;
      _recipeMultiblend.CalculateSensitivity = false;
      var priceConverter = await UnitConverterFactory.BuildUnitPriceConverter(_businessServices);
      var costsHelper = new CostsHelper(_businessServices, priceConverter);
      var unitConverter = await UnitConverterFactory.BuildUnitConverter(_businessServices);
      var optimizer = new Optimizer(_businessServices, unitConverter, priceConverter, _sharedState.ExternalConstraintsById, _sharedState.NutrientsById, _optimizationType, useLocalLowerUpperLimits: _recipeMultiblend.UseLocalLowerUpperLimits);
      var dimensionHelper = new RecipeMultiblendDimensionHelper(_recipeMultiblend);
      // The unmapped id goes to the setter and the step results, and the mapped id is used only to
      // find the constraint.
      var currentDimensionId = dimensionId ?? _sharedState.CurrentDimensionId;
      var mappedDimensionId = dimensionHelper.GetMappedDimensionId(currentDimensionId);
      var from = fromTillStep.From;
      var till = fromTillStep.Till;
      // The direction comes from From and Till, and only the size of Step counts: From 10, Till 0,
      // Step 2 gives sign -1 and step -2.
      double sign = from <= till ? 1 : -1;
      var step = Math.Abs(fromTillStep.Step.Value) * sign;
      IHasVisualMinMax materialConstraint;
      // Stock and contract stock targets share MaterialStockConstraints and are told apart by
      // their stock subtype; an unknown target name throws.
      switch (parametricsTargetName)
      {
        case nameof(BestmixMultiblendParametricsTarget.GlobalMarketMaterialMinimum):
        case nameof(BestmixMultiblendParametricsTarget.GlobalMarketMaterialMaximum):
          materialConstraint = GetMaterialConstraint(_recipeMultiblend.MaterialMarketConstraints, materialTypedId, siteId, parametricsTarget, mappedDimensionId);
          break;
        case nameof(BestmixMultiblendParametricsTarget.GlobalStockMaterialMinimum):
        case nameof(BestmixMultiblendParametricsTarget.GlobalStockMaterialMaximum):
          materialConstraint = GetMaterialConstraint(_recipeMultiblend.MaterialStockConstraints.Where(x => x.DomainSubTypeName == BestmixStockSubType.Stock.Name), materialTypedId, siteId, parametricsTarget, mappedDimensionId);
          break;
        case nameof(BestmixMultiblendParametricsTarget.GlobalContractStockMaterialMinimum):
        case nameof(BestmixMultiblendParametricsTarget.GlobalContractStockMaterialMaximum):
          materialConstraint = GetMaterialConstraint(_recipeMultiblend.MaterialStockConstraints.Where(x => x.DomainSubTypeName == BestmixStockSubType.Contract.Name), materialTypedId, siteId, parametricsTarget, mappedDimensionId);
          break;
        case nameof(BestmixMultiblendParametricsTarget.GlobalConsumptionMaterialMinimum):
        case nameof(BestmixMultiblendParametricsTarget.GlobalConsumptionMaterialMaximum):
          materialConstraint = GetMaterialConstraint(_recipeMultiblend.MaterialConstraints, materialTypedId, siteId, parametricsTarget, mappedDimensionId);
          break;
        case nameof(BestmixMultiblendParametricsTarget.GlobalConsolidatedMaterialMinimum):
        case nameof(BestmixMultiblendParametricsTarget.GlobalConsolidatedMaterialMaximum):
          materialConstraint = GetMaterialConstraint(_recipeMultiblend.ConsolidatedMaterialConstraints, materialTypedId, siteId, parametricsTarget, mappedDimensionId);
          break;
        default:
          throw new Exception("Unknow parametrics field");
      }
      var fieldName = "";
      double? currentConstraint;
      // Picks the bound field to vary and remembers its current value for the restore; when no
      // constraint matches, the remembered value is null.
      switch (parametricsTargetName)
      {
        case nameof(BestmixMultiblendParametricsTarget.GlobalMarketMaterialMinimum):
        case nameof(BestmixMultiblendParametricsTarget.GlobalStockMaterialMinimum):
        case nameof(BestmixMultiblendParametricsTarget.GlobalContractStockMaterialMinimum):
        case nameof(BestmixMultiblendParametricsTarget.GlobalConsumptionMaterialMinimum):
        case nameof(BestmixMultiblendParametricsTarget.GlobalConsolidatedMaterialMinimum):
          fieldName = "VisualMinimum";
          currentConstraint = materialConstraint?.VisualMinimum;
          break;
        case nameof(BestmixMultiblendParametricsTarget.GlobalMarketMaterialMaximum):
        case nameof(BestmixMultiblendParametricsTarget.GlobalStockMaterialMaximum):
        case nameof(BestmixMultiblendParametricsTarget.GlobalContractStockMaterialMaximum):
        case nameof(BestmixMultiblendParametricsTarget.GlobalConsumptionMaterialMaximum):
        case nameof(BestmixMultiblendParametricsTarget.GlobalConsolidatedMaterialMaximum):
          fieldName = "VisualMaximum";
          currentConstraint = materialConstraint?.VisualMaximum;
          break;
        default:
          throw new Exception("Unknow parametrics field");
      }
      // Each stepped value goes into the recipe's global constraint and into the solver model.
      Task SetVisualConstraintValue(double? value) => SetParametricsGlobalTargetValue(parametricsTargetName, materialTypedId, siteId, currentDimensionId, fieldName, value);

      // Each step is solved again, by a restart of the model when possible.
      Task<RecipeMultiblendOptimizationResult> SolveOptimization() => RestartOrOptimizeMultiblend(recipeMultiblendOptimizeArg, priceConverter, costsHelper, dimensionHelper, optimizer);

      // From 0 to 5 with step 2 solves at 0, 2, 4 and then 5, because 6 is clamped to Till and the
      // loop ends once the value reaches Till and one more step would pass it.
      var count = 0;
      double visualConstraintValue = from, visualConstraintValueCurrent = 0;
      do
      {
        visualConstraintValueCurrent = visualConstraintValue;
        await SetVisualConstraintValue(visualConstraintValueCurrent);
        // CalculateMultiblend
        RecipeMultiblendOptimizationResult result = await SolveOptimization();
        // A non-null GlobalResult ends the series, but the results so far are kept and the restore
        // below still runs.
        if (result.GlobalResult != null)
        {
          break;
        }
        // Each step reports the market or the consumption constraints, following the same choice
        // as the target redirect, together with the consolidated constraints; a missing price is
        // reported as 0.
        var multiblendOptimizerStepResult = !applyConsumption
          ? RecipeMultiblendParametricsStepResult.CreateResult(visualConstraintValueCurrent, null, result.MultiblendPrice ?? 0, currentDimensionId, _recipeMultiblend.MaterialMarketConstraints, _recipeMultiblend.ConsolidatedMaterialConstraints)
          : RecipeMultiblendParametricsStepResult.CreateResult(visualConstraintValueCurrent, null, result.MultiblendPrice ?? 0, currentDimensionId, _recipeMultiblend.MaterialConstraints, _recipeMultiblend.ConsolidatedMaterialConstraints);
        multiblendOptimizerResult.RecipeMultiblendParametricsStepResults.Add(multiblendOptimizerStepResult);
        visualConstraintValue = visualConstraintValueCurrent + step;
        // Comparing after multiplying by the sign works in both directions, so the last value is
        // clamped to Till and never passes it.
        if (visualConstraintValue * sign > till * sign)
        {
          visualConstraintValue = till;
        }
      } while (++count < 50 && (Math.Abs(visualConstraintValueCurrent - till) >= 0.0001 || (visualConstraintValueCurrent + step) * sign <= till * sign));
      // This is also true when a series ends exactly on its 50th step.
      multiblendOptimizerResult.StoppedAtMaxStepCount = count == 50;
      // Writes the remembered bound back into the model and the working recipe; a null restores an
      // empty bound.
      await SetVisualConstraintValue(currentConstraint);
      // When a restart is possible, the status is set back to optimal and the dirty flag is
      // cleared, so a later call passes the check at the start again.
      if (CanRestart(false))
      {
        _sharedState.ProjectOptimizationStatus = BestmixFormulaOptimizationStatus.Optimal;
        _sharedState.ChangeManagement.SolverStatus.ClearDirty(MultiblendSolverStatus.Optimization);
      }
      _recipeMultiblend = recipeMultiblendOld;
      _showAlternativeSolutions = _recipeMultiblend.ShowAlternativeSolutions;
      // Sensitivity is marked as calculated after every completed series, including one stopped by
      // a solver message.
      _sharedState.SensitivityCalculated = true;
      return multiblendOptimizerResult;
    }

    /// <summary>
    /// Returns the first constraint that matches material, site and mapped dimension, or default
    /// when none matches; a null mapped dimension matches only constraints whose dimension is null.
    /// </summary>
    private static T GetMaterialConstraint<T>(IEnumerable<T> materialConstraints, NorrorelTypedId materialTypedId, int siteId, BestmixMultiblendParametricsTarget parametricsTarget, int? mappedDimensionId)
      where T : IHasVisualMinMax, IHasMaterialTypedId, IHasSite, IHasDimension =>
      materialConstraints.FirstOrDefault(x => x.MaterialTypedId.Equals(materialTypedId) && x.SiteId == siteId && x.DimensionId == mappedDimensionId);

    private static string DimensionPrefix(int? mappedDimensionId)
    {
      // A null dimension gives a null prefix, -1 gives "Dim_Global_", and 4 gives "Dim_4_".
      return mappedDimensionId == null ? null : $"Dim_{(mappedDimensionId == -1 ? "Global" : mappedDimensionId)}_";
    }

    private partial class ModelDimensionData
    {
      /// <summary>
      /// Model state for one dimension: only DimensionId is fixed at construction, and every other
      /// member is filled in later by the builder.
      /// </summary>
      public ModelDimensionData(int dimensionId)
      {
        DimensionId = dimensionId;
      }

      public int DimensionId { get; }
      public int? MappedDimensionId { get; set; }
      public int IngredientPricelistId { get; set; }
      public int? StockPricelistId { get; set; }
      public int? ContractStockPricelistId { get; set; }
      public List<ProjectFormulasWithForecast> ProjectFormulas { get; set; }
      public List<MultiblendFormulaIngredientData> FormulaIngredientDatas { get; set; }
      public Dictionary<MultiblendOptimizerDimensionGlobalUsedMaterial, NotAvailableMaterial> NotAvailableMaterials { get; set; }
      public FormulaProjectMaterialConstraintCollection MaterialConsumptionConstraints { get; set; }
      public FormulaProjectMaterialMarketConstraintCollection MaterialMarketConstraints { get; set; }
      public FormulaProjectMaterialStockConstraintCollection MaterialStockConstraints { get; set; }
      public FormulaProjectMaterialStockConstraintCollection MaterialContractStockConstraints { get; set; }
      public FormulaProjectContractMaterialConstraintCollection ContractMaterialConstraints { get; set; }
      public FormulaProjectConsolidatedMaterialConstraintCollection ConsolidatedMaterialConstraints { get; set; }
      public FormulaProjectInternalMaterialConstraintCollection InternalMaterialConstraints { get; internal set; }
      public FormulaProjectExternalMaterialConstraintCollection ExternalMaterialConstraints { get; set; }
      public RecipeMultiblendMaterialPricesHelper RecipeMultiblendMaterialPricesHelper { get; set; }
      public List<MultiblendOptimizerGlobalConsumptionMaterialData> GlobalConsumptionMaterialDatas { get; set; }
      /// <summary>
      /// Concurrent dictionaries keyed by used material hold fixed amounts, and they can be filled
      /// from parallel work.
      /// </summary>
      public ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double> FixedAmountsMaterials { get; set; }
      public ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double> FixedConsolidatedAmountsMaterials { get; set; }
      /// <summary>
      /// Price cache nested under two integer keys and then the material typed id, so each lookup
      /// walks three dictionary levels.
      /// </summary>
      public ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, PriceData>>> PricesCacheBySiteAndPriceListId { get; set; }
    }

    internal static void CopyConstraintValuesFromUpdatedList<T>(BlobValueCollection<T> materialConstraints, BlobValueCollection<T> updatedMaterialConstraints)
      where T : BlobValue, IHasMaterialTypedId, IHasSite, IHasConsumption, IHasRestrictionSensitivity, new()
    {
      // With either list null, or both the same instance, there is nothing to merge.
      if (materialConstraints == null || updatedMaterialConstraints == null || updatedMaterialConstraints == materialConstraints)
      {
        return;
      }
      // Entries already present take the updated consumption and sensitivity values; entries missing
      // from the target list are appended. What counts as present depends on how T defines equality.
      foreach (var updatedMaterialConstraint in updatedMaterialConstraints)
      {
        // A linear scan for each updated entry, so the merge costs about the product of the two
        // list lengths.
        var materialConstraint = materialConstraints.FirstOrDefault(x => x.Equals(updatedMaterialConstraint));
        if (materialConstraint != null)
        {
          // Only consumption and cost values, raw and visual, are taken over; the other fields of
          // the existing entry, such as its bounds, stay as they were.
          materialConstraint.Consumption = updatedMaterialConstraint.Consumption;
          materialConstraint.VisualConsumption = updatedMaterialConstraint.VisualConsumption;
          materialConstraint.CostUnit = updatedMaterialConstraint.CostUnit;
          materialConstraint.CostFrom = updatedMaterialConstraint.CostFrom;
          materialConstraint.CostTill = updatedMaterialConstraint.CostTill;
          materialConstraint.VisualCostUnit = updatedMaterialConstraint.VisualCostUnit;
          materialConstraint.VisualCostFrom = updatedMaterialConstraint.VisualCostFrom;
          materialConstraint.VisualCostTill = updatedMaterialConstraint.VisualCostTill;
        }
      }
      // Except uses T's equality and yields distinct items, so duplicates within the updated list
      // are appended once, and the appended entries are the updated list's own instances.
      materialConstraints.AddRange(updatedMaterialConstraints.Except(materialConstraints));
    }
  }
}
