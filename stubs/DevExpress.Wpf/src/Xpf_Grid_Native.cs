// Stand-in for DevExpress WPF (DevExpress.Xpf.Grid.Native), not served: only the members the project calls.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation.Peers;

namespace DevExpress.Xpf.Grid.Native
{
    // Stand-in for DevExpress DevExpress.Xpf.Grid.Native.IDataControlOriginationElement.
    public interface IDataControlOriginationElement
    {
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.Native.SelectionStrategyBase.
    public class SelectionStrategyBase
    {
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.Native.SelectionStrategyRow.
    public class SelectionStrategyRow : SelectionStrategyBase
    {
        protected virtual bool ShouldInvertSelectionOnSpace() => default;
        public SelectionStrategyRow(DataViewBase view) { View = view; }
        public DataViewBase View { get; }
    }
}
