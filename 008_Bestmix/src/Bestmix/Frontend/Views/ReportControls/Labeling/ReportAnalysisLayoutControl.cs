/*
 * Renders a label's analysis block into the report. Before printing, the control fetches analysis
 * data for its layout component and nutrient set from the report's LabelDataSource. It then looks
 * up the layout component and passes the data, the component's analysis settings and the override
 * style to LabelHtmlBuilderAnalysis, whose HTML becomes the control's content. Text gives the
 * designer caption as the component description and the nutrient set description. Any exception
 * while rendering replaces the content with a translated, default-styled hint asking the user to
 * fill in all preview settings.
 */
using Norrorel.Framework.Blobs.Common;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Reporting;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Reporting.Common;
using Bestmix.Reporting.Labeling.Builders.Html;
using DevExpress.XtraReports.UI;

namespace Bestmix.Frontend.Views.ReportControls.Labeling;

[System.ComponentModel.DisplayName("Analysis layout control")]
[System.ComponentModel.ToolboxItem(true)]
[DevExpress.XtraReports.UserDesigner.XRToolboxSubcategoryAttribute(-1, 21)]
public class ReportAnalysisLayoutControl : ReportLayoutControlBase
{
    [System.ComponentModel.Localizable(false)]
    [System.ComponentModel.Browsable(false)]
    override public string Text
    {
        get
        {
            var report = (LabelDataSource)Report.DataSource;
            // The caption needs a data source, a component and a nutrient set. If any of them is
            // missing, it returns a fixed placeholder before the list object retriever is called.
            if (Report.DataSource == null || LayoutComponentId == null || NutrientSetId == null)
                return "no data";
            var nutrientSet = report.ListObjectRetriever.Get<Bestmix.Domain.ListObjects.ListNutrientSet>((int)NutrientSetId);

            return LayoutComponent?.DescriptionOrNoDescription + " - " + nutrientSet?.DescriptionOrNoDescription;
        }
    }

    protected override void OnBeforePrint(System.ComponentModel.CancelEventArgs e)
    {
        base.OnBeforePrint(e);
        try
        {
            var dataSource = Report.DataSource as LabelDataSource;
            // If LayoutComponentId or NutrientSetId is unset, the null-forgiving casts throw. The
            // catch below handles that exception, so a half-configured control shows the hint
            // instead of breaking the print.
            var layoutComponentAnalysisData = dataSource.GetLayoutComponentData<LayoutComponentAnalysisData>((int)LayoutComponentId!, PrintSettings, (int)NutrientSetId!);

            var layoutComponent = dataSource.GetLayoutComponent(layoutComponentAnalysisData.LayoutComponentId);
            if (layoutComponent == null)
                return;
            var labelHtmlBuilder = new LabelHtmlBuilderAnalysis(layoutComponentAnalysisData, layoutComponent.LayoutSettingsAnalysis, GetOverrideStyle());
            var html = labelHtmlBuilder.BuildLabelString(true);
            SetHtml(html);
        }
        catch
        {
            //show something in UI
            Html = BestmixToken.UiLabel_FillAllPreviewSettingsInOrderToPreview.TokenTranslatedValue.ApplyStyle(LabelStyle.DefaultStyle);
        }
    }
}
