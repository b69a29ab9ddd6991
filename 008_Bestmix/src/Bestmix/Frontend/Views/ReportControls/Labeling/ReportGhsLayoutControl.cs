/*
 * Report control that renders the GHS block of a label as HTML at print time. The label data
 * source supplies the GHS data for LayoutComponentId, and the matching layout component provides
 * its GHS settings. LabelHtmlBuilderGhs combines both with the override style, and SetHtml applies
 * the result. Any exception instead shows a translated prompt to complete the preview settings.
 */
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Reporting.Labeling.Builders.Html;
using System.ComponentModel;
using Norrorel.Framework.Helpers;
using Bestmix.Reporting.Common;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.Views.ReportControls.Labeling;

    [DisplayName("GHS layout control")]
    [ToolboxItem(true)]
    [DevExpress.XtraReports.UserDesigner.XRToolboxSubcategory(-1, 29)]
    public class ReportGhsLayoutControl : ReportLayoutControlBase
    {
        protected override void OnBeforePrint(System.ComponentModel.CancelEventArgs e)
        {
            base.OnBeforePrint(e);
            try
            {
                var labelDataSource = Report.DataSource as LabelDataSource;

                // Extract LayoutComponentGhsData
                var layoutComponentGhs =  labelDataSource.GetLayoutComponentData<LayoutComponentGhsData>(
                    LayoutComponentId.GetValueOrDefault(),
                    PrintSettings);
                
                // Retrieve configuration details
                var layoutComponent = labelDataSource.GetLayoutComponent(layoutComponentGhs.LayoutComponentId);
                // With no matching layout component the control keeps its previous HTML.
                if (layoutComponent == null)
                    return;

                // Generate HTML string using LabelHtmlBuilderGhs with the provided data and configuration
                var layoutGhsHtmlBuilder = new LabelHtmlBuilderGhs(layoutComponentGhs, layoutComponent.LayoutSettingsGhs, GetOverrideStyle());
                string ghsHtmlString = layoutGhsHtmlBuilder.BuildLabelString(true);

                // Set non-resizable properties with the generated HTML string
                SetHtml(ghsHtmlString);
            }
            catch
            {
                Html = BestmixToken.UiLabel_FillAllPreviewSettingsInOrderToPreview.TokenTranslatedValue.ApplyStyle(LabelStyle.DefaultStyle);
            }
        }
    }
