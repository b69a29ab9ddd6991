// Stand-in for the DevExpress.XtraPrinting export options (DocxExportOptions, ImageExportOptions, PdfExportOptions, XlsxExportOptions, XlsxExportMode), DevExpress.Drawing.DXImageFormat and the report/printing-system exports that take them.
using DevExpress.Drawing;
using DevExpress.XtraPrinting;

namespace DevExpress.Drawing
{
    public enum DXImageFormat
    {
        Png,
        Jpeg,
        Bmp,
        Tiff
    }
}

namespace DevExpress.XtraPrinting
{
    public enum XlsxExportMode
    {
        SingleFile,
        SingleFilePageByPage,
        DifferentFiles
    }

    public class ExportOptionsBase
    {
        /// <summary>These options as the options of one format; fails when they are another format's.</summary>
        public T Cast<T>() where T : ExportOptionsBase => (T)this;
    }

    public class PdfExportOptions : ExportOptionsBase
    {
    }

    public class DocxExportOptions : ExportOptionsBase
    {
        /// <summary>Dots per inch for content drawn as pictures; the stand-in draws none.</summary>
        public int RasterizationResolution { get; set; } = 96;
    }

    public class ImageExportOptions : ExportOptionsBase
    {
        public DXImageFormat Format { get; set; } = DXImageFormat.Png;
        public int Resolution { get; set; } = 96;
    }

    public class XlsxExportOptions : ExportOptionsBase
    {
        public XlsxExportMode ExportMode { get; set; }

        /// <summary>Dots per inch for content drawn as pictures; the stand-in draws none.</summary>
        public int RasterizationResolution { get; set; } = 96;

        public bool ShowGridLines { get; set; }
    }

    public partial class PrintingSystemBase
    {
        public void ExportToDocx(string path, DocxExportOptions options) => ExportToDocx(path);

        /// <summary>One worksheet per page, or all pages on one sheet; writing a file per page is not supported.</summary>
        public void ExportToXlsx(string path, XlsxExportOptions options)
        {
            var mode = options?.ExportMode ?? XlsxExportMode.SingleFile;
            if (mode == XlsxExportMode.DifferentFiles)
                throw new NotSupportedException("The printing stand-in writes one workbook; export with SingleFile or SingleFilePageByPage.");
            ExportToXlsx(path, mode == XlsxExportMode.SingleFilePageByPage, options?.ShowGridLines ?? false);
        }

        public void ExportToImage(string path, ImageExportOptions options) =>
            ExportToImage(path, (options?.Format ?? DXImageFormat.Png) switch
            {
                DXImageFormat.Tiff => System.Drawing.Imaging.ImageFormat.Tiff,
                DXImageFormat.Jpeg => System.Drawing.Imaging.ImageFormat.Jpeg,
                DXImageFormat.Bmp => System.Drawing.Imaging.ImageFormat.Bmp,
                _ => System.Drawing.Imaging.ImageFormat.Png
            }, options?.Resolution ?? 96);
    }
}

namespace DevExpress.XtraReports.UI
{
    public partial class XtraReport
    {
        /// <summary>The stand-in's PDF takes no options: it lists the printed texts page by page.</summary>
        public void ExportToPdf(Stream stream, PdfExportOptions options)
        {
            ExportToPdf(stream);
        }

        public void ExportToDocx(string path, DocxExportOptions options)
        {
            EnsureDocument();
            PrintingSystem.ExportToDocx(path, options);
        }

        public Task ExportToDocxAsync(string path, DocxExportOptions options) => Task.Run(() => ExportToDocx(path, options));

        public void ExportToXlsx(string path, XlsxExportOptions options)
        {
            EnsureDocument();
            PrintingSystem.ExportToXlsx(path, options);
        }

        public Task ExportToXlsxAsync(string path, XlsxExportOptions options) => Task.Run(() => ExportToXlsx(path, options));

        public void ExportToImage(string path, ImageExportOptions options)
        {
            EnsureDocument();
            PrintingSystem.ExportToImage(path, options);
        }

        public Task ExportToImageAsync(string path, ImageExportOptions options) => Task.Run(() => ExportToImage(path, options));
    }
}
