/*
 * Keeps the multiblend formula overview grid in step with the site and dimension filters, the
 * swing-constraint setting and newly added formulas. Rows are built or refreshed by shared
 * functions that return JSON, then deserialized. Each result is also registered with the
 * view-model helper through SetOverviewRowsDict. Changing the site filter tries to keep the
 * current formula selected and then reports the selection through SelectedFormulaChanged. Filters
 * are applied last.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Extensions;
using AutoMapper;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend {
    public sealed partial class RecipeMultiblendFormulasViewModel : EditViewModelPartBase< RecipeMultiblend > {
		/// <summary>
		/// Before initialization only the filter and SelectedSiteForFilterId are set. After it, the
		/// selection is kept by FormulaTypedId. Example: a selected row with FormulaTypedId 10 and
		/// site 3 picked gives the first row with type 10 on site 3, or else the first row on site
		/// 3.
		/// </summary>
		public async Task OnAfterSiteFilterSelected(int siteId) {
			RecipeMultiblendRecipeOverviewRow selectedItemInFilteredGrid = null;
			if (IsInitialized)
			{
				if (FormulasContext.SelectedItem != null)
				{
					selectedItemInFilteredGrid = FormulasContext.SelectedItem;
					// The selection is cleared before the filter changes and reassigned below
					// against the new site.
					FormulasContext.SelectedItem = null;
				}
			}

			var filter = new NorrorelFilter< RecipeMultiblendRecipeOverviewRow >();
			// A siteId of -1 means all sites, so the filter is left without fields.
			if (siteId != -1)
			{
				filter.AddFilterField(NorrorelBooleanOperator.And, x => x.SiteId, NorrorelFilterOperator.Equal, siteId, NorrorelFilterFieldParenthesisMode.None);
			}

			FormulaSiteFilter = filter;
			SelectedSiteForFilterId = siteId;

			if (IsInitialized)
			{
				if (selectedItemInFilteredGrid != null)
				{
					FormulasContext.SelectedItem =
						Formulas.Where(x => x.FormulaTypedId == selectedItemInFilteredGrid.FormulaTypedId)
							.Where(x => SelectedSiteForFilterId == -1 || x.SiteId == SelectedSiteForFilterId)
							.FirstOrDefault(); // Recover Selectedrow
				}

				if (FormulasContext.SelectedItem == null)
				{
					FormulasContext.SelectedItem = Formulas.Where(x => SelectedSiteForFilterId == -1 || x.SiteId == SelectedSiteForFilterId).FirstOrDefault();
				}
				// This runs even when no row matches and SelectedItem stays null.
				await SelectedFormulaChanged(FormulasContext.SelectedItem);
			}
			ApplyFormulaFilters();
		}

		public async Task OnAfterDimensionFilterSelected(int dimensionId) {
			SelectedDimensionForFilterId = dimensionId;
			// The formula buttons are shown only when a specific dimension is picked, and -1 hides
			// them.
			FormulasButtonsVisible = !(SelectedDimensionForFilterId == -1);
            await SelectedFormulaControl.OnAfterDimensionFilterSelected(dimensionId);
        }

        public void OnAfterApplySwingConstraintsSettingChanged(string applySwingConstraintsSettingName) {
            SelectedFormulaControl.OnAfterApplySwingConstraintsSettingChanged(applySwingConstraintsSettingName);
            // Every row's ApplySwingConstraints display value is reset to null once the setting
            // changes.
            ClearFormulaRowsApplySwingConstraintsVisualValues();
        }

        private void ClearFormulaRowsApplySwingConstraintsVisualValues() {
            foreach (var row in Formulas) {
                row.ApplySwingConstraints = null;
            }
        }
        public void RefreshDisplayDataOnNextActivate() {
            RefreshOverviewOnNextActivate();
            SelectedFormulaControl.RefreshDisplayDataOnNextActivate();

        }

        #region Methods
        /// <summary>
        /// The whole overview is rebuilt rather than only the added rows being appended. Focus goes
        /// to the first added object's Id. The site ids of all added objects go to the parent. With
        /// an empty input, neither the parent call nor the focus change happens.
        /// </summary>
        private async Task AddedFormulasToMultiblend(IEnumerable< ListRecipe > listObjects) {
            var formulas = await BuildOverviewRows();

            Formulas = formulas;

            if (SolutionAvailable)
            {
                // This writes into the Formulas collection assigned above, so the grid shows the
                // updated rows.
                await UpdateOverviewRows(formulas);
            }

            var id = listObjects.FirstOrDefault()?.Id;
            if (id.HasValue)
            {
                var siteIds = listObjects.Select(x => x.SiteId);
                await OnAfterFormulaLoaded(id.Value, true, siteIds);
            }
        }

        private async Task OnAfterFormulaLoaded(int id, bool setFocus, IEnumerable< int > addedSiteIds) {
            await ParentViewModel.OnAfterFormulasAdded(addedSiteIds);
            if (setFocus)
            {
                // reset selected object
                FormulasContext.SelectedItem = null; // reset selected object
                // Because null is assigned first, this assignment is always a change, even when
                // the same row was selected before. It stays null if no row has that Id.
                FormulasContext.SelectedItem = Formulas.FirstOrDefault(x => x.Id == id);
            }
        }

        private async Task< RecipeMultiblendRecipeOverviewRowCollection > BuildOverviewRows()
        {
	        // This passes the helper's current dimension id and null as the function arguments.
	        var jsonResult = await _viewModelHelper.ExecuteFunctionPassingSharedState(
		        SharedFunction.RecipeMultiblendBuildFormulaOverviewRows,
		        new RecipeMultiblendBuildFormulaOverviewRowsArg(_viewModelHelper.CurrentDimensionId, null));

	        var overviewRows = jsonResult.Result.Json.FromJson<RecipeMultiblendRecipeOverviewRowCollection>();
	        _viewModelHelper.SetOverviewRowsDict(overviewRows);
	        
	        return overviewRows;
        }
		
        private async Task UpdateOverviewRows(RecipeMultiblendRecipeOverviewRowCollection overviewRows)
        {
	        var jsonResult = await _viewModelHelper.ExecuteFunctionPassingSharedState(
		        SharedFunction.RecipeMultiblendUpdateFormulaOverviewRows,
		        new RecipeMultiblendUpdateFormulaOverviewRowsArg(overviewRows, _viewModelHelper.CurrentDimensionId));

	        var updatedOverviewRows = jsonResult.Result.Json.FromJson<RecipeMultiblendRecipeOverviewRowCollection>();
	        // Updated rows are merged into the existing Formulas collection, matched by Id and
	        // applied with RowUpdater. The collection instance bound to the grid is kept rather
	        // than replaced.
	        Formulas.UpdateEntireCollection(updatedOverviewRows, x => x.Id, x=> x.Id, sourceRow => { return sourceRow; }, RecipeMultiblendRecipeOverviewRow.RowUpdater);
	        _viewModelHelper.SetOverviewRowsDict(updatedOverviewRows);
        }
        #endregion
    }
}
