/*
 * Renders a label's packaging block. Before printing, the control fetches packaging data for its
 * layout component from the report's LabelDataSource and looks up the component. It builds HTML
 * with LabelHtmlBuilderPackaging from the data, the component's packaging settings and the
 * override style. Text captions the control with the component description only. Any exception
 * shows a translated hint to fill in the preview settings.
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

[System.ComponentModel.DisplayName("Packaging layout control")]
[System.ComponentModel.ToolboxItem(true)]
[DevExpress.XtraReports.UserDesigner.XRToolboxSubcategoryAttribute(-1, 32)]
public class ReportPackagingLayoutControl : ReportLayoutControlBase
{
    [System.ComponentModel.Localizable(false)]
    [System.ComponentModel.Browsable(false)]
    override public string Text
    {
        get
        {
            var report = (LabelDataSource)Report.DataSource;
            // Only a data source and a component id are needed here, because packaging has no
            // second set in its caption.
            if (Report.DataSource == null || LayoutComponentId == null)
                return "no data";
            // When the component cannot be resolved, the caption is empty rather than a
            // placeholder.
            return LayoutComponent?.DescriptionOrNoDescription ?? "";
        }
    }

    protected override void OnBeforePrint(System.ComponentModel.CancelEventArgs e)
    {
        base.OnBeforePrint(e);
        try
        {
            var dataSource = Report.DataSource as LabelDataSource;
            // An unset LayoutComponentId makes the null-forgiving cast throw. The catch then shows
            // the hint, so the print still completes.
            var layoutComponentPackagingData = dataSource.GetLayoutComponentData<LayoutComponentPackagingData>((int)LayoutComponentId!, PrintSettings);

            var layoutComponent = dataSource.GetLayoutComponent(layoutComponentPackagingData.LayoutComponentId);
            if (layoutComponent == null)
                return;
            var labelHtmlBuilder = new LabelHtmlBuilderPackaging(layoutComponentPackagingData, layoutComponent.LayoutSettingsPackaging, GetOverrideStyle());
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
