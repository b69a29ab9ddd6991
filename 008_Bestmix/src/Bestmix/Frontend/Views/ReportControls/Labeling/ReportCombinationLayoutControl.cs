/*
 * Renders a label's claim block into the report. Before printing, the control fetches claim data
 * for its layout component and claim set from the report's LabelDataSource. It looks up the layout
 * component and builds HTML with LabelHtmlBuilderClaim from that data, the component's claim
 * settings and the override style. Text gives the designer caption from the component and claim
 * set descriptions. A failure anywhere in rendering shows a translated hint to fill in the preview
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

[System.ComponentModel.DisplayName("Combination layout control")]
[System.ComponentModel.ToolboxItem(true)]
[DevExpress.XtraReports.UserDesigner.XRToolboxSubcategoryAttribute(-1, 25)]
public class ReportCombinationLayoutControl : ReportLayoutControlBase
{
    protected override void OnBeforePrint(System.ComponentModel.CancelEventArgs e)
    {
        base.OnBeforePrint(e);
        try
        {
            // The pattern match leaves the control untouched when the report's data source is not
            // a LabelDataSource, instead of throwing into the catch.
            if (Report.DataSource is LabelDataSource dataSource)
            {
                // An unset LayoutComponentId is passed as 0, so no cast can throw here. A null
                // result ends rendering and keeps the current content.
                var layoutComponentCombinationData = dataSource.GetLayoutComponentData<LayoutComponentCombinationData>(LayoutComponentId ?? 0, PrintSettings);

                if (layoutComponentCombinationData == null)
                    return;
                var layoutComponent = dataSource.GetLayoutComponent(layoutComponentCombinationData.LayoutComponentId);
                if (layoutComponent == null)
                    return;
                // Unlike the other label builders, this one receives the whole layout component
                // and delegates to GetLayoutComponent and GetManualHtml. It can call back into the
                // data source while building.
                var labelHtmlBuilder = new LabelHtmlBuilderCombination(layoutComponentCombinationData, layoutComponent, dataSource.GetLayoutComponent, dataSource.GetManualHtml, GetOverrideStyle());
                var html = labelHtmlBuilder.BuildLabelString(true);
                SetHtml(html);
            }
        }
        catch
        {
            //show something in UI
            Html = BestmixToken.UiLabel_FillAllPreviewSettingsInOrderToPreview.TokenTranslatedValue.ApplyStyle(LabelStyle.DefaultStyle);
        }
    }
}
