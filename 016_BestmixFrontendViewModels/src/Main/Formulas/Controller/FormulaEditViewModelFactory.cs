/*
 * Builds FormulaEditViewModel tabs for material and recipe templates. Each method wraps a new
 * MaterialEditViewModel or RecipeEditViewModel for the given template and hands it, with a tab
 * manager, to FormulaEditViewModel.CreateTab. The view-mode methods pass an extra true argument to
 * CreateTab, which the edit methods leave out. The "OpenedFromOverview" methods let the tab
 * manager default to null, while the "OpenedFromTabManager" methods require the caller to supply
 * an existing one. The factory holds no state, so one instance can serve any number of calls.
 */
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Frontend.ViewModels.Main.Formulas;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.Controller
{
    public class FormulaEditViewModelFactory
	{
        // Create vm which can be used from within the overview
        public FormulaEditViewModel CreateMaterialEditViewModelOpenedFromOverview(MaterialTemplate forTemplate, OverviewWorkflowTabManager parentTabManager = null)
		{
			var vm = new MaterialEditViewModel(forTemplate);
			return FormulaEditViewModel.CreateTab(vm, parentTabManager);
		}

		/// <summary>
		/// Builds the same MaterialEditViewModel as the edit variant; only the trailing true passed
		/// to CreateTab sets this tab apart.
		/// </summary>
		public FormulaEditViewModel CreateMaterialViewModeViewModelOpenedFromOverview(MaterialTemplate forTemplate, OverviewWorkflowTabManager parentTabManager = null)
		{
			var vm = new MaterialEditViewModel(forTemplate);
			return FormulaEditViewModel.CreateTab(vm, parentTabManager, true);
		}

		public FormulaEditViewModel CreateRecipeEditViewModelOpenedFromOverview(RecipeTemplate forTemplate, OverviewWorkflowTabManager parentTabManager = null)
		{
			var vm = new RecipeEditViewModel(forTemplate);
			return FormulaEditViewModel.CreateTab(vm, parentTabManager);
		}

		/// <summary>
		/// The recipe counterpart of the material view-mode method: same RecipeEditViewModel, with
		/// the extra true argument to CreateTab.
		/// </summary>
		public FormulaEditViewModel CreateRecipeViewModeViewModelOpenedFromOverview(RecipeTemplate forTemplate, OverviewWorkflowTabManager parentTabManager = null)
		{
			var vm = new RecipeEditViewModel(forTemplate);
			return FormulaEditViewModel.CreateTab(vm, parentTabManager, true);
		}

        // Create vm which can be used from one another tabs
        public FormulaEditViewModel CreateMaterialEditViewModelOpenedFromTabManager(MaterialTemplate forTemplate, OverviewWorkflowTabManager existingTabManager)
        {
            var vm = new MaterialEditViewModel(forTemplate);
            return FormulaEditViewModel.CreateTab(vm, existingTabManager);
        }

        /// <summary>
        /// Matches CreateMaterialViewModeViewModelOpenedFromOverview, except that the tab manager
        /// has no default and must be supplied.
        /// </summary>
        public FormulaEditViewModel CreateMaterialViewModeViewModelOpenedFromTabManager(MaterialTemplate forTemplate, OverviewWorkflowTabManager existingTabManager)
        {
            var vm = new MaterialEditViewModel(forTemplate);
            return FormulaEditViewModel.CreateTab(vm, existingTabManager, true);
        }

        public FormulaEditViewModel CreateRecipeEditViewModelOpenedFromTabManager(RecipeTemplate forTemplate, OverviewWorkflowTabManager existingTabManager)
        {
            var vm = new RecipeEditViewModel(forTemplate);
            return FormulaEditViewModel.CreateTab(vm, existingTabManager);
        }

        public FormulaEditViewModel CreateRecipeViewModeViewModelOpenedFromTabManager(RecipeTemplate forTemplate, OverviewWorkflowTabManager existingTabManager)
        {
            var vm = new RecipeEditViewModel(forTemplate);
            return FormulaEditViewModel.CreateTab(vm, existingTabManager, true);
        }
    }
}
