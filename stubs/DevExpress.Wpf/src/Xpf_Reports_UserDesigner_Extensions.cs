// Stand-in for DevExpress WPF (DevExpress.Xpf.Reports.UserDesigner.Extensions), not served: only the members the project calls.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation.Peers;

namespace DevExpress.Xpf.Reports.UserDesigner.Extensions
{
    // Stand-in for DevExpress DevExpress.Xpf.Reports.UserDesigner.Extensions.ReportGalleryDirectoryExtension.
    public class ReportGalleryDirectoryExtension
    {
    }

    // Stand-in for DevExpress DevExpress.Xpf.Reports.UserDesigner.Extensions.ReportGalleryExtension.
    public static class ReportGalleryExtension
    {
        public static dynamic RegisterExtensionGlobal(params object[] args) => null;
    }
}
