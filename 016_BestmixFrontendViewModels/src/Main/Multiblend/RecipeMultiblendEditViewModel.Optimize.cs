/*
 * Runs the multiblend optimization for the recipe being edited. It first checks function flags and
 * permissions and asks whether to keep the previous solution, then calls the shared optimize
 * function in a loop. When the solver reports infeasibility, a dialog offers a retry one by one,
 * suboptimally, or ignoring bin allocation or the priority rule, and the choice re-enters the loop
 * with new flags. Afterwards it shows the messages, accepts qualifying results by clearing the
 * solution phase and dirtying recipe compositions, and may offer alternative bin solutions before
 * signalling the changed solution.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Dialogs;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend;

public sealed partial class RecipeMultiblendEditViewModel : EditViewModelBase<RecipeMultiblend>, IHasRelatedData
{
	/// <summary>
	/// Returns silently when a required function flag is off or a multidimension project has no
	/// dimension selections; only a missing dimension read permission is reported to the user.
	/// </summary>
	private async Task Optimize(OptimizationType optimizationType)
	{
		if (!HasFunctionOptimize)
		{
			return;
		}
		if (optimizationType.IsRoot() && !HasFunctionRootOptimization)
		{
			return;
		}
		if (optimizationType.IsCostConstraints() && !HasFunctionOptimizeWithCostConstraints)
		{
			return;
		}
		if (IsMultiDimensionType && base.Entity.DimensionSelections.IsNullOrEmpty())
		{
			return;
		}
		if (!HasDimensionsReadPermission)
		{
			DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_DimensionBlockedBySecurity);
			return;
		}
		// Stops before any progress is shown if KeepPreviousSolution returns false.
		if (!(await KeepPreviousSolution(PreviousSolutionReason.Optimization)))
		{
			return;
		}
		// Progress is shown only when CanShowOptimizeProgress allows it, and the percentage
		// restarts at zero for each run.
		ShowOptimizeProgress = CanShowOptimizeProgress;
		OptimizeProgressPercentage = 0.0;
		bool cancelled = false;
		bool isOptimal = false;
		bool isBinOptimization = false;
		bool isBlendOptimization = false;
		bool canIgnorePriorityRule = false;
		double? singleblendObjectiveValue = null;
		// The argument is built once and reused across retries; each pass changes only its
		// relaxation flags and OneByOne.
		RecipeMultiblendOptimizeArg optimizeArg = MultiblendSolverHelper.GetRecipeMultiblendOptimizeArg(_applicationSettings.SingleblendLinearSolverName, base.Entity.IsBatchProject, optimizationType, SolverHelper.GetSolverOptions(base.Entity, _viewModelHelper.ProjectTemplate, _applicationSettings));
		FunctionResponse response = null;
		RecipeMultiblendOptimizationResult functionResult = null;
		// The handler receives getters for the percentage and info rather than their current
		// values.
		using (ProgressNotificationHandler progressHandler = new ProgressNotificationHandler(this, () => OptimizeProgressPercentage, null, () => OptimizeProgressInfo))
		{
			// Returning here skips all result handling below.
			if (!(await PrepareOptimize()))
			{
				return;
			}
			bool subOptimal = false;
			bool ignoreBinAllocation = false;
			bool ignorePriorityRule = false;
			// Each pass makes one solver call and ends at the break, unless the infeasible dialog
			// picks a relaxation and continues with the new flags.
			while (true)
			{
				optimizeArg.SubOptimal = subOptimal;
				optimizeArg.IgnoreBinAllocation = ignoreBinAllocation;
				optimizeArg.IgnorePriorityRule = ignorePriorityRule;
				// Scheduling of the model free is aborted before the call and scheduled again
				// right after it.
				_viewModelHelper.AbortScheduleFreeModel();
				response = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendOptimize, optimizeArg);
				_viewModelHelper.ScheduleFreeModel();
				if (response.Success)
				{
					functionResult = response.Result.Json.FromJson<RecipeMultiblendOptimizationResult>();
					// isBlendOptimization stays true once any pass reports it, while
					// isBinOptimization reflects only the latest pass.
					isBlendOptimization = isBlendOptimization || (functionResult?.IsBlendOptimization ?? false);
					isBinOptimization = functionResult?.IsBinOptimization ?? false;
					// The priority rule can be ignored only when stock or contract stock applies
					// and the entity uses the priority rule.
					canIgnorePriorityRule = (_viewModelHelper.ApplyStock || _viewModelHelper.ApplyContractStock) && base.Entity.UsePriorityRule;
					// The dialog appears only for a non-one-by-one pass with a global result, no
					// formula errors and a token other than suboptimal, so a one-by-one retry
					// never prompts again.
					if (!optimizeArg.OneByOne && functionResult?.GlobalResult != null && !functionResult.FormulaErrors.Any() && functionResult.GlobalResult.Token != BestmixToken.ErrMsg_OptimizeSubOptimal.Name)
					{
						bool hasError = false;
						bool hasWarning = false;
						// Every case below passes hasFatalError as true.
						bool hasFatalError = true;
						bool isOneByOneAllowed = false;
						bool isSubOptimalAllowed = false;
						NorrorelTranslateToken tokenToTranslate;
						// A clean Rebuild status leads to the plain infeasible
						// message with both relaxations allowed. Only a dirty status falls through
						// to the more specific cases below.
						if (!_viewModelHelper.ChangeManagement.SolverStatus.IsDirty(MultiblendSolverStatus.Rebuild))
						{
							tokenToTranslate = BestmixToken.ErrMsg_Multiblend_OptimizeInfeasible;
							isOneByOneAllowed = isSubOptimalAllowed = true;
						}
						else if (base.Entity.ExecuteSingleBlendOptimization)
						{
							if (functionResult.GlobalResult.Token == BestmixToken.ErrMsg_Multiblend_OptimizeInfeasible.Name)
							{
								tokenToTranslate = BestmixToken.ErrMsg_Multiblend_OptimizeInfeasible;
								isOneByOneAllowed = isSubOptimalAllowed = true;
							}
							else
							{
								tokenToTranslate = BestmixToken.ErrMsg_Multiblend_OptimizeSingleblendInfeasible;
								hasError = true;
								hasWarning = true;
							}
						}
						else
						{
							tokenToTranslate = BestmixToken.ErrMsg_Multiblend_OptimizeInfeasibleUnknown;
							hasError = true;
							isOneByOneAllowed = isSubOptimalAllowed = true;
						}
						// Suboptimal is not offered again after a suboptimal pass; if that pass is
						// still infeasible, the dialog can still offer one by one.
						isSubOptimalAllowed &= !subOptimal;
						RecipeMultiblendOptimizationInfeasibleDialogViewModel dialog = new RecipeMultiblendOptimizationInfeasibleDialogViewModel(BestmixToken.ErrMsg_NoFeasibleSolution, tokenToTranslate, hasError, hasWarning, hasFatalError, isOneByOneAllowed, isSubOptimalAllowed, isBinOptimization, canIgnorePriorityRule);
						// A false dialog result sets cancelled, which skips all messages and
						// result handling after the loop.
						cancelled = !(await DialogProvider.ShowDialog(dialog, this));
						if (!cancelled)
						{
							// All relaxations are reset first so earlier choices don't carry over;
							// one by one wins over the other options, and choosing nothing falls
							// through to break and reports the infeasible result.
							optimizeArg.OneByOne = false;
							subOptimal = false;
							ignoreBinAllocation = false;
							ignorePriorityRule = false;
							if (dialog.OptimizeOneByOne)
							{
								optimizeArg.OneByOne = true;
								continue;
							}
							if (dialog.SubOptimal || dialog.IgnoreBinAllocation || dialog.IgnorePriorityRule)
							{
								subOptimal = dialog.SubOptimal;
								ignoreBinAllocation = dialog.IgnoreBinAllocation;
								ignorePriorityRule = dialog.IgnorePriorityRule;
								continue;
							}
						}
					}
				}
				break;
			}
		}
		if (!cancelled)
		{
			if (functionResult?.GlobalResult != null)
			{
				// Batch projects suppress the OptimizeSingleblend message; every other global
				// result is shown.
				if (!base.Entity.IsBatchProject || functionResult.GlobalResult?.Token != BestmixToken.ErrMsg_OptimizeSingleblend.Name)
				{
					TokenWithParameters message = functionResult.GlobalResult;
					// For a non-batch one-by-one run that involved blend optimization, the
					// translated message is wrapped as a parameter of the no-results message.
					if ((!base.Entity.IsBatchProject && optimizeArg.OneByOne) && isBlendOptimization)
					{
						message = new TokenWithParameters(BestmixToken.MsgBox_OptimizeSingleblendOneByOneNoResults).WithParameter(message.ToTranslateToken().TokenTranslatedValue);
					}
					DialogProvider.ShowMessageBox(this, message);
				}
			}
			if (functionResult?.FormulaErrors?.Any() == true)
			{
				FormulaMessagesDialogViewModel messagesDlg = new FormulaMessagesDialogViewModel(functionResult.FormulaErrors, BestmixToken.Optimization_Messages, UserSettingKey.Multiblend_OptimizeResult_GridControl, BestmixImage.Optimize);
				await DialogProvider.ShowDialog(messagesDlg, this);
			}
			// A result is accepted when the call succeeded with no formula errors and the global
			// result is null or one of three tokens; only a null global result counts as optimal
			// below.
			if (response.Success && functionResult != null && !functionResult.FormulaErrors.Any() && (functionResult.GlobalResult == null || (functionResult.GlobalResult.Token == BestmixToken.ErrMsg_OptimizeSubOptimal.Name || functionResult.GlobalResult.Token == BestmixToken.ErrMsg_OptimizeSingleblend.Name || functionResult.GlobalResult.Token == BestmixToken.ErrMsg_OptimizeSingleblendInfeasible2.Name)))
			{
				_viewModelHelper.ChangeManagement.ProjectPhase.ClearDirty(FormulaProjectPhase.Solution);
				(await _viewModelHelper.GetMainFormulas()).Where((FormulaData x) => x.IsRecipe).ForEach(delegate(FormulaData x)
				{
					_viewModelHelper.ChangeManagement.RecipeChanges.MakeDirty(x.Model.Id, FormulaChanges.Composition);
				});
				isOptimal = response.Success && functionResult != null && !functionResult.FormulaErrors.Any() && functionResult.GlobalResult == null;
				singleblendObjectiveValue = functionResult.SingleblendObjectiveValue;
			}
			if (functionResult?.FormulaWarnings?.Any() == true)
			{
				FormulaMessagesDialogViewModel messagesDlg2 = new FormulaMessagesDialogViewModel(functionResult.FormulaWarnings, BestmixToken.Optimization_Messages, UserSettingKey.Multiblend_OptimizeResult_GridControl, BestmixImage.Optimize);
				await DialogProvider.ShowDialog(messagesDlg2, this);
			}
			// Alternative solutions are fetched only for an optimal bin optimization when the
			// entity asks to show them.
			if (isOptimal && isBinOptimization && base.Entity.ShowAlternativeSolutions)
			{
				_viewModelHelper.AbortScheduleFreeModel();
				FunctionResponse alternativeSolutionResponse = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendGetMaterialAlternatvieSolutionItems, null);
				// A null result skips the dialog but still clears the solver model.
				RecipeMultiblendAlternativeSolutionsResult alternativeSolutionResult = alternativeSolutionResponse.Result.Json.FromJson<RecipeMultiblendAlternativeSolutionsResult>();
				if (alternativeSolutionResult != null)
				{
					RecipeMultiblendAlternativeSolutionsDialogViewModel alternativeSolutionDlg = new RecipeMultiblendAlternativeSolutionsDialogViewModel(singleblendObjectiveValue, alternativeSolutionResult, SitesForFilter.ToList(), DimensionsForFilter.ToList(), SelectedSiteForFilter.Id, SelectedDimensionForFilter?.Id, this._viewModelHelper, _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_Materials_BinAllocations_AlternativeSolutions_MaterialsGrid), _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_Materials_BinAllocations_AlternativeSolutions_LayoutControl));
					// Rejecting the dialog forces a solver rebuild and returns, skipping
					// ClearSolverModel, the reset of single-blend recipe ids and
					// OnAfterSolutionChanged.
					if (!(await DialogProvider.ShowDialog(alternativeSolutionDlg, this)))
					{
						_viewModelHelper.EnsureSolverStatusRebuild();
						return;
					}
				}
				_viewModelHelper.ClearSolverModel();
			}
			// Runs for every non-cancelled optimization, even one whose result was not accepted.
			_viewModelHelper.RecipeIdsOptimizedAsSingleblend.Clear();
			await OnAfterSolutionChanged();
		}
	}
}
