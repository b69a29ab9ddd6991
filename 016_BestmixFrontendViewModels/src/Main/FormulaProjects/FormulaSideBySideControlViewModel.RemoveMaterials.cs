/*
 * Removes selected composition rows from the side-by-side formula view after the user confirms.
 * Removal calls SideBySideRemoveMaterials once for each concentrate group, then marks the matching
 * sub working copies as changed. An after-removal callback runs when the grid selection held
 * ingredients. UpdateNstSelection replaces the nutrient selection table, stores its id in user
 * settings and re-runs Initialize.
 */
using System.Linq.Expressions;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ButtonBar;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.FormulaProjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Interfaces;
using DevExpress.Xpf.Docking;

namespace Bestmix.Frontend.ViewModels.Main.FormulaProjects
{
    public partial class FormulaSideBySideControlViewModel : ViewModelBase, IFormulaSideBySideControlViewModel, IHasEntity<SideBySide>, IHasNutrientSelectionTable, ICanHaveMultipleViews
    {

        public async Task RemoveMaterials(NorrorelObservableCollection<SideBySideCompositionRow> selection)
        {
            // This reads the grid's current selection rather than the passed selection. It is
            // captured before the selection is cleared further down, because the final callback
            // depends on it.
            var hasIngredients = CompositionGridContext.SelectedItems.Any(x => x.IsIngredient);
            if (!selection.Any())
                return;

            var result = DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_RemoveMaterials, BestmixToken.MsgBox_RemoveMaterialsTitle);
            // Only an explicit true continues, so a false or null answer cancels the removal.
            if (result != true)
                return;
             
            using (WaitCursor.CreateWaitCursor())
            using (new BusyIndicator(this,CompositionGridContext))
            {
                // Rows are grouped by IsConcentrate so that each API call carries a single
                // concentrate flag. A selection that mixes both kinds results in two calls.
                foreach (var g in selection.GroupBy(x => x.IsConcentrate))
                {
                    // Each argument carries the group's material ids, the two automatic-run flags,
                    // the currently visible formula ids, the group's concentrate flag and the
                    // project's changed prices.
                    var a = new SideBySideRemoveMaterialsArg(g.Select(x => x.MaterialTypedId).ToList(), new List<bool?>( [AutomaticRunEvaluationEquation, AutomaticRunFinancialEquation]), _currentlyVisibleFormulaIds, g.Key, Project.Materials.ChangedPrices());
                    await ExecuteFunction(ApiFunction.SideBySideRemoveMaterials, Entity, a);
                }

                Project.SubWorkingCopies.Where(x => x.DomainTypeName == Entity.FormulaDomainTypeName).ForEach(x => x.HasChanges = true);
            }
            // The grid selection is cleared only after the wait cursor and busy indicator have
            // been released.
            CompositionGridContext.SelectedItems.Clear();
            
            // The callback is awaited with a null-forgiving operator, so it must be set whenever
            // ingredients can be removed.
            if (hasIngredients)
                await _onAfterIngredientRemoved!();
        }

        public async Task UpdateNstSelection(Bestmix.Domain.ListObjects.ListNutrientSelectionTable? nutrientSelectionTable)
        {
            NutrientSelectionTable = nutrientSelectionTable;

            if (nutrientSelectionTable != null)
            {
                // The full table is fetched by the list entry's id, and a null selection clears it
                // instead.
                FullNutrientSelectionTable = await ApiClient.Get<NutrientSelectionTable>(nutrientSelectionTable.Id);
            }
            else
            {
                FullNutrientSelectionTable = null;
            }

            // The id is stored as a string, or as null when the selection is cleared, so the
            // choice persists. Initialize then reloads the view with the new table.
            UserSettingsService.Data.SetValueForKey(FormulaAnalysisNstSettingKey.Name, nutrientSelectionTable?.Id.ToString());
            await Initialize();
        }
    }
}
