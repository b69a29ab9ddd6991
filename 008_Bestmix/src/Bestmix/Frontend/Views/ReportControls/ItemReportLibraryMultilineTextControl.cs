/*
 * Report label that prints the text of one library entry, chosen by LibraryId. Text switches on
 * DesignMode: the designer shows the entry's description, while printing fetches the text in the
 * report's language through ReportLibraryValueHelper. The fetched value is printed as returned,
 * with no RTF or HTML handling.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.WpfControls.Controls.Reporting.Helpers;
using Norrorel.Framework.Reporting;
using DevExpress.Utils.Serializing;
using DevExpress.XtraReports.UI;
using DevExpress.XtraReports.UserDesigner;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.Views.ReportControls.Labeling;
using Bestmix.Reporting.Helpers;

namespace Bestmix.Frontend.Views.ReportControls;

/// <summary>
/// A Bestmix library control showing multilingual text on a report
/// </summary>
[ToolboxItem(true)]
[DisplayName("Library text label")]
[XRToolboxSubcategory(toolboxCategory: -1, subcategory: 39)]
public class ItemReportLibraryMultilineTextControl : XRLabel, IReportLibraryControl
{
    #region Properties

    [XtraSerializableProperty]
    [Browsable(true), Bindable(false), Category("Library"), DisplayName("LibraryId")]
    public int LibraryId { get; set; }

    /// <summary>
    /// Looked up from the report on every read, so run-time text follows the report's language
    /// setting.
    /// </summary>
    [Browsable(false)]
    public int LanguageId => ReportControlHelper.GetReportLanguageId(Report);

    /// <summary>
    /// Null when LibraryId is 0 or the report's data source is not a NorrorelReportDataSource. Only
    /// the design-time text uses it.
    /// </summary>
    [Browsable(false)]
    public ListLibrary Library => LibraryId == 0
        ? null
        : (Report.DataSource as NorrorelReportDataSource)?.ListObjectRetriever.Get<ListLibrary>(LibraryId);

    /// <summary>
    /// Re-evaluated on every read and never cached, so changing LibraryId or the report language
    /// takes effect immediately.
    /// </summary>
    [Browsable(false)]
    public override string Text => DesignMode ? GetDesignTimeText() : GetRunTimeValue();

    #endregion


    #region Private methods

    /// <summary>
    /// Null when no library entry is chosen or the report has no Norrorel data source, so the label
    /// prints empty.
    /// </summary>
    private string GetRunTimeValue()
    {
        if (Report.DataSource is NorrorelReportDataSource norrorelDatasource &&
            LibraryId != 0)
        {
            return ReportLibraryValueHelper.GetText(norrorelDatasource, LibraryId, LanguageId);
        }

        return null;
    }

    /// <summary>
    /// Falls back to "No data" when no entry is chosen or the lookup returns nothing.
    /// </summary>
    private string GetDesignTimeText()
    {
        return Library?.DescriptionOrNoDescription ?? "No data";
    }

    #endregion
}
