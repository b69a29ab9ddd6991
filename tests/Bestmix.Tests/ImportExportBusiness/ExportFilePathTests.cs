using System.Text.RegularExpressions;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.ImportExport.Business.Exporters;
using Bestmix.ImportExport.Domain.DomainObjects;
using Norrorel.Framework.Core;
using Norrorel.Framework.Session;
using Xunit;

namespace Bestmix.Tests.ImportExportBusiness;

/// <summary>
/// Each exported production order is written to the configured export file, whose placeholders the
/// exporter fills from the order and the signed-in user.
/// </summary>
[Collection("NorrorelCatalogues")]
public class ExportFilePathTests : IClassFixture<ExportExecutorFixture>
{
    static ProductionOrderExporter InitializedExporter()
    {
        var context = new NorrorelClientContext { Session = new NorrorelSession { UserFullname = "Ann Lee" } };
        var exporter = new ProductionOrderExporter(new List<ProductionOrderSharedState>());
        exporter.Initialize(new BestmixSharedBusinessServices(ExportExecutorFixture.Services(context)), new());
        return exporter;
    }

    [Fact]
    public void ExportFile_TakesTheOrdersCodesTheUserAndTheDate()
    {
        var exporter = InitializedExporter();
        var order = new ImportExportProductionOrder { ProductionOrderCode = "PO/7", SiteCode = "S1", ProductCode = "P1" };

        var path = exporter.ApplyPlaceholders<ProductionOrder, ImportExportProductionOrder>("%Date%_%code%_%SiteCode%_%ProductCode%%ProductSiteCode%_%Name%.json", order, null);

        // Characters a file name cannot hold are dropped, placeholders match in any case, and a
        // code the order lacks leaves nothing behind.
        Assert.Matches(new Regex(@"^\d{8}_PO7_S1_P1_Ann Lee\.json$"), path);
    }

    [Fact]
    public void ExportFile_OnlyForProductionOrders()
    {
        var exporter = InitializedExporter();

        Assert.Throws<ArgumentException>(() => exporter.ApplyPlaceholders<ProductionOrder, ImportExportRecipeMultiblend>("%Code%.json", new ImportExportRecipeMultiblend(), null));
        // Without a configured export file there is nothing to fill.
        Assert.Null(exporter.ApplyPlaceholders<ProductionOrder, ImportExportProductionOrder>(null, new ImportExportProductionOrder(), null));
    }
}
