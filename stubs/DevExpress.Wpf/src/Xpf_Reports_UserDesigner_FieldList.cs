// Stand-in for DevExpress WPF (DevExpress.Xpf.Reports.UserDesigner.FieldList), not served: only the members the project calls.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation.Peers;

namespace DevExpress.Xpf.Reports.UserDesigner.FieldList
{
    // Stand-in for DevExpress DevExpress.Xpf.Reports.UserDesigner.FieldList.FieldListNodeBase.
    public class FieldListNodeBase
    {
        public string DataMember { get; set; }
        public object DataSource { get; set; }
        public bool IsDataSourceNode { get; set; }
        public DevExpress.Data.Browsing.Design.TypeSpecifics TypeSpecifics { get; set; }
    }
}
