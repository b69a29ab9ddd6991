// Stand-in for DevExpress WPF (DevExpress.Xpf.Grid.TreeList), not served: only the members the project calls.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation.Peers;

namespace DevExpress.Xpf.Grid.TreeList
{
    // Stand-in for DevExpress DevExpress.Xpf.Grid.TreeList.TreeListDataController: the tree lists' thread check switch.
    public static class TreeListDataController
    {
        public static bool DisableThreadingProblemsDetection { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.TreeList.TreeListIndentType.
    public enum TreeListIndentType { First, Last, Line, Middle, Root }
}
