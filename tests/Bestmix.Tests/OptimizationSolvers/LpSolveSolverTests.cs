/*
 * Checks the lpsolve55 solver through the ISolver interface on small feed-blend and integer models
 * whose optima are known exactly. Blend owns one solver: its constructor creates the model and a
 * matrix with three variables bounded below by zero, AddConstraints adds the sum, protein and
 * fibre rows and commits the matrix, and MinimiseCost sets the cost objective and solves. Calls
 * follow that order, and a ratio denominator goes on the matrix before the rows. Restart tests
 * change a range, bound or coefficient on an already solved model and call Solve again without
 * rebuilding it.
 */
using Bestmix.Optimization.Solvers;
using Bestmix.Optimization.Solvers.LpSolve55;
using Xunit;

namespace Bestmix.Tests.OptimizationSolvers;

/// <summary>
/// Drives Solver_lpsolve55 through ISolver the way 013 does (SolverHelper.GetSolver(SolverKind.lpsolve),
/// SolverModel, Optimizer): CreateModel, CreateMatrix, variables, constraints, CommitMatrix, SetObjective, Solve.
/// The optima were worked out by hand (vertex enumeration in exact fractions).
/// </summary>
public class LpSolveSolverTests
{
    // Three ingredients, fractions of one unit of feed: cost per unit, protein %, fibre %.
    //          cost  protein  fibre
    // corn     200     10       2
    // soy      400     50       6
    // bran     150     20      12
    sealed class Blend : IDisposable
    {
        /// <summary>
        /// Each Blend creates its own solver, and Dispose releases it, so every test wraps a Blend
        /// in using.
        /// </summary>
        public readonly ISolver Solver = new Solver_lpsolve55();
        public readonly ISolverMatrix Matrix;
        public readonly SolverVariable Corn, Soy, Bran;
        /// <summary>
        /// Set only by AddConstraints and null until then; restart tests hand it back to the solver
        /// to change the protein row.
        /// </summary>
        public SolverConstraint Protein;

        /// <summary>
        /// soyMaximum caps soy from above; null leaves it unbounded.
        /// </summary>
        public Blend(double? soyMaximum = null)
        {
            Solver.CreateModel();
            Matrix = Solver.CreateMatrix();
            Corn = new SolverVariable("corn", 0, null);
            Soy = new SolverVariable("soy", 0, soyMaximum);
            Bran = new SolverVariable("bran", 0, null);
            Matrix.AddVariables([Corn, Soy, Bran]);
        }

        /// <summary>
        /// Each property builds a fresh term from the table above through the variables' arithmetic
        /// operators, so one term can serve as objective, row or denominator.
        /// </summary>
        public SolverTerm Cost => 200 * Corn + 400 * Soy + 150 * Bran;
        public SolverTerm ProteinTerm => 10 * Corn + 50 * Soy + 20 * Bran;
        public SolverTerm Fibre => 2 * Corn + 6 * Soy + 12 * Bran;

        public void AddConstraints(double proteinMinimum, double proteinMaximum, double fibreMaximum)
        {
            // A range with 1 on both sides makes the three fractions sum to exactly one unit of
            // feed.
            Matrix.AddConstraint("total", 1 <= Corn + Soy + Bran <= 1);
            Protein = Matrix.AddConstraint("protein", proteinMinimum <= ProteinTerm <= proteinMaximum);
            Matrix.AddConstraint("fibre", Fibre <= fibreMaximum);
            Solver.CommitMatrix(Matrix);
        }

        public SolverSolution MinimiseCost()
        {
            Solver.SetObjective("obj", ObjectiveKind.Minimize, Cost);
            return Solver.Solve(new SolverOptions());
        }

        public void Dispose() => Solver.Dispose();
    }

    [Fact]
    public void Blend_MinimisesCostUnderNutrientBounds()
    {
        using var blend = new Blend();
        // Protein 22..30 and fibre at most 5; at the optimum both the protein minimum and the
        // fibre maximum bind.
        blend.AddConstraints(22, 30, 5);

        var solution = blend.MinimiseCost();

        Assert.Equal(SolverStatus.Optimal, solution.Status);
        // 0.55 corn, 0.25 soy and 0.20 bran give cost 110 + 100 + 30 = 240, protein 5.5 + 12.5 + 4
        // = 22 and fibre 1.1 + 1.5 + 2.4 = 5.
        Assert.Equal(240, solution.ObjectiveValue(), 6);
        Assert.Equal(0.55, solution.VariableValue(blend.Corn), 6);
        Assert.Equal(0.25, solution.VariableValue(blend.Soy), 6);
        Assert.Equal(0.20, solution.VariableValue(blend.Bran), 6);
    }

    [Fact]
    public void Restart_ChangedConstraintRangeIsSolvedAgain()
    {
        // Multiblend restarts change a row's range on the solved model and solve once more.
        using var blend = new Blend();
        blend.AddConstraints(22, 30, 5);
        Assert.Equal(240, blend.MinimiseCost().ObjectiveValue(), 6);

        // Protein 10..12: the upper side of the range binds (corn 0.8, bran 0.2 gives 12).
        blend.Solver.SetConstraintRange(blend.Protein, 10, 12);
        // Solve is called directly rather than MinimiseCost, so the objective set by the first
        // solve stays in place.
        var solution = blend.Solver.Solve(new SolverOptions());

        Assert.Equal(SolverStatus.Optimal, solution.Status);
        // Cost 0.8 × 200 + 0.2 × 150 = 190, and fibre 1.6 + 2.4 = 4 stays below its maximum.
        Assert.Equal(190, solution.ObjectiveValue(), 6);
        Assert.Equal(0.8, solution.VariableValue(blend.Corn), 6);
        Assert.Equal(0.2, solution.VariableValue(blend.Bran), 6);
    }

    [Fact]
    public void Restart_ChangedVariableBoundIsSolvedAgain()
    {
        using var blend = new Blend();
        blend.AddConstraints(22, 30, 5);
        Assert.Equal(240, blend.MinimiseCost().ObjectiveValue(), 6);

        // At least 0.3 soy: 0.52 corn, 0.3 soy, 0.18 bran.
        blend.Solver.SetVariableBound(blend.Soy, 0.3, null);
        var solution = blend.Solver.Solve(new SolverOptions());

        Assert.Equal(SolverStatus.Optimal, solution.Status);
        // Cost 104 + 120 + 27 = 251; fibre 1.04 + 1.8 + 2.16 = 5 binds, while protein 23.8 lies
        // inside 22..30.
        Assert.Equal(251, solution.ObjectiveValue(), 6);
        Assert.Equal(0.3, solution.VariableValue(blend.Soy), 6);
    }

    [Fact]
    public void ConstraintRow_ReadsAndRewritesCoefficients()
    {
        using var blend = new Blend();
        blend.AddConstraints(22, 30, 5);

        var row = blend.Solver.GetConstraintRow(blend.Protein);
        // The row comes back as one coefficient per variable, the protein column of the table.
        Assert.Equal(new Dictionary<SolverVariable, double> { [blend.Corn] = 10, [blend.Soy] = 50, [blend.Bran] = 20 }, row);

        // With soy at 30 % protein the cheapest blend is 29/80 corn, 9/16 soy, 3/40 bran: 1235/4.
        blend.Solver.SetConstraintValue(blend.Protein, blend.Soy, 30);
        var solution = blend.MinimiseCost();

        Assert.Equal(30, blend.Solver.GetConstraintRow(blend.Protein)[blend.Soy]);
        Assert.Equal(SolverStatus.Optimal, solution.Status);
        // Cost (5800 + 18000 + 900) / 80 = 1235/4; protein (290 + 1350 + 120) / 80 = 22 and fibre
        // (58 + 270 + 72) / 80 = 5 both bind.
        Assert.Equal(1235.0 / 4, solution.ObjectiveValue(), 6);
        Assert.Equal(9.0 / 16, solution.VariableValue(blend.Soy), 6);
    }

    [Fact]
    public void Infeasible_NutrientAboveEveryIngredient()
    {
        using var blend = new Blend();
        // Even pure soy gives only 50 protein, so no blend summing to one can reach a minimum of
        // 60.
        blend.AddConstraints(60, 70, 5);

        var solution = blend.MinimiseCost();

        Assert.Equal(SolverStatus.Infeasible, solution.Status);
        Assert.Equal("Infeasible", solution.ToString());
        // The solution and the solver each report the status through ToString, in the two
        // different forms checked here.
        Assert.Equal("Solved (INFEASIBLE)", blend.Solver.ToString());
    }

    [Fact]
    public void Integer_VariableTakesWholeValues()
    {
        // max 5a + 4b, 6a + 4b <= 24, a + 2b <= 6: the LP optimum is 21 at (3, 1.5), the integer one 20 at (4, 0).
        using ISolver solver = new Solver_lpsolve55();
        solver.CreateModel();
        var matrix = solver.CreateMatrix();
        var a = new SolverVariable("a", 0, null);
        var b = new SolverVariable("b", 0, null);
        // Integer variables rule out the LP vertex (3, 1.5); (4, 0) uses 24 of the first row's 24
        // and 4 of the second row's 6.
        a.SetInteger();
        b.SetInteger();
        matrix.AddVariables([a, b]);
        matrix.AddConstraint("c1", 6 * a + 4 * b <= 24);
        matrix.AddConstraint("c2", a + 2 * b <= 6);
        solver.CommitMatrix(matrix);
        solver.SetObjective("obj", ObjectiveKind.Maximize, 5 * a + 4 * b);

        var solution = solver.Solve(new SolverOptions());

        Assert.Equal(SolverStatus.Optimal, solution.Status);
        Assert.Equal(20, solution.ObjectiveValue(), 6);
        Assert.Equal(4, solution.VariableValue(a), 6);
        Assert.Equal(0, solution.VariableValue(b), 6);
    }

    [Fact]
    public void Ratio_MinimisesCostPerUnitOfReferenceNutrient()
    {
        // Optimizer.AddReferenceNutrientObjective: variables first, then the denominator, then the constraints.
        // min cost / protein with soy <= 0.4 and fibre <= 5: 1365/137 at (0.46, 0.4, 0.14).
        using var blend = new Blend(soyMaximum: 0.4);
        // Set after the constructor has added the variables and before AddConstraints adds the
        // rows.
        blend.Matrix.SetObjectiveDenominator(blend.ProteinTerm);
        blend.AddConstraints(0, 100, 5);

        var solution = blend.MinimiseCost();

        Assert.Equal(SolverStatus.Optimal, solution.Status);
        // Cost 92 + 160 + 21 = 273 over protein 4.6 + 20 + 2.8 = 27.4 is 1365/137; soy sits at its
        // 0.4 cap and fibre 0.92 + 2.4 + 1.68 = 5 binds.
        Assert.Equal(1365.0 / 137, solution.ObjectiveValue(), 6);
        Assert.Equal(0.46, solution.VariableValue(blend.Corn), 6);
        Assert.Equal(0.40, solution.VariableValue(blend.Soy), 6);
        Assert.Equal(0.14, solution.VariableValue(blend.Bran), 6);
    }

    [Fact]
    public void Ratio_VariableWithNegativeMinimumGoesBelowZero()
    {
        // min (2a + d) / a with a + d = 1 and -0.5 <= d <= 0.5: (2 - d) / (1 - d) is least at d = -0.5, giving 5/3.
        using ISolver solver = new Solver_lpsolve55();
        solver.CreateModel();
        var matrix = solver.CreateMatrix();
        var a = new SolverVariable("a", 0, null);
        var d = new SolverVariable("d", -0.5, 0.5);
        matrix.AddVariables([a, d]);
        matrix.SetObjectiveDenominator(a);
        matrix.AddConstraint("total", 1 <= a + d <= 1);
        solver.CommitMatrix(matrix);
        solver.SetObjective("obj", ObjectiveKind.Minimize, 2 * a + d);

        var solution = solver.Solve(new SolverOptions());

        Assert.Equal(SolverStatus.Optimal, solution.Status);
        Assert.Equal(5.0 / 3, solution.ObjectiveValue(), 6);
        // With d at -0.5, a is 1.5, and (3 - 0.5) / 1.5 = 5/3.
        Assert.Equal(-0.5, solution.VariableValue(d), 6);
    }

    [Fact]
    public void Ratio_ClearedSolverSolvesAPlainModelNext()
    {
        // Multiblend optimizes one formula after another on one solver and clears the model between them.
        using var blend = new Blend(soyMaximum: 0.4);
        blend.Matrix.SetObjectiveDenominator(blend.ProteinTerm);
        blend.AddConstraints(0, 100, 5);
        Assert.Equal(1365.0 / 137, blend.MinimiseCost().ObjectiveValue(), 6);
        // ClearModel drops the ratio model; CreateModel and a new matrix come before anything else
        // is added.
        blend.Solver.ClearModel();

        // min 3a + 5b with a + b >= 2: 6 at (2, 0).
        blend.Solver.CreateModel();
        var matrix = blend.Solver.CreateMatrix();
        var a = new SolverVariable("a", 0, null);
        var b = new SolverVariable("b", 0, null);
        matrix.AddVariables([a, b]);
        matrix.AddConstraint("c1", a + b >= 2);
        blend.Solver.CommitMatrix(matrix);
        blend.Solver.SetObjective("obj", ObjectiveKind.Minimize, 3 * a + 5 * b);

        var solution = blend.Solver.Solve(new SolverOptions());

        Assert.Equal(SolverStatus.Optimal, solution.Status);
        Assert.Equal(6, solution.ObjectiveValue(), 6);
        // The cheaper variable carries the whole requirement: 3 × 2 = 6, against 5 × 2 = 10 at (0,
        // 2).
        Assert.Equal(2, solution.VariableValue(a), 6);
    }

    [Fact]
    public void Ratio_FixingABoundedVariableAtZeroReplacesItsBoundRow()
    {
        // Soy first gets a bound row (at least 0.3), then is fixed at 0: min cost / protein over corn and bran
        // with fibre <= 5 is 185/13 at (0.7, 0, 0.3).
        using var blend = new Blend();
        blend.Matrix.SetObjectiveDenominator(blend.ProteinTerm);
        blend.AddConstraints(0, 100, 5);
        blend.Solver.SetVariableBound(blend.Soy, 0.3, null);
        // The second call replaces the first bound, so soy ends fixed at zero instead of needing
        // at least 0.3.
        blend.Solver.SetVariableBound(blend.Soy, 0, 0);

        var solution = blend.MinimiseCost();

        Assert.Equal(SolverStatus.Optimal, solution.Status);
        Assert.Equal(185.0 / 13, solution.ObjectiveValue(), 6);
        Assert.Equal(0, solution.VariableValue(blend.Soy), 6);
        // With soy at zero, fibre 2c + 12b <= 5 and c + b = 1 allow bran up to 0.3; 185 over 13 is
        // the least ratio, against 20 for corn alone.
        Assert.Equal(0.3, solution.VariableValue(blend.Bran), 6);
    }

    [Fact]
    public void Ratio_RefusesIntegerVariablesInConstraints()
    {
        using var blend = new Blend();
        var bags = new SolverVariable("bags", 0, 10);
        bags.SetInteger();
        blend.Matrix.AddVariable(bags);
        blend.Matrix.SetObjectiveDenominator(blend.ProteinTerm);

        // The denominator is already set, so adding a row that holds the integer variable throws.
        var ex = Assert.Throws<Exception>(() => blend.Matrix.AddConstraint("premix", blend.Corn - 0.1 * bags >= 0));
        Assert.Equal("Variable cannot be integer if objective is a ratio", ex.Message);
    }
}
