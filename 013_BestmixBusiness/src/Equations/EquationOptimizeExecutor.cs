/*
 * Runs a formula optimization from a scripting context and returns the resulting status. Optimize
 * blocks on the asynchronous shared FormulaOptimize function. Beforehand it clears the formula's
 * evaluate-before-optimize flag and its optimization equation id, and restores both once the call
 * returns. It then reads the sub-optimal formula ids and infeasible constraint rows from the JSON
 * result and passes them to the callback given at construction.
 */
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Scripting.Wrappers;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.Equations;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.SharedFunctions;
using System;
using System.Collections.Generic;

namespace Bestmix.Business.Equations
{
    public class EquationOptimizeExecutor : NorrorelScriptFunctionExecutor, IEquationOptimizeExecutor
    {
        private IBestmixSharedBusinessServices _services;
        private Formula _formula;
        /// <summary>
        /// Callback that receives the optimization results. It is invoked once per Optimize call,
        /// after the blocking run has finished.
        /// </summary>
        private Action<List<Norrorel.Framework.Core.NorrorelTypedId>, List<FormulaInfeasibleConstraintRow>> _optimized;
        private int? _overrideCurrencyId;
        private int? _overridePriceWeightUnitId;

        public EquationOptimizeExecutor(IBestmixSharedBusinessServices services
            , Formula formula
            , Action<List<Norrorel.Framework.Core.NorrorelTypedId>, List<FormulaInfeasibleConstraintRow>> optimized
            , int? overrideCurrencyId = null
            , int? overridePriceWeightUnitId = null)
        {
            this._services = services;
            this._formula = formula;
            this._optimized = optimized;
            this._overrideCurrencyId = overrideCurrencyId;
            this._overridePriceWeightUnitId = overridePriceWeightUnitId;
        }

        public BestmixFormulaOptimizationStatus Optimize()
        {
            this.AppendToOutputLog("Optimize()");
            // The status starts as Loaded. The value returned at the end is whatever the shared
            // function or the callback has set on the formula by then.
            this._formula.OptimizationStatus = BestmixFormulaOptimizationStatus.Loaded;

            List<Norrorel.Framework.Core.NorrorelTypedId> subOptimalFormulas = null;
            List<FormulaInfeasibleConstraintRow> formulaInfeasibleConstraintRows = null;

            // RunSync blocks the calling thread until the shared function completes, so Optimize
            // stays synchronous for script callers.
            AsyncHelpers.RunSync(async () =>
            {
                // Both settings are saved here so they can be put back after the call changes
                // them.
                bool restoreExecuteEvaluationBeforeOptimize = _formula.ExecuteEvaluationBeforeOptimize;

                int? restoreOptimizationEquationId = _formula.OptimizationEquationId;
                _formula.ExecuteEvaluationBeforeOptimize = false; // optimization equation will not be executed
                // Clearing the optimization equation id as well keeps the shared function from
                // running an equation as part of this optimization.
                _formula.OptimizationEquationId = null;

                // The optional currency and price weight unit overrides are forwarded as given;
                // null leaves them unset.
                var functionResponse = await _services.ExecuteSharedFunction(
                    SharedFunction.FormulaOptimize,
                    _formula,
                    new FormulaOptimizeArg(
                        SubOptimal.True,
                        false,
                        false,
                        false,
                        true,
                        true,
                        this._overrideCurrencyId,
                        this._overridePriceWeightUnitId,
                        false,
                        false,
                        true,
                        true,
                        true,
                        null, null, null));

                // Restored right after the call returns, so the formula keeps its own settings for
                // later runs.
                _formula.ExecuteEvaluationBeforeOptimize = restoreExecuteEvaluationBeforeOptimize;
                _formula.OptimizationEquationId = restoreOptimizationEquationId;

                // The response carries its payload as JSON, which is deserialized into
                // FormulaOptimizeResult to read the two result lists.
                var result = functionResponse.Result.Json.FromJson<FormulaOptimizeResult>();
                subOptimalFormulas = result.SubOptimalFormulas;
                formulaInfeasibleConstraintRows = result.FormulaInfeasibleConstraintRows;
            });

            this._optimized(subOptimalFormulas, formulaInfeasibleConstraintRows);

            this.AppendToOutputLog($"> Result: {_formula.OptimizationStatus}");

            return _formula.OptimizationStatus;

        }
    }
}
