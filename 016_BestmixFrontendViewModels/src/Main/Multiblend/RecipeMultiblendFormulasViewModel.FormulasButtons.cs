/*
 * Builds the button bar of the multiblend formulas grid and handles two grid actions: replacing
 * the composition state of selected recipes and adding recipes through a searchable flyout. The
 * replace action opens a dialog whose callback validates the affected recipes through a shared
 * function, sets the state only on the allowed ones, then updates each row, raises
 * MainFormulaValueEdited and marks the recipe dirty. The add action validates the chosen ids, asks
 * before deleting snapshots, runs the add function and hands only the loaded recipes to
 * AddedFormulasToMultiblend. The filter dropdown context is kept in a field so that forecast edits
 * can rewrite its selected values and reapply the formula filters.
 */
using System.Linq.Expressions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.Trackers.Multiblend;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend;

public sealed partial class RecipeMultiblendFormulasViewModel : EditViewModelPartBase<RecipeMultiblend>
{
	/// <summary>
	/// Offers only the states the user's permissions allow, yet checks the set-composition-state
	/// permission again inside the callback, so without that permission a confirmed dialog changes
	/// nothing.
	/// </summary>
	private async Task CompositionStateReplace(IList rows)
	{
		// A null or empty selection opens no dialog.
		if (rows == null || rows.Count <= 0)
			return;

		// Each of the three flags is true when either the single-level or the multilevel variant
		// of the permission is held, and together they decide which main states the dialog lists.
		var canSetToOptimizable =
			Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ChangeToOptimizableRecipe) ||
			Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ChangeToOptimizableMultilevelRecipe);

		var canChangeToManual =
			Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ChangeToManualRecipe) ||
			Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ChangeToManualMultilevelRecipe);

		var canChangeToFixed =
			Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ChangeToFixedRecipe) ||
			Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ChangeToFixedMultilevelRecipe);

		var compositionStates =
			BestmixFormulaCompositionState.GetAllMainWithPermissions(
				canSetToOptimizable, canChangeToManual, canChangeToFixed);

		var vm = new ReplaceFieldListDialogViewModel(
			BestmixToken.Field_CompositionState,

		async inputFields =>
			{
				if (!Permissions.HasFunctionPermission(
						BestmixFunctionPermission.RecipeFunction_SetCompositionState))
					return;

				var newCompositionState = inputFields.NewValue as BestmixFormulaCompositionState;

				// Rows already in the new state are dropped, so they are neither validated nor
				// counted against the allowed ids.
				var rowsToChange = rows.Cast<RecipeMultiblendRecipeOverviewRow>()
										.Where(r => r.CompositionStateName != newCompositionState!.Name);

				// With the ReplaceValueWith option only rows in the old state are changed, for
				// example rows in A, B and C with old A and new C leave just the A row; other
				// options change every selected row that differs from the new state.
				if (inputFields.SelectedReplaceOptionName ==
					NorrorelReplaceDialogOption.ReplaceValueWith.Name)
				{
					var oldCompositionState = inputFields.OldValue as BestmixFormulaCompositionState;

					rowsToChange = rowsToChange
								.Where(r => r.CompositionStateName == oldCompositionState!.Name);
				}

				// rowsToChange is a deferred query, so it is evaluated again wherever it is
				// enumerated.
				var recipeTypedIds =
					rowsToChange.Select(x => x.FormulaTypedId).ToList();

				// 1. Validate recipe rules
				var validateArgs =
					new RecipeMultiblendValidateCanSetRecipeCompositionStateArg(
						recipeTypedIds,
						newCompositionState!.Name);

				// The validation runs as a shared function and returns its result as JSON.
				var validateResponse =
					await _viewModelHelper.ExecuteFunctionPassingSharedState(
						SharedFunction.RecipeMultiblendValidateCanSetRecipeCompositionState,
						validateArgs);

				var canSetResult =
					validateResponse.Result
						.Json
						.FromJson<RecipeMultiblendValidateCanSetRecipeCompositionStateResult>();

				// A count mismatch means some recipes were refused, for example 5 requested and 3
				// allowed; the warning is shown but the 3 allowed recipes are still changed.
				if (canSetResult.AllowedRecipesTypedIds.Count != recipeTypedIds.Count)
				{
					var limitedInSubrecipesToken =
						BestmixToken.MsgBox_Multiblend_CannotSelectManualIfRecipeContainsOptimizableSubRecipes;

					DialogProvider.ShowMessageBox(
						this,
						limitedInSubrecipesToken,
						BestmixToken.MsgBox_Multiblend_RecipeComposition_Title,
						MsgBoxButton.None,
						MsgBoxImage.Warning);
				}

				// No allowed recipes
				if (!canSetResult.AllowedRecipesTypedIds.Any())
					return;

				// 2. Set allowed recipes
				var setArgs =
					new RecipeMultiblendSetRecipeCompositionStateArg(
						canSetResult.AllowedRecipesTypedIds.ToList(),
						newCompositionState.Name);

				// The response of the set call is not checked before the rows are updated.
				await _viewModelHelper.ExecuteFunctionPassingSharedState(
					SharedFunction.RecipeMultiblendSetRecipeCompositionState,
					setArgs);

				// ToList fixes the row set before any CompositionStateName is changed in the loop.
				foreach (var row in rowsToChange.ToList())
				{
					if (canSetResult.AllowedRecipesTypedIds.Contains(row.FormulaTypedId))
					{
						row.CompositionStateName = newCompositionState.Name;
						AfterRowCompositionStateSet(row, newCompositionState);
					}
				}
			},

			compositionStates,
			LookupType.Enum
		);

		await DialogProvider.ShowDialog(vm);
	}

	/// <summary>
	/// Resets the row's optimization status to Loaded while keeping its optimization type, tells
	/// listeners which field changed and to what value, and marks the recipe dirty for its
	/// composition state.
	/// </summary>
	private void AfterRowCompositionStateSet(
		RecipeMultiblendRecipeOverviewRow row,
		BestmixFormulaCompositionState newCompositionState)
	{
		row.SetOptimizationStatus(
			BestmixFormulaOptimizationStatus.Loaded,
			row.OptimizationType);

		MainFormulaValueEdited?.Invoke(
			this,
			new MainFormulaValueChangedEventArgs(
				row.FormulaTypedId,
				nameof(row.CompositionStateName),
				newCompositionState.Name));

		_viewModelHelper.ChangeManagement.RecipeChanges.MakeDirty(
			row.FormulaTypedId.Id,
			FormulaChanges.CompositionState);
	}

	/// <summary>
	/// Orders the buttons as plus, filter, actions; the actions items come from FormulasContext at
	/// call time and are null when that context is null.
	/// </summary>
	public void CreateAndSetFormulasButtons()
	{
		// -------------------------
		// 1. Actions button (grid actions)
		// -------------------------
		var actionsButton = new NorrorelMenuButton(
			NorrorelTranslateToken.Button_Actions,
			NorrorelImage.Dots,
			command: null,
			hasAccess: () => true)
		{
			Items = FormulasContext?.ContextMenuItems
		};

		ActionsButton = actionsButton;

		// -------------------------
		// 2. Filter button
		// -------------------------
		FilterButton = CreateMultiblendFilterButton();
		// FilterEdited is called once on the new context, as OnForecastFilterFieldEdited does
		// after every forecast edit.
		FilterButton.Filtercontext.FilterEdited();

		// -------------------------
		// 3. Plus button (optional)
		// -------------------------
		var plusButton = CreatePlusButton();

		// -------------------------
		// 4. Build final button set
		// -------------------------
		if (plusButton == null)
		{
			// Without a plus button only the filter and actions buttons are shown.
			FormulasButtons = new NorrorelMenuItemCollection
			{
				FilterButton,
				ActionsButton
			};

			return;
		}

		FormulasButtons = new NorrorelMenuItemCollection
		{
			plusButton,
			FilterButton,
			ActionsButton
		};
	}

	private NorrorelMenuItem CreatePlusButton()
	{
		// Gives a label such as "Add recipe", with the domain type name lowered to suit the UI
		// language's capitalization.
		var translatedValue = BestmixDomainType.Recipe.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization();

		var translateToken = BestmixToken.UILabel_Add.WithParams(translatedValue);

		// 2. Build the searchable flyout view model
		var searchableFlyoutViewModel = SelectModelsFromSearchableFlyoutViewModelBuilder
			.Create<RecipeMultiblendListRecipeWrapper>(
				listItemsProvider: async () => await GetFormulaListRecipeWrappers(),
				selectGridOptions: new SelectGridOptions(),
				parentViewModel: this);

		searchableFlyoutViewModel.Filter = CreateSelectFilter();

		// The flyout lists only recipe wrappers whose ActiveVersion is true, on top of the filter
		// from CreateSelectFilter.
		searchableFlyoutViewModel.FlyoutFilter =
			new NorrorelFilter<RecipeMultiblendListRecipeWrapper>(
				filterProperty: x => x.ActiveVersion,
				NorrorelFilterOperator.Equal,
				true);

		// Each call builds a new flyout and subscribes this handler to it.
		searchableFlyoutViewModel.EntitiesSelected += OnRecipesToAddSelected;

		// 3. Build the NorrorelPlusButton using the builder
		var plusButton = NorrorelPlusButtonBuilder.Create(
			translateToken,
			searchableFlyoutViewModel);

		return plusButton;
	}

	/// <summary>
	/// Flow: an empty selection stops; validation errors show a message and stop; existing
	/// snapshots must be confirmed for deletion; then the add runs and only the recipes it loaded
	/// are passed on.
	/// </summary>
	private async void OnRecipesToAddSelected(object sender, EntitiesSelectedEventArgs args)
	{
		var formulaIds = args.Entities.Select(x => x.Id).ToList();

		if (!formulaIds.Any())
			return;


		var responseFunctionAddValidation = await _viewModelHelper.ExecuteFunctionPassingSharedState(
				SharedFunction.RecipeMultiblendExecuteValidationForAddRecipe,
				new FunctionArgument()
				.WithIntList(formulaIds));

		var result = responseFunctionAddValidation.Result.Json.FromJson<RecipeMultiblendGenericValidationResult>();

		if (result.HasErrors)
		{
			// Only the first error token is shown, even when the validation reports several.
			var token = NorrorelTranslateToken.GetByName(result.ErrorTokenNames.First());

			DialogProvider.ShowMessageBox(this, token,
				BestmixToken.UiLabel_AddRecipe, MsgBoxButton.None, MsgBoxImage.Error);
		}
		else
		{
			var contexts = _viewModelHelper.GetSnapshotContexts();

			if (contexts.Any())
			{
				var result2 = DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_AllPreviousSnapshotsWillBeDeleted,
					BestmixToken.MsgBox_DeleteSnapshotsTitle, MsgBoxButton.OkCancel, MsgBoxImage.Information);

				// Choosing Cancel keeps the snapshots and adds nothing.
				if (result2 == true)
					_viewModelHelper.OnRemoveSnapshots();
				else
					return;
			}

			// The validated ids are added first; AddedFormulasToMultiblend then receives only the
			// recipes of the selected entities that the add reported as loaded.
			var addedRecipeIds = await AddRecipesToMultiblend(formulaIds);

			// Null means the lock check removed the ids, the add failed or no recipe was loaded.
			if (addedRecipeIds == null)
				return;

			// For selected ids 10, 11 and 12 with loaded ids 10 and 12, only the recipes of 10 and
			// 12 are passed on.
			await AddedFormulasToMultiblend(
				args.Entities.Where(x => addedRecipeIds.Contains(x.Id))
					.Cast<RecipeMultiblendListRecipeWrapper>().Select(w => w.Recipe));
		}
	}

	/// <summary>
	/// Returns the loaded recipe ids, or null when the lock check returns true, the add response
	/// fails or nothing was loaded.
	/// </summary>
	private async Task<List<int>> AddRecipesToMultiblend(List<int> formulaIds)
	{
		List<int> addedRecipeIds = null;

		var response = await _viewModelHelper.ExecuteFunctionPassingSharedState(
					SharedFunction.RecipeMultiblendAddRecipes,
					new FunctionArgument().WithIntList(formulaIds));

		//Shows MUDC message box also in case no conflicts are present. This is not standard lock behaviour, but for add recipes it is.
		if (await _parentLockViewModelHelper.ShowMudcOnConflictingLocks(EntityLockActionType.AddingRecipeToProject))
		{
			// The lock check runs after the add call whatever its outcome; when it returns true
			// all requested ids are taken out of the collections and the parent view model is
			// told.
			await RemoveIdsFromCollections(formulaIds);
			await ParentViewModel.OnAfterFormulasRemoved();
		}
		else if (response.Success)
		{
			var addFunctionResult = response.Result.Json.FromJson<RecipeMultiblendAddRecipesResult>();

			if (addFunctionResult.LoadedRecipeIds.Any())
			{
				addedRecipeIds = addFunctionResult.LoadedRecipeIds;

				// The after-add function receives every requested id, not only the loaded ones.
				await _viewModelHelper.ExecuteFunctionPassingSharedState(
					SharedFunction.RecipeMultiblendAfterProjectFormulasAdded,
					new RecipeMultiblendAfterProjectFormulasAddedArg(formulaIds));
				// Marks the data-for-optimization project phase dirty so that the added recipes
				// count as a change.
				_viewModelHelper.ChangeManagement.ProjectPhase.MakeDirty(FormulaProjectPhase.DataForOptimization);

			}
		}

		return addedRecipeIds;
	}


	/// <summary>
	/// Forecast is a single-choice OR filter seeded from FilterForecastName; optimization status is
	/// a multi-choice AND filter seeded from FilterOptimizationStatusValues, so a rebuilt button
	/// starts from the current choices.
	/// </summary>
	private NorrorelMenuFilterButton CreateMultiblendFilterButton()
	{
		var filterDropdownContext = new NorrorelFilterDropdownContext();

		// 1. Filters
		filterDropdownContext.AddEnumFilterCheckFieldsOr(
			enumList: BestmixForecastFilter.GetAll(),
			defaultValue: BestmixForecastFilter.GetByName(FilterForecastName),
			selectionHeaderToken: BestmixToken.Field_Forecast,
			onFilterFieldUserEdited: OnForecastFilterFieldEdited);

		filterDropdownContext.AddEnumFilterCheckFieldsAnd(
			enumList: MultiblendFormulaOptimizationStatusFilter.GetAll(),
			defaultValues: new HashSet<MultiblendFormulaOptimizationStatusFilter>(FilterOptimizationStatusValues),
			selectionHeaderToken: BestmixToken.Field_OptimizationStatus,
			onFilterFieldsUserEdited: OnOptimizationStatusFilterFieldEdited);


		// 2. Default values
		filterDropdownContext.DefaultFilterValues.Add(BestmixForecastFilter.AllVersions);
		filterDropdownContext.DefaultFilterValues.Add(MultiblendFormulaOptimizationStatusFilter.AllVersions);

		// 3. Selected filter values (UI persistence)
		FilterForecastToken = BestmixToken.Field_Forecast;
		FilterOptimizationStatusToken = BestmixToken.Field_OptimizationStatus;

		// Each token gets an empty list first so the following lines can index it.
		filterDropdownContext.SelectedFilterValues.Add(FilterForecastToken, []);
		filterDropdownContext.SelectedFilterValues.Add(FilterOptimizationStatusToken, []);

		filterDropdownContext.SelectedFilterValues[FilterForecastToken].Add(FilterForecastName);

		filterDropdownContext.SelectedFilterValues[FilterOptimizationStatusToken]
			.AddRange(FilterOptimizationStatusValues.Select(x => x.Name));

		// 4. Keep the context
		RecipeMultiblendFormulaFilterDropdownContext = filterDropdownContext;

		// 5. Create button
		var filterButton = new NorrorelMenuFilterButton(RecipeMultiblendFormulaFilterDropdownContext);

		return filterButton;
	}

	/// <summary>
	/// Forecast is single-choice, so the stored value is cleared before the new name is added;
	/// FormulasButtons must already hold a filter button, or First throws.
	/// </summary>
	private Task OnForecastFilterFieldEdited(FilterArgs arg)
	{
		FilterForecastName = arg.FilterFieldName;
		RecipeMultiblendFormulaFilterDropdownContext.SelectedFilterValues[FilterForecastToken].Clear();
		RecipeMultiblendFormulaFilterDropdownContext.SelectedFilterValues[FilterForecastToken].Add(FilterForecastName);
		FormulasButtons.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();
		ApplyFormulaFilters();
		// Nothing is awaited, so a completed task is returned.
		return Task.CompletedTask;
	}
}
