/*
 * Runs a formula optimization from the edit view model. Permission checks, composition-state
 * checks, swing-constraint loading and the price question all gate the run, and none of them
 * starts it. Before the run, the user is warned about forced materials that are unavailable or
 * unused. The run then goes either through the formula's optimization equation or through
 * HandleOptimizationResult. OnAfterOptimized follows in both cases. RefreshAfterOptimize rebuilds
 * the composition and its dependent controls, and a property tracks the infeasible-constraints
 * dialog so it can be closed.
 */
using System.Collections.Concurrent;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Swing.Constraints;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Bestmix.Domain.SharedFunctions;
using Norrorel.Framework.Enums;
using Bestmix.Frontend.ViewModels.Dialogs;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

/// <summary>
/// Abstract base class for formula edit view models (Recipe, Ration).
/// Contains all common composition/optimization logic.
/// </summary>
/// <typeparam name="TFormula">The formula domain object type</typeparam>
public abstract partial class FormulaEditViewModel<TFormula>
	: Norrorel.Framework.Frontend.ViewModels.Base.EditViewModelBase<TFormula>
		, ISharedFormula
		, IFormulaCompositionViewModelConductor<TFormula>
		, IFormulaEditViewModel
	where TFormula : Formula
{
	#region optimize

	/// <summary>
	/// The three permission gates return silently without any message. Only the later validation
	/// steps talk to the user.
	/// </summary>
	public virtual async Task Optimize(OptimizationType optimizationType)
	{
		if (HasFunctionOptimize == false)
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

		// The disabler is disposed when this method returns, including on an early return.
		// Conditional formatting therefore stays off through validation, the material report and
		// the whole optimization run.
		using var formattingDisabler = new ConditionalFormattingDisabler(this.FormulaCompositionViewModel.FormulaTotalCompositionControl?.CompositionContext);

		// A failed validation skips both the material warning and the optimization.
		if (await ValidateOptimizeAllowed() == false) return;

		// 1) warn user if materials unused or unavailable
		ReportUnavailableAndUnusedMaterials();

		await OptimizeFormula(optimizationType);
	}

	/// <summary>
	/// The steps run in this order. Manual and Fixed states are rejected before anything else. The
	/// composition is initialized before the price check, because that check reads its used
	/// ingredients.
	/// </summary>
	internal async Task<bool> ValidateOptimizeAllowed()
	{
		// only allow for composition accesible states
		if (!ValidateCompositionStateForOptimize()) return false;

		if (Entity.AllowManualAnalysis)
		{
			ShowOptimizeManualRecipeErrorMessage();
			return false;
		}

		if (!FormulaCompositionViewModel.IsInitialized)
		{
			await FormulaCompositionViewModel.OnInitialized();
		}

		// Swing constraints are fetched fresh only for a Recipe whose helper is enabled and which
		// uses swing constraints. They are stored on the recipe, so the material report later
		// reads them through SwingConstraints.
		if (Entity is Recipe recipe && (RecipeSwingHelper?.CalculateSwingConstraintsEnabled ?? false) && recipe.SwingUseConstraints)
		{
			recipe.SwingConstraints = await RecipeSwingHelper.GetSwingConstraints();

			if (!HasValidSwingConstraints(recipe))
			{
				return false;
			}
		}

		// A formula with an optimization equation skips the price question, because the ||
		// short-circuits past AskPricesIfRequired.
		var allowAnalysis = Entity.OptimizationEquationId.HasValue || await AskPricesIfRequired();

		return allowAnalysis;
	}

	/// <summary>
	/// Allows optimize with cost constraints, but does not allow running against optimization formulas.
	/// </summary>
	public virtual Task OnOptimizeWithCostConstraintsClicked()
	{
		if (!HasFunctionOptimizeWithCostConstraints)
		{
			return Task.CompletedTask;
		}

		// A formula with an optimization equation is refused here with a message. Otherwise
		// Optimize runs, and it checks the cost-constraint permission again.
		if (Entity.OptimizationEquationId.HasValue)
		{
			base.DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_OptimizeWithCostConstraintsWithOptimizationEquationNotAllowed);
			return Task.CompletedTask;
		}
		else
		{
			return Optimize(OptimizationType.CostConstraints);
		}
	}

	private void ShowOptimizeManualRecipeErrorMessage()
	{
		// The domain type's translated name is lowered with UI-language capitalization and
		// combined with the entity's display value to form the label.
		var preResult = Entity.GetMappedDomainType().TranslateToken.TokenTranslatedValue?.ToLowerWithUiLanguageCapitalization();

		var optimizeLabel = BestmixToken.UiLabel_Optimize.WithParams(preResult, Entity.DisplayValue);

		base.DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_OptimizeManualRecipe, optimizeLabel);
	}

	/// <summary>
	/// The state name is compared as a string. Only "Manual" and "Fixed" block the run, each with
	/// its own message. Any other value, including null, falls to default and allows it.
	/// </summary>
	private bool ValidateCompositionStateForOptimize()
	{
		switch (Entity.CompositionStateName)
		{
			case "Manual":
				base.DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_OptimizeForManualNotAllowed);
				return false;
			case "Fixed":
				base.DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_OptimizeForFixedNotAllowed);
				return false;
			default:
				return true;
		}
	}

	/// <summary>
	/// The type is stored in the field and pushed to each child that exists. The constraint view
	/// models go through an as-cast to their generic concrete types, so an instance of another type
	/// is skipped.
	/// </summary>
	private void SetSolverModelOptimizationType(OptimizationType optimizationType)
	{
		_solverModelOptimizationType = optimizationType;
		FormulaAnalysisControl?.SetSolverModelOptimizationType(optimizationType);

		this.FormulaCompositionViewModel?.SetSolverModelOptimizationType(optimizationType);
		this.FormulaConsolidatedCompositionViewModel?.SetSolverModelOptimizationType(optimizationType);
		(this.FormulaInternalConstraintsViewModel as FormulaInternalConstraintsViewModel<TFormula>)?.SetSolverModelOptimizationType(optimizationType);
		(this.FormulaConsolidatedInternalConstraintsViewModel as FormulaConsolidatedInternalConstraintsViewModel<TFormula>)?.SetSolverModelOptimizationType(optimizationType);
		(this.FormulaExternalConstraintsViewModel as FormulaExternalConstraintsViewModel<TFormula>)?.SetSolverModelOptimizationType(optimizationType);
	}

	/// <summary>
	/// The composition is rebuilt first. After that the extra information, price comparison,
	/// analysis rebind, nutrient selection, allergen, claim and equation refreshes run in sequence.
	/// </summary>
	public async Task RefreshAfterOptimize()
	{
		if (this.FormulaCompositionViewModel != null)
		{
			await this.FormulaCompositionViewModel.BuildComposition(false);
		}

		Entity.ClearAlwaysShow();

		// Only a ration formulated as a concentrate recalculates its general constraint values
		// through the shared function.
		if (Entity is Ration { FormulateAsConcentrate: true })
		{
			await ExecuteSharedFunction(SharedFunction.RationCalculateGeneralConstraintValues, Entity);
		}

		RefreshExtraInformation();

		RefreshPriceComparisonData();
		if (this.FormulaCompositionViewModel != null)
		{
			this.FormulaCompositionViewModel.RebindAnalysis();
			await this.FormulaCompositionViewModel.ApplyNutrientSelection();
		}

		await RefreshAllergenControl();
		await RefreshClaimControl();
		await ExecuteRequirementsAndFinancialEquationWhenNeeded();


		// The active item is notified last, after every shared refresh has finished.
		if (ActiveItem is IFormulaRefreshAfterOptimize formulaRefreshAfterOptimize)
		{
			await formulaRefreshAfterOptimize.OnAfterOptimize();
		}
	}
	

	/// <summary>
	/// Returns true, meaning go ahead, in three cases. Neither the recipe nor the ration setting
	/// asks for prices. The user lacks the show-prices permission for this formula kind. Or every
	/// used ingredient without a price already has its missing price accepted.
	/// </summary>
	private async Task<bool> AskPricesIfRequired()
	{
		if (!_appSettings.RecipeNoIngredientPriceAsk && !_appSettings.RationNoIngredientPriceAsk)
		{
			return true;
		}

		if ((IsRecipe && !Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ShowPrices))
			|| (IsRation && !Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_ShowPrices))
			|| (IsProduct && !Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_ShowPrices)))
		{
			return true;
		}

		// Check for if any ingredients used in optimization is missing price and availability
		// If there is any, and the user has not accepted apply - show a message that there are ingredients missing prices or availability set
		
		var usedIngredientsWithoutCompletePrice = new List<CompositionRow>();
		if (this.FormulaCompositionViewModel != null)
		{
			// With no composition view model the list stays empty. All over an empty list is true,
			// so no dialog is shown.
			usedIngredientsWithoutCompletePrice = this.FormulaCompositionViewModel.GetUsedIngredientsWithoutPrice(_appSettings);
		}

		// This is true when every listed ingredient has HasAcceptedMissingPrice set, or when the
		// list is empty.
		var hasAnyUnAcceptedIngredients = usedIngredientsWithoutCompletePrice.All(x => x.CompositionValue.HasAcceptedMissingPrice);

		if (hasAnyUnAcceptedIngredients)
		{
			return true;
		}
		
		// There is some ingredients with missing price that has not been accepted - ask the question dialog
		var priceGoDialog = new FormulaAskPricesDialogViewModel(Entity, usedIngredientsWithoutCompletePrice, Controller.PriceValuesDecimals);

		// The dialog's boolean result decides the run. False returns false and stops the
		// optimization, and true lets it continue.
		var canceled = await DialogProvider.ShowDialog(priceGoDialog, this);

		if (!canceled)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Warn the user of unused or unavailable materials being forced to be used.
	/// </summary>
	public void ReportUnavailableAndUnusedMaterials()
	{
		// Reporting unavailable materials needs both the report and the apply availability
		// settings, while reporting unused ones needs only the report setting. The recipe flags
		// are computed up front because included sub-recipes can use them even when the main
		// formula is a ration.
		bool reportUnavailableMaterials = false;
		bool reportUnUsedMaterials = false;
		bool reportUnavailableRecipeMaterials = _appSettings.RecipeReportMaterialAvailability && _appSettings.RecipeApplyMaterialAvailability;
		bool reportUnUsedRecipeMaterials = _appSettings.RecipeReportMaterialAvailability;

		// For a formula that is neither ration nor recipe, both main flags stay false, but
		// sub-recipes still follow the recipe flags.
		if (IsRation)
		{
			reportUnavailableMaterials = _appSettings.RationReportMaterialAvailability && _appSettings.RationApplyMaterialAvailability;
			reportUnUsedMaterials = _appSettings.RationReportMaterialAvailability;
		}
		else if (IsRecipe)
		{
			reportUnavailableMaterials = reportUnavailableRecipeMaterials;
			reportUnUsedMaterials = reportUnUsedRecipeMaterials;
		}
		var unAvailableMaterialsToReport = new List<MaterialConstraint>();
		var unUsedMaterialsToReport = new List<MaterialConstraint>();

		if (reportUnavailableMaterials)
		{

			unAvailableMaterialsToReport.AddRange(ReportUnavailableMaterials(Entity));
		}

		if (reportUnUsedMaterials)
		{
			unUsedMaterialsToReport.AddRange(ReportUnusedMaterials(Entity));
		}
		// Fixed and manual inclusions are skipped. A concentrate sub-recipe uses the main
		// formula's flags only when the formula is formulated as a concentrate and has no
		// concentrate recipe id. Otherwise the recipe flags apply. The ?: binds looser than &&, so
		// both conditions group the same way. Example: RationReport on, RationApply off,
		// RecipeReport and RecipeApply on. The ration reports only unused materials, while an
		// ordinary sub-recipe reports both kinds.
		Entity.IncludedSubRecipes.Where(x => !x.IsFixedInc && !x.IsManualInc).ForEach(includedRecipe =>
		{
			if (((Entity.FormulateAsConcentrate && includedRecipe.IsConcentrate)
					&& !Entity.ConcentrateRecipeId.HasValue
					? reportUnavailableMaterials
					: reportUnavailableRecipeMaterials))
			{
				unAvailableMaterialsToReport.AddRange(ReportUnavailableMaterials(includedRecipe));
			}

			if (((Entity.FormulateAsConcentrate && includedRecipe.IsConcentrate) && !Entity.ConcentrateRecipeId.HasValue)
				? reportUnUsedMaterials
				: reportUnUsedRecipeMaterials)
			{
				unUsedMaterialsToReport.AddRange(ReportUnusedMaterials(includedRecipe));
			}
		});

		// Each list yields at most one message: the singular token for one code, or the plural
		// token with codes joined, so codes A and B become "A, B". The sets from different
		// formulas are appended to lists, so a code can repeat.
		var messages = new List<string>();

		if (unAvailableMaterialsToReport.Count == 1)
		{
			var materialCode = unAvailableMaterialsToReport.First().Code;
			// materialCode is a dynamic value and not translatable
			messages.Add(BestmixToken.ErrMsg_ReportUnAvailableMaterial.WithParams(materialCode).TokenTranslatedValue);
		}
		else if (unAvailableMaterialsToReport.Count > 1)
		{
			var materialCodes = string.Join(", ", unAvailableMaterialsToReport.Select(mc => mc.Code));
			// materialCodes is a dynamic value and not translatable
			messages.Add(BestmixToken.ErrMsg_ReportUnAvailableMaterials.WithParams(materialCodes).TokenTranslatedValue);
		}

		if (unUsedMaterialsToReport.Count == 1)
		{
			var materialCode = unUsedMaterialsToReport.First().Code;
			// materialCode is a dynamic value and not translatable
			messages.Add(BestmixToken.ErrMsg_ReportUnusedMaterial.WithParams(materialCode).TokenTranslatedValue);
		}
		else if (unUsedMaterialsToReport.Count > 1)
		{
			var materialCodes = string.Join(", ", unUsedMaterialsToReport.Select(mc => mc.Code));
			// materialCodes is a dynamic value and not translatable
			messages.Add(BestmixToken.ErrMsg_ReportUnUsedMaterials.WithParams(materialCodes).TokenTranslatedValue);
		}

		// All messages are shown in one warning box, joined by CRLF. Nothing is shown when both
		// lists are empty.
		if (messages.Any())
		{
			base.DialogProvider.ShowMessageBox(this, string.Join("\r\n", messages).AsToken(), NorrorelTranslateToken.NullToken, MsgBoxButton.OK, MsgBoxImage.Warning);
		}
	}

	/// <summary>
	/// Picks constraints that are in use, not available for the optimizer, and have a visual
	/// minimum or lower limit. With swing constraints on, it also picks those whose active swing
	/// constraint has a minimum above zero. The same constraint object found both ways is stored
	/// once.
	/// </summary>
	private static HashSet<MaterialConstraint> ReportUnavailableMaterials(Formula formula)
	{
		var materialsToReport = new HashSet<MaterialConstraint>();
		materialsToReport.AddRange(formula.MaterialConstraints.Where(mc => !mc.AvailableForOptimizer && mc.Use && (mc.VisualMinimum.HasValue || mc.VisualLowerLimit.HasValue)));

		if (formula.SwingUseConstraints)
		{
			// ToDictionary throws if two constraints share a MaterialTypedId. Swing entries with
			// no matching constraint are skipped by TryGetValue, and null entries fail the
			// ?.Active == true test.
			var dictionary = formula.MaterialConstraints.ToDictionary(mc => mc.MaterialTypedId);

			var swingConstraints = formula.SwingConstraints?.MaterialConstraints;

			foreach (var swingMaterialConstraint in swingConstraints ?? Enumerable.Empty<SwingMaterialConstraint>())
			{
				if (swingMaterialConstraint?.Active == true
						&& swingMaterialConstraint.Minimum is > 0
						&& dictionary.TryGetValue(swingMaterialConstraint.MaterialTypedId, out var mc)
						&& !mc.AvailableForOptimizer
						&& mc.Use)
				{
					materialsToReport.Add(mc);
				}
			}
		}

		return materialsToReport;
	}

	/// <summary>
	/// Same shape as ReportUnavailableMaterials, but it picks constraints with Use off, regardless
	/// of availability.
	/// </summary>
	private static HashSet<MaterialConstraint> ReportUnusedMaterials(Formula formula)
	{
		var materialsToReport = new HashSet<MaterialConstraint>();
		materialsToReport.AddRange(formula.MaterialConstraints.Where(mc => !mc.Use && (mc.VisualMinimum.HasValue || mc.VisualLowerLimit.HasValue)));

		if (formula.SwingUseConstraints)
		{
			var dictionary = formula.MaterialConstraints.ToDictionary(mc => mc.MaterialTypedId);

			var swingConstraints = formula.SwingConstraints?.MaterialConstraints;

			foreach (var swingMaterialConstraint in swingConstraints ?? Enumerable.Empty<SwingMaterialConstraint>())
			{
				if (swingMaterialConstraint?.Active == true
						&& swingMaterialConstraint.Minimum is > 0
						&& dictionary.TryGetValue(swingMaterialConstraint.MaterialTypedId, out var mc)
						&& !mc.Use)
				{
					materialsToReport.Add(mc);
				}
			}
		}
		return materialsToReport;
	}

	/// <summary>
	/// Forwards the feeding-sheet balance change to the composition view model.
	/// </summary>
	public void OnFeedingSheetBalanceChanged()
	{
		this.FormulaCompositionViewModel.OnFeedingSheetBalanceChanged();
	}

	#endregion

	#region FormulaInfeasibleConstraintsDialogViewModel

	/// <summary>
	/// The setter raises PropertyChanged only when Equals reports a different value, so assigning
	/// the same instance, or null twice, notifies nothing.
	/// </summary>
	private FormulaInfeasibleConstraintsDialogViewModel FormulaInfeasibleConstraintsDialogViewModel
	{
		get;
		set
		{
			if (Equals(field, value))
			{
				return;
			}

			field = value;
			OnPropertyChanged(nameof(FormulaInfeasibleConstraintsDialogViewModel));
		}
	}

	/// <summary>
	/// Closes the dialog if one is open, then clears the property, which raises one change
	/// notification. With no dialog open, it does nothing.
	/// </summary>
	private async Task CloseFormulaInfeasibleConstraintsDialogViewModel()
	{
		if (FormulaInfeasibleConstraintsDialogViewModel != null)
		{
			await FormulaInfeasibleConstraintsDialogViewModel.TryCloseAsync();
			FormulaInfeasibleConstraintsDialogViewModel = null;
		}
	}

	#endregion

	/// <summary>
	/// Runs the formula's optimization equation in the optimization context; true when it ran and
	/// succeeded.
	/// </summary>
	private async Task<bool> OptimizeViaEquation()
	{
		// The map holds only the formula's optimization equation id, under the Optimization
		// context name.
		var equationContextMap = new Domain.Equations.EquationContextMap()
			.AddEquationIdWithContext(Entity!.OptimizationEquationId, Domain.NorrorelEnums.BestmixEquationContext.Optimization.Name);

		var response = await ExecuteEquations(ExecuteEquationsCallback, equationContextMap);
		// A null response counts as not optimized, and so does an unsuccessful one.
		return response?.Success == true;
	}

	/// <summary>
	/// already validated prices
	/// </summary>
	private async Task OptimizeFormula(OptimizationType optimizationType)
	{
		bool optimized;
		// The equation path needs all four conditions: not opened as a multiblend main recipe, a
		// standard optimization type, an equation id, and run-equation access. A CostConstraints
		// run, or a user without that access, goes to HandleOptimizationResult.
		if (FormulaOpenedFrom.IsNoneOf(FormulaOpenedFrom.Multiblend_MainRecipe)
				&& optimizationType.IsStandard()
				&& Entity.OptimizationEquationId.HasValue
				&& HasAccessRunOptimEquation)
		{
			optimized = await OptimizeViaEquation();
		}
		else
		{
			optimized = await HandleOptimizationResult(optimizationType);
		}

		// This runs on both paths and receives whether optimization succeeded, along with the
		// type.
		await OnAfterOptimized(optimized, optimizationType);
	}
}
