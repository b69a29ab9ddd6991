/*
 * Runs a formula's requirements, evaluation and financial equations, refreshes the views after an
 * optimization, and checks swing constraints against the recipe's own constraints. The equation
 * entry points check their function and access flags, build an EquationContextMap and pass it to
 * ExecuteEquations together with an ExecuteEquationsCallback overload. ExecuteEquations runs the
 * callback only when the map holds equation ids and the UseEquations feature is granted, then
 * refreshes the analysis, chart and price views. The callbacks share the lazily created
 * _equationExecutor field, run the equation on Entity first and then on any related formulas, and
 * finish through _onEquationExecuted and OnAfterEquationsExecuted.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.SharedFunctions;
using Norrorel.Framework.Tracking;
using AutoMapper;
using Bestmix.Business.Equations;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Equations;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Caliburn.Micro;
using Newtonsoft.Json;
using BestmixDomainSharedFunction = Bestmix.Domain.SharedFunctions.SharedFunction;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public abstract partial class FormulaEditViewModel<TFormula> : EditViewModelBase<TFormula>, ISharedFormula, IFormulaCompositionViewModelConductor<TFormula>, IFormulaEditViewModel, IHandle<RecipeSwingHelper.SwingUseConstraintsChanged>
          where TFormula : Formula
    {
        /// <summary>
        /// Refreshes the dependent views after an optimization. The steps run in a fixed order:
        /// derived values are calculated first, then the solver type is set, then the views are
        /// refreshed, so each refresh reads values that are already up to date.
        /// </summary>
        protected virtual async Task OnAfterOptimized(bool success, OptimizationType optimizationType)
        {
            using NorrorelTrackRequest? request = NorrorelTracker.StartRequest("After FormulaOptimize update UI");
          
            FormulaCompositionViewModel.ShouldUpdatePreviousSolution = true;
            FormulaCompositionViewModel.RemoveIconForNewlyAddedMaterials();

            // Only rations formulated as concentrates get their general constraint values
            // recalculated here. For any other formula this step is skipped.
            if (Entity is Ration { FormulateAsConcentrate: true })
            {
                await ExecuteSharedFunction<TFormula>(BestmixDomainSharedFunction.RationCalculateGeneralConstraintValues, Entity!);
            }

            SetSolverModelOptimizationType(optimizationType);
            await RefreshAfterOptimize();

            await FormulaCompositionViewModel!.OnAfterOptimize();

            // Allergens and claims are calculated once by a single shared function, and only if at
            // least one of the two views exists. Each view that exists is then updated from that
            // one result.
            if (FormulaAllergensViewModel is not null || FormulaClaimsViewModel is not null)
            {
                await ExecuteSharedFunction<TFormula>(BestmixDomainSharedFunction.FormulaCalculateAllergensAndClaims, Entity!);
                if (FormulaAllergensViewModel is not null)
                {
                    await FormulaAllergensViewModel.OnAfterOptimize();
                }
                if (FormulaClaimsViewModel is not null)
                {
                    await FormulaClaimsViewModel.OnAfterOptimize();
                }
            }
        }

        /// <summary>
        /// Stops at the first failing constraint, shows one warning for its group (material,
        /// external material or nutrient) and returns false, so only the first error is reported.
        /// Material and external constraints are walked from the recipe side, so a swing constraint
        /// with no matching recipe constraint is never checked in those two groups.
        /// </summary>
        private bool HasValidSwingConstraints(Recipe recipe)
        {
            //Check materialConstraints
            foreach (var constraint in recipe.MaterialConstraints)
            {
                // FirstOrDefault means only the first swing constraint for a material is checked.
                // A recipe constraint with no swing counterpart passes both checks.
                var swingConstraint = recipe.SwingConstraints.MaterialConstraints.FirstOrDefault(x => x.MaterialTypedId == constraint.MaterialTypedId);
                // A swing range with its bounds reversed, such as minimum 5 and maximum 3, is
                // rejected whatever the recipe constraint's type.
                if (swingConstraint is not null && swingConstraint.Minimum > swingConstraint.Maximum)
                {
                    DialogProvider!.ShowMessageBox(this, BestmixToken.ErrMsg_OptimizeMaterialValidationError, title: NorrorelTranslateToken.NullToken, MsgBoxButton.OK,
                        MsgBoxImage.Warning, defaultButton: MsgBoxResult.Ok);

                    return false;
                }
                //check min and max
                if (swingConstraint is not null && constraint.ConstraintTypeName == BestmixFormulaMaterialConstraintType.Amount.Name &&
                    (swingConstraint.Minimum > constraint.Maximum || swingConstraint.Minimum > constraint.UpperLimit ||
                     swingConstraint.Maximum < constraint.Minimum || swingConstraint.Maximum < constraint.LowerLimit))
                {
                    // Reached when the swing range falls outside an Amount constraint's range or
                    // limits. For example, a recipe minimum of 10 and maximum of 20 against a
                    // swing minimum of 25 fails because 25 > 20.
                    DialogProvider!.ShowMessageBox(this, BestmixToken.ErrMsg_OptimizeMaterialValidationError, title: NorrorelTranslateToken.NullToken, MsgBoxButton.OK,
                        MsgBoxImage.Warning, defaultButton: MsgBoxResult.Ok);
                    return false;
                }
            }

            //Check ExternalMaterialConstraints
            foreach (var constraint in recipe.ExternalMaterialConstraints)
            {
                // External swing constraints are matched to the external constraint through its
                // Id, not through a material id.
                var swingConstraint = recipe.SwingConstraints.ExternalMaterialConstraints.FirstOrDefault(x => x.ExternalConstraintId == constraint.Id);
                if (swingConstraint is not null && swingConstraint.Minimum > swingConstraint.Maximum)
                {
                    DialogProvider!.ShowMessageBox(this, BestmixToken.ErrMsg_OptimizeExternalMaterialConstraintValidationError, title: NorrorelTranslateToken.NullToken, MsgBoxButton.OK,
                        MsgBoxImage.Warning, defaultButton: MsgBoxResult.Ok);

                    return false;
                }
                //check min and max
                if (swingConstraint is not null && constraint.ConstraintTypeName == BestmixFormulaExtraMaterialConstraintType.AmountMain.Name &&
                    (swingConstraint.Minimum > constraint.Maximum || swingConstraint.Minimum > constraint.UpperLimit ||
                     swingConstraint.Maximum < constraint.Minimum || swingConstraint.Maximum < constraint.LowerLimit))
                {
                    // Only AmountMain constraints get the range check. Other external constraint
                    // types are checked just for reversed swing bounds.
                    DialogProvider!.ShowMessageBox(this, BestmixToken.ErrMsg_OptimizeExternalMaterialConstraintValidationError, title: NorrorelTranslateToken.NullToken, MsgBoxButton.OK,
                        MsgBoxImage.Warning, defaultButton: MsgBoxResult.Ok);
                    return false;
                }
            }

            //Check nutrient value constraints
            foreach (var swingConstraint in recipe.SwingConstraints.NutrientConstraints)
            {
                // This loop is walked from the swing side, so every nutrient swing constraint gets
                // the reversed-bounds check even when no recipe nutrient constraint matches it.
                var constraint = recipe.NutrientConstraints.FirstOrDefault(x => x.NutrientId == swingConstraint.NutrientId);
                if (swingConstraint.Minimum > swingConstraint.Maximum)
                {
                    DialogProvider!.ShowMessageBox(this, BestmixToken.ErrMsg_OptimizeNutrientValidationError, title: NorrorelTranslateToken.NullToken, MsgBoxButton.OK,
                        MsgBoxImage.Warning, defaultButton: MsgBoxResult.Ok);
                    return false;
                }

                //check min and max
                if (constraint != null && constraint.ConstraintTypeName == BestmixFormulaNutrientValueType.OnProduct.Name &&
                    (swingConstraint.Minimum > constraint.Maximum || swingConstraint.Minimum > constraint.UpperLimit ||
                     swingConstraint.Maximum < constraint.Minimum || swingConstraint.Maximum < constraint.LowerLimit))
                {
                    // The range check applies only when a matching constraint exists and it is of
                    // the OnProduct type.
                    DialogProvider!.ShowMessageBox(this, BestmixToken.ErrMsg_OptimizeNutrientValidationError, title: NorrorelTranslateToken.NullToken, MsgBoxButton.OK,
                        MsgBoxImage.Warning, defaultButton: MsgBoxResult.Ok);
                    return false;
                }
            }
            // Also reached when all three collections are empty.
            return true;
        }

        /// <summary>
        /// Returns default without running anything, and without refreshing any view, when the map
        /// holds no equation ids or the user lacks the UseEquations feature.
        /// </summary>
        private async Task<TResult?> ExecuteEquations<TResult>(Func<EquationContextMap, Task<TResult?>> equationsExecutor, EquationContextMap equationContextMap)
        {
            TResult? response = default;
            if (equationContextMap.EquationIds.Any() && Permissions.HasFeature(BestmixFeature.UseEquations))
            {
                // A NorrorelException is reported to the user and swallowed, so the caller gets
                // default. Any other exception propagates, but the refresh in the finally block
                // still runs first.
                try
                {
                    response = await equationsExecutor(equationContextMap);
                }
                catch (NorrorelException exception)
                {
                    FrontEndEquationHelper.HandleEquationException(this, DialogProvider!, exception);
                }
                finally
                {
                    // The refresh runs whether the executor succeeded, was reported or threw. The
                    // composition is refreshed without the formula analysis, and the analysis is
                    // rebound to the composition view afterwards.
                    await RefreshInformationOnTopCompositionAndAnalysis(updateFormulaAnalysisToo: false);
                    await RefreshNutritionalInfoCharts();
                    RefreshPriceComparisonData();
                    if (FormulaCompositionViewModel is not null)
                    {
                        FormulaCompositionViewModel.RebindAnalysis();
                        await FormulaCompositionViewModel.ApplyNutrientSelection();
                    }
                }
            }
            return response;
        }

        /// <summary>
        /// Runs the equations on the edited formula only and returns the shared function's
        /// response, which ExecuteEquations hands back to its caller.
        /// </summary>
        private async Task<FunctionResponse> ExecuteEquationsCallback(EquationContextMap equationContextMap)
        {
            // The executor is created on first use and then reused by both callback overloads.
            // ExecuteEvaluationEquationOnRelatedFormulas replaces it every time it runs.
            _equationExecutor ??= SharedFunctionExecutorFactory.GetSharedFunctionExecutor(BestmixDomainSharedFunction.FormulaExecuteEquation, SharedBusinessServices);

            var response = await ExecuteSharedFunction<TFormula>(
                _equationExecutor,
                    Entity!,
                    arg: new FormulaExecuteEquationArg(equationContextMap, simulation: false, feedingSheet: false, Entity!.RecalculateTotalTo100Percent));

            // An optional hook registered elsewhere on this class. It runs whether or not the
            // equation succeeded.
            if (_onEquationExecuted is not null)
            {
                await _onEquationExecuted();
            }

            FormulaCompositionViewModel?.SetSubRecipeIsChanged();

            // Only the success flag is passed on, so library values are refreshed only after a
            // successful run.
            await OnAfterEquationsExecuted(response.Success);

            return response;
        }

        /// <summary>
        /// Runs the equations on the edited formula and then on each related formula. It returns
        /// one response per formula, keyed by the formula's typed id, and calls
        /// onAfterEquationExecuted after every run.
        /// </summary>
        private async Task<Dictionary<NorrorelTypedId, FunctionResponse>> ExecuteEquationsCallback(EquationContextMap equationContextMap, IEnumerable<Formula> relatedFormulas, Action<FunctionResponse, Formula>? onAfterEquationExecuted)
        {
            var responses = new Dictionary<NorrorelTypedId, FunctionResponse>();
            _equationExecutor ??= SharedFunctionExecutorFactory.GetSharedFunctionExecutor(BestmixDomainSharedFunction.FormulaExecuteEquation, SharedBusinessServices);

            var mainFormulaTypedId = Entity!.GetTypedId();

            var response = await ExecuteSharedFunction<TFormula>(
                _equationExecutor,
                Entity!,
                arg: new FormulaExecuteEquationArg(equationContextMap, simulation: false, feedingSheet: false, Entity!.RecalculateTotalTo100Percent));

            // Dictionary.Add throws on a duplicate key, so each related formula needs a typed id
            // that differs from the main formula and from the other related formulas.
            responses.Add(mainFormulaTypedId, response);

            onAfterEquationExecuted?.Invoke(response, Entity!);
            // Related formulas run only if the main formula succeeded. If the main run fails, the
            // dictionary holds just the main entry. With two related formulas and a successful
            // main run it holds three entries.
            if (response.Success)
            {
                foreach (var formula in relatedFormulas)
                {
                    // A failed response for one related formula doesn't stop the loop; each
                    // failure is only recorded in the dictionary.
                    response = await ExecuteSharedFunction(
                        _equationExecutor,
                            formula,
                            arg: new FormulaExecuteEquationArg(equationContextMap, simulation: false, feedingSheet: false, formula.RecalculateTotalTo100Percent));

                    responses.Add(formula.GetTypedId(), response);

                    onAfterEquationExecuted?.Invoke(response, formula);
                }
            }

            if (_onEquationExecuted is not null)
            {
                await _onEquationExecuted();
            }

            FormulaCompositionViewModel?.SetSubRecipeIsChanged();

            // The main formula's entry is read back because the response variable may by now hold
            // the last related formula's result.
            await OnAfterEquationsExecuted(responses[mainFormulaTypedId].Success);

            return responses;
        }

        /// <summary>
        /// Derived classes can extend this hook. The base version refreshes library values only
        /// after a successful run and only when that view exists.
        /// </summary>
        protected virtual async Task OnAfterEquationsExecuted(bool success)
        {
            if (success && FormulaLibraryValuesViewModel is not null)
            {
                await FormulaLibraryValuesViewModel.AfterEntityRefresh();
            }
        }

        /// <summary>
        /// Runs the requirements and financial equations that are set to run automatically, once
        /// for each time the flag is raised.
        /// </summary>
        internal async Task ExecuteRequirementsAndFinancialEquationWhenNeeded()
        {
            if (AutomaticEquationsNeedToRun)
            {
                // The flag is cleared before any await, so a second call made while this one runs
                // won't start the equations again.
                AutomaticEquationsNeedToRun = false;
                // Each id is passed as null when its equation shouldn't run automatically for this
                // entity, these permissions and, for the financial equation, these user settings.
                int? requirementsEquationId = EquationHelper.RequirementsEquationShouldRunAutomatically(Entity!, Permissions) ? Entity!.RequirementsEquationId : null;
                int? financialEquationId = EquationHelper.FinancialEquationShouldRunAutomatically(Entity!, Permissions, UserSettingsService!) ? Entity!.FinancialEquationId : null;

                var equationContextMap = new EquationContextMap()
                    .AddEquationIdWithContext(requirementsEquationId, BestmixEquationContext.Requirements.Name)
                    .AddEquationIdWithContext(financialEquationId, BestmixEquationContext.Financial.Name);

                await ExecuteEquations(ExecuteEquationsCallback, equationContextMap);
            }
        }

        private async Task ExecuteRequirementsEquation()
        {
            // Returns without doing anything unless the formula has a requirements equation
            // function and the user may run it.
            if (!HasFunctionRequirementsEquation || !HasAccessRunReqEquation) { return; }

            var equationContextMap = new EquationContextMap()
                .AddEquationIdWithContext(Entity!.RequirementsEquationId, BestmixEquationContext.Requirements.Name);

            await ExecuteEquations(ExecuteEquationsCallback, equationContextMap);
        }

        private async Task ExecuteEvaluationEquation()
        {
            if (!HasFunctionEvaluationEquation || !HasAccessRunEvalEquation) { return; }

            //reset, it can run only once per optimization
            Entity!.ExecuteEvaluationBeforeOptimize = false;

            // Always empty in the base class, which makes the evaluation run on the main formula
            // only.
            var relatedFormulas = GetRelatedFormulasForEvaluationEquation();

            var equationContextMap = new EquationContextMap()
                .AddEquationIdWithContext(Entity!.EvaluationEquationId, BestmixEquationContext.Evaluation.Name);

            // The lambda binds the related formulas and the per-formula hook so that the
            // two-argument ExecuteEquations can call the multi-formula overload.
            await ExecuteEquations(equationContextMap => ExecuteEquationsCallback(equationContextMap,
                                                                                                    relatedFormulas,
                                                                                                    OnAfterEvaluationEquationExecuted),
                                                                                           equationContextMap);
        }

        private async Task ExecuteFinancialEquation()
        {
            // Same guard pattern as the requirements equation, using the financial function and
            // access flags.
            if (!HasFunctionFinancialEquation || !HasAccessRunFinaEquation) { return; }

            var equationContextMap = new EquationContextMap()
                .AddEquationIdWithContext(Entity!.FinancialEquationId, BestmixEquationContext.Financial.Name);

            await ExecuteEquations(ExecuteEquationsCallback, equationContextMap);
        }

        /// <summary>
        /// When the finished function asks for it, the evaluation equation is run on the related
        /// formulas only, not on the main formula, and only if any related formulas exist.
        /// </summary>
        public virtual async Task OnAfterExecutedFormulaFunction(ExecutedFormulaFunctionResult result)
        {
            if (result.RunEvaluationEquation)
            {
                var relatedFormulas = GetRelatedFormulasForEvaluationEquation();
                // An empty list skips the run entirely, so none of the views are refreshed.
                if (relatedFormulas.Any())
                {
                    await ExecuteEvaluationEquationOnRelatedFormulas(relatedFormulas);
                }
            }
        }

        public async Task OnAfterAnalysisValueChanged()
        {
            // Only when automatic evaluation is switched on does a change to an analysis value run
            // the evaluation equation.
            if (AutomaticRunEvaluationEquation)
            {
                await ExecuteEvaluationEquation();
            }
        }

        /// <summary>
        /// Derived classes override this to supply the formulas that the evaluation equation should
        /// also run on.
        /// </summary>
        protected virtual IEnumerable<Formula> GetRelatedFormulasForEvaluationEquation()
        {
            return Array.Empty<Formula>();
        }

        /// <summary>
        /// Called after each formula's evaluation run with that formula's response. The base
        /// version does nothing.
        /// </summary>
        protected virtual void OnAfterEvaluationEquationExecuted(FunctionResponse response, Formula formula)
        {

        }

        /// <summary>
        /// Bypasses ExecuteEquations, so the UseEquations feature and the equation-id check are not
        /// applied here. EvaluationEquationId must be set, because .Value throws when it is null.
        /// </summary>
        protected async Task ExecuteEvaluationEquationOnRelatedFormulas(IEnumerable<Formula> relatedFormulas)
        {
            var equationContextMap = new EquationContextMap().AddEquationIdWithContext(Entity!.EvaluationEquationId!.Value, BestmixEquationContext.Evaluation.Name);

            // Unlike the callbacks, this always creates a new executor and overwrites the shared
            // field.
            _equationExecutor = SharedFunctionExecutorFactory.GetSharedFunctionExecutor(BestmixDomainSharedFunction.FormulaExecuteEquation, SharedBusinessServices);
            try
            {
                // A NorrorelException ends the loop. Formulas processed before the exception keep
                // their results and hook calls.
                foreach (var formula in relatedFormulas)
                {
                    var response = await ExecuteSharedFunction(
                         _equationExecutor,
                             formula,
                             arg: new FormulaExecuteEquationArg(equationContextMap, simulation: false, feedingSheet: false, formula.RecalculateTotalTo100Percent));

                    OnAfterEvaluationEquationExecuted(response, formula);
                }
            }
            catch (NorrorelException exception)
            {
                // A CNCPS request error first shows an information box. Every NorrorelException
                // then goes to ExceptionHandler, while any other exception propagates after the
                // finally block.
                if (exception.Code == NorrorelExceptionCode.CNCPSRequestError)
                {
                    DialogProvider!.ShowMessageBox(this,
                                                   (NorrorelTranslateToken)exception.MessageToken,
                                                   title: BestmixToken.Navigation_CNCPS,
                                                   MsgBoxButton.OK,
                                                   MsgBoxImage.Information,
                                                   defaultButton: MsgBoxResult.Ok);
                }

                ExceptionHandler.Handle(exception);
            }
            finally
            {
                // Unlike ExecuteEquations, this refreshes the composition and the consolidated
                // composition views directly before the charts and price data.
                if (FormulaCompositionViewModel is not null)
                {
                    await FormulaCompositionViewModel.RefreshCompositionAndAnalysis(updateFormulaAnalysisToo: false);
                }
                if (FormulaConsolidatedCompositionViewModel is not null)
                {
                    await FormulaConsolidatedCompositionViewModel.RefreshComposition();
                }
                await RefreshNutritionalInfoCharts();
                RefreshPriceComparisonData();
                if (FormulaCompositionViewModel is not null)
                {
                    FormulaCompositionViewModel.RebindAnalysis();
                    await FormulaCompositionViewModel.ApplyNutrientSelection();
                }
            }
        }
    }
}
