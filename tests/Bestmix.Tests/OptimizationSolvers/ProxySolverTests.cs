/*
 * Drives the proxy solver through model and matrix creation. The first test writes a pre-scaled LP
 * file after an objective coefficient has been changed and checks the b-to-a ratio in the
 * objective row. The second checks that a plain variable can still be added after a variable has
 * been set as the objective denominator.
 */
using Bestmix.Optimization.Solvers;
using Bestmix.Optimization.Solvers.proxy;
using Xunit;

namespace Bestmix.Tests.OptimizationSolvers;

public class ProxySolverTests
{
    [Fact]
    public void ChangedObjectiveCoefficientIsWrittenScaledOnce()
    {
        // The objective 4a + 16b is pre-scaled; after b's cost becomes 8 the written row keeps b at twice a.
        var file = Path.Combine(Path.GetTempPath(), $"proxy-{Guid.NewGuid():N}.lp");
        using ISolver solver = new Solver_proxy();
        // PreScale turns on scaling, and LpFilename is the path that Loglp writes the model to.
        solver.CreateModel(new SolverSettings { PreScale = true, LpFilename = file });
        var matrix = solver.CreateMatrix();
        var a = new SolverVariable("a", 0, null);
        var b = new SolverVariable("b", 0, null);
        matrix.AddVariables([a, b]);
        solver.CommitMatrix(matrix);
        solver.SetObjective("obj", ObjectiveKind.Minimize, 4 * a + 16 * b);
        // Changes b's coefficient from 16 to 8, so against a's 4 the expected ratio is 8/4 = 2.
        // Scaling the new coefficient a second time would break that ratio.
        solver.SetObjective(b, 8);
        try
        {
            solver.Loglp();

            var lines = File.ReadAllLines(file);
            // The objective row follows the "Minimize" line. Its tokens are coefficient of a, "a",
            // coefficient of b, "b", which is why indexes 1 and 3 hold the names and 0 and 2 the
            // numbers.
            var row = lines[Array.IndexOf(lines, "Minimize") + 1].Split(' ', StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(new[] { "a", "b" }, new[] { row[1], row[3] });
            // The last argument compares the two doubles to 9 decimal places.
            Assert.Equal(2 * double.Parse(row[0]), double.Parse(row[2]), 9);
        }
        finally
        {
            // The temporary LP file is removed even when an assertion fails.
            File.Delete(file);
        }
    }

    [Fact]
    public void Ratio_PlainVariableAddedAfterTheDenominatorIsAccepted()
    {
        using ISolver solver = new Solver_proxy();
        solver.CreateModel(new SolverSettings());
        var matrix = solver.CreateMatrix();
        var protein = new SolverVariable("protein", 0, null);
        matrix.AddVariable(protein);
        matrix.SetObjectiveDenominator(protein);

        // Record.Exception returns null when the call throws nothing, so this asserts that adding
        // "slack" after the denominator succeeds.
        Assert.Null(Record.Exception(() => matrix.AddVariable(new SolverVariable("slack", 0, null))));
    }
}
