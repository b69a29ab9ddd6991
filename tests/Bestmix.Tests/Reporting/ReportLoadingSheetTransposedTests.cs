/*
 * Prints a one-row report whose detail band holds a transposed loading sheet for a one-ingredient
 * recipe with batch weights 100 to 300 kg in steps of 100. It then checks the sub-table the sheet
 * builds: one row per weight, then one blank whitespace row.
 */
using System.Dynamic;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Frontend.Views.ReportControls;
using DevExpress.XtraReports.UI;
using Norrorel.Framework.Reporting;
using Xunit;

namespace Bestmix.Tests.Reporting;

[Collection("NorrorelCatalogues")]
public class ReportLoadingSheetTransposedTests : IClassFixture<ReportingCatalogueFixture>
{
    [Fact]
    public void TransposedSheet_WhitespaceBelowTableFollowsTheLastStepOnly()
    {
        // Steps 100, 200 and 300 kg of one ingredient, amounts only, no header rows.
        var recipe = new Recipe();
        recipe.InitializeFormula();
        recipe.LoadingSheetCompositionByName = BestmixLoadingSheetCompositionBy.BatchWeight.Name;
        recipe.VisualLoadingSheetBatchWeightFrom = 100;
        recipe.VisualLoadingSheetBatchWeightTill = 300;
        recipe.VisualLoadingSheetBatchWeightStep = 100;
        recipe.LoadingSheetPrintAmounts = true;
        recipe.ReportData.ReportRecipeComposition.Add(new ReportRecipeBaseCompositionValue { CompositionValue = new CompositionValue("Ingredient", 11) });
        IDictionary<string, object?> row = new ExpandoObject();
        row["Formula"] = recipe;
        var report = new XtraReport { DataSource = new NorrorelReportDataSource { (ExpandoObject)row } };
        var band = new DetailBand();
        report.Bands.Add(band);
        var sheet = new ReportLoadingSheetTransposedControl
        {
            ShowCode = false, ShowDescription = false, ShowMaterialWeightAsFed = false, ShowMaterialWeightOnDM = false,
            InsertWhitespaceBelowTable = true,
        };
        band.Controls.Add(sheet);

        report.CreateDocument();

        // The sheet's first cell must hold exactly one control, the sub-table, or Single throws.
        var subTable = (XRTable)sheet.Rows[0].Cells[0].Controls.Single();
        // Going from 100 to 300 in steps of 100 gives 100, 200 and 300. The single-space row is
        // the whitespace, added once after the last step rather than after each.
        Assert.Equal(["100", "200", "300", " "], subTable.Rows.Select(x => x.Cells[0].Text));
    }
}
