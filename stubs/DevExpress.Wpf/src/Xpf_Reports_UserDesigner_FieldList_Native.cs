// Stand-in for DevExpress WPF (DevExpress.Xpf.Reports.UserDesigner.FieldList.Native), not served: only the members the project calls.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation.Peers;

namespace DevExpress.Xpf.Reports.UserDesigner.FieldList.Native
{
    // Stand-in for DevExpress DevExpress.Xpf.Reports.UserDesigner.FieldList.Native.FieldListNodeXRTool.
    public class FieldListNodeXRTool : DevExpress.Xpf.Reports.UserDesigner.Toolbox.IXRTool
    {
        /// <summary>The designer surface the tool creates its items on.</summary>
        XRDiagramControl DevExpress.Xpf.Reports.UserDesigner.Toolbox.IXRTool.Diagram { get; set; }
        protected virtual DiagramItem CreateItemOverride(XRDiagramControl diagram) => default;
        public virtual Size? DefaultItemSize => default;
        public FieldListNodeXRTool(object fieldListNode) { FieldListNode = fieldListNode; }
        public object FieldListNode { get; }
    }
}
