/*
 * Checks that a moisture sheet built for a freshly initialised recipe, whose one material has no
 * loading sheet row, ends up with no rows. The material is left out rather than printed empty.
 */
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Frontend.Views.ReportControls;
using Xunit;

namespace Bestmix.Tests.Reporting;

[Collection("NorrorelCatalogues")]
public class ReportMoistureSheetTests : IClassFixture<ReportingCatalogueFixture>
{
    [Fact]
    public void MoistureSheet_LeavesOutAMaterialWithoutALoadingSheetRow()
    {
        var recipe = new Recipe();
        recipe.InitializeFormula();
        var sheet = new ReportMoistureSheetControl
        {
            Formula = recipe,
            Materials = new ReportFormulaComposition { new ReportFormulaCompositionValue { CompositionValue = new CompositionValue("Ingredient", 11) } },
            Pagewidth = 1000, ColumnValueWidth = 70, ColumnSpacerWidth = 15,
        };

        sheet.Build();

        Assert.Empty(sheet.Rows);
    }
}
