/*
 * Builds solver rows that tie together the repeated occurrences of one included recipe, and works
 * out the per-column coefficients used by nutrient, evaporation, material-constraint and
 * declaration rows. CreateEqualCompositionsConstraints groups the occurrence columns by formula
 * and gives each column variable a scaled copy through FormulaFooter. It then either adds terms
 * around a QUADRATIC_CO variable to the model's first row (Square) or appends linear equality rows
 * that compare the first column list with each later one (Linear). Each row appended during that
 * call, the scale rows included, is then rewritten as a SolverTerm constraint on the sub-model,
 * and the scaled copies go into the sub-model's matrix. Most Resolve methods take the same column,
 * entity, row key, column key and custom data arguments. Several of them wrap a base resolver and
 * multiply by a nutrient value or an inverse evaporation factor only when the base is nonzero.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Optimization.Solvers;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

// ReSharper disable PossibleMultipleEnumeration

namespace Bestmix.Business.Solver;

public sealed partial class Optimizer
{
    /// <summary>
    /// Entries in the bag are grouped by FormulaTypedId, and each group is handled on its own; a
    /// group whose entries disagree on column count gets a warning and no rows. scaledVariables is
    /// shared by every group, so a column variable met in two groups gets one scaled copy and one
    /// scale row. The scale factor multiplies each column into its copy and divides the rounded
    /// ratios in the fixed-formula rows.
    /// </summary>
    public void CreateEqualCompositionsConstraints(SolverModel model, SolverSubModel subModel,
        ConcurrentBag<SolverColumnsForFormula> allSolverColumnsForIncludedRecipesThatOccurMultipleTimes,
        bool removeRedundantFixedQuadraticConstraints, BlendOptimizationMethod blendOptimizationMethod,
        int blendOptimizationScaleFactor)
    {
        // A scale of 0 would make every scaled copy zero and the later divisions by the scale
        // infinite or NaN, so 0 is treated as 1.
        if (blendOptimizationScaleFactor == 0)
        {
            blendOptimizationScaleFactor = 1;
        }

        // Maps each original column variable to its scaled copy. FormulaFooter fills it, the
        // Linear rows index into it, and its values are added to the sub-model's matrix at the
        // end.
        var scaledVariables = new Dictionary<SolverVariable, SolverVariable>();
        // Row count before any row is added here, so the closing loop converts only the rows this
        // call appended, FormulaFooter's scale rows among them.
        var firstNewConstraint = model.Constraints.Count;
        // With the flag set, every column with a TopFixedTypedId is sorted by FixedAmount
        // descending, then by material id ascending, and grouped by TopFixedTree. GroupBy keeps
        // that order inside each group, so First picks the largest fixed amount per tree. Example:
        // amounts 5 (id 3), 5 (id 1) and 2 in one tree give the variable of the id-1 column.
        // Without the flag the set is null.
        var fixedSolverVariablesWithHighestAmount = removeRedundantFixedQuadraticConstraints
            ? allSolverColumnsForIncludedRecipesThatOccurMultipleTimes.SelectMany(x => x.SolverColumns)
                .Where(x => x.TopFixedTypedId != null).OrderByDescending(x => x.FixedAmount)
                .ThenBy(x => x.MaterialTypedId.Id).GroupBy(x => x.TopFixedTree).Select(x => x.First().SolverVariable)
                .ToHashSet()
            : null;
        // Each group holds every entry for one formula; ForEach runs the lambda once per group,
        // and the return statement below leaves only the current group.
        allSolverColumnsForIncludedRecipesThatOccurMultipleTimes.GroupBy(x => x.FormulaTypedId).ForEach(x =>
        {
            // The smallest MinimumNumberOfOccurrences in the group sets how many column lists are
            // built and how many comparisons both methods make (indices 1 to minimum - 1).
            var minimum = x.Min(y => y.MinimumNumberOfOccurrences);
            //Check equal optimized numbers
            var allSolverDataForSameIncludedRecipes = new List<List<(string modelNodeIdTree, string localReference,
                NorrorelTypedId formulaTypedId, SolverVariable solverVariable, bool isSlack, NorrorelTypedId topFixedTypedId,
                int minimumNumberOfOccurrences, (NorrorelTypedId formulaTypedId, double? exactTotalAmount,
                double? minimumAmount, double? maximumAmount, double? factor,
                int? minimumNumberOfOccurrences) childConstraints)>>();
            // One list per column index: list i receives the i-th column of every entry. When no
            // entry is rejected, all lists end with the same length, one item per entry, in the
            // same entry order.
            for (var i = 0; i < minimum; i++)
            {
                allSolverDataForSameIncludedRecipes.Add(new List<(string modelNodeIdTree, string localReference,
                    NorrorelTypedId formulaTypedId, SolverVariable solverVariable, bool isSlack, NorrorelTypedId
                    topFixedTypedId, int minimumNumberOfOccurrences,
                    (NorrorelTypedId formulaTypedId, double? exactTotalAmount, double? minimumAmount, double? maximumAmount,
                    double? factor, int? minimumNumberOfOccurrences) childConstraints)>());
            }

            foreach (var solverColumnsForFormula in x)
            {
                // Entries can only be compared column by column when each has exactly minimum
                // columns. On a mismatch a warning naming the formula id is recorded and the
                // lambda returns, so this formula gets no equalization rows while the other groups
                // go on.
                if (solverColumnsForFormula.SolverColumns.Count != minimum)
                {
                    var informationMessage = $"{solverColumnsForFormula.FormulaTypedId} equalization issue.";
                    model.InformationMessages.TryAdd(informationMessage, InformationMessage.Warning);
                    return;
                }

                for (byte i = 0; i < solverColumnsForFormula.SolverColumns.Count; i++)
                {
                    var solverColumn = solverColumnsForFormula.SolverColumns[i];
                    // Stores the column's data as a tuple. The node id is the first item of the
                    // last EntityIdTree entry, or null when the tree is null or empty;
                    // IsFormulaFixed checks that null.
                    allSolverDataForSameIncludedRecipes[i].Add((solverColumn.EntityIdTree?.LastOrDefault()?.Item1, solverColumn.LocalReference,
                        solverColumn.ParentFormulaTypedId, solverColumn.SolverVariable, solverColumn.IsSlack,
                        solverColumn.TopFixedTypedId, solverColumn.MinimumNumberOfOccurrences,
                        solverColumn.ChildConstraints));
                }
            }

            //Actual equalization constraints
            switch (blendOptimizationMethod)
            {
                case BlendOptimizationMethod.Square: //CO=VAL^2
                {
                    // For every later list i and every position j, the column at j in list 0 is
                    // paired with the column at j in list i; with minimum 3 and two entries that
                    // makes four pairs.
                    for (var i = 1; i < minimum; i++)
                    {
                        for (var j = 0; j < allSolverDataForSameIncludedRecipes[0].Count; j++)
                        {
                            var variable = allSolverDataForSameIncludedRecipes[0][j];
                            // Returns the scaled copy of the list-0 column, creating it on first
                            // use; a column with no variable yields null and the pair is skipped.
                            var first = FormulaFooter(x.Key, variable.modelNodeIdTree, model, variable.solverVariable,
                                variable.minimumNumberOfOccurrences, i, scaledVariables,
                                blendOptimizationScaleFactor);
                            if (first == null)
                            {
                                continue;
                            }

                            // The filter text for the second side is empty for slack columns.
                            // Otherwise it requires the sub-model's supplier id, adds the minimum
                            // occurrence count, and matches the parent formula when the column has
                            // a child formula id, or the top fixed id when it has none.
                            string? allWhereSecond;
                            if (variable.isSlack)
                            {
                                allWhereSecond = "";
                            }
                            else
                            {
                                var formulateAsConcentrateCondition =
                                    $"SupplierEntityId2 == {subModel.EntityTypedId.Id}";
                                allWhereSecond = $"{formulateAsConcentrateCondition} && ({(variable.childConstraints.formulaTypedId == null ? $"TopFixedTypedId2 == {variable.topFixedTypedId}" : $"ParentFormulaTypedId2 == {variable.childConstraints.formulaTypedId}")} && MinimumNumberOfOccurrences2 == {variable.minimumNumberOfOccurrences})";
                            }

                            var secondVariable = allSolverDataForSameIncludedRecipes[i][j];
                            // The scaled copy of the list-i column at the same position, requested
                            // with EQ, sign -1 and the filter above; a null result skips the pair.
                            var second = FormulaFooter(x.Key, secondVariable.modelNodeIdTree, model,
                                secondVariable.solverVariable, secondVariable.minimumNumberOfOccurrences, i,
                                scaledVariables, blendOptimizationScaleFactor, 0.0, 0.0, Relation.EQ, -1,
                                allWhereSecond, true, secondVariable.isSlack);
                            if (second == null)
                            {
                                continue;
                            }

                            // The QUADRATIC_CO variable is looked up by name among the terms of
                            // the model's first row; the terms below all go into that same row.
                            var solverVariable =
                                model.Constraints[0].VariablesWithCoefficients.GetByName("QUADRATIC_CO");
                            // For each pair the row gains +QUADRATIC_CO - first - QUADRATIC_CO +
                            // second. Each QUADRATIC_CO term is left out when its own column's
                            // variable is the highest-amount fixed variable of its tree. When the
                            // set is null, ?.Contains gives null, which is not true, so both terms
                            // are added.
                            if (fixedSolverVariablesWithHighestAmount?.Contains(variable.solverVariable) != true)
                            {
                                model.Constraints[0].VariablesWithCoefficients.Add(solverVariable!, 1);
                            }

                            model.Constraints[0].VariablesWithCoefficients.Add(first, -1);
                            if (fixedSolverVariablesWithHighestAmount?.Contains(secondVariable.solverVariable) != true)
                            {
                                model.Constraints[0].VariablesWithCoefficients.Add(solverVariable, -1);
                            }

                            model.Constraints[0].VariablesWithCoefficients.Add(second, 1);
                        }
                    }

                    break;
                }
                case BlendOptimizationMethod.Linear:
                {
                    // The scaled copy of every column is made first, as FormulaFooter makes it in
                    // the Square path, so the rows below find each one in scaledVariables.
                    allSolverDataForSameIncludedRecipes.SelectMany(y => y).ForEach(y => FormulaFooter(x.Key, y.modelNodeIdTree, model, y.solverVariable, y.minimumNumberOfOccurrences, 0, scaledVariables, blendOptimizationScaleFactor));
                    // One equality row is built for each later list i, always compared with list
                    // 0; with minimum 1 no row is made.
                    for (var i = 1; i < minimum; i++)
                    {
                        var constraintInLoop = model.CreateNewConstraint();
                        // A list counts as fixed when every item has a node id or an exact,
                        // minimum or maximum amount. Whether each side is fixed decides which
                        // per-item terms are added and whether the extra rows are made.
                        var firstFormulaIsFixed = IsFormulaFixed(allSolverDataForSameIncludedRecipes[0]);
                        var secondFormulaIsFixed = IsFormulaFixed(allSolverDataForSameIncludedRecipes[i]);
                        var formulasAreFixed = firstFormulaIsFixed && secondFormulaIsFixed;
                        // The name carries the formula id and both list indices, for example
                        // EQ_LINEAR_<formula>_0_<formula>_2 when i is 2.
                        constraintInLoop!.Name = $"{Relation.EQ}_LINEAR_{x.Key}_0_{x.Key}_{i}";
                        constraintInLoop.Notes = $"{x.Key} {i}";
                        // The row starts as +1 times the scaled copy of list 0's first item and -1
                        // times that of list i's first item, EQ 0. The row object is added to the
                        // model before its per-item terms, and the later terms go into that same
                        // object.
                        constraintInLoop.VariablesWithCoefficients.Add(scaledVariables[allSolverDataForSameIncludedRecipes[0][0].solverVariable], 1);
                        constraintInLoop.VariablesWithCoefficients.Add(scaledVariables[allSolverDataForSameIncludedRecipes[i][0].solverVariable], -1);
                        constraintInLoop.Relation = Relation.EQ;
                        constraintInLoop.TargetValue = 0;
                        model.Constraints.Add(constraintInLoop);
                        // Terms for list 0 are added only when it is not fixed, with positive
                        // signs; the terms for list i below use the opposite signs.
                        if (!firstFormulaIsFixed)
                        {
                            for (var j = 0; j < allSolverDataForSameIncludedRecipes[0].Count; j++)
                            {
                                var variable = allSolverDataForSameIncludedRecipes[0][j];
                                double factor;
                                // Coefficient per item: slack gives 1; an item with a child
                                // formula id gets -scale and then +scale on its copy; an exact
                                // total gives that total; a missing minimum or maximum gives 0;
                                // otherwise the midpoint is used, so minimum 2 and maximum 6 give
                                // 4.
                                if (variable.isSlack)
                                {
                                    factor = 1;
                                }
                                else if (variable.childConstraints.formulaTypedId != null)
                                {
                                    constraintInLoop.VariablesWithCoefficients.Add(
                                        scaledVariables[variable.solverVariable], -blendOptimizationScaleFactor);
                                    factor = blendOptimizationScaleFactor;
                                }
                                else if (variable.childConstraints.exactTotalAmount != null)
                                {
                                    factor = (double)variable.childConstraints.exactTotalAmount;
                                }
                                else if (variable.childConstraints.minimumAmount == null ||
                                         variable.childConstraints.maximumAmount == null)
                                {
                                    factor = 0;
                                }
                                else
                                {
                                    factor = ((double)variable.childConstraints.maximumAmount +
                                              (double)variable.childConstraints.minimumAmount) / 2;
                                }

                                constraintInLoop.VariablesWithCoefficients.Add(
                                    scaledVariables[variable.solverVariable], factor);
                            }
                        }

                        // Set only when both lists are fixed; it holds the extra EQ_LINEAR_EXTRA
                        // row built from the same +1/-1 pair.
                        SolverConstraint? secondConstraintWithSameNonSimplexBounds = null;
                        if (formulasAreFixed)
                        {
                            secondConstraintWithSameNonSimplexBounds = model.CreateNewConstraint();
                            secondConstraintWithSameNonSimplexBounds!.Name =
                                $"{Relation.EQ}_LINEAR_EXTRA_{x.Key}_0_{x.Key}_{i}";
                            secondConstraintWithSameNonSimplexBounds.Notes = $"{x.Key} {i} Extra";
                            secondConstraintWithSameNonSimplexBounds.VariablesWithCoefficients.Add(scaledVariables[allSolverDataForSameIncludedRecipes[0][0].solverVariable], 1);
                            secondConstraintWithSameNonSimplexBounds.VariablesWithCoefficients.Add(scaledVariables[allSolverDataForSameIncludedRecipes[i][0].solverVariable], -1);
                            secondConstraintWithSameNonSimplexBounds.TargetValue = 0;
                            // Pairs the test that the target is 0 with the row's current relation.
                            // The target was just set to 0, so the first part is true, and each
                            // comparison below reduces to a check on the relation the new row
                            // received from CreateNewConstraint.
                            var formulasAreFixedWithExact = (
                                secondConstraintWithSameNonSimplexBounds.TargetValue == 0,
                                (Relation?)secondConstraintWithSameNonSimplexBounds.Relation);
                            var roundingModeAwayFromZero = MidpointRounding.ToZero;
                            (bool, Relation?) formulasAreFixedWithExact1 = (secondConstraintWithSameNonSimplexBounds.TargetValue == 0, Relation.GE);
                            if (formulasAreFixedWithExact.Equals(formulasAreFixedWithExact1))
                            {
                                // The multiplier is min(a/b, b/a) of the two lists' first exact
                                // totals: scaled, rounded to three decimals with
                                // MidpointRounding.ToZero, then unscaled. Totals 2 and 4 with
                                // scale 1000 give 500/1000 = 0.5, and the target is multiplied by
                                // it.
                                secondConstraintWithSameNonSimplexBounds.TargetValue *= Math.Round(
                                    blendOptimizationScaleFactor * Math.Min(
                                        (allSolverDataForSameIncludedRecipes[0].First().childConstraints.exactTotalAmount ?? 0)
                                        / (allSolverDataForSameIncludedRecipes[i].First().childConstraints.exactTotalAmount ?? 0),
                                        (allSolverDataForSameIncludedRecipes[i].First().childConstraints.exactTotalAmount ?? 0)
                                        / (allSolverDataForSameIncludedRecipes[0].First().childConstraints.exactTotalAmount ?? 0)),
                                    3, roundingModeAwayFromZero) / blendOptimizationScaleFactor;
                                //Make bigger then 0 if 0 after rounding 
                                if (secondConstraintWithSameNonSimplexBounds.TargetValue == 0)
                                {
                                    // A target of 0 is raised by one scale unit, which is 0.001
                                    // for a scale of 1000.
                                    secondConstraintWithSameNonSimplexBounds.TargetValue +=
                                        1.0 / blendOptimizationScaleFactor;
                                }
                            }
                            else
                            {
                                formulasAreFixedWithExact = (secondConstraintWithSameNonSimplexBounds.TargetValue == 0,
                                    (Relation?)secondConstraintWithSameNonSimplexBounds.Relation);
                                roundingModeAwayFromZero = MidpointRounding.ToZero;
                                (bool, Relation?) formulasAreFixedWithExact2 = (secondConstraintWithSameNonSimplexBounds.TargetValue == 0, Relation.LE);
                                // For an LE row the same ratio is used with max instead of min, so
                                // totals 2 and 4 give 2.
                                if (formulasAreFixedWithExact.Equals(formulasAreFixedWithExact2))
                                {
                                    secondConstraintWithSameNonSimplexBounds.TargetValue *= Math.Round(
                                        blendOptimizationScaleFactor * Math.Max(
                                            (allSolverDataForSameIncludedRecipes[0].First().childConstraints.exactTotalAmount ?? 0)
                                            / (allSolverDataForSameIncludedRecipes[i].First().childConstraints.exactTotalAmount ?? 0),
                                            (allSolverDataForSameIncludedRecipes[i].First().childConstraints.exactTotalAmount ?? 0)
                                            / (allSolverDataForSameIncludedRecipes[0].First().childConstraints.exactTotalAmount ?? 0)),
                                        3, roundingModeAwayFromZero) / blendOptimizationScaleFactor;
                                }
                                else
                                {
                                    (bool, Relation?) formulasAreFixedWithExact3 = (secondConstraintWithSameNonSimplexBounds.TargetValue == 0, Relation.EQ);
                                    // For an EQ row the pair is split in two. This row becomes GE
                                    // with the floor of the scaled max ratio, and the main row
                                    // goes to EvaluateLowerAndExactConstraint. A new row of the
                                    // same name then takes the LE side with the ceiling.
                                    if (formulasAreFixedWithExact.Equals(formulasAreFixedWithExact3))
                                    {
                                        secondConstraintWithSameNonSimplexBounds.Relation = Relation.GE;
                                        // Totals 3 and 7 with scale 10 give max(3/7, 7/3) × 10 =
                                        // 23.33; the floor gives 23 / 10 = 2.3 here, and the
                                        // ceiling below gives 2.4.
                                        secondConstraintWithSameNonSimplexBounds.TargetValue *= Math.Floor(
                                            blendOptimizationScaleFactor * Math.Max(
                                                (allSolverDataForSameIncludedRecipes[0].First().childConstraints.exactTotalAmount ?? 0)
                                                / (allSolverDataForSameIncludedRecipes[i].First().childConstraints.exactTotalAmount ?? 0),
                                                (allSolverDataForSameIncludedRecipes[i].First().childConstraints.exactTotalAmount ?? 0)
                                                / (allSolverDataForSameIncludedRecipes[0].First().childConstraints.exactTotalAmount ?? 0))
                                        ) / blendOptimizationScaleFactor;
                                        // Applies only to constraintInLoop, the main linear row
                                        // for this i, which may be switched to GE depending on the
                                        // two first exact totals.
                                        EvaluateLowerAndExactConstraintForExactTotalAmount(0);
                                        // From here on the variable refers to the new LE row,
                                        // which uses the same name and notes as the GE row above.
                                        secondConstraintWithSameNonSimplexBounds = model.CreateNewConstraint();
                                        secondConstraintWithSameNonSimplexBounds!.Name =
                                            $"{Relation.EQ}_LINEAR_EXTRA_{x.Key}_0_{x.Key}_{i}";
                                        secondConstraintWithSameNonSimplexBounds.Notes = $"{x.Key} {i} Extra";
                                        secondConstraintWithSameNonSimplexBounds.VariablesWithCoefficients.Add(
                                            scaledVariables[allSolverDataForSameIncludedRecipes[0][0].solverVariable],
                                            1);
                                        secondConstraintWithSameNonSimplexBounds.VariablesWithCoefficients.Add(
                                            scaledVariables[allSolverDataForSameIncludedRecipes[i][0].solverVariable],
                                            -1);
                                        secondConstraintWithSameNonSimplexBounds.Relation = Relation.LE;
                                        secondConstraintWithSameNonSimplexBounds.TargetValue *= Math.Ceiling(
                                                                                                    blendOptimizationScaleFactor *
                                                                                                    Math.Max(
                                                                                                        (allSolverDataForSameIncludedRecipes[0].First().childConstraints.exactTotalAmount ?? 0)
                                                                                                        / (allSolverDataForSameIncludedRecipes[i].First().childConstraints.exactTotalAmount ?? 0),
                                                                                                        (allSolverDataForSameIncludedRecipes[i].First().childConstraints.exactTotalAmount ?? 0)
                                                                                                        / (allSolverDataForSameIncludedRecipes[0].First().childConstraints.exactTotalAmount ?? 0))) /
                                                                                                blendOptimizationScaleFactor;
                                    }
                                }
                            }
                        }

                        // List i's terms mirror list 0's with every sign flipped, so in the main
                        // row list 0 counts positive and list i negative.
                        if (!secondFormulaIsFixed)
                        {
                            for (var j = 0; j < allSolverDataForSameIncludedRecipes[i].Count; j++)
                            {
                                var variable = allSolverDataForSameIncludedRecipes[i][j];
                                double factor;
                                if (variable.isSlack)
                                {
                                    factor = -1;
                                }
                                else if (variable.childConstraints.formulaTypedId != null)
                                {
                                    constraintInLoop.VariablesWithCoefficients.Add(
                                        scaledVariables[variable.solverVariable], blendOptimizationScaleFactor);
                                    factor = -blendOptimizationScaleFactor;
                                }
                                else if (variable.childConstraints.exactTotalAmount != null)
                                {
                                    factor = -(double)variable.childConstraints.exactTotalAmount;
                                }
                                else if (variable.childConstraints.minimumAmount == null ||
                                         variable.childConstraints.maximumAmount == null)
                                {
                                    factor = 0;
                                }
                                else
                                {
                                    factor = -((double)variable.childConstraints.maximumAmount +
                                               (double)variable.childConstraints.minimumAmount) / 2;
                                }

                                constraintInLoop.VariablesWithCoefficients.Add(
                                    scaledVariables[variable.solverVariable], factor);
                            }
                        }

                        // Local function that captures i and constraintInLoop, so the adjustment
                        // targets the main row of the current comparison and reads the first exact
                        // totals of list 0 and list i.
                        void EvaluateLowerAndExactConstraintForExactTotalAmount(double constraintTarget) =>
                            EvaluateLowerAndExactConstraint(constraintTarget, constraintInLoop!,
                                allSolverDataForSameIncludedRecipes[0].First().childConstraints.exactTotalAmount,
                                allSolverDataForSameIncludedRecipes[i].First().childConstraints.exactTotalAmount);
                    }

                    break;
                }
                // A method other than Square or Linear throws ArgumentOutOfRangeException on the
                // first group that reaches this switch, and the sub-model conversion below then
                // does not run.
                default:
                    throw new ArgumentOutOfRangeException(nameof(blendOptimizationMethod), blendOptimizationMethod,
                        null);
            }
        });

        // The scaled variables and the rows built above are added to the sub-model's matrix.
        subModel.SolverMatrix.AddVariables(scaledVariables.Values);
        // Skip leaves out rows that existed before this call, so only the scale rows and linear
        // rows appended here are converted.
        foreach (var constraint in model.Constraints.Skip(firstNewConstraint))
        {
            SolverTerm? term = null;
            // term starts as null, and SolverTerm.Add folds each coefficient × variable product
            // into it by reference, which gives the row's left-hand side.
            constraint.VariablesWithCoefficients.ForEach(x => SolverTerm.Add(ref term, x.Coefficient * x.Variable));
            var target = constraint.TargetValue;
            // GE rows become target <= term and LE rows term <= target. Any other relation, EQ
            // included, becomes the two-sided target <= term <= target; for example, a scale row
            // with target 0 pins scaled - scale × column to exactly 0.
            AddConstraint(subModel, constraint.Name, constraint.Relation == Relation.GE ? target <= term : constraint.Relation == Relation.LE ? term <= target : target <= term <= target, false);
        }
    }

    /// <summary>
    /// Returns the scaled copy of a column variable that the equalization rows use: a variable
    /// tied to the column by scaled = scale factor * column, made once per column and kept in
    /// scaledVariables. The bounds, relation and filter arguments describe the second side of a
    /// pair; the copy itself does not depend on them. A column without a variable gives null.
    /// </summary>
    private SolverVariable? FormulaFooter(NorrorelTypedId formulaTypedId, string modelNodeIdTree, SolverModel model, SolverVariable solverVariable,
        int minimumNumberOfOccurrences, int occurrence, Dictionary<SolverVariable, SolverVariable> scaledVariables, int blendOptimizationScaleFactor,
        double lowerBound = 0.0, double upperBound = 0.0, Relation relation = Relation.EQ, int sign = -1, string? allWhere = null, bool second = false, bool isSlack = false)
    {
        // A column without a variable gets no copy and no scale row, and callers skip such pairs.
        if (solverVariable == null)
        {
            return null;
        }

        // The dictionary lookup means the copy and its row are made once per original variable.
        // Later calls, from any group or from either method, return the stored copy.
        if (!scaledVariables.TryGetValue(solverVariable, out var scaledVariable))
        {
            // The copy is named after the original with an _SC suffix, passed through
            // ReplaceIllegalCharacters.
            scaledVariable = new SolverVariable(ReplaceIllegalCharacters($"{solverVariable.Name}_SC"));
            var constraint = model.CreateNewConstraint();
            constraint.Name = $"{Relation.EQ}_SCALE_{formulaTypedId}_{solverVariable.Name}";
            constraint.Notes = modelNodeIdTree;
            constraint.VariablesWithCoefficients.Add(scaledVariable, 1);
            // The row reads 1 × scaled - scale × original = 0, so scaled = scale × original; with
            // scale 100, an original value of 0.25 makes the copy 25.
            constraint.VariablesWithCoefficients.Add(solverVariable, -blendOptimizationScaleFactor);
            constraint.Relation = Relation.EQ;
            constraint.TargetValue = 0;
            // Appended after firstNewConstraint, so the closing loop of
            // CreateEqualCompositionsConstraints turns it into a sub-model constraint as well.
            model.Constraints.Add(constraint);
            scaledVariables.Add(solverVariable, scaledVariable);
        }

        return scaledVariable;
    }

    private static bool IsFormulaFixed(
        List<(string modelNodeIdTree, string localReference, NorrorelTypedId formulaTypedId, SolverVariable solverVariable,
        bool isSlack, NorrorelTypedId topFixedTypedId, int minimumNumberOfOccurrences, (NorrorelTypedId formulaTypedId,
        double? exactTotalAmount, double?
        minimumAmount, double? maximumAmount, double?
        factor, int? minimumNumberOfOccurrences) childConstraints)> allSolverDataForFormulaCorrectOccurrences)
    {
        // All is true for an empty list, so a list with no items counts as fixed; an item with a
        // node id counts as fixed even without any amount.
        return allSolverDataForFormulaCorrectOccurrences.All(x =>
            x.modelNodeIdTree != null ||
            x.childConstraints.exactTotalAmount != null ||
            x.childConstraints.minimumAmount != null ||
            x.childConstraints.maximumAmount != null);
    }

    private static void EvaluateLowerAndExactConstraint(double constraintTarget, SolverConstraint? constraintInLoop,
        double? first, double? second)
    {
        // Only a target of 0 triggers an adjustment; any other target leaves the row as it is.
        if (constraintTarget == 0)
        {
            // Missing totals count as 0. If both are 0 nothing changes; if exactly one is 0, the
            // row becomes GE and its target is multiplied by 0.
            var min = Math.Min(first ?? 0, second ?? 0);
            var max = Math.Max(first ?? 0, second ?? 0);
            if (min == 0)
            {
                if (max != 0)
                {
                    constraintInLoop!.Relation = Relation.GE;
                    constraintInLoop.TargetValue *= 0;
                }
            }
            else
            {
                // With both totals nonzero, the row becomes GE and its target is multiplied by the
                // relative spread; totals 2 and 5 give (5 - 2) / 2 = 1.5.
                constraintInLoop!.Relation = Relation.GE;
                constraintInLoop.TargetValue *= (max - min) / min;
            }
        }
    }

    private static void GenerateCheckEqualAmounts(NorrorelTypedId formulaTypedId,
        List<List<(string ModelNodeIdTree, string LocalReference, NorrorelTypedId FormulaTypedId, SolverVariable
        SolverVariable, bool IsSlack, NorrorelTypedId topFixedTypedId, int MinimumNumberOfOccurrences, (NorrorelTypedId
        FormulaTypedId, double? ExactTotalAmount, double? MinimumAmount, double? MaximumAmount, double?
        Factor, int? MinimumNumberOfOccurrences) ChildConstraints)>> allSolverDataForSameIncludedRecipes)
    {
    }

    private double ResolveOneFactor(SolverColumn column, ICanOptimize entity, string domainKeyRow, string domainKeyColumn,
        object? customData = null)
    {
        // Ignores all arguments and returns 1, a constant coefficient for every column.
        return 1;
    }

    public double ResolveInvEvaporationFactor(SolverColumn column, ICanOptimize entity, string domainKeyRow = null,
        string domainKeyColumn = null, object? customData = null)
    {
        // Uses the column's own evaporation factors; the row and column keys and the custom data
        // are not read.
        return ResolveInvEvaporationFactor(entity, column.EvaporationFactors);
    }

    private static double ResolveInvEvaporationFactor(ICanOptimize entity,
        Dictionary<NorrorelTypedId, double> evaporationFactors)
    {
        // The entity's own factor is read by typed id. When that gives 0, the first entry of the
        // dictionary is used instead, and First throws on an empty dictionary.
        var userEvaporationFactor = evaporationFactors.GetValueForKey(entity.GetTypedId());
        if (userEvaporationFactor == 0)
        {
            userEvaporationFactor = evaporationFactors.First().Value;
        }

        // Returns the reciprocal, so a factor of 0.8 gives 1.25.
        return 1 / userEvaporationFactor;
    }

    /// <summary>
    /// Resolve the inverse EF for the parts of the model that are not considered fully damped (lower levels)
    /// This means that the Price optimal = Price
    /// </summary>
    public double ResolveInvEvaporationFactorLowerLevels(SolverColumn column, ICanOptimize entity, string domainKeyRow = null,
        string domainKeyColumn = null, object? customData = null)
    {
        // Ratio of the entity's optimization factor to the column's factor for that entity, for
        // example 0.9 / 0.9 = 1. The indexer throws KeyNotFoundException when the column has no
        // factor for the entity.
        return entity.OptimizationEvaporationFactor / column.EvaporationFactors[entity.GetTypedId()];
    }

    public double ResolveNutrientValueFactor(SolverColumn column, ICanOptimize entity, string domainKeyRow,
        string domainKeyColumn, object? customData = null)
    {
        // The column key must be a nutrient id in text form; int.Parse throws otherwise, and the
        // dictionary lookup throws for an unknown id.
        var nutrientId = int.Parse(domainKeyColumn);
        var nutrient = _nutrientsById[nutrientId];
        double value;
        if (nutrient.IsSum)
        {
            // A sum nutrient whose Sums is still null is first passed to ParseFixedExpression,
            // before Sums is read below.
            if (nutrient.Sums == null)
            {
                _nutrientExpressionHelper.ParseFixedExpression(nutrient);
            }

            value = 0;
            // Each component uses the same analysis lookup, and null or zero factors are skipped;
            // factors 1 and 0.5 with values 10 and 4 give 10 + 2 = 12.
            nutrient.Sums.Where(x => x.Factor != null && x.Factor != 0.0).ForEach(x =>
            {
                value += x.Factor!.Value * GetMaterialAnalysisValue(entity, column.EvaporationFactors,
                    column.MaterialAnalysis, column.UseSupply, _nutrientsById[x.NutrientId]);
            });
        }
        else
        {
            value = GetMaterialAnalysisValue(entity, column.EvaporationFactors, column.MaterialAnalysis,
                column.UseSupply, nutrient);
        }

        return value;
    }

    private double ResolvePhytateValueFactor(SolverColumn column, ICanOptimize entity, string domainKeyRow,
        string domainKeyColumn, object? customData = null)
    {
        // Gives the same value as the nutrient resolver for the same arguments.
        return ResolveNutrientValueFactor(column, entity, domainKeyRow, domainKeyColumn, customData);
    }

    public double ResolveInverseNutrientValueFactor(SolverColumn column, ICanOptimize entity, string domainKeyRow,
        string domainKeyColumn, object? customData = null)
    {
        var multiplier = ResolveNutrientValueFactor(column, entity, domainKeyRow, domainKeyColumn, customData);
        // Reciprocal of the nutrient value, with 0 mapped to 0 instead of infinity; 4 gives 0.25.
        return multiplier == 0 ? 0 : 1 / multiplier;
    }

    private double GetMaterialAnalysisValue(ICanOptimize entity, Dictionary<NorrorelTypedId, double> evaporationFactors,
        AnalysisValueCollection? materialAnalysis, bool useSupply, Nutrient nutrient)
    {
        var nutrientId = nutrient.Id;
        var analysisValue = materialAnalysis?.GetByNutrientId(nutrientId);
        // A missing analysis or a missing nutrient entry gives 0. With useSupply, the supply value
        // is multiplied by the inverse evaporation factor; otherwise the value on product is used
        // as it is.
        var value = (useSupply ? analysisValue?.SupplyValueOnProduct * ResolveInvEvaporationFactor(entity, evaporationFactors) : analysisValue?.ValueOnProduct) ?? 0;
        // For moisture read on product, the evaporation derived from the entity's factor is
        // subtracted.
        if (!useSupply && nutrientId == _nutrientMoistureId)
        {
            value -= EvaporationFactorHelper.Evaporation(evaporationFactors[entity.GetTypedId()]);
        }

        // Other nutrients not recalculated to dry matter are divided by the entity's factor, for
        // example 10 / 0.8 = 12.5. Dry matter and moisture are never divided.
        if (!nutrient.RecalculateDryMatter && nutrientId != _nutrientDryMatterId && nutrientId != _nutrientMoistureId)
        {
            value /= evaporationFactors[entity.GetTypedId()];
        }

        return value;
    }

    #region Constraint factor resolvers

    private double ResolveConsolidatedMaterialConstraintFactor(SolverColumn column, ICanOptimize entity,
        string domainKeyRow, string domainKeyColumn, object? customData = null)
    {
        // Every column gets 1 here, so the wrappers below multiply only by their second factor.
        return 1.0;
    }


    private double ResolveConsolidatedMaterialConstraintFactorWithInvEvaporationFactorLowerLevels(
        SolverColumn column, ICanOptimize entity, string domainKeyRow, string domainKeyColumn,
        object? customData = null)
    {
        // 1 times the lower-level evaporation ratio.
        return ResolveConsolidatedMaterialConstraintFactor(column, entity, domainKeyRow, domainKeyColumn, customData) *
               ResolveInvEvaporationFactorLowerLevels(column, entity, domainKeyRow, domainKeyColumn, customData);
    }

    private double ResolveConsolidatedMaterialConstraintWithNutrientFactor(SolverColumn column, ICanOptimize entity,
        string domainKeyRow, string domainKeyColumn, object? customData = null)
    {
        var value = ResolveConsolidatedMaterialConstraintFactor(column, entity, domainKeyRow, domainKeyColumn,
            customData);
        // The base is always 1 here, so the nutrient value is always applied.
        if (value != 0)
        {
            value *= ResolveNutrientValueFactor(column, entity, domainKeyRow, domainKeyColumn, customData);
        }

        return value;
    }

    private double ResolveInternalMaterialConstraintFactor(SolverColumn column, ICanOptimize entity,
        string domainKeyRow, string domainKeyColumn, object? customData = null)
    {
        var value = 0.0;
        // Slack columns contribute 0.
        if (!column.IsSlack)
        {
            // The row key selects the entity's internal material constraint, and its numerator
            // values are searched for the column's material.
            var internalMaterialConstraint = entity.InternalMaterialConstraints.GetByDomainKey(domainKeyRow);
            var constraints = internalMaterialConstraint.Constraints.NumeratorConstraints;
            var current = entity.GetTypedId();
            NorrorelTypedId? norrorelTypedId;
            // For consolidated constraints, or for columns of the entity itself, the key comes
            // from the column's material group. The exception is an entity that formulates as a
            // concentrate where both the column and the matching self-or-include entity are
            // concentrates.
            if (BestmixInternalMaterialConstraintType.IsConsolidated(internalMaterialConstraint
                    .ExtraConstraintType) || column.EntityTypedId == current)
            {
                if (!entity.FormulateAsConcentrate || !column.IsConcentrate || !entity.GetSelfOrInclude(column.EntityTypedId).IsConcentrate)
                {
                    norrorelTypedId = column.MaterialTypedIdGroup;
                }
                else
                {
                    // In the concentrate case the key is Item2 of the first EntityIdTree entry
                    // whose Item1 ends with '|' plus the entity's typed id; with no such entry the
                    // key is null and the factor is 0.
                    var key = $"|{current}";
                    var entityWithTypedId = column.EntityIdTree.FirstOrDefault(x => x.Item1.EndsWith(key));
                    norrorelTypedId = entityWithTypedId?.Item2;
                }
            }
            else
            {
                norrorelTypedId = column.MaterialTypedIdGroup;
            }

            // The lookup key combines the domain type name, the id and the IsConcentrate flag; a
            // missing value gives factor 0.
            var extraConstraintValue = norrorelTypedId == null
                ? null
                : constraints.GetByDomainKey(new ExtraConstraintValue(norrorelTypedId.DomainTypeName,
                    norrorelTypedId.Id, IsConcentrate(entity, column)).DomainKey);
            value = extraConstraintValue?.Factor ?? 0;
        }

        return value;
    }

    private bool IsConcentrate(ICanOptimize entity, SolverColumn solverColumn)
    {
        // True only when the entity formulates as a concentrate and the column is a concentrate.
        return entity.FormulateAsConcentrate && solverColumn.IsConcentrate;
    }

    private double
        ResolveInternalMaterialConstraintFactorWithInvEvaporationFactorLowerLevels(SolverColumn column,
            ICanOptimize entity, string domainKeyRow, string domainKeyColumn, object? customData = null)
    {
        // Internal factor times the lower-level evaporation ratio.
        return ResolveInternalMaterialConstraintFactor(column, entity, domainKeyRow, domainKeyColumn, customData) *
               ResolveInvEvaporationFactorLowerLevels(column, entity, domainKeyRow, domainKeyColumn, customData);
    }

    private double ResolveInternalMaterialConstraintWithNutrientFactor(SolverColumn column,
        ICanOptimize entity, string domainKeyRow, string domainKeyColumn, object? customData = null)
    {
        var value = ResolveInternalMaterialConstraintFactor(column, entity, domainKeyRow, domainKeyColumn,
            customData);
        // The nutrient value is looked up only for a nonzero factor, so a 0 factor never parses
        // the column key as a nutrient id.
        if (value != 0)
        {
            value *= ResolveNutrientValueFactor(column, entity, domainKeyRow, domainKeyColumn, customData);
        }

        return value;
    }

    private double ResolveExternalMaterialConstraintFactorNumerator(SolverColumn column, ICanOptimize entity,
        string domainKeyRow, string domainKeyColumn, object? customData = null)
    {
        // An optional key_ prefix, in any letter case, is removed so the rest parses as the
        // constraint id; 'KEY_42' gives 42.
        if (domainKeyRow.StartsWith("key_", StringComparison.OrdinalIgnoreCase))
        {
            domainKeyRow = domainKeyRow[4..];
        }

        // int.Parse and the dictionary lookup throw for a non-numeric key or an unknown id; the
        // key without its prefix is what is passed on.
        var externalConstraint = _externalConstraintsById[int.Parse(domainKeyRow!)];
        return ResolveExternalMaterialConstraintFactor(column, entity, domainKeyRow, domainKeyColumn,
            externalConstraint.Constraints.NumeratorConstraints);
    }

    private double
        ResolveExternalMaterialConstraintFactorNumeratorWithInvEvaporationFactorLowerLevels(SolverColumn column,
            ICanOptimize entity, string domainKeyRow, string domainKeyColumn, object? customData = null)
    {
        return ResolveExternalMaterialConstraintFactorNumerator(column, entity, domainKeyRow, domainKeyColumn,
                customData) *
               ResolveInvEvaporationFactorLowerLevels(column, entity, domainKeyRow, domainKeyColumn, customData);
    }


    private double ResolveExternalMaterialConstraintFactorDenominator(SolverColumn column, ICanOptimize entity,
        string domainKeyRow, string domainKeyColumn, object? customData = null)
    {
        if (domainKeyRow.StartsWith("key_", StringComparison.OrdinalIgnoreCase))
        {
            domainKeyRow = domainKeyRow[4..];
        }

        var externalConstraint = _externalConstraintsById[int.Parse(domainKeyRow!)];
        // Same as the numerator path, but reads DenominatorConstraints.
        return ResolveExternalMaterialConstraintFactor(column, entity, domainKeyRow, domainKeyColumn,
            externalConstraint.Constraints!.DenominatorConstraints);
    }

    private double
        ResolveExternalMaterialConstraintFactorDenominatorWithInvEvaporationFactorLowerLevels(
            SolverColumn column, ICanOptimize entity, string domainKeyRow, string domainKeyColumn,
            object? customData = null)
    {
        return ResolveExternalMaterialConstraintFactorDenominator(column, entity, domainKeyRow, domainKeyColumn,
                customData) *
               ResolveInvEvaporationFactorLowerLevels(column, entity, domainKeyRow, domainKeyColumn, customData);
    }

    private double ResolveExternalMaterialConstraintFactor(SolverColumn column, ICanOptimize entity,
        string domainKeyRow, string domainKeyColumn,
        ExtraConstraintValueCollection extraConstraintValueCollection)
    {
        var value = 0.0;
        if (!column.IsSlack)
        {
            // The key always uses the column's material group with the concentrate flag false;
            // slack columns and materials without a value give 0.
            var extraConstraintValue = extraConstraintValueCollection.GetByDomainKey(
                new ExtraConstraintValue(column.MaterialTypedIdGroup.DomainTypeName, column.MaterialTypedIdGroup.Id,
                    false).DomainKey);
            value = extraConstraintValue?.Factor ?? 0;
        }

        return value;
    }

    private double ResolveExternalMaterialConstraintWithNutrientFactorNumerator(SolverColumn column,
        ICanOptimize entity, string domainKeyRow, string domainKeyColumn, object? customData = null)
    {
        return ResolveExternalMaterialConstraintWithNutrientFactor(column, entity, domainKeyRow, domainKeyColumn,
            customData,
            ResolveExternalMaterialConstraintFactorNumerator);
    }

    private double ResolveExternalMaterialConstraintWithNutrientFactorDenominator(SolverColumn column,
        ICanOptimize entity, string domainKeyRow, string domainKeyColumn, object? customData = null)
    {
        return ResolveExternalMaterialConstraintWithNutrientFactor(column, entity, domainKeyRow, domainKeyColumn,
            customData,
            ResolveExternalMaterialConstraintFactorDenominator);
    }

    private double ResolveExternalMaterialConstraintWithNutrientFactor(SolverColumn column, ICanOptimize entity,
        string domainKeyRow, string domainKeyColumn, object? customData,
        Func<SolverColumn, ICanOptimize, string, string, object?, double> resolveExternalMaterialConstraintFactor)
    {
        // The numerator or denominator resolver is passed in, so one body serves both; the
        // nutrient value is applied only when that factor is nonzero.
        var value = resolveExternalMaterialConstraintFactor(column, entity, domainKeyRow,
            domainKeyColumn, customData);
        if (value != 0)
        {
            value *= ResolveNutrientValueFactor(column, entity, domainKeyRow, domainKeyColumn, customData);
        }

        return value;
    }

    private double ResolveDeclarationNonRehydratedFactor(SolverColumn column, ICanOptimize entity,
        string domainKeyRow, string domainKeyColumn, object? customData = null)
    {
        var value = 0.0;
        if (!column.IsSlack)
        {
            // customData must be the list of declaration constraints. The cast fails for any other
            // type, and First throws when no constraint has the row key. The value is the column's
            // non-rehydrated participation for its declaration key.
            value = ((List<DeclarationConstraint>)customData!).First(x => x.DomainKey == domainKeyRow)
                .MaterialsParticipationNonRehydrated.GetValueForKey(column.DeclarationKey);
            // A nonzero participation is multiplied by the column's inverse evaporation factor,
            // for example 0.4 × 1.25 = 0.5.
            if (value != 0)
            {
                value *= ResolveInvEvaporationFactor(column, entity, domainKeyRow, domainKeyColumn, customData);
            }
        }

        return value;
    }

    private double ResolveDeclarationRehydratedFactor(SolverColumn column, ICanOptimize entity,
        string domainKeyRow, string domainKeyColumn, object? customData = null)
    {
        var value = 0.0;
        if (!column.IsSlack)
        {
            // Same as the non-rehydrated resolver, but reads the rehydrated participation.
            value = ((List<DeclarationConstraint>)customData!).First(x => x.DomainKey == domainKeyRow)
                .MaterialsParticipationRehydrated.GetValueForKey(column.DeclarationKey);
            if (value != 0)
            {
                value *= ResolveInvEvaporationFactor(column, entity, domainKeyRow, domainKeyColumn, customData);
            }
        }

        return value;
    }

    private double ResolveDenominatorDeclarationRehydratedFactorAbsolute(SolverColumn column, ICanOptimize entity,
        string domainKeyRow, string domainKeyColumn, object? customData = null)
    {
        // Starts from the inverse evaporation factor as the column's total amount.
        var totalAmount = ResolveInvEvaporationFactor(column, entity, domainKeyRow, domainKeyColumn, customData);
        var topLevelTotalAmountTemp = 0.0;
        var declarationConstraints = (List<DeclarationConstraint>)customData!;
        // The water correction applies only when the row's declaration has no
        // RecalculateToHundredKey.
        if (declarationConstraints.First(x => x.DomainKey == domainKeyRow).RecalculateToHundredKey == null)
        {
            // Water constraints that take part in the rehydrated amount; without any of them the
            // correction stays 0 and the total is returned unchanged.
            var hydrateConstraints = declarationConstraints
                .Where(x => x.ParticipatesInAmountRehydrated && x.Water).ToList();
            if (hydrateConstraints.Any())
            {
                // The correction is their rehydrated participations minus the hydrate corrections
                // of every participating constraint, water or not.
                topLevelTotalAmountTemp = hydrateConstraints.Sum(x =>
                                              x.MaterialsParticipationRehydrated.GetValueForKey(column.DeclarationKey)
                                          ) - declarationConstraints.Where(x => x.ParticipatesInAmountRehydrated).Sum(
                                              x => x.MaterialsParticipationHydrateCorrection.GetValueForKey(
                                                  column.DeclarationKey));
            }
        }

        // Returns total × (1 - correction), so 1.25 with a correction of 0.2 gives 1.0.
        return totalAmount - (totalAmount * topLevelTotalAmountTemp);
    }

    private double ResolveDenominatorDeclarationRehydratedFactorRelative(SolverColumn column,
        ICanOptimize entity, string domainKeyRow, string domainKeyColumn, object? customData,
        bool includeWater)
    {
        double value = 0.0;
        if (!column.IsSlack)
        {
            // Sums the rehydrated participations of top-level constraints, leaving water ones out
            // unless includeWater is set; DefaultIfEmpty makes the sum 0 when none match.
            value = ((List<DeclarationConstraint>)customData!).Where(x => x.TopLevel && (includeWater || !x.Water))
                .Select(x => x.MaterialsParticipationRehydrated.GetValueForKey(column.DeclarationKey)).DefaultIfEmpty().Sum();
            if (value != 0.0)
            {
                // A nonzero sum is scaled by the inverse evaporation factor.
                value *= ResolveInvEvaporationFactor(column, entity, domainKeyRow, domainKeyColumn, customData);
            }
        }

        return value;
    }

    private double ResolveDenominatorDeclarationRehydratedFactorWithoutWaterRelative(SolverColumn column,
        ICanOptimize entity, string domainKeyRow, string domainKeyColumn, object? customData = null)
    {
        // The top-level sum without water constraints.
        return ResolveDenominatorDeclarationRehydratedFactorRelative(column, entity, domainKeyRow, domainKeyColumn,
            customData, false);
    }

    #endregion
}
