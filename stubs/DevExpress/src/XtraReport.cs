// Stand-in for DevExpress.XtraReports.UI.XtraReport: page setup, calculated fields, a layout loader for the XML the project stores, a document pass that runs each control's before-print code, and saving/exporting the texts it printed; it renders no layout and prints nothing.
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using DevExpress.Utils;
using DevExpress.XtraPrinting;

namespace DevExpress.XtraReports.UI
{
    public class DXMargins
    {
        public DXMargins(int left, int right, int top, int bottom)
        {
            Left = left;
            Right = right;
            Top = top;
            Bottom = bottom;
        }

        public int Left { get; set; }
        public int Right { get; set; }
        public int Top { get; set; }
        public int Bottom { get; set; }
    }

    public partial class XtraReport : XtraReportBase
    {

        public ReportUnit ReportUnit { get; set; } = ReportUnit.HundredthsOfAnInch;
        public int PageWidth { get; set; } = 850;
        public int PageHeight { get; set; } = 1100;
        public DXMargins Margins { get; set; } = new(100, 100, 100, 100);
        public CalculatedFieldCollection CalculatedFields { get; } = [];

        /// <summary>The right edge of the printable area, measured from its left edge.</summary>
        public new int Right => PageWidth - Margins.Left - Margins.Right;

        /// <summary>Holds the created document's pages.</summary>
        public PrintingSystemBase PrintingSystem { get; } = new();

        public PageList Pages => PrintingSystem.Pages;

        /// <summary>Runs the before-print pass over all bands and their controls; the texts of the printed controls make the document's one page.</summary>
        public void CreateDocument()
        {
            var printed = new List<XRControl>();
            foreach (var band in Bands)
                band.Print(printed);
            var dpi = ReportUnit.ToDpi();
            Pages.Clear();
            Pages.Add(new Page(printed.Where(x => x is not XtraReportBase && !string.IsNullOrEmpty(x.Text)).Select(x => x.Text),
                PageWidth * 100f / dpi, PageHeight * 100f / dpi));
        }

        public void CreateDocument(bool buildPagesInBackground) => CreateDocument();

        /// <summary>Reads a layout: every element with a ControlType attribute becomes a control of that type under the control of its nearest such ancestor; its other attributes set the like-named properties.</summary>
        public void LoadLayoutFromXml(Stream stream, bool throwOnError = true)
        {
            var root = XDocument.Load(stream).Root;
            if (root == null)
                return;
            try
            {
                SetProperties(this, root);
                foreach (var element in root.Elements())
                    LoadChildren(this, element);
            }
            catch when (!throwOnError)
            {
            }
        }

        private static void LoadChildren(XRControl parent, XElement element)
        {
            var typeName = element.Attribute("ControlType")?.Value;
            if (typeName == null)
            {
                foreach (var child in element.Elements())
                    LoadChildren(parent, child);
                return;
            }

            var type = ResolveType(typeName);
            var control = (XRControl)Activator.CreateInstance(type);
            SetProperties(control, element);
            parent.Controls.Add(control);
            foreach (var child in element.Elements())
                LoadChildren(control, child);
        }

        private static Type ResolveType(string typeName)
        {
            var type = Type.GetType(typeName) ?? typeof(XRControl).Assembly.GetType("DevExpress.XtraReports.UI." + typeName.Split(',')[0].Trim());
            if (type == null || !typeof(XRControl).IsAssignableFrom(type))
                throw new InvalidOperationException($"The layout names an unknown control type '{typeName}'.");
            if (type.Assembly != typeof(XRControl).Assembly && !DeserializationSettings.IsTrusted(type))
                throw new InvalidOperationException($"The layout names the untrusted type '{typeName}'.");
            return type;
        }

        private static void SetProperties(XRControl control, XElement element)
        {
            foreach (var attribute in element.Attributes())
            {
                var property = control.GetType().GetProperty(attribute.Name.LocalName, BindingFlags.Public | BindingFlags.Instance);
                if (property == null || !property.CanWrite || property.GetIndexParameters().Length > 0)
                    continue;
                var converter = TypeDescriptor.GetConverter(property.PropertyType);
                if (!converter.CanConvertFrom(typeof(string)))
                    continue;
                property.SetValue(control, converter.ConvertFromString(null, CultureInfo.InvariantCulture, attribute.Value));
            }
        }

        /// <summary>Writes the created document (created first if it has no pages) as the native document.</summary>
        public void SaveDocument(Stream stream, NativeFormatOptions options = null)
        {
            EnsureDocument();
            PrintingSystem.SaveDocument(stream, options);
        }

        /// <summary>Writes the created document as a PDF listing the texts of the printed controls.</summary>
        public void ExportToPdf(Stream stream)
        {
            EnsureDocument();
            PrintingSystem.ExportToPdf(stream);
        }

        public void ExportToPdf(string path)
        {
            EnsureDocument();
            PrintingSystem.ExportToPdf(path);
        }

        public Task ExportToPdfAsync(string path) => Task.Run(() => ExportToPdf(path));

        public void ExportToText(string path)
        {
            EnsureDocument();
            PrintingSystem.ExportToText(path);
        }

        public Task ExportToTextAsync(string path) => Task.Run(() => ExportToText(path));

        public void ExportToDocx(string path)
        {
            EnsureDocument();
            PrintingSystem.ExportToDocx(path);
        }

        public Task ExportToDocxAsync(string path) => Task.Run(() => ExportToDocx(path));

        /// <summary>The stand-in has no print engine: printing fails with <see cref="PlatformNotSupportedException"/>; export the report instead.</summary>
        public void Print(string printerName = "") =>
            throw new PlatformNotSupportedException("Printing is not available: the report stand-in has no print engine. Export the report instead.");

        /// <summary>The stand-in has no print engine: the task fails with <see cref="PlatformNotSupportedException"/>.</summary>
        public Task PrintAsync(string printerName = "") => Task.Run(() => Print(printerName));

        private void EnsureDocument()
        {
            if (Pages.Count == 0)
                CreateDocument();
        }
    }
}
