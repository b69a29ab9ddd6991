/*
 * Turns "choose between N and M of these materials" constraints into a mixed-integer model when
 * bin allocation is enabled. Each qualifying internal material constraint is matched against the
 * global consumption variables. Each matched variable gets a 0/1 indicator variable. Two linear
 * constraints tie the indicator to the consumption amount. A final range constraint bounds how
 * many indicators may be set. The new indicator variables are added to the sub-model's solver
 * matrix and also returned to the caller.
 */
using System.Collections.Concurrent;
using Norrorel.Framework.Core;
using Norrorel.Framework.Helpers;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.Solver;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Optimization.Solvers;

namespace Bestmix.Business.Helpers.Multiblend;

public partial class MultiblendOptimizer
{
    /// <summary>
    /// Returns the created indicator variables, or an empty list when bin allocation is off or no
    /// constraint qualifies. totalForecast acts as the upper bound on any single consumption
    /// variable when its indicator is 1.
    /// </summary>
    async Task<List<SolverVariable>> GetSubOptimalSingleblendMaterialMinimumMaximumConstraintsAsync(
        Func<int, bool>? siteFilter,
        int? mappedDimensionId,
        SolverSubModel subModel,
        List<MultiblendOptimizerGlobalConsumptionMaterialData> globalConsumptionMaterialDatas,
        int dimensionId,
        List<MultiblendFormulaIngredientData> formulaIngredientDatas,
        Func<ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double> >? getFixedConsolidatedAmountsMaterials,
        Func<int, int> site,
        FormulaProjectInternalMaterialConstraintCollection internalMaterialConstraints,
        FormulaProjectMaterialConstraintCollection materialConsumptionConstraints,
        FormulaProjectMaterialMarketConstraintCollection materialMarketConstraints,
        double totalForecast
    )
    {
        List<SolverVariable> results = [];
        
        // Without bin allocation no integer variables or linking constraints are added, so the
        // model stays purely continuous.
        if (!_calculateWithBinAllocation)
            return results;

        // create dimension prefix to be used in material min/max constraints
        string dimensionPrefix = DimensionPrefix(mappedDimensionId);

        // Keeps only count-style constraints. Every numerator factor must be within 0.1 of 1, so
        // each material counts as one, and the denominator value must be effectively zero, so the
        // bounds apply to a plain sum rather than a ratio.
        var singleValueConstraints = internalMaterialConstraints
            .Where(x => 
                !x.Constraints.NumeratorConstraints.Any(n => Math.Abs(n.Factor - 1.0) > 0.1) && // should be a 1 for 1 constraint
                x.Constraints.DenominatorConstraints.Value < 0.0001)
            .ToList();
        
        if (singleValueConstraints.Any())
        {
            // determine expected minimum usage (critical value) for active material
            double? minimumAmountForBinAllocation = _recipeMultiblend.MinimumAmountForBinAllocation;

            foreach (var constraint in singleValueConstraints)
            {
                var alternativesConstraints = constraint.Constraints.NumeratorConstraints;
                // Only alternatives with a positive factor take part, and their number is what
                // Minimum and Maximum are compared against.
                var sortedAlternativesConstraints = alternativesConstraints.Where(x => x.Factor > 0.1).ToList();

                // The constraint is skipped when it cannot bind. For example, with 3 alternatives,
                // Minimum 0 and Maximum 3, any selection is allowed. Minimum 1, or Maximum 2,
                // makes it binding.
                if (constraint.Minimum > 0.1 ||
                    (constraint.Maximum < sortedAlternativesConstraints.Count))
                {
                    int siteId = constraint.SiteId;

                    SolverTerm? combinedMinConstraintValue = null;

                    // Runs once per positive alternative. It uses consumption constraints when
                    // they are present and otherwise falls back to market constraints.
                    foreach (var extraConstraintValue in sortedAlternativesConstraints)
                    {
                        if (materialConsumptionConstraints != null)
                        {
                            await CreateGlobalMaterialConstraints(materialConsumptionConstraints,
                                (materialTypedId, siteId, mappedDimensionId) => 
                                    CreateConsumptionConstraint(
                                        materialTypedId,
                                        siteId,
                                        mappedDimensionId));
                        }
                        else
                        {
                            await CreateGlobalMaterialConstraints(materialMarketConstraints,
                                (materialTypedId, siteId, mappedDimensionId) => 
                                    CreateMarketConstraint(
                                        materialTypedId,
                                        siteId, 
                                        mappedDimensionId));
                        }
                    }

                    // These are the default bounds of each indicator: free to be 0 or 1.
                    double minSingleConstraint = 0;
                    double maxSingleConstraint = 1;

                    // When Minimum equals the number of alternatives, for example 3 of 3, every
                    // indicator is forced to 1.
                    if (Math.Abs(constraint.Minimum.GetValueOrDefault() - sortedAlternativesConstraints.Count) < 0.1)
                        minSingleConstraint = 1;
                    // When Maximum is about 0, every indicator is forced to 0. A null Maximum
                    // becomes double.MaxValue and so never triggers this.
                    if (Math.Abs(constraint.Maximum ?? double.MaxValue) < 0.1)
                        maxSingleConstraint = 0;

                    // The join pairs each alternative with its consumption data on material,
                    // mapped dimension, type and the constraint's site. Alternatives without
                    // matching data get no indicator and do not count towards the sum.
                    foreach (var multiblendOptimizerGlobalConsumptionMaterialData in
                             sortedAlternativesConstraints
                                 .Join(globalConsumptionMaterialDatas,
                                     extraConstraintValue => (extraConstraintValue.MaterialTypedId,
                                         extraConstraintValue.MappedDimensionId,
                                         siteId,
                                         extraConstraintValue.Type!.Value),
                                     multiblendOptimizerGlobalConsumptionMaterialData => (
                                         multiblendOptimizerGlobalConsumptionMaterialData.MaterialTypedId,
                                         multiblendOptimizerGlobalConsumptionMaterialData.MappedToDimensionId,
                                         multiblendOptimizerGlobalConsumptionMaterialData.SiteId,
                                         multiblendOptimizerGlobalConsumptionMaterialData
                                             .MultiblendOptimizerGlobalConsumptionMaterialDataType),
                                     (
                                         _,
                                         multiblendOptimizerGlobalConsumptionMaterialData) =>
                                         multiblendOptimizerGlobalConsumptionMaterialData))
                    {
                        // The indicator name is the consumption variable's name with "_bin"
                        // appended, so names must be unique per consumption variable.
                        var newBinOptimizerSolverVariable = new SolverVariable(
                            multiblendOptimizerGlobalConsumptionMaterialData.SolverVariable.Name + "_bin",
                            minSingleConstraint,
                            maxSingleConstraint);

                        // Indicators are marked integer only when their bounds differ. A fixed 0
                        // or 1 indicator needs no integrality.
                        if (Math.Abs(maxSingleConstraint - minSingleConstraint) > 0.1)
                            newBinOptimizerSolverVariable.SetInteger();

                        results.Add(newBinOptimizerSolverVariable);

                        subModel.SolverMatrix.AddVariable(newBinOptimizerSolverVariable);

                        // consumption of the material requires the bin variable to be set
                        subModel.SolverMatrix.AddConstraint(
                            $"{multiblendOptimizerGlobalConsumptionMaterialData.SolverVariable.Name}_Rej",
                            multiblendOptimizerGlobalConsumptionMaterialData.SolverVariable - totalForecast * newBinOptimizerSolverVariable <=
                            0.0);

                        // a set bin variable requires at least the minimum amount for bin allocation
                        subModel.SolverMatrix.AddConstraint(
                            $"{multiblendOptimizerGlobalConsumptionMaterialData.SolverVariable.Name}_Use",
                            multiblendOptimizerGlobalConsumptionMaterialData.SolverVariable -
                            minimumAmountForBinAllocation * newBinOptimizerSolverVariable >=
                            0.0);

                        // This accumulates the sum of all indicators for this constraint, which
                        // the range constraint below uses.
                        SolverTerm.Add(ref combinedMinConstraintValue, newBinOptimizerSolverVariable);
                    }

                    // number of set bin variables stays within the constraint's minimum and maximum
                    subModel.SolverMatrix.AddConstraint(
                        $"SiloComb_{constraint.Id}_{dimensionPrefix}{(siteId == -1 ? "Global" : $"Site_{siteId}")}",
                        constraint.Minimum <= combinedMinConstraintValue <= constraint.Maximum);
                }
            }
        }

        // The list holds indicators from all qualifying constraints, in processing order.
        return results;
    }
}
