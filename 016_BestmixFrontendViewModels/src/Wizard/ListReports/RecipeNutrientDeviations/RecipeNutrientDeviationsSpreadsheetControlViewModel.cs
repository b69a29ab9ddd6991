/*
 * Spreadsheet step of the recipe nutrient deviations report. On activation it rebuilds the data
 * sheets through a preview helper and keeps that helper's raw rows. On finish, if the option and
 * permission allow, it replaces the configured recipe selection with the recipes whose limit was
 * exceeded, then runs the normal finish. OnFinish reads the rows kept by OnActivated, so it relies
 * on that step having built them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Frontend.Attributes;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Frontend.ViewModels.Wizard.Generic;

namespace Bestmix.Frontend.ViewModels.Wizard.ListReports.RecipeNutrientDeviations;

[UseViewFrom(typeof(SpreadsheetControlViewModel<>))]
public sealed class RecipeNutrientDeviationsSpreadsheetControlViewModel : SpreadsheetControlViewModel<SharedRecipeNutrientDeviations>
{
    #region Fields

    private List<ReportRecipeNutrientDeviationRow> _rawRecipeNutrientDeviationRows;

    #endregion
    #region Constructor

    public RecipeNutrientDeviationsSpreadsheetControlViewModel(SharedRecipeNutrientDeviations spreadsheetState) : base(spreadsheetState)
    {
    }

    #endregion
    #region Methods

    public override async Task OnActivated()
    {
        // Sheets are rebuilt only when the selection or settings changed, so revisiting the page
        // keeps the earlier sheets and rows.
        if (!SpreadsheetState.IndividualSelectionChanged && !SpreadsheetState.HasPendingChanges)
        {
            return;
        }

        var helper = new RecipeNutrientDeviationsPreviewHelper(this, SpreadsheetState);

        AddDataSheetsToLayout(await helper.CreateDataSheets());
        _rawRecipeNutrientDeviationRows = helper.RawRecipeNutrientDeviationRows;
    }

    public override async Task<bool> OnFinish()
    {
        var configuration = SpreadsheetState.Configuration;
        if (configuration.Settings.UpdateRecipesWithExceedingDeviations && Permissions.HasFunctionPermission(BestmixFunctionPermission.Wizard_SaveConfiguration))
        {
            var recipeSelectionId = configuration.Settings.RecipeSelectionId;

            // Pages are synced first; then only rows flagged LimitExceeded contribute ids, and
            // ToHashSet drops repeats, so three rows for one recipe give one id.
            await Wizard.SyncPages(true);

            var recipeIdsToSave = _rawRecipeNutrientDeviationRows.Where(x => x.LimitExceeded).Select(x => x.RecipeId).ToHashSet();

            var recipeSelection = await ApiClient.Open<Selection>(recipeSelectionId!.Value);
            // ReplaceAll overwrites the selection's entity ids rather than adding to them.
            recipeSelection.Selections.EntityIds.ReplaceAll(recipeIdsToSave);

            // The selection is closed even when saving throws, so it is not left open.
            try
            {
                await ApiClient.Save(recipeSelection);
            }
            finally
            {
                await ApiClient.Close(recipeSelection);
            }
        }

        return await base.OnFinish();
    }

    #endregion
}
