using DevExpress.Xpf.DocumentViewer;

namespace Bestmix.Frontend.Reporting
{
    /// <summary>
    /// The user settings of a report or PDF preview: the zoom mode and zoom factor the user left it
    /// at.
    /// </summary>
    public class NorrorelPreviewZoomSettings
    {
        public ZoomMode ZoomMode { get; set; }
        public double ZoomFactor { get; set; }

        public NorrorelPreviewZoomSettings()
        {
        }

        public NorrorelPreviewZoomSettings(NorrorelPdfViewer viewer)
        {
            ZoomMode = viewer.ZoomMode;
            ZoomFactor = viewer.ZoomFactor;
        }

        public NorrorelPreviewZoomSettings(NorrorelReportViewer viewer)
        {
            ZoomMode = viewer.ZoomMode;
            ZoomFactor = viewer.ZoomFactor;
        }

        public void ApplySettings(NorrorelPdfViewer viewer)
        {
            viewer.ZoomMode = ZoomMode;
            viewer.ZoomFactor = ZoomFactor;
        }

        public void ApplySettings(NorrorelReportViewer viewer)
        {
            viewer.ZoomMode = ZoomMode;
            viewer.ZoomFactor = ZoomFactor;
        }
    }
}
