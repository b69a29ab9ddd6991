/*
 * Builds recipe and ration project edit view models that open read-only: each gets the caller's
 * tab manager and starts in view mode.
 */
using Norrorel.Framework.Frontend.Interfaces.Other;

namespace Bestmix.Frontend.ViewModels.Main.FormulaProjects
{
	public class FormulaProjectEditViewModelFactory
	{
		internal RecipeProjectEditViewModel CreateRecipeProjectViewModeViewModelOpenedFromOverview(RecipeProjectOverviewViewModel recipeProjectOverviewViewModel, ITabManager tabManager)
		{
			var viewModel = new RecipeProjectEditViewModel { TabManager = tabManager };
			// The chained assignment puts the same true value on both the view model and its
			// Controller, so they stay in view mode together.
			viewModel.IsViewMode = viewModel.Controller.IsViewMode = true;
			return viewModel;
		}

		internal RationProjectEditViewModel CreateRationProjectViewModeViewModelOpenedFromOverview(RationProjectOverviewViewModel rationProjectOverviewViewModel, ITabManager tabManager)
		{
			var viewModel = new RationProjectEditViewModel { TabManager = tabManager };
			viewModel.IsViewMode = viewModel.Controller.IsViewMode = true;
			return viewModel;
		}
	}
}
