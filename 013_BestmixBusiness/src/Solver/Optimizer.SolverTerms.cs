/*
 * Builds the pieces of a solver model: relaxation variables that let a constraint's bounds be
 * broken at a cost, linear terms that add up column variables with per-column factors, and, for
 * nutrient factors, the extra terms from phytase steps. CreateRelaxTerm relies on
 * CreateOneRelaxTerm, which relies on AddVariable to put each variable in the submodel matrix and
 * price it in the objective. The two GetMaterialAmounts overloads then read material amounts back.
 * The outer overload builds a set of cloned recipes and passes it to the inner one, together with
 * two dictionaries. The inner one records, for each base recipe, the occurrence with the largest
 * absolute total. Afterwards the outer one copies that occurrence's amounts onto the other
 * occurrences.
 */
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using Norrorel.Framework;
using Norrorel.Framework.Backend;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Domain;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.Enums;
using Bestmix.Optimization.Solvers;

namespace Bestmix.Business.Solver;

public sealed partial class Optimizer
{
    /// <summary>
    /// Returns null when both bounds are null. Otherwise it adds a positively signed Min variable
    /// for a minimum and a negatively signed Max variable for a maximum. Each variable is priced at
    /// maxCost and appended to relaxVariables. Without scaling, each factor is 1 in magnitude.
    /// </summary>
    public SolverTerm? CreateRelaxTerm(SolverSubModel subModel, SolverTerm? constraintTerm, double? minimum, double? maximum, bool scale,
      string constraintName, double maxCost, List<SolverVariable> relaxVariables, bool active)
    {
      SolverTerm? termResult = null;
      
      if (minimum != null || maximum != null)
      {
        if (minimum is { } sMinimum)
        {
          var scaleMinCoefficient = 0d;
          // Crossing bounds force the Min variable up by the gap (when active), e.g. minimum 5 and
          // maximum 3 give a lower bound of 2.
          if (maximum is { } sMaximum && sMinimum > sMaximum)
            scaleMinCoefficient = minimum.Value - maximum.Value;
          SolverTerm.Add(ref termResult, CreateOneRelaxTerm(subModel, scale ? RelaxScaleFactor(minimum.Value, constraintTerm) : 1, $"RELAX_{constraintName}Min", scaleMinCoefficient, maxCost, relaxVariables, active));
        }
          
        if (maximum != null)
        {
          SolverTerm.Add(ref termResult, CreateOneRelaxTerm(subModel, -(scale ? RelaxScaleFactor(maximum.Value, constraintTerm) : 1), $"RELAX_{constraintName}Max", 0, maxCost, relaxVariables, active));
        }
      }

      return termResult;
    }

    /// <summary>
    /// Uses the bound's absolute value. For a zero bound it uses the geometric mean of the smallest
    /// and largest nonzero absolute coefficient in the term chain, e.g. coefficients 2 and 8 give
    /// sqrt(16) = 4. It uses 1 when the chain is null or all zero.
    /// </summary>
    private double RelaxScaleFactor(double constraint, SolverTerm? constraintTerm)
    {
      var constraintAbs = Math.Abs(constraint);
      if (constraintAbs == 0)
      {
        var min = double.MaxValue;
        // Starting max at 0 lets the check after the loop tell whether any nonzero coefficient was
        // seen.
        var max = 0d;
        while (constraintTerm != null)
        {
          var absCoefficient = Math.Abs(constraintTerm.Coefficient); 
          if (absCoefficient != 0)
          {
            if (absCoefficient < min) 
              min = absCoefficient;
            if (absCoefficient > max) 
              max = absCoefficient;
          }

          constraintTerm = constraintTerm.Next();
        }

        if (max != 0)
          constraintAbs = Math.Sqrt(min * max);
        else
          constraintAbs = 1d;
      }

      return constraintAbs;
    }

    /// <summary>
    /// An active variable gets the lower bound minimum and no upper bound. An inactive one is fixed
    /// to 0, so it stays in the model but cannot take a value.
    /// </summary>
    private SolverTerm? CreateOneRelaxTerm
      (SolverSubModel subModel, double factor, string constraintName, double minimum, double maxCost, List<SolverVariable> relaxVariables, bool active)
    {
      var relaxVariable =
        AddVariable(subModel, constraintName, active ? minimum : 0, active ? null : 0, maxCost);
      relaxVariables.Add(relaxVariable);
      return factor * relaxVariable;
    }

    /// <summary>
    /// A null price leaves the objective unchanged. An integer variable also marks the submodel as
    /// having integers.
    /// </summary>
    public SolverVariable AddVariable(SolverSubModel subModel, string name, double? minimum = null, double? maximum = null, double? price = null, bool isInteger = false)
    {
      var solverVariable = new SolverVariable(ReplaceIllegalCharacters(name), minimum, maximum);
      if (isInteger)
      {
        solverVariable.SetInteger();
        subModel.HasInteger = true;
      }
      subModel.SolverMatrix.AddVariable(solverVariable);

      if (price != null)
        subModel.Objective += price * solverVariable;

      return solverVariable;
    }

  private SolverConstraint AddConstraint(SolverSubModel subModel, string name, SolverTerm solverTerm, bool transformForObjectiveDenominator = true, bool scale = true)
  {
    return subModel.SolverMatrix.AddConstraint(ReplaceIllegalCharacters(name), solverTerm, transformForObjectiveDenominator, scale);
  }

  /// <summary>
  /// Example: "A-B:C|D" becomes "A~B_C_D"; both variable and constraint names pass through here.
  /// </summary>
  private string ReplaceIllegalCharacters(string name)
  {
    return name.Replace('-', '~').Replace('|', '_').Replace(':', '_');
  }

  /// <summary>
  /// Adds up resolveFactor(column) * factor * variable over the columns and skips zero factors. For
  /// the nutrient and phytate resolvers it also adds phytase step terms. When nothing is produced,
  /// a zero-weighted term is returned, so the result is null only when the submodel has no columns.
  /// </summary>
  private SolverTerm? CreateLinearTerm(SolverSubModel subModel, ICanOptimize entity, string domainKeyRow, string domainKeyColumn, IEnumerable<SolverColumn> columns, double factor,
    object? customData, Func<SolverColumn, ICanOptimize, string, string, object?, double> resolveFactor)
  {
    SolverTerm? solverTerm = null;

    foreach (var column in columns)
    {
      var columnFactor = resolveFactor(column, entity, domainKeyRow, domainKeyColumn, customData);
      if (columnFactor != 0)
      {
        SolverTerm.Add(ref solverTerm, columnFactor * factor * column.SolverVariable);
      }
    }

    // Delegate equality holds only when resolveFactor was made from the same method on the same
    // instance, so other resolvers skip the phytase terms.
    if (resolveFactor == ResolveNutrientValueFactor || resolveFactor == ResolvePhytateValueFactor)
    {
      if (resolveFactor == ResolvePhytateValueFactor)
      {
        // For phytate, the phytase raises enter with weight 1 rather than the caller's factor.
        factor = 1;
      }

      var nutrientDatas = new List<(string domainKeyColumn, double factor)>();
      // domainKeyColumn must parse as an integer nutrient id here, or int.Parse throws.
      var nutrientId = int.Parse(domainKeyColumn);
      var nutrient = _nutrientsById[nutrientId];
      // A sum nutrient is expanded into its component nutrients, each weighted by its own Factor
      // times factor. Components with a null or zero Factor are dropped, and Sums is parsed on
      // first use.
      if (nutrient.IsSum)
      {
        if (nutrient.Sums == null)
          _nutrientExpressionHelper.ParseFixedExpression(nutrient);
        nutrient.Sums.Where(x => x.Factor != null && x.Factor != 0).ForEach(x => nutrientDatas.Add((x.NutrientId.ToString(), x.Factor!.Value * factor)));
      }
      else
        nutrientDatas.Add((domainKeyColumn, factor));

      foreach (var column in columns.Where(x => x.PhytaseColumns != null))
      {
        var inclusion = column.AverageInclusion;
        // ReSharper disable once CompareOfFloatsByEqualityOperator
        foreach (var nutrientData in nutrientDatas)
        {
          // Steps are walked in order, and baseNutritionalValue collects the raise earned between
          // the previous and current inclusion amounts. Example with amounts 1 and 2, values 3 and
          // 5 and evaporation 1: step one adds nothing to the bin variable and sets base to 3.
          // Step two puts 3 - 5*1 = -2 on its bin total variable and sets base to 3 + 5*(2-1) = 8.
          var baseNutritionalValue = 0d;
          var binEnzymeInclusionRate = new EnzymeInclusionRate {Amount = 0};
          foreach (var stepColumn in column.PhytaseColumns!)
          {
            var inclusionRate = stepColumn.EnzymeInclusionRate;
            var nutritionalRaise = inclusionRate.NutritionalRaises.GetByDomainKey(nutrientData.domainKeyColumn);

            var nutritionalValue = nutrientData.factor * (nutritionalRaise?.Value ?? 0);
            if (nutritionalValue != 0 && stepColumn.StepSolverVariable != null)
              SolverTerm.Add(ref solverTerm, nutritionalValue * inclusion * stepColumn.StepSolverVariable);

            var enzymeValueRaise = baseNutritionalValue - nutritionalValue * binEnzymeInclusionRate.Amount!.Value * entity.OptimizationEvaporationFactor;
            if (enzymeValueRaise != 0 && stepColumn.StepBinTotalSolverVariable != null)
              SolverTerm.Add(ref solverTerm, enzymeValueRaise * stepColumn.StepBinTotalSolverVariable);
            baseNutritionalValue += nutritionalValue * (inclusionRate.Amount!.Value - binEnzymeInclusionRate.Amount!.Value) * entity.OptimizationEvaporationFactor;
            // The current rate becomes the previous one for the next step; the first step's
            // previous amount is 0.
            binEnzymeInclusionRate = inclusionRate;
          }
        }
      }
    }

    // Callers get a usable term even when every factor was zero.
    if (solverTerm == null && subModel.Columns.Any())
    {
      solverTerm = 0 * subModel.Columns.First().SolverVariable;
    }

    return solverTerm;
  }

  /// <summary>
  /// Gives the column's evaporation factor relative to the entity's own. When the main entity is
  /// formulated as a concentrate and this entity is a concentrate, the main entity's key and factor
  /// are used instead. The key must be present in EvaporationFactors.
  /// </summary>
  private double EvaporationFactorLowerLevels(NorrorelTypedId mainEntityTypedId, ICanOptimize mainEntity, Dictionary<NorrorelTypedId, ICanOptimize> entities, NorrorelTypedId entityTypedId,
    ICanOptimize entity, SolverColumn column)
  {
    if (mainEntity.FormulateAsConcentrate && entity.IsConcentrate)
      return column.EvaporationFactors[mainEntityTypedId] / mainEntity.OptimizationEvaporationFactor;

    return column.EvaporationFactors[entityTypedId] / entity.OptimizationEvaporationFactor;
  }

  public void GetMaterialAmounts(SolverModel model, int? mappedDimensionId, ICanOptimize mainEntity, string parentEntityIds,
      ICanOptimize entity, bool useSolution, SolverSolution? solverSolution, double total, Action<ICanOptimize>? changedEntity, Action<ICanOptimize>? mainChangedEntity, bool isBlocked)
  {
    // Base ids (via CloneFromId) of cloned includes without a fixed composition that are recipes
    // or premixes; the inner overload uses this set to decide which entities to track.
    var optimizableRecipesThatOccurMultipleTimes = mainEntity.Includes
      .Where(x => !x.HasFixedComposition && x.CloneFromId != 0 && (x.GetTypedId().IsRecipe() || x.Premix)).Select(x => NorrorelTypedId.Create(x.GetTypedId().DomainType, x.CloneFromId)).ToHashSet();
    var optimizableRecipesThatOccurMultipleTimesTotalAmount = new ConcurrentDictionary<NorrorelTypedId, double>();
    var optimizableRecipesThatOccurMultipleTimesHavingLargestAmounts = new Dictionary<NorrorelTypedId, NorrorelTypedId>();
    GetMaterialAmounts(model, mappedDimensionId, mainEntity, parentEntityIds,
      entity, useSolution, solverSolution, total, changedEntity, mainChangedEntity, isBlocked,
      optimizableRecipesThatOccurMultipleTimes, optimizableRecipesThatOccurMultipleTimesTotalAmount, optimizableRecipesThatOccurMultipleTimesHavingLargestAmounts);

    // Use the replacement recipe with the largest amount to determine composition of the main recipe  
    if (optimizableRecipesThatOccurMultipleTimesHavingLargestAmounts.Any())
    {
      // Maps each include that has includes to the typed id of its first include, so the join
      // below matches materials by base id. ToDictionary throws if two such includes share a typed
      // id.
      var entityTypedId2BaseEntityTypedId = mainEntity.Includes.Where(x => x.Includes.Any()).ToDictionary(x => x.GetTypedId(), x => x.Includes.First().GetTypedId());
      foreach (var occurs in optimizableRecipesThatOccurMultipleTimesHavingLargestAmounts)
      {
        var baseEntityTypedId = occurs.Key;
        var typedId = occurs.Value;
        var entityHavingLargestAmount = mainEntity.GetSelfOrInclude(typedId);
        // Every other occurrence of the same base recipe gets the amounts of the occurrence
        // with the largest total.
        foreach (var other in mainEntity.Includes.Where(x => x != entityHavingLargestAmount && x.GetTypedId().DomainTypeName == baseEntityTypedId.DomainTypeName && (x.Id == baseEntityTypedId.Id || x.CloneFromId == baseEntityTypedId.Id)))
        {
          // Materials from constraints that are missing from the composition are added first, so
          // they can receive an amount in the join.
          var existingMaterials = other.Composition.Select(x => x.DomainKey).ToHashSet();
          other.Composition.AddRange(other.MaterialConstraints.Select(x => new CompositionValue(x.MaterialTypeName, x.Id, x.IsConcentrate)).Where(x => x != null && !existingMaterials.Contains(x.DomainKey)), null);
          // Entries with no matching material in the largest occurrence keep their current
          // AmountAbsolute.
          other.Composition.Join(entityHavingLargestAmount.Composition,
              x => entityTypedId2BaseEntityTypedId.GetValueOrDefault(x.MaterialTypedId, x.MaterialTypedId),
              x => entityTypedId2BaseEntityTypedId.GetValueOrDefault(x.MaterialTypedId, x.MaterialTypedId),
              (x, y) => (x, y))
            .ForEach(x => x.x.AmountAbsolute = x.y.AmountAbsolute);
        }
      }
    }
  }

  /// <summary>
  /// Clones are keyed by their CloneFromId, so all occurrences of one base recipe compete. Only an
  /// occurrence whose absolute total is strictly larger than the best recorded so far computes its
  /// amounts; ties keep the earlier one.
  /// </summary>
  public void GetMaterialAmounts(SolverModel model, int? mappedDimensionId, ICanOptimize mainEntity, string parentEntityIds, ICanOptimize entity,
      bool useSolution, SolverSolution? solverSolution, double total, Action<ICanOptimize>? changedEntity, Action<ICanOptimize>? mainChangedEntity, bool isBlocked,
      HashSet<NorrorelTypedId>? optimizableRecipesThatOccurMultipleTimes, ConcurrentDictionary<NorrorelTypedId, double> optimizableRecipesThatOccurMultipleTimesTotalAmount, Dictionary<NorrorelTypedId, NorrorelTypedId>? optimizableRecipesThatOccurMultipleTimesHavingLargestAmounts = null)
  {
    void GetMaterialAmounts() => GetMaterialAmountsForEntity(model, mappedDimensionId, mainEntity, parentEntityIds, entity, useSolution, solverSolution,
          total, changedEntity, mainChangedEntity, isBlocked, optimizableRecipesThatOccurMultipleTimes, optimizableRecipesThatOccurMultipleTimesTotalAmount, optimizableRecipesThatOccurMultipleTimesHavingLargestAmounts);
    var entityTypedId = entity.GetTypedId();
    var entityTypedId2 = entityTypedId;
    if (entity.CloneFromId != 0)
      entityTypedId2 = NorrorelTypedId.Create(entityTypedId2.DomainType, entity.CloneFromId);
    if (optimizableRecipesThatOccurMultipleTimes != null && optimizableRecipesThatOccurMultipleTimes.Contains(entityTypedId2))
    {
      // Serializes concurrent calls for the same entity object around the read, compute and store.
      lock (entity)
      {
        var totalAbs = Math.Abs(total);
        // Defaulting to -1 lets the first occurrence pass even with a total of 0.
        if (!optimizableRecipesThatOccurMultipleTimesTotalAmount.TryGetValue(entityTypedId2, out var maxTotalAmount))
          maxTotalAmount = -1;
        if (totalAbs > maxTotalAmount)
        {
          GetMaterialAmounts();
          optimizableRecipesThatOccurMultipleTimesTotalAmount[entityTypedId2] = totalAbs;
          if (optimizableRecipesThatOccurMultipleTimesHavingLargestAmounts != null)
          {
            // Records which occurrence won, for the copy step in the outer overload.
            optimizableRecipesThatOccurMultipleTimesHavingLargestAmounts[entityTypedId2] = entityTypedId;
          }
        }
      }
    }
    else
    {
      // Untracked entities always compute their amounts.
      GetMaterialAmounts();
    }
  }
}
