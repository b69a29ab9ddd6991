/*
 * Renders a label's composition block, preferring manually entered HTML. Before printing, the
 * control checks the data source's cache of manual composition HTML for an entry matching its
 * component and the print languages, and prints that entry unchanged if found. Otherwise it
 * fetches composition data, looks up the layout component and builds HTML with
 * LabelHtmlBuilderComposition. Any exception shows a translated hint to fill in the preview
 * settings.
 */
using Bestmix.Domain;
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

[System.ComponentModel.DisplayName("Composition layout control")]
[System.ComponentModel.ToolboxItem(true)]
[DevExpress.XtraReports.UserDesigner.XRToolboxSubcategoryAttribute(-1, 24)]
public class ReportCompositionLayoutControl : ReportLayoutControlBase
{
    protected override void OnBeforePrint(System.ComponentModel.CancelEventArgs e)
    {
        base.OnBeforePrint(e);
        try
        {
            var dataSource = Report.DataSource as LabelDataSource;
            // The dictionary is only searched when it has entries. On a hit, the manual HTML is
            // printed as stored and the builder path is skipped entirely.
            if (dataSource.ProductData.LayoutComponentDataCache.ManualCompositionComponentsDictionary.IsNotNullOrEmpty())
            {
                // The key pairs the component id (0 when unset) with the language ids of the print
                // settings. The same component can therefore have a different manual entry for
                // each language selection.
                var key = new ManualCompositionComponentsKey(LayoutComponentId ?? 0, PrintSettings.GetLanguageIds());
                var componentHtml = dataSource.ProductData.LayoutComponentDataCache.ManualCompositionComponentsDictionary.GetValueForKey(key);
                if (componentHtml != null)
                {
                    SetHtml(componentHtml);
                    return;
                }
            }

            // This line is reached when there are no manual entries or none matches the key.
            var layoutComponentCompositionData = dataSource.GetLayoutComponentData<LayoutComponentCompositionData>(LayoutComponentId ?? 0, PrintSettings);

            var layoutComponent = dataSource.GetLayoutComponent(layoutComponentCompositionData.LayoutComponentId);
            if (layoutComponent == null)
                return;
            var labelHtmlBuilder = new LabelHtmlBuilderComposition(layoutComponentCompositionData, layoutComponent.LayoutSettingsComposition, GetOverrideStyle());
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
