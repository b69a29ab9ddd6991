// Stand-in for DevExpress WPF (DevExpress.Xpf.PdfViewer), not served: only the members the project calls.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation.Peers;

namespace DevExpress.Xpf.PdfViewer
{
    // Stand-in for DevExpress DevExpress.Xpf.PdfViewer's command provider: the toolbar customizations the viewer applies.
    public class ActualCommandProvider
    {
        public DevExpress.Xpf.Bars.BarManagerActionCollection Actions { get; } = new DevExpress.Xpf.Bars.BarManagerActionCollection();
    }

    // Stand-in for DevExpress DevExpress.Xpf.PdfViewer.NavigationPanelsLayout.
    public enum NavigationPanelsLayout { DockPanels }

    // Stand-in for DevExpress DevExpress.Xpf.PdfViewer.PdfAttachmentsViewerSettings.
    public class PdfAttachmentsViewerSettings
    {
        public bool HideAttachmentsViewer { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.PdfViewer.PdfCommentViewerSettings.
    public class PdfCommentViewerSettings
    {
        public bool HideCommentViewer { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.PdfViewer.PdfOutlinesViewerSettings.
    public class PdfOutlinesViewerSettings
    {
        public bool HideOutlinesViewer { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.PdfViewer.PdfThumbnailsViewerSettings.
    public class PdfThumbnailsViewerSettings
    {
        public bool HideThumbnailsViewer { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.PdfViewer.PdfViewerControl.
    public class PdfViewerControl : Control
    {
        private object _documentSource;

        protected virtual void OnDocumentSourceChanged(object oldValue, object newValue) { }
        public ActualCommandProvider ActualCommandProvider { get; } = new ActualCommandProvider();
        public PdfAttachmentsViewerSettings AttachmentsViewerSettings { get; set; }
        public DevExpress.Xpf.DocumentViewer.CommandBarStyle CommandBarStyle { get; set; }
        public PdfCommentViewerSettings CommentViewerSettings { get; set; }
        public bool DetachStreamOnLoadComplete { get; set; }

        /// <summary>The document shown (a stream or a file path); setting it calls OnDocumentSourceChanged.</summary>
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

        public NavigationPanelsLayout NavigationPanelsLayout { get; set; }
        public PdfOutlinesViewerSettings OutlinesViewerSettings { get; set; }
        public PdfThumbnailsViewerSettings ThumbnailsViewerSettings { get; set; }
        public double ZoomFactor { get; set; } = 1;
        public DevExpress.Xpf.DocumentViewer.ZoomMode ZoomMode { get; set; }
    }
}
