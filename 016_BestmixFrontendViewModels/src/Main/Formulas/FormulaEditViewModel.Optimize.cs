/*
 * Runs the formula optimization shared function on the entity being edited and updates the
 * composition view from the outcome. Optimize sends the entity with a FormulaOptimizeArg built
 * from this view model's flags. On success it deserializes the JSON result, runs the
 * after-function hook, reapplies the nutrient selection, then reads the entity's optimization
 * status to choose a warning and the suboptimal option before refreshing the suboptimal formula
 * list. Every call on the composition view model is guarded because it may be null.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.Helpers;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Swing.Constraints;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Ingredients;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas;
using Bestmix.Frontend.ViewModels.Main.Ingredients;
using Bestmix.Reporting;
using DevExpress.Mvvm.Native;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public abstract partial class FormulaEditViewModel<TFormula> : EditViewModelBase<TFormula>,
        ISharedFormula,
        IFormulaCompositionViewModelConductor<TFormula>,
        IHandle<RecipeSwingHelper.SwingUseConstraintsChanged>

        where TFormula : Domain.DomainObjects.Formulas.Formula
    {
        public async Task<bool> Optimize()
        {
            const SubOptimal SUB_OPTIMAL = SubOptimal.IfSubOptimalReturnIt;

            // The argument is positional, so moving a value changes its meaning. The snapshot flag
            // is true only when automatic snapshots are allowed and this view was not opened from
            // another entity.
            var response = await this.ExecuteSharedFunction(
                SharedFunction.FormulaOptimize,
                Entity,
                new FormulaOptimizeArg(
                    SUB_OPTIMAL,
                    true,
                    true,
                    _canTakeAutomaticallySnapshot && !IsOpenedFromOtherEntity,
                    AutomaticRunEvaluationEquation,
                    AutomaticRunFinancialEquation,
                    null,
                    null,
                    _alwaysSetPreviousSolution,
                    _alwaysSavePreviousSolution,
                    false,
                    ApplyIntegerConstraints,
                    ApplyLocalLowerUpperLimits,
                    ApplySwingConstraintsOverride,
                    null,
                    null,
                    default(OptimizationType))
            );

            // On failure nothing below runs, no message is shown, and false is returned.
            if (response.Success)
            {
                var result = response.Result.Json.FromJson<FormulaOptimizeResult>();

                // Only the result's RunEvaluationEquation value reaches the after-function hook;
                // the rest of the result is used further down.
                var executedFormulaFunctionResult = new ExecutedFormulaFunctionResult(result.RunEvaluationEquation);
                await OnAfterExecutedFormulaFunction(executedFormulaFunctionResult);

                if (FormulaCompositionViewModel != null)
                {
                    await FormulaCompositionViewModel.ApplyNutrientSelection();
                }

                // The status is read from Entity, not from the deserialized result, and is
                // compared by Name. An Infeasible status shows a warning but leaves the suboptimal
                // option as it was.
                if (Entity.OptimizationStatusName == BestmixFormulaOptimizationStatus.Infeasible.Name)
                {
                    DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_OptimizeInfeasible, NorrorelTranslateToken.NullToken, MsgBoxButton.OK, MsgBoxImage.Warning, false, false, MsgBoxResult.OK);
                }
                else if (Entity.OptimizationStatusName == BestmixFormulaOptimizationStatus.Suboptimal.Name)
                {
                    // The option is set before the warning appears, so it is already in place
                    // while the modal box is open.
                    FormulaCompositionViewModel?.SetSubOptimalOption(true);
                    DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_OptimizeSubOptimal, NorrorelTranslateToken.NullToken, MsgBoxButton.OK, MsgBoxImage.Warning, false, false, MsgBoxResult.OK);
                }
                else
                {
                    // Any other status clears the option without showing a message.
                    FormulaCompositionViewModel?.SetSubOptimalOption(false);
                }

                // When the result carries no suboptimal formulas, null is passed on rather than an
                // empty set.
                FormulaCompositionViewModel?.RefreshSubOptimalFormulas(result.SubOptimalFormulas?.ToHashSet());
            }

            return response.Success;
        }
    }
}
