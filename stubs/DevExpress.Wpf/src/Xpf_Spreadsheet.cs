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
    public class SpreadsheetControl : Control, System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        protected virtual void OnDocumentLoaded(object sender, EventArgs e) { }
        protected virtual void OnEmptyDocumentCreated(object sender, EventArgs e) { }
        public CommandBarStyle CommandBarStyle { get; set; }
        public DevExpress.Spreadsheet.IWorkbook Document { get; set; } = new DevExpress.Spreadsheet.Workbook();
        public dynamic DocumentSource { get; set; }
        public bool ShowFormulaBar { get; set; }
        public bool ShowStatusBar { get; set; }
        /// <summary>Reads the workbook through a temporary file of the format's extension.</summary>
        public void LoadDocument(byte[] buffer, DevExpress.Spreadsheet.DocumentFormat format)
        {
            var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + (format switch
            {
                DevExpress.Spreadsheet.DocumentFormat.Xls => ".xls",
                DevExpress.Spreadsheet.DocumentFormat.Csv => ".csv",
                _ => ".xlsx"
            }));
            System.IO.File.WriteAllBytes(path, buffer);
            try
            {
                var workbook = new DevExpress.Spreadsheet.Workbook();
                workbook.LoadDocument(path);
                Document = workbook;
            }
            finally
            {
                System.IO.File.Delete(path);
            }
        }

        /// <summary>
        /// The DevExpress control writes the workbook in the given format, both to a byte array and
        /// to a file. This stub throws for both overloads instead, so any save path fails at run
        /// time.
        /// </summary>
        public byte[] SaveDocument(DevExpress.Spreadsheet.DocumentFormat format) => throw new NotSupportedException("The spreadsheet stand-in writes no workbook files.");

        public void SaveDocument(string fileName, DevExpress.Spreadsheet.DocumentFormat format) => throw new NotSupportedException("The spreadsheet stand-in writes no workbook files.");
    }
}
