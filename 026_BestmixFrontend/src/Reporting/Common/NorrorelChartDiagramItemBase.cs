/*
 * Serves as the base for chart items in the report designer. Each one always creates a smart tag
 * and is drawn with the chart-specific custom style id set in the constructor.
 */
using Bestmix.Frontend.Reporting.Helpers;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;

namespace Bestmix.Frontend.Reporting.Common;

public abstract class NorrorelChartDiagramItemBase : XRChartDiagramItem
{
    protected NorrorelChartDiagramItemBase()
    {
        this.CustomStyleId = "SmartTagWithFormStyleForChart";
    }

    protected override bool ShouldCreateSmartTag => true;
}
