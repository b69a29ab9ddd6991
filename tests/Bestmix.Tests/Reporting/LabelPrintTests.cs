using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Reporting.Helpers;
using Bestmix.Tests.ApiClient;
using Bestmix.Tests.Business;
using DevExpress.XtraPrinting;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Blobs.Common;
using Norrorel.Framework.NorrorelEnums;
using Xunit;

namespace Bestmix.Tests.Reporting;

// The catalogues and the current application are process-wide; the classes that use them run one after another.
[Collection("NorrorelCatalogues")]
public class LabelPrintTests : IClassFixture<ReportingCatalogueFixture>
{
    private const int English = 1, TextComponentId = 7;

    // A label layout as the designer saves it: a static title, a label bound to the product code, the
    // labelling field control bound to the product description and a text layout component.
    private const string Layout = """
        <?xml version="1.0" encoding="utf-8"?>
        <XtraReportsLayoutSerializer Name="RecipeLabel" PageWidth="400" PageHeight="300">
          <Bands>
            <Item1 ControlType="DetailBand" Name="Detail">
              <Controls>
                <Item1 ControlType="XRLabel" Name="Title" Text="Recipe label" />
                <Item2 ControlType="XRLabel" Name="ProductCode">
                  <ExpressionBindings>
                    <Item1 EventName="BeforePrint" PropertyName="Text" Expression="[Product.Code]" />
                  </ExpressionBindings>
                </Item2>
                <Item3 ControlType="Bestmix.Frontend.Views.ReportControls.Labeling.ReportLabelingProductFieldControl, Bestmix.Reporting" Name="ProductDescription">
                  <ExpressionBindings>
                    <Item1 EventName="BeforePrint" PropertyName="Value" Expression="[Product.Description]" />
                  </ExpressionBindings>
                </Item3>
                <Item4 ControlType="Bestmix.Frontend.Views.ReportControls.Labeling.ReportTextLayoutControl, Bestmix.Reporting" Name="StorageText" LayoutComponentId="7" />
              </Controls>
            </Item1>
          </Bands>
        </XtraReportsLayoutSerializer>
        """;

    [Fact]
    public void RecipeLabelPreview_PrintsTheCodeDescriptionAndTextOfTheProduct()
    {
        var productData = new LabelProductData
        {
            Code = "LF-100",
            Description = new LabelLocaleValues([new LocaleValue(English, "Layer feed")]),
            HasLayoutComponents = true,
            LayoutComponents = { [TextComponentId] = new LayoutComponent { LayoutSettingsText = new LayoutSettingsText { UseFontFromName = LayoutComponentUseFontFrom.Component.Name } } },
            LayoutComponentDataCache = new LayoutComponentDataCache
            {
                TextData = [new LayoutComponentTextData { LayoutComponentId = TextComponentId, Content = new() { [English] = "Store cool and dry" }, PrintSettings = new LabelPrintSettings(English) }],
            },
        };
        var recipeLabel = new RecipeLabel { LanguageId = English, LabelAndProductDeviatingData = new LabelProductAndDeviatingData(productData, new LabelDeviatingData()) };
        var labelDefinition = new LabelDefinition { Layout = new LabelDefinitionLayout { Xml = Layout }, PrintSettings = new LabelPrintSettings(English) };

        // The recipe label preview as the label wizard makes it: the data source is built locally, then printed.
        var restore = UseListCache();
        try
        {
            new LabelRawDataHelper(null, false, [], null).PrepareRecipeLabelPreview(recipeLabel, labelDefinition);
            var prnx = new PrnxPdfHelper().GetPrnxFromLabelDefinitionAndDataSource(recipeLabel.CachedLabelDefinition, recipeLabel.CachedLabelDefinition.DataSource);

            Assert.Equal(["Recipe label", "LF-100", "Layer feed", "Store cool and dry"], PrintedLines(prnx));
        }
        finally
        {
            restore();
        }
    }

    /// <summary>Gives the current application a list cache (the label data source takes it); returns how to set the former one back.</summary>
    private static Action UseListCache()
    {
        NorrorelApiClientTests.EnsureCurrentApplication();
        var application = NorrorelApplication.CurrentApplication;
        var former = application.GetListObjectCache;
        void Set(Func<Norrorel.Framework.ApiInterfaces.IListObjectCache> cache) =>
            NorrorelApplication.SetCurrentApplication(application, application.Domain, application.BestmixEnvironmentConfiguration, application.ApiClient, cache);
        Set(() => new FormulaOptimizeTests.Lists());
        return () => Set(former);
    }

    /// <summary>Reads the printed document back, as the preview loads it, and lists its printed lines.</summary>
    private static string[] PrintedLines(string prnxBase64)
    {
        var printingSystem = new PrintingSystemBase();
        printingSystem.LoadDocument(new MemoryStream(Convert.FromBase64String(prnxBase64)));
        var path = Path.GetTempFileName();
        try
        {
            printingSystem.ExportToText(path);
            return File.ReadAllLines(path).Select(x => x.Trim('\u200B', ' ')).Where(x => x.Length > 0).ToArray();
        }
        finally
        {
            File.Delete(path);
        }
    }
}
