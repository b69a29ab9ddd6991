/*
 * Configures a DevExpress PDF viewer as a read-only preview and keeps its zoom state through a
 * user-settings service. The constructor chooses bar-style commands and fit-to-visible zoom, and
 * hides the thumbnail, attachment, outline and comment panels. Initialization removes the open and
 * close commands. The settings service is registered on Loaded or on assignment and unregistered
 * on Unloaded. It is refreshed before and reapplied after each document change, and settings pass
 * through the two methods as JSON.
 */
using Norrorel.Framework.Extensions;
using Norrorel.Framework.UserSettings.Controls;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.PdfViewer;
using System;
using System.Windows;

namespace Bestmix.Frontend.Reporting
{
    public class NorrorelPdfViewer : PdfViewerControl, ISupportsUserSettings
    {
        public NorrorelPdfViewer()
        {
            CommandBarStyle = DevExpress.Xpf.DocumentViewer.CommandBarStyle.Bars;
            ZoomMode = DevExpress.Xpf.DocumentViewer.ZoomMode.FitToVisible;
            NavigationPanelsLayout = NavigationPanelsLayout.DockPanels;
            ThumbnailsViewerSettings = new PdfThumbnailsViewerSettings() { HideThumbnailsViewer = true };
            AttachmentsViewerSettings = new PdfAttachmentsViewerSettings() { HideAttachmentsViewer = true };
            OutlinesViewerSettings = new PdfOutlinesViewerSettings() { HideOutlinesViewer = true };
            CommentViewerSettings = new PdfCommentViewerSettings() { HideCommentViewer = true };

            // Registration happens both here and in the UserSettings property callback. A settings
            // object assigned before loading is therefore registered twice.
            Loaded += (s, e) =>
            {
                UserSettings?.Register(this);
            };

            Unloaded += (s, e) =>
            {
                UserSettings?.Unregister(this);
            };

        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Each RemoveAction deletes the bar element with that name from the viewer's command
            // bar, so the built-in open and close buttons do not appear.
            ActualCommandProvider.Actions.Add(new RemoveAction() { ElementName = "bClose" });
            ActualCommandProvider.Actions.Add(new RemoveAction() { ElementName = "bOpen" });
            ActualCommandProvider.Actions.Add(new RemoveAction() { ElementName = "bOpenFromWeb" });
            ActualCommandProvider.Actions.Add(new RemoveAction() { ElementName = "bOpenSplit" });
            DetachStreamOnLoadComplete = true;
        }

        public static readonly DependencyProperty UserSettingsProperty = DependencyProperty.Register(
            nameof(UserSettings),
            typeof(IControlUserSetting),
            typeof(NorrorelPdfViewer),
            new PropertyMetadata(null, (s, e) =>
            {
                (e.NewValue as IControlUserSetting)?.Register((NorrorelPdfViewer)s);
            }));

        /// <summary>
        /// The service first records the current settings, while the old document is still shown.
        /// After the base class switches documents, the service reapplies them, which carries zoom
        /// over from one document to the next.
        /// </summary>
        protected override void OnDocumentSourceChanged(object oldValue, object newValue)
        {
            UserSettings?.RefreshUserSetting(this);
            base.OnDocumentSourceChanged(oldValue, newValue);
            UserSettings?.ReapplyUserSetting(this);
        }

        public IControlUserSetting UserSettings
        {
            get { return (IControlUserSetting)GetValue(UserSettingsProperty); }
            set { SetValue(UserSettingsProperty, value); }
        }

        public string ReadUserSettingsFromControl()
        {
            var settings = new NorrorelPreviewZoomSettings(this);
            return settings.ToJson();
        }
        /// <summary>
        /// A null, empty or whitespace string leaves the control unchanged. Otherwise the JSON is
        /// read as NorrorelPreviewZoomSettings, which then applies itself to this viewer.
        /// </summary>
        public void ApplyUserSettingsToControl(string settings)
        {
            if (!string.IsNullOrWhiteSpace(settings))
            {
                var pdfSettings = settings.FromJson<NorrorelPreviewZoomSettings>();
                pdfSettings.ApplySettings(this);
            }
        }
    }
}
