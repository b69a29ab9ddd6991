/*
 * Report rich-text control that prints the text of one library entry, chosen by LibraryId, in the
 * report's language. In the designer, Text shows only the entry's description, or "No data". At
 * print time OnBeforePrint fetches the content through GetTextContent and
 * ReportLibraryValueHelper. RTF content is passed through unchanged, HTML is converted to RTF, and
 * content with no visible text clears the control.
 */
using System.ComponentModel;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.WpfControls.Controls.Reporting.Helpers;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Reporting;
using DevExpress.Utils.Serializing;
using DevExpress.XtraReports.UI;
using DevExpress.XtraReports.UserDesigner;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.Views.ReportControls.Labeling;
using Bestmix.Reporting.Helpers;

namespace Bestmix.Frontend.Views.ReportControls;

/// <summary>
/// A Bestmix library control showing formatted text on a report and allowing for multilingual input
/// </summary>
[ToolboxItem(true)]
[DisplayName("Library text label formatted")]
[XRToolboxSubcategory(toolboxCategory: -1, subcategory: 40)]
public class ItemReportLibraryFormattedTextControl : XRRichText, IReportLibraryControl
{
    #region Properties

    [XtraSerializableProperty]
    [Browsable(true), Bindable(false), Category("Library"), DisplayName("LibraryId")]
    public int LibraryId { get; set; }

    /// <summary>
    /// Read from the report on every access, so the printed language follows the report rather than
    /// anything stored on the control.
    /// </summary>
    [Browsable(false)]
    public int LanguageId => ReportControlHelper.GetReportLanguageId(Report);

    /// <summary>
    /// Zero means no entry is chosen. The result is also null when the data source is not a
    /// NorrorelReportDataSource, because the as-cast yields null.
    /// </summary>
    [Browsable(false)]
    public ListLibrary Library => LibraryId == 0
        ? null
        : (Report.DataSource as NorrorelReportDataSource)?.ListObjectRetriever.Get<ListLibrary>(LibraryId);

    /// <summary>
    /// Only the designer caption comes from here; the printed content is set through Rtf in
    /// OnBeforePrint.
    /// </summary>
    [Browsable(false)]
    public override string Text => Library?.DescriptionOrNoDescription ?? "No data";

    #endregion


    #region Public methods

    protected override void OnBeforePrint(System.ComponentModel.CancelEventArgs e)
    {
        base.OnBeforePrint(e);
        var value = GetTextContent();
        // The || short-circuit stops a null value before it reaches Replace. The "<img"
        // replacement is used only for the emptiness check, and the HTML conversion still receives
        // the original value.
        if (RichTextHelper.IsRtf(value))
            Rtf = value;
        else if (value.IsNullOrWhiteSpace() || HtmlHelper.GetTextFromHtml(value.Replace("<img", "[#img")).IsNullOrWhiteSpace())
            Rtf = string.Empty;
        else
            Rtf = RichTextHelper.ConvertHtmlToRtf(value);
    }

    #endregion

    /// <summary>
    /// Null when the report has no Norrorel data source or no library entry is chosen; the check
    /// above then gives an empty result.
    /// </summary>
    private string GetTextContent()
    {
        if (Report.DataSource is NorrorelReportDataSource norrorelDatasource &&
            LibraryId != 0)
        {
            return ReportLibraryValueHelper.GetText(norrorelDatasource, LibraryId, LanguageId);
        }

        return null;
    }
}
