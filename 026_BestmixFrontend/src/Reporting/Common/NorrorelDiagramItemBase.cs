/*
 * Serves as the base for simple control items in the report designer. Each one always creates a
 * smart tag and takes its WPF style from a resource looked up by key.
 */
using System.Windows;
using Bestmix.Frontend.Reporting.Helpers;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;

namespace Bestmix.Frontend.Reporting.Common;

public abstract class NorrorelDiagramItemBase : SimpleXRControlDiagramItemBase
{
    protected NorrorelDiagramItemBase()
        : base(false) {
        Style = FindResource("SmartTagWithFormStyle") as Style;
    }

    protected override bool ShouldCreateSmartTag => true;
}
