/*
 * Serves as the base for picture box items in the report designer. Each one always creates a smart
 * tag and uses the picture-box-specific custom style id.
 */
using Bestmix.Frontend.Reporting.Helpers;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;

namespace Bestmix.Frontend.Reporting.Common;

public abstract class NorrorelPictureBoxDiagramItemBase : XRPictureBoxDiagramItem
{
    protected NorrorelPictureBoxDiagramItemBase()
    {
        this.CustomStyleId = "SmartTagWithFormStyleForPictureBox";
    }

    protected override bool ShouldCreateSmartTag => true;
}
