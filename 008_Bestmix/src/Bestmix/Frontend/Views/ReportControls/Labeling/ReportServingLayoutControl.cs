/*
 * Renders a label's serving block. Before printing, the control fetches serving data for its
 * layout component, nutrient set and the nutrient set for RI from the report's LabelDataSource. It
 * looks up the component and builds HTML with LabelHtmlBuilderServing from the data, the
 * component's serving settings and the override style. Text captions the control with the
 * component and nutrient set descriptions. Any exception shows a translated hint to fill in the
 * preview settings.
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

[System.ComponentModel.DisplayName("Serving layout control")]
[System.ComponentModel.ToolboxItem(true)]
[DevExpress.XtraReports.UserDesigner.XRToolboxSubcategoryAttribute(-1, 27)]
public class ReportServingLayoutControl : ReportLayoutControlBase
{
    [System.ComponentModel.Localizable(false)]
    [System.ComponentModel.Browsable(false)]
    override public string Text
    {
        get
        {
            var report = (LabelDataSource)Report.DataSource;
            // The caption needs the data source, component and nutrient set. NutrientSetForRiId
            // plays no part in it.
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
            // The arguments are positional: the nutrient set goes third, then two null slots, then
            // NutrientSetForRiId passed without a cast. If LayoutComponentId or NutrientSetId is
            // unset, the casts throw into the catch.
            var layoutComponentServingData = dataSource.GetLayoutComponentData<LayoutComponentServingData>((int)LayoutComponentId!, PrintSettings, (int)NutrientSetId!, null, null, NutrientSetForRiId);

            var layoutComponent = dataSource.GetLayoutComponent(layoutComponentServingData.LayoutComponentId);
            if (layoutComponent == null)
                return;
            var labelHtmlBuilder = new LabelHtmlBuilderServing(layoutComponentServingData, layoutComponent.LayoutSettingsServing, GetOverrideStyle());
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
