/*
 * A report designer toolbox entry for the framework table control typed to ListLibrary list
 * objects; it adds no members of its own.
 */
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Reporting;
using Bestmix.Reporting.Reports.Table;
using DevExpress.XtraReports.UI;
using DevExpress.XtraReports.UserDesigner;
using System.ComponentModel;

namespace Bestmix.Frontend.Views.ReportControls
{
    [ToolboxItem(true)]
    [DisplayName("Report table control")]
    [XRToolboxSubcategory(-1, 13)]
    public class ReportTableControl : NorrorelReportTableControl<Bestmix.Domain.ListObjects.ListLibrary>
    {
    }
}
