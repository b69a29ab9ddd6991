/*
 * Builds an lp_solve model with four free columns, split into two occurrences of recipe 2. It then
 * asks the optimizer for the equal-composition rows using the linear method. The columns are
 * committed to the model through a sub-model before CreateEqualCompositionsConstraints runs. The
 * test checks for four scaling rows and exactly one linking row, EQ with target 0, whose terms all
 * refer to scaled copies.
 */
using Bestmix.Business.Helpers;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Business.Solver;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.Enums;
using Bestmix.Optimization.Solvers;
using Bestmix.Optimization.Solvers.LpSolve55;
using Bestmix.Tests.Domain;
using Norrorel.Framework.Core;
using System.Collections.Concurrent;
using Xunit;

namespace Bestmix.Tests.Business;

/// <summary>
/// The rows that tie the occurrences of a recipe included more than once, built on lp_solve.
/// </summary>
[Collection("NorrorelCatalogues")]
public class EqualCompositionsTests : IClassFixture<DomainCatalogueFixture>
{
    [Fact]
    public void LinearEqualizationTiesTheScaledColumnsOfTheOccurrences()
    {
        var services = new BestmixSharedBusinessServices(FormulaOptimizeTests.Services());
        using var solver = new Solver_lpsolve55();
        // The model is declared after the solver, so the using declarations dispose it first.
        using var model = SolverHelper.CreateSolverModel(solver, SubOptimal.None, false, services.ApplicationSettings, "");
        // The dry matter (6) and moisture (7) nutrients the services name.
        var optimizer = new Optimizer(services, null, null, new Dictionary<int, ExternalConstraint>(),
            new Dictionary<int, Nutrient> { [6] = new() { Id = 6 }, [7] = new() { Id = 7 } }, OptimizationType.Standard);
        var recipe = NorrorelTypedId.Create(BestmixDomainType.Recipe, 2);
        // Two occurrences of recipe 2, each with two free columns.
        var variables = new[] { "a1", "b1", "a2", "b2" }.Select(x => new SolverVariable(x, 0, null)).ToList();
        // Builds one column per variable; only the variable differs. MinimumNumberOfOccurrences 2
        // matches the two occurrences built below.
        SolverColumn Column(SolverVariable variable) =>
            new(null, recipe, recipe, null, NorrorelTypedId.Create(BestmixDomainType.Ingredient, 1), recipe, null, null, 0, -1, [], [],
                null, false, false, false, null, null, null, false, false, false, false, false, false, SolverColumn.eConstraintAsBound.No,
                variable, 1, null, false, null) { MinimumNumberOfOccurrences = 2 };
        // Chunk(2) splits a1, b1, a2, b2 into [a1, b1] and [a2, b2], giving one occurrence each.
        var occurrences = new ConcurrentBag<SolverColumnsForFormula>(variables.Chunk(2).Select(x =>
            new SolverColumnsForFormula { FormulaTypedId = recipe, MinimumNumberOfOccurrences = 2, SolverColumns = x.Select(Column).ToList() }));
        // The variables go in through a sub-model that is committed and then disposed when the
        // block ends.
        using (var columns = new SolverSubModel(model))
        {
            columns.SolverMatrix.AddVariables(variables);
            model.CommitSubModel(columns);
        }

        optimizer.CreateEqualCompositionsConstraints(model, occurrences, false, BlendOptimizationMethod.Linear, 100);

        // Each column gets its scaled copy (copy = 100 * column), and one row ties the copies.
        Assert.Equal(4, model.Constraints.Count(x => x.Name.StartsWith("EQ_SCALE_")));
        // Two occurrences give a single linking row; Assert.Single fails on zero or on several.
        var linear = Assert.Single(model.Constraints, x => x.Name.StartsWith("EQ_LINEAR_"));
        Assert.Equal((Relation.EQ, 0.0), (linear.Relation, linear.TargetValue));
        // Coefficients +1 and -1 make one scaled copy minus another equal zero.
        Assert.Equal([1.0, -1.0], linear.VariablesWithCoefficients.Take(2).Select(x => x.Coefficient));
        // Every term ends in "_SC", so the row ties scaled copies rather than the raw columns.
        Assert.All(linear.VariablesWithCoefficients, x => Assert.EndsWith("_SC", x.Variable.Name));
    }
}
