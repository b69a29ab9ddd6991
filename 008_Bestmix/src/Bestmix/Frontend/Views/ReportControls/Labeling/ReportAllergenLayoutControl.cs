/*
 * Report control that renders the allergen block of a label as HTML. In the designer, Text
 * summarises the chosen layout component and allergen set. Before printing, the label data source
 * supplies the allergen data for LayoutComponentId and AllergenSetId. The layout component's
 * allergen settings and the override style then drive LabelHtmlBuilderAllergens, and SetHtml
 * applies the result. Any exception along that path replaces the output with a translated prompt
 * to fill in the preview settings.
 */
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Domain.ListObjects;
using Bestmix.Reporting.Labeling.Builders.Html;
using System.ComponentModel;
using Norrorel.Framework.Helpers;
using Bestmix.Reporting.Common;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.Views.ReportControls.Labeling;

    [DisplayName("Allergen layout control")]
    [ToolboxItem(true)]
    [DevExpress.XtraReports.UserDesigner.XRToolboxSubcategory(-1, 22)]
    public class ReportAllergenLayoutControl : ReportLayoutControlBase
    {
        [Localizable(false)]
        [Browsable(false)]
        public override string Text
        {
            get
            {
                //Simple empty state
                LabelDataSource labelDataSource = (LabelDataSource)Report.DataSource;
                // Without a data source or either of the two ids, the control shows a fixed
                // placeholder instead of looking up the allergen set.
                if (Report.DataSource == null || !LayoutComponentId.HasValue || !AllergenSetId.HasValue)
                {
                    return "no data";
                }

                //Visual state
                var allergenSet = labelDataSource.ListObjectRetriever.Get<ListAllergenSet>(AllergenSetId.Value);
                // A missing layout component or allergen set leaves its side of the " - "
                // separator empty.
                return LayoutComponent?.DescriptionOrNoDescription + " - " + allergenSet?.DescriptionOrNoDescription;
            }
        }

        protected override void OnBeforePrint(CancelEventArgs e)
        {
            base.OnBeforePrint(e);
            try
            {
                //Get datasource
                var labelDataSource = Report.DataSource as LabelDataSource;

                //Extract LayoutComponentAllergensData
                var layoutComponentGhs =
                    labelDataSource.GetLayoutComponentData<LayoutComponentAllergensData>(
                        (int)LayoutComponentId,
                        PrintSettings,
                        allergenSetId: AllergenSetId.Value
                    );

                //Get config
                var layoutComponent = labelDataSource.GetLayoutComponent(layoutComponentGhs.LayoutComponentId);
                // Without a matching layout component the method returns early, and the control
                // keeps whatever HTML it already had.
                if (layoutComponent == null)
                    return;

                //Setup Layout Component
                var layoutAllergenHtmlBuilder = new LabelHtmlBuilderAllergens(layoutComponentGhs,
                    layoutComponent.LayoutSettingsAllergens, GetOverrideStyle());
                string ghsHtmlString = layoutAllergenHtmlBuilder.BuildLabelString(true);

                //Set non resizeable properties
                SetHtml(ghsHtmlString);
            }
            catch
            {
                // Reached on any exception in the block above, including an unset
                // LayoutComponentId or AllergenSetId, or a data source that is not a
                // LabelDataSource.
                Html = BestmixToken.UiLabel_FillAllPreviewSettingsInOrderToPreview.TokenTranslatedValue.ApplyStyle(
                    LabelStyle.DefaultStyle);
            }
        }
    }
