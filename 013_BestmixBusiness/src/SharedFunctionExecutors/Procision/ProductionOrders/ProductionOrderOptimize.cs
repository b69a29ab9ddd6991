/*
 * Runs formula optimization for a production order on the client and turns the outcome into a
 * status the caller can act on. The argument picks one of five solvers and the optimizer settings.
 * The optimizer then works on Entity with its ingredient price list, the production order shared
 * state passed alongside the call, and the given production rules. The token returned by the
 * optimizer decides the response. No token means an optimal result. The infeasible and suboptimal
 * tokens still give a successful response carrying their status plus the unavailable-material and
 * infeasible-constraint details. Any other token fails the call.
 */
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Procision.ProductionOrders;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Optimization.Solvers;

using Norrorel.Framework.Core;
using Norrorel.Framework.Tracking;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Validation;
using Norrorel.Framework.Extensions;

using Bestmix.Domain.DomainObjects.Procision;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders;

/// <summary>
/// Optimizes a production order formula.
/// </summary>
[ExecutesSharedFunction(nameof(SharedFunction.ProductionOrderOptimize))]
public class ProductionOrderOptimize : BestmixSharedFunctionExecutor<ProductionOrder>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // The shared state exists only as an in-memory pass-through object, so the function is
        // limited to the client context.
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "ProductionOrderSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction ProductionOrderOptimize requires ProductionOrderSharedState");
        var productionOrderSharedState = (ProductionOrderSharedState) args.PassThroughObject!;
        var functionArgument = args.Json.FromJson<ProductionOrderOptimizeArg>();
        Ensure.That(functionArgument != null, "SharedFunction ProductionOrderOptimize requires ProductionOrderOptimizeArg");

        var productionOrderOptimizer = new ProductionOrdersOptimizer(BusinessServices);
        // The timer is disposed when the method returns, after the optimizer has finished; the two
        // intermediate marks split the run into start and optimize-done.
        using var sw = new StopWatchTimer("ProductionOrderOptimize END", overrideCategory: NorrorelTrackCategory.Timing);
        sw.IntermediateResult("ProductionOrderOptimize START");

        // A SolverKind not listed here throws before any optimization is attempted.
        ISolver solver = functionArgument.SolverKind switch
        {
            SolverKind.LpSolve55 => new Optimization.Solvers.LpSolve55.Solver_lpsolve55(),
            SolverKind.HiGHS     => new Optimization.Solvers.HiGHS.Solver_HiGHS(),
            SolverKind.Scip      => new Optimization.Solvers.scip.Solver_scip(),
            SolverKind.Lindo     => new Optimization.Solvers.Lindo.Solver_lindo(),
            SolverKind.Gurobi    => new Optimization.Solvers.Gurobi.Solver_gurobi(),
            _                    => throw new Exception("Unknow solver"),
        };

        var settings = new ProductionOrdersOptimizerSettings(functionArgument.SubOptimal, functionArgument.FormulaNoRelaxConstraints, functionArgument.IgnoreCombinationConstraints);
        var optimizeResult = await productionOrderOptimizer.Optimize(
            solver,
            Entity,
            Entity.IngredientPricelistId, 
            productionOrderSharedState,
            functionArgument.ProductionRules,
            settings);

        TokenWithParameters? tokenWithParameters = optimizeResult.Token;
        BestmixFormulaOptimizationStatus? optimizationStatus = null;
        // Example: a result whose token has the infeasible message name gives status Infeasible
        // and an Ok response, while a token with any other name leaves the status null.
        if (tokenWithParameters == null)
        {
            optimizationStatus = BestmixFormulaOptimizationStatus.Optimal;
        }
        else if (tokenWithParameters.Token == BestmixToken.ErrMsg_OptimizeInfeasible.Name)
        {
            optimizationStatus = BestmixFormulaOptimizationStatus.Infeasible;
        }
        else if (tokenWithParameters.Token == BestmixToken.ErrMsg_OptimizeSubOptimal.Name)
        {
            optimizationStatus = BestmixFormulaOptimizationStatus.Suboptimal;
        }

        var productionOrderOptimizeResult = new ProductionOrderOptimizeResult(
            optimizationStatus,
            optimizeResult.ProductionOrderReportUnavailableMaterialsResults,
            optimizeResult.ProductionOrderInfeasibleConstraintRows);

        sw.IntermediateResult("ProductionOrderOptimize productionOrderOptimizer.Optimize done");

        // A null status means the optimizer reported some other problem, so its token becomes the
        // failure and the built result is dropped.
        return optimizationStatus == null
            ? FunctionResponse.Fail(tokenWithParameters)
            : FunctionResponse.Ok(productionOrderOptimizeResult);
    }
}
