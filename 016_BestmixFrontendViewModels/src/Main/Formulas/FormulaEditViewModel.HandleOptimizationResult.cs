/*
 * Runs a formula optimization and walks the user through an infeasible result, all inside one
 * partial method of the formula edit view model. A normal optimize runs first, unless the
 * infeasible constraints window is already open. On an infeasible answer, a relaxation level is
 * chosen: the user picks it in a dialog, or it is forced to FormulaExtended when the window is
 * open. Optimize then runs again with that level and with every window row not marked sub-optimal
 * passed as a no-relax constraint. The FormulaInfeasibleConstraintsDialogViewModel field holds
 * state across calls: it is created, refreshed or closed here, and its close callback resets it to
 * null.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Tracking;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas.Dialogs;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Ingredients;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Bestmix.Domain.Helpers;
using Jaldatia.EquationKeywordParser;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Helpers;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Bestmix.Domain.FunctionArguments;
using Bestmix.Domain.Dtos.Report;
using Swing = Bestmix.Frontend.ViewModels.Main.Formulas.Swing;
using Bestmix.Frontend.ViewModels.Dialogs;


#pragma warning disable TUD1700 // The Type name should not contain 'Entity'



namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public abstract partial class FormulaEditViewModel<TFormula> : EditViewModelBase<TFormula>, ISharedFormula,
        IFormulaCompositionViewModelConductor<TFormula>, IFormulaEditViewModel,
        IHandle<RecipeSwingHelper.SwingUseConstraintsChanged>
    where TFormula : Formula
{
    private async Task<bool> HandleOptimizationResult(OptimizationType optimizationType)
    {
        // The displayed price values are captured before any optimize call so they can be written
        // back before the relaxed rerun.
        var visualTotalPriceValue = Entity.VisualTotalPriceOnTop.VisualValue;
        var visualBasisPriceValue = Entity.VisualBasisPriceOnTop.VisualValue;
        var visualConcentratePriceValue = Entity.VisualConcentratePriceOnTop.VisualValue;

        var visualTotalPriceOnProductValue = Entity.VisualTotalPriceOnProductOnTop.VisualValue;
        var visualBasisPriceOnProductValue = Entity.VisualBasisPriceOnProductOnTop.VisualValue;
        var visualConcentratePriceOnProductValue = Entity.VisualConcentratePriceOnProductOnTop.VisualValue;

        var visualPricePerReferenceNutrientValue = Entity.VisualPricePerReferenceNutrientOnTop.VisualValue;
        var visualBasisPricePerReferenceNutrientValue = Entity.VisualBasisPricePerReferenceNutrientOnTop.VisualValue;
        var visualConcentratePricePerReferenceNutrientValue = Entity.VisualConcentratePricePerReferenceNutrientOnTop.VisualValue;
        var visualTotalPricePerReferenceNutrientValue = Entity.VisualTotalPricePerReferenceNutrientOnTop.VisualValue;

        // Swing constraints are fetched before optimizing only for recipes with a swing helper and
        // swing enabled, so the run uses the current ones.
        if (Entity is Recipe r && RecipeSwingHelper is not null && Wds.SwingEnabled())
        {
            r.SwingConstraints = await RecipeSwingHelper.GetSwingConstraints();
        }
        
        
        // Optimize only when no infeasibility window is open
        var optimizeResult = FormulaInfeasibleConstraintsDialogViewModel is null
            ? await ExecuteSharedFunction<TFormula>(SharedFunction.FormulaOptimize, Entity,
                new FormulaOptimizeArg(SubOptimal.None, true, true, _canTakeAutomaticallySnapshot && IsOpenedFromOtherEntity==false, AutomaticRunEvaluationEquation, AutomaticRunFinancialEquation,
                    null, null, _alwaysSetPreviousSolution, _alwaysSavePreviousSolution, false, ApplyIntegerConstraints, 
                    ApplyLocalLowerUpperLimits, ApplySwingConstraintsOverride, optimizationType: optimizationType))
            : null;

        // A failed first call skips all handling and makes the method return false. A null result
        // means the window was open and no first run happened, which is then handled as
        // infeasible.
        if (optimizeResult is null || optimizeResult.Success)
        {
            // When the first run was skipped this stays null, and the infeasible token set next
            // routes control into the relaxation branch.
            var formulaOptimizeResult = optimizeResult?.Result.Json.FromJson<FormulaOptimizeResult>();
            var feasibilityResult = optimizeResult is null
                ? new TokenWithParameters(BestmixToken.ErrMsg_OptimizeInfeasible)
                : formulaOptimizeResult!.ErrorToken;

            if (formulaOptimizeResult is not null)
            {
                // The follow-up handler receives the evaluation-equation flag reported by the
                // optimizer.
                await OnAfterExecutedFormulaFunction(new ExecutedFormulaFunctionResult(
                    formulaOptimizeResult.RunEvaluationEquation));
            }

            // When there is no error
            if (feasibilityResult is null)
            {
                // A feasible result clears sub-optimal mode in the composition view.
                FormulaCompositionViewModel?.SetSubOptimalOption(false);
            }
            // Not feasible
            else if (feasibilityResult.Token == BestmixToken.ErrMsg_OptimizeInfeasible.Name)
            {
                // Infeasibility window is already open: use all sub optimal options
                if (optimizeResult is null)
                {
                    // FormulaExtended (every constraint family) is compared again below. Only that
                    // comparison opens or refreshes the infeasible constraints window, so changing
                    // the value here means changing it there too.
                    _subOptimal = SubOptimal.FormulaExtended;
                }
                else
                {
                    // Let the user choose the sub optimal options
                    var extendedSubOptimalOptionsEnabled = Entity is Recipe
                        ? Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_OptimizeSuboptimalExtended, false)
                        : Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_OptimizeSuboptimalExtended, false);
                    // The extended options in the dialog depend on the recipe or ration
                    // permission, checked without a message.
                    var formulaInfeasibleDialogViewModel = new FormulaInfeasibleDialogViewModel<TFormula>(Entity, extendedSubOptimalOptionsEnabled);
                    await DialogProvider.ShowDialog(formulaInfeasibleDialogViewModel, this);
                    // This is read only after the awaited dialog returns. If the user leaves it at
                    // None, no rerun happens and the first result is kept.
                    _subOptimal = formulaInfeasibleDialogViewModel.SubOptimal;
                }

                // Optimize formula with with-suboptimal option enabled
                if (_subOptimal != SubOptimal.None)
                {
                    // Show previous total price values as they were not changed
                    Entity.VisualTotalPriceOnTop.VisualValue = visualTotalPriceValue;
                    Entity.VisualBasisPriceOnTop.VisualValue = visualBasisPriceValue;
                    Entity.VisualConcentratePriceOnTop.VisualValue = visualConcentratePriceValue;

                    Entity.VisualTotalPriceOnProductOnTop.VisualValue = visualTotalPriceOnProductValue;
                    Entity.VisualBasisPriceOnProductOnTop.VisualValue = visualBasisPriceOnProductValue;
                    Entity.VisualConcentratePriceOnProductOnTop.VisualValue = visualConcentratePriceOnProductValue;

                    Entity.VisualPricePerReferenceNutrientOnTop.VisualValue = visualPricePerReferenceNutrientValue;
                    Entity.VisualBasisPricePerReferenceNutrientOnTop.VisualValue = visualBasisPricePerReferenceNutrientValue;
                    Entity.VisualConcentratePricePerReferenceNutrientOnTop.VisualValue = visualConcentratePricePerReferenceNutrientValue;
                    Entity.VisualTotalPricePerReferenceNutrientOnTop.VisualValue = visualTotalPricePerReferenceNutrientValue;

                    // Only the plain nutrient relaxation switches the composition into sub-optimal
                    // mode. The extended relaxation leaves it unchanged.
                    if (_subOptimal == SubOptimal.NutrientConstraints)
                    {
                        FormulaCompositionViewModel?.SetSubOptimalOption(true);
                    }

                    // The list stays empty when no infeasibility window is open, as on the
                    // user-dialog path.
                    var constraintList = new List<FormulaNoRelaxConstraint>();
                    if (FormulaInfeasibleConstraintsDialogViewModel?.FormulaInfeasibleConstraintRows is not null)
                    {
                        // Rows the user left unmarked as sub-optimal become no-relax constraints,
                        // so the relaxed run may not loosen them.
                        constraintList.AddRange(FormulaInfeasibleConstraintsDialogViewModel.FormulaInfeasibleConstraintRows.Where(x=>!x.SubOptimal).Select(x =>
                                    new FormulaNoRelaxConstraint(x.FormulaTypedId, x.RelaxType, x.DomainKeyConstraint)));
                    }

                    // Reassigning optimizeResult makes the final return value report this rerun,
                    // not the first call.
                    optimizeResult = await ExecuteSharedFunction<TFormula>(SharedFunction.FormulaOptimize, Entity,
                        new FormulaOptimizeArg(_subOptimal, true, true, _canTakeAutomaticallySnapshot && IsOpenedFromOtherEntity==false, AutomaticRunEvaluationEquation, AutomaticRunFinancialEquation,
                            null, null, _alwaysSetPreviousSolution, _alwaysSavePreviousSolution, false, ApplyIntegerConstraints, 
                            ApplyLocalLowerUpperLimits, ApplySwingConstraintsOverride, null, constraintList, optimizationType));
                    // A successful rerun is handled like the first run, including the follow-up
                    // handler.
                    if (optimizeResult.Success)
                    {
                        formulaOptimizeResult = optimizeResult.Result.Json.FromJson<FormulaOptimizeResult>();
                        await OnAfterExecutedFormulaFunction(
                            new ExecutedFormulaFunctionResult(formulaOptimizeResult.RunEvaluationEquation));
                    }
                    else
                    {
                        // A failed rerun is turned into an infeasible result with empty lists. The
                        // steps below then show its message, and if the window is open, refresh it
                        // with no rows.
                        formulaOptimizeResult = new FormulaOptimizeResult(new TokenWithParameters(BestmixToken.ErrMsg_OptimizeInfeasible),
                            new List<NorrorelTypedId>(), new List<FormulaInfeasibleConstraintRow>());
                    }
                    // An empty or whitespace token means the relaxed run succeeded without remark.
                    feasibilityResult = formulaOptimizeResult.ErrorToken;

                    var constraintError = false;
                    // The sub-optimal token is an expected outcome of relaxation and is not shown
                    // as a message. Any other non-empty token is shown and flagged. For example,
                    // an infeasible token gives constraintError true, and a sub-optimal token
                    // gives false.
                    if (!string.IsNullOrWhiteSpace(feasibilityResult?.Token) && feasibilityResult.Token != BestmixToken.ErrMsg_OptimizeSubOptimal.Name)
                    {
                        constraintError = true;
                        DialogProvider.ShowMessageBox(this,feasibilityResult);
                    }

                    // Close the infeasibility window when there is no error
                    if (string.IsNullOrWhiteSpace(feasibilityResult?.Token))
                    {
                        // A clean result closes any open window and clears the field, so the next
                        // call starts with a normal optimize again.
                        if (FormulaInfeasibleConstraintsDialogViewModel is not null)
                        {
                            await FormulaInfeasibleConstraintsDialogViewModel.TryCloseAsync();
                        }
                        FormulaInfeasibleConstraintsDialogViewModel = null;
                    }
                    // Show the infeasible constraints when all sub optimal options were used
                    else if ((!constraintError || FormulaInfeasibleConstraintsDialogViewModel is not null) &&
                             _subOptimal == SubOptimal.FormulaExtended)
                    {
                        // Sub-optimal mode is switched off again while the infeasible constraints
                        // are listed.
                        FormulaCompositionViewModel?.SetSubOptimalOption(false);
                        if (FormulaInfeasibleConstraintsDialogViewModel is null)
                        {
                            FormulaInfeasibleConstraintsDialogViewModel = new(
                                displayToken: BestmixToken.Optimization_InfeasibleConstraints,
                                UserSettingKey.Formula_InfeasibleConstraintsGrid,
                                BestmixImage.Optimize, 
                                () =>
                                {
                                    // Closing the window clears the field, so later calls no
                                    // longer skip the first normal optimize.
                                    FormulaInfeasibleConstraintsDialogViewModel = null;
                                })
                            {
                                FormulaInfeasibleConstraintRows = formulaOptimizeResult.FormulaInfeasibleConstraintRows
                            };
                            // The window is non-modal, so the user can mark rows and optimize
                            // again while it stays open.
                            await DialogProvider.ShowWindow(
                                FormulaInfeasibleConstraintsDialogViewModel, false, this);
                        }
                        else
                        {
                            // An open window gets the new rows and is brought forward instead of
                            // being created twice.
                            FormulaInfeasibleConstraintsDialogViewModel.FormulaInfeasibleConstraintRows =
                                formulaOptimizeResult.FormulaInfeasibleConstraintRows;
                            ActivateChildWindow(FormulaInfeasibleConstraintsDialogViewModel);
                        }
                    }
                }
            }
            // Show any other error
            else
            {
                // Errors other than infeasibility are shown as-is, without relaxation.
                DialogProvider.ShowMessageBox(this, feasibilityResult);
            }

            // formulaOptimizeResult has been assigned on every path reaching here: on the
            // skipped-first-run path it comes from the forced rerun.
            FormulaCompositionViewModel?.RefreshSubOptimalFormulas(formulaOptimizeResult!.SubOptimalFormulas?.ToHashSet());
        }

        // True when the window path ran no optimize at all, otherwise the success of the last
        // optimize call.
        return optimizeResult?.Success ?? true;
    }
}
