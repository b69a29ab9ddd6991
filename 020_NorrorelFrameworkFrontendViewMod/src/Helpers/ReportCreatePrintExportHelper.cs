/*
 * Turns framework reports, which carry layout XML and a data source, into DevExpress XtraReport
 * objects through CreateReport, then prints them or writes them to files. The output format comes
 * from comparing a layout type name against the BestmixFileLayoutType names for PDF, TIFF, DOCX,
 * XLSX and TXT; a name that matches none of them writes nothing. Composite reports are built part
 * by part, and their generated pages are appended to one container report. Other helpers pack a
 * PDF into a zipped Base64 string and unpack it again, and merge saved document streams. DOCX
 * output depends on an application setting that can switch the file to Word 2013 compatibility
 * mode.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Reporting;
using DevExpress.Drawing;
using DevExpress.Xpf.Printing;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.API.Native;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using PrintingSystem = DevExpress.Xpf.Printing.PrintingSystem;

namespace Norrorel.Framework.Frontend.ViewModels.Helpers
{
    public class ReportCreatePrintExportHelper : IReportCreatePrintExportHelper
    {
        #region Consts

        /// <summary>
        /// Used as the TIFF image resolution and as the DOCX and XLSX rasterization resolution, so
        /// one value sets the image detail for every format.
        /// </summary>
        private const int _quality = 300;

        #endregion Consts

        #region HelperFunctions

        /// <summary>
        /// Writes an already loaded printing system to a file. A null system, empty path or empty
        /// type name returns without writing anything.
        /// </summary>
        private static void Export(PrintingSystem printingSystem, string exportFilePath, string exportFileLayoutTypeName)
        {
            if (printingSystem == null || exportFilePath.IsNullOrEmpty() || exportFileLayoutTypeName.IsNullOrEmpty())
                return;

            string temporaryExportFilePath = exportFilePath;

            // Each branch uses the same options as the XtraReport overloads: 300 dpi TIFF, and
            // XLSX with one file laid out page by page.
            if (exportFileLayoutTypeName == BestmixFileLayoutType.PDF.Name)
                printingSystem.ExportToPdf(temporaryExportFilePath);
            else if (exportFileLayoutTypeName == BestmixFileLayoutType.TIFF.Name)
                printingSystem.ExportToImage(temporaryExportFilePath,
                    new ImageExportOptions
                    {
                        Format = DXImageFormat.Tiff,
                        Resolution = _quality
                    });
            else if (exportFileLayoutTypeName == BestmixFileLayoutType.DOCX.Name)
                printingSystem.ExportToDocx(temporaryExportFilePath);
            else if (exportFileLayoutTypeName == BestmixFileLayoutType.XLSX.Name)
                printingSystem.ExportToXlsx(temporaryExportFilePath,
                    new XlsxExportOptions
                    {
                        ExportMode = XlsxExportMode.SingleFilePageByPage
                    });
            else if (exportFileLayoutTypeName == BestmixFileLayoutType.TXT.Name)
                printingSystem.ExportToText(temporaryExportFilePath);
        }

        /// <summary>
        /// Async form of the report export. Unlike ExportLabelMemoryStream and ExportToDocx, DOCX
        /// here uses default options and never reads the compatibility-mode setting.
        /// </summary>
        public static async Task ExportAsync(XtraReport xtraReport, string exportFilePath, string exportFileLayoutTypeName)
        {
            if (exportFilePath.IsNullOrEmpty() || exportFileLayoutTypeName.IsNullOrEmpty() || xtraReport == null)
                return;

            string temporaryExportFilePath = exportFilePath;

            if (exportFileLayoutTypeName == BestmixFileLayoutType.PDF.Name)
                await xtraReport.ExportToPdfAsync(temporaryExportFilePath);
            else if (exportFileLayoutTypeName == BestmixFileLayoutType.TIFF.Name)
                await xtraReport.ExportToImageAsync(temporaryExportFilePath,
                    new ImageExportOptions
                    {
                        Format = DXImageFormat.Tiff,
                        Resolution = _quality
                    });
            else if (exportFileLayoutTypeName == BestmixFileLayoutType.DOCX.Name)
                await xtraReport.ExportToDocxAsync(temporaryExportFilePath);
            else if (exportFileLayoutTypeName == BestmixFileLayoutType.XLSX.Name)
                await xtraReport.ExportToXlsxAsync(temporaryExportFilePath,
                    new XlsxExportOptions
                    {
                        ExportMode = XlsxExportMode.SingleFilePageByPage
                    });
            else if (exportFileLayoutTypeName == BestmixFileLayoutType.TXT.Name)
                await xtraReport.ExportToTextAsync(temporaryExportFilePath);
        }

        /// <summary>
        /// Synchronous twin of ExportAsync, used by ProcessReport once the report has been printed.
        /// </summary>
        private static void Export(XtraReport xtraReport, string exportFilePath, string exportFileLayoutTypeName)
        {
            if (exportFilePath.IsNullOrEmpty() || exportFileLayoutTypeName.IsNullOrEmpty() || xtraReport == null)
                return;

            string temporaryExportFilePath = exportFilePath;

            if (exportFileLayoutTypeName == BestmixFileLayoutType.PDF.Name)
                xtraReport.ExportToPdf(temporaryExportFilePath);
            else if (exportFileLayoutTypeName == BestmixFileLayoutType.TIFF.Name)
                xtraReport.ExportToImage(temporaryExportFilePath,
                    new ImageExportOptions
                    {
                        Format = DXImageFormat.Tiff,
                        Resolution = _quality
                    });
            else if (exportFileLayoutTypeName == BestmixFileLayoutType.DOCX.Name)
                xtraReport.ExportToDocx(temporaryExportFilePath);
            else if (exportFileLayoutTypeName == BestmixFileLayoutType.XLSX.Name)
                xtraReport.ExportToXlsx(temporaryExportFilePath,
                    new XlsxExportOptions
                    {
                        ExportMode = XlsxExportMode.SingleFilePageByPage
                    });
            else if (exportFileLayoutTypeName == BestmixFileLayoutType.TXT.Name)
                xtraReport.ExportToText(temporaryExportFilePath);
        }

        /// <summary>
        /// Loads a document previously saved into the stream, such as the one ProcessReportAsync
        /// returns, into a new report's printing system, so it exports without regenerating from
        /// layout or data.
        /// </summary>
        public static void ExportLabelMemoryStream(MemoryStream labelMemoryStream,
            string exportFilePath, string exportFileLayoutTypeName)
        {
            if (exportFilePath.IsNullOrEmpty() || exportFileLayoutTypeName.IsNullOrEmpty() || labelMemoryStream == null)
                return;

            XtraReport xtraReport = new XtraReport();
            xtraReport.PrintingSystem.LoadDocument(labelMemoryStream);

            string temporaryExportFilePath = exportFilePath;

            if (exportFileLayoutTypeName == BestmixFileLayoutType.PDF.Name)
                xtraReport.ExportToPdf(temporaryExportFilePath);
            else if (exportFileLayoutTypeName == BestmixFileLayoutType.TIFF.Name)
                xtraReport.ExportToImage(temporaryExportFilePath,
                    new ImageExportOptions
                    {
                        Format = DXImageFormat.Tiff,
                        Resolution = _quality
                    });
            else if (exportFileLayoutTypeName == BestmixFileLayoutType.DOCX.Name)
            {
                DocxExportOptions docxExportOptions = new DocxExportOptions
                {
                    RasterizationResolution = _quality
                };

                // The setting counts as on only when its value is true; a missing key, a null
                // value or false all take the plain export.
                if ((bool?)Base.ViewModelBase.ApplicationServices.ClientContext.ApplicationSettings.GetValueForKey(_applicationSettingKeyExportToWordInNonCompatibilityMode)?.Value == true)
                    ProcessWordDocumentToNonCompatibilityMode(xtraReport, temporaryExportFilePath, docxExportOptions);
                else
                    xtraReport.ExportToDocx(temporaryExportFilePath, docxExportOptions);
            }
            else if (exportFileLayoutTypeName == BestmixFileLayoutType.XLSX.Name)
                xtraReport.ExportToXlsx(temporaryExportFilePath,
                    new XlsxExportOptions
                    {
                        ExportMode = XlsxExportMode.SingleFilePageByPage
                    });
            else if (exportFileLayoutTypeName == BestmixFileLayoutType.TXT.Name)
                xtraReport.ExportToText(temporaryExportFilePath);
        }

        /// <summary>
        /// Writes the DOCX first, then reopens that same file with RichEditDocumentServer, sets
        /// Word 2013 compatibility mode and saves over it. The export must come first because the
        /// load reads the file it produces. A null report leaves no file.
        /// </summary>
        public static void ProcessWordDocumentToNonCompatibilityMode(XtraReport report, string filePath, DocxExportOptions docxExportOptions)
        {
            if (report != null)
            {
                report.ExportToDocx(filePath, docxExportOptions);
                using (RichEditDocumentServer server = new RichEditDocumentServer())
                {
                    server.LoadDocument(filePath);
                    server.Document.CompatibilitySettings.CompatibilityMode = CompatibilityMode.Word2013;
                    server.SaveDocument(filePath, DocumentFormat.Docx);
                }
            }
        }

        #endregion HelperFunctions

        #region IReportCreatePrintExportHelper

        #region ExportToX

        /// <summary>
        /// The instance methods build a fresh report from layout and data on each call, then export
        /// it directly to the given path.
        /// </summary>
        public void ExportToPdf(INorrorelReport report, string filePath)
        {
            XtraReport xtraReport = CreateReport(report);
            if (xtraReport != null)
            {
                xtraReport.ExportToPdf(filePath);
            }
        }

        public void ExportToTiff(INorrorelReport report, string filePath)
        {
            XtraReport xtraReport = CreateReport(report);
            if (xtraReport != null)
            {
                xtraReport.ExportToImage(filePath,
                    new ImageExportOptions
                    {
                        Format = DXImageFormat.Tiff,
                        Resolution = _quality
                    });
            }
        }

        /// <summary>
        /// Uses the same setting check as ExportLabelMemoryStream, so both paths make the same kind
        /// of DOCX.
        /// </summary>
        public void ExportToDocx(INorrorelReport report, string filePath)
        {
            DocxExportOptions docxExportOptions = new DocxExportOptions
            {
                RasterizationResolution = _quality
            };

            XtraReport xtraReport = CreateReport(report);
            if (xtraReport != null)
            {
                if ((bool?)Base.ViewModelBase.ApplicationServices.ClientContext.ApplicationSettings.GetValueForKey(_applicationSettingKeyExportToWordInNonCompatibilityMode)?.Value == true)
                    ProcessWordDocumentToNonCompatibilityMode(xtraReport, filePath, docxExportOptions);
                else
                    xtraReport.ExportToDocx(filePath, docxExportOptions);
            }
        }

        public void ExportToXlsx(INorrorelReport report, string filePath)
        {
            // Unlike the other XLSX paths, this one also sets the 300 dpi rasterization
            // resolution.
            XlsxExportOptions xlsxExportOptions = new XlsxExportOptions
            {
                RasterizationResolution = _quality,
                ExportMode = XlsxExportMode.SingleFilePageByPage
            };

            XtraReport xtraReport = CreateReport(report);
            if (xtraReport != null)
            {
                xtraReport.ExportToXlsx(filePath, xlsxExportOptions);
            }
        }

        #endregion ExportToX

        #region ByteStream and zip

        /// <summary>
        /// Reverses CreateZippedPdf and writes the raw PDF bytes. Null or empty content writes no
        /// file.
        /// </summary>
        public static void WriteZippedPdfToFile(string filePath, string labelContent)
        {
            if (string.IsNullOrEmpty(labelContent))
                return;

            MemoryStream memoryStream = CreateStreamFromZippedPdf(labelContent);
            File.WriteAllBytes(filePath, memoryStream.ToArray());
        }

        /// <summary>
        /// Exports the report as a PDF into memory, compresses it with the Zip extension and
        /// Base64-encodes the result so it can be stored as text. A null report gives null rather
        /// than an empty string.
        /// </summary>
        public static string CreateZippedPdf(INorrorelReport report)
        {
            if (report == null)
                return null;

            var memoryStream = new MemoryStream();
            XtraReport xtraReport = CreateReport(report);
            if (xtraReport != null)
            {
                xtraReport.ExportToPdf(memoryStream);
            }
            memoryStream.Position = 0;
            return Convert.ToBase64String(memoryStream.ToArray().Zip());
        }

        /// <summary>
        /// Decodes the Base64 text, unzips it and rewinds the new stream to the start so readers
        /// get the PDF from its first byte.
        /// </summary>
        public static MemoryStream CreateStreamFromZippedPdf(string zipped)
        {
            if (string.IsNullOrEmpty(zipped))
                return null;

            var unzippedPdfStream = Convert.FromBase64String(zipped).Unzip();
            return new MemoryStream(unzippedPdfStream) { Position = 0 };
        }

        #endregion ByteStream and zip

        /// <summary>
        /// Passes a null export path, so ProcessReportAsync takes its save-to-stream branch; the
        /// returned stream is discarded here.
        /// </summary>
        public static async Task PrintReportAsync(INorrorelReport report, string filePath = "")
        {
            await ProcessReportAsync(report, true, null, null, filePath, true);
        }

        /// <summary>
        /// Prints, exports, or saves the generated document as a stream. When a file export runs,
        /// the returned stream stays empty; without one, the stream holds the saved document,
        /// rewound to position 0. Exceptions from printing or exporting are shown in a message box
        /// and not passed on, so the caller gets the stream in whatever state it reached.
        /// </summary>
        public static async Task<MemoryStream> ProcessReportAsync(INorrorelReport report, bool print = true,
            string exportFilePath = null, string exportFileLayoutTypeName = null, string filePath = "", bool export = true)
        {
            XtraReport xtraReport;
            if (report is NorrorelCompositeReport compositeReport)
            {
                xtraReport = new XtraReport();
                // Each part is generated on its own before its pages are appended. The container
                // report itself is never given a layout or a data source.
                foreach (INorrorelReport report2 in compositeReport)
                {
                    XtraReport xtraReport2 = CreateReport(report2);

                    xtraReport2.CreateDocument();
                    xtraReport.Pages.AddRange(xtraReport2.Pages);
                }
            }
            else
            {
                xtraReport = CreateReport(report);
            }

            MemoryStream prnxStream = new();
            if (xtraReport != null)
            {
                try
                {
                    if (print)
                        await xtraReport.PrintAsync(filePath);

                    if (export && exportFilePath.IsNotNullOrEmpty())
                        await ExportAsync(xtraReport, exportFilePath, exportFileLayoutTypeName);
                    else
                    {
                        // The composite container already holds generated pages, so only a single
                        // report is generated here before saving.
                        if (!(report is NorrorelCompositeReport))
                            xtraReport.CreateDocument();
                        xtraReport.SaveDocument(prnxStream);
                        prnxStream.Position = 0;
                    }
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message, "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
                finally
                {
                    // Clears the data source of the report and of each top-level detail report
                    // band, whether the work succeeded or failed, so the report no longer refers
                    // to the data after this call.
                    foreach (var band in xtraReport.Bands)
                    {
                        if (band is DetailReportBand detailReportBand)
                        {
                            detailReportBand.DataSource = null;
                        }
                    }
                    xtraReport.DataSource = null;
                }
            }
            return prnxStream;
        }

        /// <summary>
        /// Synchronous counterpart of ProcessReportAsync with no stream result. It also handles TXT
        /// export of a composite report part by part.
        /// </summary>
        public static void ProcessReport(INorrorelReport report, bool print = true,
            string exportFilePath = null, string exportFileLayoutTypeName = null, string filePath = "")
        {
            XtraReport xtraReport;
            // The first part creates or truncates the text file and later parts append to it. With
            // three parts, part 1 uses Create and parts 2 and 3 use Append, so the file holds
            // their text in order.
            bool appendText = false;
            if (report is NorrorelCompositeReport compositeReport)
            {
                xtraReport = new XtraReport();
                foreach (INorrorelReport report2 in compositeReport)
                {
                    XtraReport xtraReport2 = CreateReport(report2);
                    xtraReport2.CreateDocument();
                    // This per-part text writing runs outside the try block below, so its IO
                    // errors reach the caller instead of the message box.
                    if (exportFileLayoutTypeName == BestmixFileLayoutType.TXT.Name && exportFilePath.IsNotNullOrEmpty())
                    {
                        using (MemoryStream textStream = new MemoryStream())
                        {
                            xtraReport2.ExportToText(textStream);
                            using (FileStream fileStream = new FileStream(exportFilePath, appendText ? FileMode.Append : FileMode.Create))
                                textStream.WriteTo(fileStream);
                        }
                        appendText = true;
                    }
                    xtraReport.Pages.AddRange(xtraReport2.Pages);
                }
            }
            else
            {
                xtraReport = CreateReport(report);
            }

            if (xtraReport != null)
            {
                try
                {
                    if (print)
                        xtraReport.Print(filePath);

                    // Skips the combined export only for a composite TXT export, because the file
                    // was already written part by part above. Every other format exports the
                    // merged pages.
                    if ((exportFileLayoutTypeName != BestmixFileLayoutType.TXT.Name || !(report is NorrorelCompositeReport)) && exportFilePath.IsNotNullOrEmpty())
                        Export(xtraReport, exportFilePath, exportFileLayoutTypeName);
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message, "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
            }
        }

        #endregion IReportCreatePrintExportHelper

        /// <summary>
        /// Requires a non-null report. A blank layout gives an empty report with no data source;
        /// otherwise the layout XML is stripped by RemoveUTF8Header, encoded as UTF-8 and loaded,
        /// and the data source is assigned after the layout.
        /// </summary>
        private static XtraReport CreateReport(INorrorelReport report)
        {
            XtraReport xtraReport = new XtraReport();

            if (string.IsNullOrWhiteSpace(report.ReportLayoutXml))
                return xtraReport;

            using (Stream sw = new MemoryStream(Encoding.UTF8.GetBytes(report.ReportLayoutXml.RemoveUTF8Header())))
                xtraReport.LoadLayoutFromXml(sw);
            xtraReport.DataSource = report.DataSource;

            return xtraReport;
        }

        /// <summary>
        /// Null or empty input gives null. A single report is returned as the same instance.
        /// Otherwise the pages of every report are appended, in list order, to a new report whose
        /// empty document is created first.
        /// </summary>
        public static XtraReport MergeReports(List<XtraReport> reports)
        {
            if (reports == null || reports.Count == 0)
                return null;

            if (reports.Count == 1)
                return reports.First();

            XtraReport xtraReport2 = new XtraReport();
            xtraReport2.CreateDocument();
            foreach (XtraReport xtraReport in reports)
            {
                xtraReport2.Pages.AddRange(xtraReport.Pages);
            }
            return xtraReport2;
        }

        /// <summary>
        /// Loads each non-empty stream into its own printing system, copies its pages into one
        /// merged system and exports that system to the given file. Null and zero-length streams
        /// are skipped; if all are skipped, an empty merged system is still exported. The caller
        /// owns the returned system.
        /// </summary>
        public static PrintingSystem MergeReportsFromPrnxStreams(List<MemoryStream> prnxStreams, string exportFilePath, string exportFileLayoutTypeName)
        {
            if (prnxStreams == null || prnxStreams.Count == 0)
                return null;

            var mergedSystem = new PrintingSystem();
            // The per-stream systems are kept until the merged export has run, and only then are
            // they disposed.
            var systems = new List<PrintingSystem>();
            foreach (var stream in prnxStreams)
            {
                if (stream == null || stream.Length == 0)
                    continue;

                stream.Position = 0;

                var ps = new PrintingSystem();
                ps.LoadDocument(stream);

                systems.Add(ps);

                // NOTE: Document is produced already -> just add pages
                for (int i = 0; i < ps.Pages.Count; i++)
                    mergedSystem.Pages.Add(ps.Pages[i]);
            }

            Export(mergedSystem, exportFilePath, exportFileLayoutTypeName);

            foreach (var ps2 in systems)
                ps2.Dispose();

            return mergedSystem;
        }

        /// <summary>
        /// Key of the application setting whose true value sends DOCX exports through
        /// ProcessWordDocumentToNonCompatibilityMode.
        /// </summary>
        private const string _applicationSettingKeyExportToWordInNonCompatibilityMode = "ExportToWordInNonCompatibilityMode";
    }
}
