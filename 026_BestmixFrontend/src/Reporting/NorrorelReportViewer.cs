/*
 * Turns an INorrorelReport into a DevExpress XtraReport and shows it, with no command bar. A
 * single report is loaded from its layout XML and given its data source. A composite report either
 * has its pages merged (page mode) or is stacked as subreports in one detail band. SetReport
 * rebuilds the preview whenever Report, UseLivePreview or PrinterName changes. When live preview
 * is on, or Shift was held at initialization, SetReport also hands itself to the report as a
 * rebuild callback. A DOCX export can be redirected to a helper through an application setting,
 * and zoom settings are persisted the same way as in the PDF viewer.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.Helpers;
using Norrorel.Framework.Reporting;
using Norrorel.Framework.UserSettings.Controls;
using DevExpress.Xpf.Printing;
using DevExpress.Xpf.Printing.PreviewControl;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Input;

namespace Bestmix.Frontend.Reporting
{
    /// <summary>
    /// Preview that builds XtraReports from a single or composite Norrorel report and can rebuild
    /// itself when the report signals a change.
    /// </summary>
    public class NorrorelReportViewer : DocumentPreviewControl, ISupportsUserSettings
    {
        bool _shiftPressed = false;
        public NorrorelReportViewer()
        {
            CommandBarStyle = DevExpress.Xpf.DocumentViewer.CommandBarStyle.None;

            Loaded += (s, e) =>
            {
                UserSettings?.Register(this);
            };

            Unloaded += (s, e) =>
            {
                UserSettings?.Unregister(this);
            };
            ShowPageMargins = false;
            ResetSettingsOnDocumentClose = false;
        }

        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            // The Shift state is sampled once, at initialization. Holding Shift while the viewer
            // opens has the same effect as UseLivePreview.
            _shiftPressed = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
            SetReport();
        }

        private void SetReport()
        {
            if (Report == null)
                return;

            // The callback is cleared first. It is set again at the end only when live preview
            // applies, so turning the option off stops future rebuilds.
            Report.UpdateExternalPreview = null;
            if (Report is NorrorelCompositeReport norrorelCompositeReport)
            {
                var xtraReport = CreateExtraReportFromComposite(norrorelCompositeReport);
                // In page mode with several reports, the merged pages already exist, so no
                // document is created here. In the other composite cases, CreateDocument(true)
                // builds the pages in the background. In page mode with one report,
                // CreateExtraReportFromComposite has already assigned and built the document once.
                if (norrorelCompositeReport.PageMode && norrorelCompositeReport.Count != 1)
                    this.DocumentSource = xtraReport;
                else
                {
                    this.DocumentSource = xtraReport;
                    xtraReport.CreateDocument(true);
                }
            }
            else if (Report != null)
            {
                var xtraReport = CreateReport(Report);
                this.DocumentSource = xtraReport;
                xtraReport.CreateDocument(true);
            }

            // The report can invoke this delegate to have the viewer rebuild the preview from its
            // current state.
            if (UseLivePreview || _shiftPressed)
                Report.UpdateExternalPreview = SetReport;
        }
        /// <summary>
        /// Any change of Report triggers a full rebuild. A null Report leaves the previous
        /// DocumentSource in place.
        /// </summary>
        public static readonly DependencyProperty ReportProperty =
            DependencyProperty.Register("Report", typeof(INorrorelReport), typeof(NorrorelReportViewer), new PropertyMetadata(null, (d, e) => ((NorrorelReportViewer)d).SetReport()));

        public INorrorelReport Report
        {
            get { return (INorrorelReport)GetValue(ReportProperty); }
            set { SetValue(ReportProperty, value); }
        }

        protected override void Export(ExportOptionsViewModel exportOptionsModel)
        {
            // The custom path is used only when the format is DOCX and the setting's value is
            // true. A missing setting, a null value or false falls through to the base export.
            if ((bool?)ViewModelBase.ApplicationServices.ClientContext.ApplicationSettings.GetValueForKey(Domain.NorrorelEnums.BestmixApplicationSettingKey.ExportToWordInNonCompatibilityMode.Name)?.Value == true
                 && exportOptionsModel.ExportFormat == ExportFormat.Docx)
                ExportToDocx(exportOptionsModel);
            else
                base.Export(exportOptionsModel);
        }

        /// <summary>
        /// A null Report exports nothing and opens nothing. With UseShellExecute, the written file
        /// opens in its associated application. For a composite in page mode with one report, the
        /// call below also replaces the preview's DocumentSource. The single-report XtraReport is
        /// disposed once it is written.
        /// </summary>
        private void ExportToDocx(ExportOptionsViewModel exportOptionsModel)
        {
            var fileName = exportOptionsModel.FileName;
            if (Report is NorrorelCompositeReport norrorelCompositeReport)
            {
                var xtraReport = CreateExtraReportFromComposite(norrorelCompositeReport);
                ReportCreatePrintExportHelper.ProcessWordDocumentToNonCompatibilityMode(xtraReport, fileName, exportOptionsModel.ExportOptions.Cast<DocxExportOptions>());
                if (exportOptionsModel.OpenFileAfterExport)
                    Process.Start(new ProcessStartInfo { FileName = fileName, UseShellExecute = true });
            }
            else if (Report != null)
            {
                using (var xtraReport = CreateReport(Report))
                {
                    ReportCreatePrintExportHelper.ProcessWordDocumentToNonCompatibilityMode(xtraReport, fileName, exportOptionsModel.ExportOptions.Cast<DocxExportOptions>());
                }
                if (exportOptionsModel.OpenFileAfterExport)
                    Process.Start(new ProcessStartInfo { FileName = fileName, UseShellExecute = true });
            }
        }


        /// <summary>
        /// In page mode with one report, the result is shown and built directly. With several
        /// reports, each report's document is built synchronously and its pages are appended in
        /// order to an empty report. Outside page mode, one detail band gets a sub-band per report,
        /// each holding an XRSubreport, so the reports render one after another.
        /// </summary>
        private XtraReport CreateExtraReportFromComposite(NorrorelCompositeReport norrorelCompositeReport)
        {
            if (norrorelCompositeReport.PageMode)
            {
                if (norrorelCompositeReport.Count == 1)
                {
                    var xtraReport = CreateReport(norrorelCompositeReport[0]);

                    this.DocumentSource = xtraReport;
                    xtraReport.CreateDocument(true);
                    return xtraReport;
                }
                else
                {
                    var xtraReport = new XtraReport();
                    foreach (var report in norrorelCompositeReport)
                    {
                        var xtraReport1 = CreateReport(report);
                        xtraReport1.CreateDocument();
                        xtraReport.Pages.AddRange(xtraReport1.Pages);
                    }
                    return xtraReport;
                }
            }
            else
            {
                var xtraReport = new XtraReport();
                var detailBand = new DetailBand();

                xtraReport.Bands.Add(detailBand);
                foreach (var report in norrorelCompositeReport)
                {
                    var sb = new SubBand();

                    var subreport = new XRSubreport();
                    subreport.ReportSource = CreateReport(report);
                    
                    sb.Controls.Add(subreport);
                    detailBand.SubBands.Add(sb);
                }
                return xtraReport;
            }
        }

        /// <summary>
        /// A null, empty or whitespace layout yields a blank report with no data source. Otherwise
        /// the layout string, passed through RemoveUTF8Header, is encoded as UTF-8 and loaded from
        /// a memory stream. The data source is assigned after loading.
        /// </summary>
        private XtraReport CreateReport(INorrorelReport report)
        {
            var xtraReport = new XtraReport();
            if (string.IsNullOrWhiteSpace(report.ReportLayoutXml))
                return xtraReport;
            using (Stream memStream = new MemoryStream(Encoding.UTF8.GetBytes(report.ReportLayoutXml.RemoveUTF8Header())))
            {
                xtraReport.LoadLayoutFromXml(memStream, false);
            }
            xtraReport.DataSource = report.DataSource;
            return xtraReport;
        }

        public bool UseLivePreview
        {
            get { return (bool)GetValue(UseLivePreviewProperty); }
            set { SetValue(UseLivePreviewProperty, value); }
        }
        /// <summary>
        /// Toggling this option rebuilds the preview. That rebuild either sets or clears the
        /// report's rebuild callback.
        /// </summary>
        public static readonly System.Windows.DependencyProperty UseLivePreviewProperty =
         System.Windows.DependencyProperty.Register("UseLivePreview", typeof(bool), typeof(NorrorelReportViewer), new System.Windows.PropertyMetadata(false, (d, e) => ((NorrorelReportViewer)d).SetReport()));

        public string PrinterName
        {
            get { return (string)GetValue(PrinterNameProperty); }
            set { SetValue(PrinterNameProperty, value); }
        }

        /// <summary>
        /// A change of printer name also rebuilds the preview.
        /// </summary>
        public static readonly System.Windows.DependencyProperty PrinterNameProperty =
          System.Windows.DependencyProperty.Register("PrinterName", typeof(string), typeof(NorrorelReportViewer), new System.Windows.PropertyMetadata(null, (d, e) => ((NorrorelReportViewer)d).SetReport()));

        /// <summary>
        /// When PrinterName is set, it takes precedence over the name passed by the caller.
        /// </summary>
        public override void PrintDirect(string printerName = null)
        {
            base.PrintDirect(PrinterName ?? printerName);
        }

        public static readonly DependencyProperty UserSettingsProperty = DependencyProperty.Register(
            nameof(UserSettings),
            typeof(IControlUserSetting),
            typeof(NorrorelReportViewer),
            new PropertyMetadata(null, (s, e) =>
            {
                (e.NewValue as IControlUserSetting)?.Register((NorrorelReportViewer)s);
            }));

        /// <summary>
        /// The settings are refreshed before and reapplied after the base document switch, the same
        /// sequence as in the PDF viewer.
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
