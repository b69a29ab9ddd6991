// Stand-in for DevExpress WPF (DevExpress.Xpf.Reports.UserDesigner), not served: only the members the project calls.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation.Peers;

namespace DevExpress.Xpf.Reports.UserDesigner
{
    // Stand-in for DevExpress DevExpress.Xpf.Reports.UserDesigner.DockPanelVisibility.
    public enum DockPanelVisibility { Auto, Hidden }

    // Stand-in for DevExpress DevExpress.Xpf.Reports.UserDesigner.ReportDesigner.
    public class ReportDesigner : Control
    {
        private static readonly List<Type> RegisteredControls = new List<Type>();

        public static readonly DependencyProperty ActiveDocumentProperty = DependencyProperty.Register("ActiveDocument", typeof(ReportDesignerDocument), typeof(ReportDesigner), new PropertyMetadata(null, (d, e) => ((ReportDesigner)d).ActiveDocumentChanged?.Invoke(d, e)));
        public ReportDesignerDocument ActiveDocument { get => (ReportDesignerDocument)GetValue(ActiveDocumentProperty); set => SetValue(ActiveDocumentProperty, value); }
        public event DependencyPropertyChangedEventHandler ActiveDocumentChanged;
        public ReportDesignerViewBase View { get; set; }
        public ObservableCollection<ReportDesignerDocument> Documents { get; } = new ObservableCollection<ReportDesignerDocument>();
        public dynamic ErrorPanelOptions { get; set; }
        public dynamic GroupAndSortPanelOptions { get; set; }
        public dynamic InternalDocuments { get; set; }
        public dynamic PropertyGridOptions { get; set; }
        public dynamic ReportExplorerOptions { get; set; }
        public dynamic ReportGalleryOptions { get; set; }

        /// <summary>Registers a report control type with the factory of its designer item; the stand-in keeps the list only.</summary>
        public static void RegisterControl<T>(Func<DiagramItem> createDiagramItem, ImageSource toolboxImage, Func<T, Size> getDefaultSize)
        {
            if (!RegisteredControls.Contains(typeof(T)))
                RegisteredControls.Add(typeof(T));
        }

        public ReportDesignerDocument OpenDocument(object report)
        {
            var document = new ReportDesignerDocument { Report = report as DevExpress.XtraReports.UI.XtraReport };
            Documents.Add(document);
            ActiveDocument = document;
            return document;
        }

        protected virtual void OnDocumentClosing(object sender, ReportDesignerDocumentClosingEventArgs e) { }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Reports.UserDesigner.ReportDesignerDocument.
    public class ReportDesignerDocument
    {
        public DevExpress.XtraReports.UI.XtraReport Report { get; set; }
        public DevExpress.XtraReports.UI.XtraReport PreviewReport { get; set; }
        public XRDiagramControl Diagram { get; } = new XRDiagramControl();
        public event EventHandler<ReportClonedEventArgs> ReportCloned;
        public void Close(bool force) { Report = null; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Reports.UserDesigner.ReportClonedEventArgs.
    public class ReportClonedEventArgs : EventArgs
    {
        public DevExpress.XtraReports.UI.XtraReport Report { get; set; }
        public DevExpress.XtraReports.UI.XtraReport Cloned { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Reports.UserDesigner.ReportDesignerViewBase.
    public abstract class ReportDesignerViewBase : DependencyObject
    {
    }

    // Stand-in for DevExpress DevExpress.Xpf.Reports.UserDesigner.ReportDesignerClassicView.
    public class ReportDesignerClassicView : ReportDesignerViewBase
    {
    }

    // Stand-in for DevExpress DevExpress.Xpf.Reports.UserDesigner.ReportDesignerDocumentClosingEventArgs.
    public class ReportDesignerDocumentClosingEventArgs : EventArgs
    {
        public dynamic Document { get; set; }
        public bool ShowConfirmationMessageIfDocumentContainsUnsavedChanges { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Reports.UserDesigner.RibbonCustomizationActions.
    public static class RibbonCustomizationActions
    {
        public static dynamic Add(params object[] args) => null;
    }
}
