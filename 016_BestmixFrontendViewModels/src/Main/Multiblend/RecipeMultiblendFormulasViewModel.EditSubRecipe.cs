/*
 * Lets the user edit a recipe included in a multiblend main recipe and applies the edited recipe
 * back to the multiblend. EditSubRecipe stops early when the multiblend has an analysis site.
 * Otherwise, under a busy indicator and only if the main row may be edited, it loads the included
 * recipe through a shared function, fills in its forecast values and opens the edit dialog. A
 * changed recipe is sent back through a second shared function. Each main recipe that function
 * reports is flagged as changed and marked modified, and then the selection is refreshed from the
 * row the user started from.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Helpers.UnitConverter;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using DevExpress.Xpf.Core.Native;
using Bestmix.Business.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Exceptions;
using Bestmix.Domain.FunctionArguments;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend;

public sealed partial class RecipeMultiblendFormulasViewModel : EditViewModelPartBase<RecipeMultiblend>
{
	public async Task EditSubRecipe(RecipeMultiblendRecipeOverviewRow mainRecipeRow, int includedRecipeId)
	{
		// While an analysis site is set, editing is refused with a message that names the formula
		// type and the analysis site field.
		if (Entity.AnalysisSiteId.HasValue)
		{
			DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_EditFormulaNotWhenAnalysisForSite.WithParams(Entity.ForFormulaType.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization(), BestmixToken.Field_AnalysisSite.TokenTranslatedValue), BestmixToken.Button_Edit_WithParams.WithParams(Entity.ForFormulaType.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()));
			return;
		}
		// The indicator is disposed only when the method returns, so it covers both
		// shared-function calls and the whole time the dialog is open.
		using var _ = new BusyIndicator(this, FormulasContext);
		if (_viewModelHelper.CanEditMainFormula(mainRecipeRow))
		{
			var response = await _viewModelHelper
				.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendGetDataForEditRecipe,
				new FunctionArgument().WithTypedId(mainRecipeRow.FormulaTypedId).WithInt(includedRecipeId).WithBool(Entity.CompareWithPreviousSolution));
			var getDataForEditRecipeResult = response.Result.Json.FromJson<RecipeMultiblendGetDataForEditRecipeResult>();
			// The base forecast value is copied onto the recipe before the dialog opens, even when
			// it is null.
			getDataForEditRecipeResult.InitializedRecipe.ForecastValue = getDataForEditRecipeResult.RecipeMultiblendForecastValue;

			// Only a non-null forecast gets a visual on-top value, converted from the base unit
			// into the working data set's unit system and consumption weight unit.
			if (getDataForEditRecipeResult.RecipeMultiblendForecastValue is not null)
			{
				var listUnits = SharedBusinessServices.ListObjectCache.Get<ListUnit>().ToList();
				var dataSet = new WorkingDataSet(ClientContext);
				var consumptionUnitConvert = new UnitConverterConsumption(dataSet.UnitSystem, dataSet.ConsumptionWeightUnitId, listUnits);
				getDataForEditRecipeResult.InitializedRecipe.ForecastValueOnTop.VisualValue = consumptionUnitConvert.ConvertValueFromBaseToUnitSystem(getDataForEditRecipeResult.RecipeMultiblendForecastValue);
			}

			// This is null when no nutrient selection table is chosen.
			var nutrientSelectionTableId = SelectedFormulaControl.FormulaDetailViewModel.FormulaAnalysisControl.NutrientSelectionTable?.Id;
	
			var previousVersionRecipeIds = await RecipeVersionHelper.GetRecipeVersionIds(getDataForEditRecipeResult.InitializedRecipe.Id, SharedBusinessServices);

			Recipe? changedRecipe;
			// The nutrient selection table is passed to the dialog only when comparing with the
			// previous solution; otherwise null is passed.
			if (Entity.CompareWithPreviousSolution)
			{
				changedRecipe = await _viewModelHelper.ShowEditDialog(this, FormulasContext, FormulaOpenedFrom.Multiblend_SubRecipe, getDataForEditRecipeResult.InitializedRecipe, getDataForEditRecipeResult.RecipeTemplate, previousVersionRecipeIds, nutrientSelectionTableId);
			}
			else
			{
				changedRecipe = await _viewModelHelper.ShowEditDialog(this, FormulasContext, FormulaOpenedFrom.Multiblend_SubRecipe, getDataForEditRecipeResult.InitializedRecipe, getDataForEditRecipeResult.RecipeTemplate, previousVersionRecipeIds, null);
			}

			// A null result means the dialog produced no changed recipe, so nothing is applied and
			// the selection is not refreshed.
			if (changedRecipe is not null)
			{
				// The clicked row is kept here because mainRecipeRow is reassigned inside the
				// loop; SelectedFormulaChanged receives this original row.
				var oldRow = mainRecipeRow;
				var applyDataResponse = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendApplyDataFromEditIncludedRecipe, new RecipeMultiblendApplyDataFromEditIncludedRecipeArg(changedRecipe));
				var applyDataFromEditIncludedRecipeResult = applyDataResponse.Result.Json.FromJson<RecipeMultiblendApplyDataFromEditIncludedRecipeResult>();
				foreach (var mainRecipeTypedId in applyDataFromEditIncludedRecipeResult.ChangedMainRecipes)
				{
					// First throws if a reported typed id has no matching row in Formulas.
					mainRecipeRow = Formulas.First(row => row.FormulaTypedId == mainRecipeTypedId);
					// Nutrients, composition and formula values are all flagged.
					// OnAfterFormulaEdited runs before the row's visual status is set to Modified.
					ParentViewModel.UpdateFormulaChanges(mainRecipeRow.Id, true, formulaChanges: FormulaChanges.Nutrients | FormulaChanges.Composition | FormulaChanges.FormulaValues);
					await ParentViewModel.OnAfterFormulaEdited(mainRecipeRow.FormulaTypedId);
					mainRecipeRow.SetVisualOptimizationStatus(MultiblendFormulaVisualOptimizationStatus.Modified);
				}
				await SelectedFormulaChanged(oldRow);
			}
		}
	}
}
