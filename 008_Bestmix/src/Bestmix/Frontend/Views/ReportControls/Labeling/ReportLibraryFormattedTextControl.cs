/*
 * Prints a library text entry as formatted HTML. LibraryId selects the entry. Library and Text
 * resolve it through the report's list object retriever for the designer caption. Before printing,
 * the control takes the entry's text from the product data, merges it across the print languages,
 * applies the override alignment and blanks content with no visible text. Any exception shows a
 * translated hint to fill in the preview settings.
 */
using System;
using System.Linq;
using Norrorel.Framework.Blobs.Common;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Reporting;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Reporting.Common;
using Bestmix.Reporting.Labeling.Builders.Html;
using DevExpress.Utils.Serializing;
using DevExpress.XtraReports.UI;

namespace Bestmix.Frontend.Views.ReportControls.Labeling;

[System.ComponentModel.DisplayName("Library text label formatted")]
[System.ComponentModel.ToolboxItem(true)]
[DevExpress.XtraReports.UserDesigner.XRToolboxSubcategoryAttribute(-1, 35)]
public class ReportLibraryFormattedTextControl : ReportLayoutControlBase, IReportLibraryControl
{
    /// <summary>
    /// This id is serialized with the report layout and editable in the designer. The value 0 means
    /// no entry is chosen, and Library then returns null.
    /// </summary>
    [System.ComponentModel.DisplayName("LibraryId")]
    [System.ComponentModel.Category("Library")]
    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.Bindable(false)]
    [XtraSerializableProperty]
    public int LibraryId { get; set; }

    [System.ComponentModel.Browsable(false)]
    public Bestmix.Domain.ListObjects.ListLibrary? Library
    {
        get
        {
            var report = (LabelDataSource)Report.DataSource;
            if (Report.DataSource == null || LibraryId == 0)
                return null;
            return report.ListObjectRetriever.Get<Bestmix.Domain.ListObjects.ListLibrary>(LibraryId);
        }
    }

    [System.ComponentModel.Browsable(false)]
    override public string Text
    {
        get => Library?.DescriptionOrNoDescription ?? "No data";
    }

    protected override void OnBeforePrint(System.ComponentModel.CancelEventArgs e)
    {
        base.OnBeforePrint(e);

        try
        {
            var dataSource = Report.DataSource as LabelDataSource;
            // SingleOrDefault gives null when no entry has this LibraryId and throws when several
            // do. The throw is caught and shows the hint.
            var labelLibraryInfo = dataSource?.ProductData.LabelLibraryData.SingleOrDefault(x => x.LibraryId == LibraryId);
            // Merges the entry's text for the languages in the print settings into one string.
            var value = PrintSettings.CreateConcatMultiLanguage(labelLibraryInfo?.TextContent, true);
            var labelStyle = GetOverrideStyle();
            value = value.ApplyAlignment(labelStyle.Alignment);
            // Image tags are masked so that an image-only value is not judged empty by the text
            // check below. The mask is reversed right after the check.
            value = value.Replace("<img", "[#img");
            // If the value has no visible text and no image, only markup would remain, so it is
            // cleared to an empty string.
            if(value.GetTextFromHtml().IsNullOrWhiteSpace())
                value = "";
            value = value.Replace("[#img", "<img");
            SetHtml(value);
        }
        catch
        {
            //show something in UI
            Html = BestmixToken.UiLabel_FillAllPreviewSettingsInOrderToPreview.TokenTranslatedValue.ApplyStyle(LabelStyle.DefaultStyle);
        }
    }
}
