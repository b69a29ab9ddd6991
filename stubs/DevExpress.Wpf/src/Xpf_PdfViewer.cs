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
    // Stand-in for DevExpress DevExpress.Xpf.PdfViewer.ActualCommandProvider.
    public static class ActualCommandProvider
    {
        public static dynamic Actions { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.PdfViewer.NavigationPanelsLayout.
    public enum NavigationPanelsLayout { DockPanels }

    // Stand-in for DevExpress DevExpress.Xpf.PdfViewer.PdfAttachmentsViewerSettings.
    public class PdfAttachmentsViewerSettings
    {
        public dynamic HideAttachmentsViewer { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.PdfViewer.PdfCommentViewerSettings.
    public class PdfCommentViewerSettings
    {
        public dynamic HideCommentViewer { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.PdfViewer.PdfOutlinesViewerSettings.
    public class PdfOutlinesViewerSettings
    {
        public dynamic HideOutlinesViewer { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.PdfViewer.PdfThumbnailsViewerSettings.
    public class PdfThumbnailsViewerSettings
    {
        public dynamic HideThumbnailsViewer { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.PdfViewer.PdfViewerControl.
    public class PdfViewerControl : Control
    {
        protected virtual void OnDocumentSourceChanged(object oldValue, object newValue) { }
        public dynamic AttachmentsViewerSettings { get; set; }
        public DevExpress.Xpf.DocumentViewer.CommandBarStyle CommandBarStyle { get; set; }
        public dynamic CommentViewerSettings { get; set; }
        public dynamic DetachStreamOnLoadComplete { get; set; }
        public dynamic DocumentSource { get; set; }
        public dynamic NavigationPanelsLayout { get; set; }
        public dynamic OutlinesViewerSettings { get; set; }
        public dynamic ThumbnailsViewerSettings { get; set; }
        public dynamic ZoomFactor { get; set; }
        public dynamic ZoomMode { get; set; }
    }
}
