/*
 * Renders a label's conditional text block. Before printing, the control fetches conditional text
 * data for its layout component from the report's LabelDataSource and looks up the component. It
 * builds HTML with LabelHtmlBuilderConditionalText from the data, the component's conditional text
 * settings and the override style. Exceptions show a translated hint to fill in the preview
 * settings.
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

[System.ComponentModel.DisplayName("Conditional text layout control")]
[System.ComponentModel.ToolboxItem(true)]
[DevExpress.XtraReports.UserDesigner.XRToolboxSubcategoryAttribute(-1, 26)]
public class ReportConditionalTextLayoutControl : ReportLayoutControlBase
{
    protected override void OnBeforePrint(System.ComponentModel.CancelEventArgs e)
    {
        base.OnBeforePrint(e);
        try
        {
            var dataSource = Report.DataSource as LabelDataSource;
            // An unset LayoutComponentId goes in as 0. A null data result or a missing layout
            // component returns early and leaves the content as it was, while thrown exceptions
            // show the hint instead.
            var layoutComponentConditionalTextData = dataSource.GetLayoutComponentData<LayoutComponentConditionalTextData>(LayoutComponentId ?? 0, PrintSettings);
            if (layoutComponentConditionalTextData == null)
                return;
            var layoutComponent = dataSource.GetLayoutComponent(layoutComponentConditionalTextData.LayoutComponentId);
            if (layoutComponent == null)
                return;

            var labelHtmlBuilder = new LabelHtmlBuilderConditionalText(layoutComponentConditionalTextData, layoutComponent.LayoutSettingsConditionalText, GetOverrideStyle());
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
