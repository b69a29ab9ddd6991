// Stand-in for DevExpress.XtraReports.UI.XtraReport: page setup, calculated fields, a layout loader and writer for the XML the project stores (with expression bindings), a document pass that runs each control's before-print code, and saving/exporting the texts it printed; it renders no layout and prints nothing.
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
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

        /// <summary>Runs the before-print pass over all bands and their controls; the printed texts of the controls make the document's one page.</summary>
        public void CreateDocument()
        {
            var printed = new List<XRControl>();
            foreach (var band in Bands)
                band.Print(printed);
            var dpi = ReportUnit.ToDpi();
            Pages.Clear();
            Pages.Add(new Page(printed.Where(x => x is not XtraReportBase).Select(x => x.PrintedText).Where(x => !string.IsNullOrEmpty(x)),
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

        /// <summary>Writes the layout as LoadLayoutFromXml reads it: the report's properties on the root element, and one element per control, with its type in a ControlType attribute, the properties that differ from a new control's as attributes, its expression bindings and its child controls inside it.</summary>
        public void SaveLayoutToXml(Stream stream)
        {
            var root = new XElement("XtraReportsLayoutSerializer");
            SaveProperties(this, root);
            SaveExpressionBindings(this, root);
            foreach (var control in Controls)
                root.Add(SaveControl(control));
            new XDocument(new XDeclaration("1.0", "utf-8", null), root).Save(stream);
        }

        private static XElement SaveControl(XRControl control)
        {
            var type = control.GetType();
            // The loader finds the stand-in's own controls by their short name, any other type by its name and assembly.
            var typeName = type.Assembly == typeof(XRControl).Assembly && type.Namespace == typeof(XRControl).Namespace
                ? type.Name
                : $"{type.FullName}, {type.Assembly.GetName().Name}";
            var element = new XElement("Item", new XAttribute("ControlType", typeName));
            SaveProperties(control, element);
            SaveExpressionBindings(control, element);
            foreach (var child in control.Controls)
                element.Add(SaveControl(child));
            return element;
        }

        private static void SaveProperties(XRControl control, XElement element)
        {
            var fresh = Activator.CreateInstance(control.GetType());
            var properties = control.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (var property in properties)
            {
                // A whole-number size (Width) is left to its exact twin (WidthF).
                if (property.GetSetMethod() == null || property.GetGetMethod() == null || property.GetIndexParameters().Length > 0
                    || !typeof(XRControl).IsAssignableFrom(property.DeclaringType) || element.Attribute(property.Name) != null
                    || properties.Any(x => x.Name == property.Name + "F"))
                    continue;
                var converter = TypeDescriptor.GetConverter(property.PropertyType);
                if (!converter.CanConvertFrom(typeof(string)) || !converter.CanConvertTo(typeof(string)))
                    continue;
                var value = property.GetValue(control);
                if (value != null && !Equals(value, property.GetValue(fresh)))
                    element.Add(new XAttribute(property.Name, converter.ConvertToInvariantString(value)));
            }
        }

        private static void SaveExpressionBindings(XRControl control, XElement element)
        {
            if (control.ExpressionBindings.Count == 0)
                return;
            element.Add(new XElement("ExpressionBindings", control.ExpressionBindings.Select(x => new XElement("Item",
                new XAttribute("EventName", x.EventName ?? ""),
                new XAttribute("PropertyName", x.PropertyName ?? ""),
                new XAttribute("Expression", x.Expression ?? "")))));
        }

        private static void LoadChildren(XRControl parent, XElement element)
        {
            if (element.Name.LocalName == "ExpressionBindings")
            {
                foreach (var binding in element.Elements())
                    parent.ExpressionBindings.Add(new ExpressionBinding(binding.Attribute("EventName")?.Value, binding.Attribute("PropertyName")?.Value, binding.Attribute("Expression")?.Value));
                return;
            }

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
            // A custom control the layout names is loaded like the library's own: the trust list is for the data objects a layout stores, not for controls.
            if (type == null || !typeof(XRControl).IsAssignableFrom(type))
                throw new InvalidOperationException($"The layout names an unknown control type '{typeName}'.");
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

        public void ExportToText(Stream stream)
        {
            EnsureDocument();
            PrintingSystem.ExportToText(stream);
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
