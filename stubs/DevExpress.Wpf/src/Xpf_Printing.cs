// Stand-in for DevExpress WPF (DevExpress.Xpf.Printing), not served: only the members the project calls.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation.Peers;

namespace DevExpress.Xpf.Printing
{
    // Stand-in for DevExpress DevExpress.Xpf.Printing.DocumentPreviewControl.
    public class DocumentPreviewControl : Control
    {
        private object _documentSource;

        protected virtual void Export(ExportOptionsViewModel exportOptionsModel) { }
        protected virtual void OnDocumentSourceChanged(object oldValue, object newValue) { }
        public virtual void PrintDirect(string printerName = null) { }
        public DevExpress.Xpf.DocumentViewer.CommandBarStyle CommandBarStyle { get; set; }

        /// <summary>The document shown (a report); setting it calls OnDocumentSourceChanged.</summary>
        public object DocumentSource
        {
            get => _documentSource;
            set
            {
                var old = _documentSource;
                _documentSource = value;
                OnDocumentSourceChanged(old, value);
            }
        }

        public bool ResetSettingsOnDocumentClose { get; set; }
        public bool ShowPageMargins { get; set; }
        public double ZoomFactor { get; set; } = 1;
        public DevExpress.Xpf.DocumentViewer.ZoomMode ZoomMode { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Printing.PrintingSystem.
    public class PrintingSystem
    {
        public dynamic Dispose(params object[] args) => null;
        public dynamic ExportToDocx(params object[] args) => null;
        public dynamic ExportToImage(params object[] args) => null;
        /// <summary>
        /// Each export and LoadDocument call here ignores its arguments, reads and writes nothing
        /// and gives null, whereas DevExpress reads or writes the document at the given path or
        /// stream.
        /// </summary>
        public dynamic ExportToPdf(params object[] args) => null;
        public dynamic ExportToText(params object[] args) => null;
        public dynamic ExportToXlsx(params object[] args) => null;
        public dynamic LoadDocument(params object[] args) => null;
        public dynamic Pages { get; set; }
    }
}
