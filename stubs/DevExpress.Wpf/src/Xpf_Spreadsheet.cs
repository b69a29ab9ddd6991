// Stand-in for DevExpress WPF (DevExpress.Xpf.Spreadsheet), not served: only the members the project calls.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation.Peers;

namespace DevExpress.Xpf.Spreadsheet
{
    // Stand-in for DevExpress DevExpress.Xpf.Spreadsheet.CommandBarStyle.
    public enum CommandBarStyle { Bars, None, Ribbon }

    // Stand-in for DevExpress DevExpress.Xpf.Spreadsheet.SpreadsheetControl.
    public class SpreadsheetControl : Control
    {
        protected virtual void OnDocumentLoaded(object sender, EventArgs e) { }
        protected virtual void OnEmptyDocumentCreated(object sender, EventArgs e) { }
        public CommandBarStyle CommandBarStyle { get; set; }
        public DevExpress.Spreadsheet.IWorkbook Document { get; set; } = new DevExpress.Spreadsheet.Workbook();
        public dynamic DocumentSource { get; set; }
        public dynamic RaisePropertyChanged(params object[] args) => null;
        public bool ShowFormulaBar { get; set; }
        public bool ShowStatusBar { get; set; }
        public dynamic LoadDocument(params object[] args) => null;
        public dynamic SaveDocument(params object[] args) => null;
    }
}
