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

[System.ComponentModel.DisplayName("Claim layout control")]
[System.ComponentModel.ToolboxItem(true)]
[DevExpress.XtraReports.UserDesigner.XRToolboxSubcategoryAttribute(-1, 23)]
public class ReportClaimLayoutControl : ReportLayoutControlBase
{
    [System.ComponentModel.Localizable(false)]
    [System.ComponentModel.Browsable(false)]
    override public string Text
    {
        get
        {
            var report = (LabelDataSource)Report.DataSource;
            // All three values are needed for the caption. A missing one yields a fixed
            // placeholder instead of a lookup.
            if (Report.DataSource == null || LayoutComponentId == null || ClaimSetId == null)
                return "no data";
            var claimSet = report.ListObjectRetriever.Get<Bestmix.Domain.ListObjects.ListClaimSet>((int)ClaimSetId);
            return LayoutComponent?.DescriptionOrNoDescription + " - " + claimSet?.DescriptionOrNoDescription;
        }
    }

    protected override void OnBeforePrint(System.ComponentModel.CancelEventArgs e)
    {
        base.OnBeforePrint(e);
        try
        {
            var dataSource = Report.DataSource as LabelDataSource;
            // The claim set id goes in the fifth argument, and the two slots before it are left
            // null. If LayoutComponentId or ClaimSetId is unset, the casts throw and the catch
            // shows the hint.
            var layoutComponentClaimData = dataSource.GetLayoutComponentData<LayoutComponentClaimData>((int)LayoutComponentId!, PrintSettings, null, null, (int)ClaimSetId!);

            var layoutComponent = dataSource.GetLayoutComponent(layoutComponentClaimData.LayoutComponentId);
            if (layoutComponent == null)
                return;
            var labelHtmlBuilder = new LabelHtmlBuilderClaim(layoutComponentClaimData, layoutComponent.LayoutSettingsClaim, GetOverrideStyle());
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
