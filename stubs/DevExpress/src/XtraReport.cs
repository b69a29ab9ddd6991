// Stand-in for DevExpress.XtraReports.UI.XtraReport: page setup, calculated fields, a layout loader for the XML the project stores, and a document pass that runs each control's before-print code; it renders no pages.
using System.ComponentModel;
using System.Globalization;
using System.IO.Compression;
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

    public class XtraReport : XtraReportBase
    {
        private List<XRControl> _printed;

        public ReportUnit ReportUnit { get; set; } = ReportUnit.HundredthsOfAnInch;
        public int PageWidth { get; set; } = 850;
        public int PageHeight { get; set; } = 1100;
        public DXMargins Margins { get; set; } = new(100, 100, 100, 100);
        public CalculatedFieldCollection CalculatedFields { get; } = [];

        /// <summary>The right edge of the printable area, measured from its left edge.</summary>
        public new int Right => PageWidth - Margins.Left - Margins.Right;

        /// <summary>Runs the before-print pass over all bands and their controls.</summary>
        public void CreateDocument()
        {
            _printed = [];
            foreach (var band in Bands)
                band.Print(_printed);
        }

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

        /// <summary>Writes the printed document: one line per printed control with text, gzip-compressed when asked.</summary>
        public void SaveDocument(Stream stream, NativeFormatOptions options = null)
        {
            var text = Encoding.UTF8.GetBytes(string.Join("\n", PrintedTexts()));
            if (options?.Compressed ?? true)
            {
                using var gzip = new GZipStream(stream, CompressionLevel.Optimal, leaveOpen: true);
                gzip.Write(text);
            }
            else
                stream.Write(text);
        }

        /// <summary>Writes a one-page PDF listing the texts of the printed controls.</summary>
        public void ExportToPdf(Stream stream)
        {
            var content = new StringBuilder("BT /F1 10 Tf 50 800 Td 12 TL\n");
            foreach (var line in PrintedTexts())
                content.Append('(').Append(line.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") '\n");
            content.Append("ET");
            string[] objects =
            [
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
                $"<< /Length {Encoding.Latin1.GetByteCount(content.ToString())} >>\nstream\n{content}\nendstream",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"
            ];
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                offsets.Add(Encoding.Latin1.GetByteCount(pdf.ToString()));
                pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            var xref = Encoding.Latin1.GetByteCount(pdf.ToString());
            pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
            foreach (var offset in offsets)
                pdf.Append($"{offset:D10} 00000 n \n");
            pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            stream.Write(Encoding.Latin1.GetBytes(pdf.ToString()));
        }

        private IEnumerable<string> PrintedTexts()
        {
            if (_printed == null)
                CreateDocument();
            return _printed.Where(x => x is not XtraReportBase && !string.IsNullOrEmpty(x.Text)).Select(x => x.Text);
        }
    }
}
