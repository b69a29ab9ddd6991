/*
 * Designer diagram item for a report label. It takes the ReportLabelSmartTagStyle resource as its
 * style, always asks for a smart tag and supplies a NorrorelReportLabelSmartTag for it. Its
 * default size is a fixed 100 by 23, whatever control is passed.
 */
using System.Windows;
using DevExpress.Xpf.Reports.UserDesigner.SmartTags;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;

namespace Bestmix.Frontend.Reporting.Reporting.ReportLabel;

public class NorrorelReportLabelDiagramItem : SimpleXRControlDiagramItem
{
    public NorrorelReportLabelDiagramItem() : base(true)
    {
        Style = FindResource("ReportLabelSmartTagStyle") as Style;
    }

    protected override bool ShouldCreateSmartTag => true;

    protected override SmartTagViewModelBase GetSmartTagViewModel(XtraReportDiagramItem reportModel)
    {
        return new NorrorelReportLabelSmartTag(reportModel);
    }
    
    public static Size GetDefaultSize(XRDiagramControl ctrl)
    {
        return new Size(100, 23);
    }
}
