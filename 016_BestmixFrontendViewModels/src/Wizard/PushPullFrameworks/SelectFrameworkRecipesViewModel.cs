/*
 * Recipe selection page of the push-framework wizard, built on the generic list selection page. On
 * a forward move whose chosen recipes differ from those last loaded, it fetches the frameworks
 * behind those recipes. It stores the frameworks, a recipe-id-to-framework map and the recipes by
 * id in the shared state, then raises RepopulateRecipeRows. Moving back skips all of this.
 */
using System.Linq.Expressions;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Bestmix.Domain;
using Bestmix.Domain.Enums;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.Generic;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Bestmix.Domain.ApiFunctions;
using Norrorel.Framework.Core;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.Helpers;

namespace Bestmix.Frontend.ViewModels.Wizard.PushPullFrameworks;

[UseViewFrom(typeof(SelectWithListControlPerfViewModel<>))]
public class SelectFrameworkRecipesViewModel : SelectWithListControlPerfViewModel<ListRecipe>
{
	/// <summary>
	/// Ids of the selection last loaded; the constructor starts it empty, so the first forward move
	/// with any recipe selected always loads.
	/// </summary>
	private List<int> _selectedRecipeIds;

	public SelectFrameworkRecipesViewModel(PushFrameworkSharedState sharedState,
		ConfigurationObjectIndex objectIndex,
		EntityPermission configurationEntitiesDataPermission,
		bool multiSelectFolderNavigation,
		IEnumerable<ListRecipe>? entities = null,
		NorrorelFilter<ListRecipe>? filter = null,
		INorrorelGridContext<ListRecipe>? overrideContext = null,
		NorrorelTranslateToken? domainTypeDisplayTokenOverwrite = null,
		bool mandatory = true,
		bool initializeOnEmptyList = false,
		EntityLockHelper? entityLockHelper = null,
		Func<Configuration, NorrorelFilter<ListRecipe>>? getFilterAfterConfigurationSelected = null,
		bool ignoreConfigurationSelections = false,
		bool hideFolderNavigationPane = false,
		NorrorelTranslateToken? customHeader = null,
		SelectGridOptions? gridOptions = null,
		Func<ISharedConfiguration, NorrorelObservableCollection<ListRecipe>,
				IList<NorrorelTranslateToken>, bool>
			executeCustomValidation = null,
		Configuration? defaultConfiguration = null) : base(sharedState, objectIndex, configurationEntitiesDataPermission,
		multiSelectFolderNavigation, entities, filter, overrideContext, domainTypeDisplayTokenOverwrite, mandatory,
		initializeOnEmptyList, entityLockHelper, getFilterAfterConfigurationSelected, ignoreConfigurationSelections,
		hideFolderNavigationPane, customHeader, gridOptions, executeCustomValidation, defaultConfiguration) => _selectedRecipeIds = [];

	public override async Task<bool> OnLeave(WizardPageDirection direction)
	{
		if (direction is WizardPageDirection.Forward)
		{
			// The constructor hands a PushFrameworkSharedState to the base, and this cast relies
			// on the base still exposing that object.
			var sharedState = (PushFrameworkSharedState)SharedState;
			var selectedRecipes = SharedState.Configuration.GetEntities<ListRecipe>(ObjectIndex);

			if (HasRecipeSelectionChanged(selectedRecipes))
			{
				// Every selected recipe needs a framework id, since a null one throws at Value;
				// the hash set drops repeats, so recipes on frameworks 5, 5 and 7 request just [5,
				// 7].
				var pushPullFrameworks = await ApiClient.ExecuteTypedFunction<IReadOnlyCollection<int>, List<PushPullFramework>>(
					ApiFunction.GetPushPullFrameworks, new PushPullFramework(),
					[.. selectedRecipes.Select(x => x.PushPullFrameworkId!.Value).ToHashSet()]);

				// An inner join: recipes 1→5, 2→5, 3→7 give {1: F5, 2: F5, 3: F7}. A recipe whose
				// framework is not returned gets no entry. A framework id appearing twice in the
				// response yields a duplicate recipe key, and ToDictionary throws.
				var recipePushPullFrameworkMap = selectedRecipes.Join(pushPullFrameworks,
					recipe => recipe.PushPullFrameworkId!.Value,
					pushPullFramework => pushPullFramework.Id,
					(recipe, pushPullFramework) => new { RecipeId = recipe.Id, PushPullFramework = pushPullFramework })
					.ToDictionary(x => x.RecipeId, x => x.PushPullFramework);

				sharedState.PushPullFrameworksByRecipeId = recipePushPullFrameworkMap;
				sharedState.SelectedPushPullFrameworks = pushPullFrameworks;
				// ToDictionary throws if one recipe id appears twice in the selection.
				sharedState.SelectedFrameworkRecipesById = selectedRecipes.ToDictionary(x => x.Id);
				sharedState.RepopulateRecipeRows = true;
				// The ids are stored only once the frameworks are loaded, so a failed request is
				// tried again on the next forward move with the same selection.
				_selectedRecipeIds = [.. selectedRecipes.Select(x => x.Id)];
			}
		}

		// The base page's leave logic runs in both directions and decides the result.
		return await base.OnLeave(direction);
	}

	/// <summary>
	/// Compares the current selection with the ids stored at the last successful reload, so an
	/// unchanged selection skips the reload.
	/// </summary>
	private bool HasRecipeSelectionChanged(List<ListRecipe> selectedRecipes)
	{
		// Order is ignored: stored [1, 2] and current [2, 1] have equal counts and an empty
		// Except, so no reload. An empty selection on the first forward move also counts as
		// unchanged.
		var selectedIds = selectedRecipes.Select(x => x.Id).ToList();
		if (selectedIds.Count != _selectedRecipeIds.Count || selectedIds.Except(_selectedRecipeIds).Any())
		{
			return true;
		}

		return false;
	}
}
