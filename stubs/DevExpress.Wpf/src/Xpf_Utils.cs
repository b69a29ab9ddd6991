// Stand-in for DevExpress WPF (DevExpress.Xpf.Utils), not served: only the members the project calls.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation.Peers;

namespace DevExpress.Xpf.Utils
{
    // Stand-in for DevExpress DevExpress.Xpf.Utils.DependencyPropertyManager.
    public static class DependencyPropertyManager
    {
        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata) => DependencyProperty.Register(name, propertyType, ownerType, typeMetadata);
    }
}
