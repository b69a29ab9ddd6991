/*
 * Renders a label's compendium block. Before printing, the control fetches compendium data for its
 * layout component from the report's LabelDataSource and looks up the component. It builds HTML
 * with LabelHtmlBuilderCompendium from the data, the component's compendium settings and the
 * override style. Any exception shows a translated hint to fill in the preview settings.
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

[System.ComponentModel.DisplayName("Compendium layout control")]
[System.ComponentModel.ToolboxItem(true)]
[DevExpress.XtraReports.UserDesigner.XRToolboxSubcategoryAttribute(-1, 31)]
public class ReportCompendiumLayoutControl : ReportLayoutControlBase
{
    protected override void OnBeforePrint(System.ComponentModel.CancelEventArgs e)
    {
        base.OnBeforePrint(e);
        try
        {
            // For any other data source type the as-cast yields null. The next call then throws,
            // and the catch shows the hint.
            var dataSource = Report.DataSource as LabelDataSource;
            // An unset LayoutComponentId is passed as 0. If the returned data is null, reading its
            // LayoutComponentId throws into the catch.
            var layoutComponentCompendiumData = dataSource.GetLayoutComponentData<LayoutComponentCompendiumData>(LayoutComponentId ?? 0, PrintSettings);

            var layoutComponent = dataSource.GetLayoutComponent(layoutComponentCompendiumData.LayoutComponentId);
            if (layoutComponent == null)
                return;
            var labelHtmlBuilder = new LabelHtmlBuilderCompendium(layoutComponentCompendiumData, layoutComponent.LayoutSettingsCompendium, GetOverrideStyle());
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
