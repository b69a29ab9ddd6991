// Stand-in for DevExpress WPF (DevExpress.Xpf.Editors.Helpers), not served: only the members the project calls.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation.Peers;

namespace DevExpress.Xpf.Editors.Helpers
{
    // Stand-in for DevExpress DevExpress.Xpf.Editors.Helpers.BrushHelper.
    public static class BrushHelper
    {
        public static SolidColorBrush ToSolidColorBrush(this Color color) => new SolidColorBrush(color);
        public static SolidColorBrush ToSolidColorBrush(object color) => new SolidColorBrush((Color)color);
    }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.Helpers.IDefaultEditorViewInfo.
    public interface IDefaultEditorViewInfo
    {
    }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.Helpers.ModifierKeysHelper.
    public static class ModifierKeysHelper
    {
        public static bool NoModifiers(ModifierKeys modifiers) => modifiers == ModifierKeys.None;
    }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.Helpers.EditorOptimizationMode.
    public class EditorOptimizationMode
    {
    }
}
