/*
 * Renders a label's text block. Before printing, the control fetches text data for its layout
 * component from the report's LabelDataSource and looks up the component. It builds HTML with
 * LabelHtmlBuilderText from the data, the component's text settings and the override style.
 * Exceptions show a translated hint to fill in the preview settings.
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

[System.ComponentModel.DisplayName("Text layout control")]
[System.ComponentModel.ToolboxItem(true)]
[DevExpress.XtraReports.UserDesigner.XRToolboxSubcategoryAttribute(-1, 28)]
public class ReportTextLayoutControl : ReportLayoutControlBase
{
    protected override void OnBeforePrint(System.ComponentModel.CancelEventArgs e)
    {
        base.OnBeforePrint(e);
        try
        {
            var dataSource = Report.DataSource as LabelDataSource;
            // An unset LayoutComponentId is passed as 0. A null data result or an unknown
            // component returns early and keeps the existing content, while only thrown exceptions
            // switch to the hint.
            var layoutComponentTextData = dataSource.GetLayoutComponentData<LayoutComponentTextData>(LayoutComponentId ?? 0, PrintSettings);
            if (layoutComponentTextData == null)
                return;
            var layoutComponent = dataSource.GetLayoutComponent(layoutComponentTextData.LayoutComponentId);
            if (layoutComponent == null)
                return;

            var labelHtmlBuilder = new LabelHtmlBuilderText(layoutComponentTextData, layoutComponent.LayoutSettingsText, GetOverrideStyle());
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
