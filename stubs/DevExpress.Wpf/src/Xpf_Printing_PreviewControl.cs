// Stand-in for DevExpress WPF (DevExpress.Xpf.Printing.PreviewControl), not served: only the members the project calls.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation.Peers;

namespace DevExpress.Xpf.Printing.PreviewControl
{
    // Stand-in for DevExpress DevExpress.Xpf.Printing.PreviewControl.ExportOptionsViewModel.
    public class ExportOptionsViewModel
    {
        public DevExpress.XtraPrinting.ExportFormat ExportFormat { get; set; }
        public DevExpress.XtraPrinting.ExportOptionsBase ExportOptions { get; set; }
        public string FileName { get; set; }
        public bool OpenFileAfterExport { get; set; }
    }
}
