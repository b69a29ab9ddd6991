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
        public DockPanelOptions ErrorPanelOptions { get; } = new DockPanelOptions();
        public DockPanelOptions GroupAndSortPanelOptions { get; } = new DockPanelOptions();
        public IEnumerable<ReportDesignerDocument> InternalDocuments => Documents;
        public DockPanelOptions PropertyGridOptions { get; } = new DockPanelOptions();
        public DockPanelOptions ReportExplorerOptions { get; } = new DockPanelOptions();
        public DockPanelOptions ReportGalleryOptions { get; } = new DockPanelOptions();
        /// <summary>The changes the designer applies to its ribbon (items to remove, add or update).</summary>
        public DevExpress.Xpf.Bars.BarManagerActionCollection RibbonCustomizationActions { get; } = new DevExpress.Xpf.Bars.BarManagerActionCollection();

        /// <summary>Registers a report control type with the factory of its designer item; the stand-in keeps the list, and layouts naming the type may load it.</summary>
        public static void RegisterControl<T>(Func<DiagramItem> createDiagramItem, ImageSource toolboxImage, Func<XRDiagramControl, Size> getDefaultSize)
        {
            if (!RegisteredControls.Contains(typeof(T)))
                RegisteredControls.Add(typeof(T));
            DevExpress.Utils.DeserializationSettings.RegisterTrustedClass(typeof(T));
        }

        public ReportDesignerDocument OpenDocument(object report)
        {
            var document = new ReportDesignerDocument { Report = report as DevExpress.XtraReports.UI.XtraReport, Designer = this };
            Documents.Add(document);
            ActiveDocument = document;
            return document;
        }

        /// <summary>Tells OnDocumentClosing, then takes the document out; the last other document becomes the active one.</summary>
        internal void CloseDocument(ReportDesignerDocument document)
        {
            OnDocumentClosing(this, new ReportDesignerDocumentClosingEventArgs { Document = document });
            Documents.Remove(document);
            if (ActiveDocument == document)
                ActiveDocument = Documents.LastOrDefault();
        }

        protected virtual void OnDocumentClosing(object sender, ReportDesignerDocumentClosingEventArgs e) { }
    }

    // Stand-in for DevExpress's options of a report designer dock panel: whether the panel shows.
    public class DockPanelOptions
    {
        public DockPanelVisibility Visibility { get; set; } = DockPanelVisibility.Auto;
    }

    // Stand-in for DevExpress DevExpress.Xpf.Reports.UserDesigner.ReportDesignerDocument.
    public class ReportDesignerDocument
    {
        public DevExpress.XtraReports.UI.XtraReport Report { get; set; }
        public DevExpress.XtraReports.UI.XtraReport PreviewReport { get; set; }
        public XRDiagramControl Diagram { get; } = new XRDiagramControl();
        public event EventHandler<ReportClonedEventArgs> ReportCloned;
        internal ReportDesigner Designer { get; set; }
        public void Close(bool force) { Designer?.CloseDocument(this); Designer = null; }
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
        public ReportDesignerDocument Document { get; set; }
        public bool ShowConfirmationMessageIfDocumentContainsUnsavedChanges { get; set; }
    }

}
