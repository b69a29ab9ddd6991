// Stand-in for DevExpress.XtraReports.UI (report, bands and report controls): the control tree, the properties the project sets and the before-print pass (with the expression bindings evaluated against the report's data source); it draws nothing.
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Text;
using DevExpress.Data.Filtering;
using DevExpress.Drawing;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.Expressions;

namespace DevExpress.XtraReports.UI
{
    /// <summary>A report element: its place in the control tree, its look and the before-print event.</summary>
    public class XRControl : Component
    {
        private static readonly DXFont DefaultFont = new("Arial", 9.75f);

        private DXFont _font;
        private Color? _foreColor;
        private Color? _backColor;
        private BorderSide? _borders;

        public XRControl()
        {
            Controls = new XRControlCollection(this);
            ExpressionBindings = new ExpressionBindingCollection();
            DataBindings = new XRBindingCollection();
        }

        public string Name { get; set; }
        public virtual string Text { get; set; }
        /// <summary>
        /// This stub stores the format string but never applies it: a control prints its Text as
        /// set, unlike XtraReports, which formats the bound value with this string.
        /// </summary>
        public string TextFormatString { get; set; }
        public XRControl Parent { get; internal set; }
        public XRControlCollection Controls { get; }
        public ExpressionBindingCollection ExpressionBindings { get; }
        public XRBindingCollection DataBindings { get; }

        public virtual DXFont Font
        {
            get => _font ?? Parent?.Font ?? DefaultFont;
            set => _font = value;
        }

        public virtual Color ForeColor
        {
            get => _foreColor ?? Parent?.ForeColor ?? Color.Black;
            set => _foreColor = value;
        }

        public virtual Color BackColor
        {
            get => _backColor ?? Parent?.BackColor ?? Color.Transparent;
            set => _backColor = value;
        }

        public virtual BorderSide Borders
        {
            get => _borders ?? Parent?.Borders ?? BorderSide.None;
            set => _borders = value;
        }

        public PaddingInfo Padding { get; set; }
        public TextAlignment TextAlignment { get; set; } = TextAlignment.TopLeft;
        public DXStringTrimming TextTrimming { get; set; }
        public bool WordWrap { get; set; } = true;
        public bool CanGrow { get; set; } = true;
        public bool CanShrink { get; set; }
        public bool KeepTogether { get; set; }

        private float _widthF = 100;
        private float _heightF = 25;

        public float WidthF
        {
            get => _widthF;
            set
            {
                if (_widthF == value) return;
                _widthF = value;
                OnSizeChanged(EventArgs.Empty);
            }
        }

        public float HeightF
        {
            get => _heightF;
            set
            {
                if (_heightF == value) return;
                _heightF = value;
                OnSizeChanged(EventArgs.Empty);
            }
        }

        public PointF LocationF { get; set; }

        public int Width { get => (int)WidthF; set => WidthF = value; }
        public virtual int Height { get => (int)HeightF; set => HeightF = value; }
        public int Left { get => (int)LocationF.X; set => LocationF = new PointF(value, LocationF.Y); }
        public int Top { get => (int)LocationF.Y; set => LocationF = new PointF(LocationF.X, value); }
        public int Right => Left + Width;
        public int Bottom => Top + Height;

        /// <summary>The nearest report or detail report this control lies in.</summary>
        public XtraReportBase Report
        {
            get
            {
                for (var control = Parent; control != null; control = control.Parent)
                    if (control is XtraReportBase report)
                        return report;
                return this as XtraReportBase;
            }
        }

        /// <summary>The outermost report this control lies in.</summary>
        public XtraReport RootReport
        {
            get
            {
                XtraReport root = this as XtraReport;
                for (var control = Parent; control != null; control = control.Parent)
                    if (control is XtraReport report)
                        root = report;
                return root;
            }
        }

        public new bool DesignMode => base.DesignMode;

        /// <summary>Units per inch of the report this control lies in.</summary>
        public float Dpi => (RootReport?.ReportUnit ?? ReportUnit.HundredthsOfAnInch).ToDpi();

        /// <summary>Puts the binding in place of any expression binding of the same property.</summary>
        public void SetExpressionBindingAndInvalidate(ExpressionBinding binding, string propertyName)
        {
            foreach (var existing in ExpressionBindings.Where(x => x.PropertyName == propertyName).ToList())
                ExpressionBindings.Remove(existing);
            binding.PropertyName = propertyName;
            ExpressionBindings.Add(binding);
        }

        public event EventHandler SizeChanged;
        public event CancelEventHandler BeforePrint;

        protected virtual void OnSizeChanged(EventArgs e) => SizeChanged?.Invoke(this, e);

        protected virtual void OnBeforePrint(CancelEventArgs e) => BeforePrint?.Invoke(this, e);

        /// <summary>The text the control prints.</summary>
        internal virtual string PrintedText => Text;

        /// <summary>Runs the before-print pass on this control (its before-print expression bindings first) and, unless it cancels, on its children.</summary>
        internal virtual void Print(List<XRControl> printed)
        {
            // Only bindings of the BeforePrint event are evaluated here; those of other events,
            // such as PrintOnPage, are skipped, unlike XtraReports, which evaluates them when each
            // page is printed.
            foreach (var binding in ExpressionBindings.Where(x => x.EventName == "BeforePrint" && !string.IsNullOrWhiteSpace(x.Expression)))
            {
                var property = GetType().GetProperty(binding.PropertyName, BindingFlags.Public | BindingFlags.Instance);
                if (property == null || !property.CanWrite)
                    continue;
                // Field names are read only from the data source's first row, and neither
                // DataMember nor the report's calculated fields are consulted. XtraReports instead
                // reads the row being printed, within the data member, and resolves calculated
                // fields by name.
                var value = CriteriaOperator.Parse(binding.Expression).Evaluate(name => GetFieldValue(Report?.DataSource ?? RootReport?.DataSource, name));
                var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                property.SetValue(this, value == null || type.IsInstanceOfType(value) ? value : Convert.ChangeType(value, type, CultureInfo.CurrentCulture));
            }

            var e = new CancelEventArgs();
            OnBeforePrint(e);
            if (e.Cancel)
                return;
            // The pass visits each band and control once, so a detail band prints once however
            // many rows the data source holds, unlike XtraReports, which prints it once per data
            // row.
            printed.Add(this);
            foreach (var control in Controls.ToList())
                control.Print(printed);
        }

        /// <summary>Reads a field path such as "Product.Code" from the current (first) row of the data source: each part through the data source's own property descriptors (ITypedList), else through the properties of the value read so far.</summary>
        private static object GetFieldValue(object dataSource, string path)
        {
            var value = dataSource is IList list ? (list.Count > 0 ? list[0] : null) : dataSource;
            var accessors = new List<PropertyDescriptor>();
            foreach (var name in path.Split('.'))
            {
                if (value == null)
                    return null;
                var property = (dataSource as ITypedList)?.GetItemProperties(accessors.ToArray()).Find(name, false)
                    ?? TypeDescriptor.GetProperties(value).Find(name, false);
                if (property == null)
                    return null;
                accessors.Add(property);
                value = property.GetValue(value);
            }
            return value;
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }

    public class XRControlCollection : IEnumerable<XRControl>
    {
        private readonly XRControl _owner;
        private readonly List<XRControl> _items = [];

        public XRControlCollection(XRControl owner)
        {
            _owner = owner;
        }

        public int Count => _items.Count;
        public XRControl this[int index] => _items[index];
        public XRControl this[string name] => _items.FirstOrDefault(x => x.Name == name);

        public void Add(XRControl control)
        {
            control.Parent?.Controls.Remove(control);
            control.Parent = _owner;
            _items.Add(control);
        }

        public void AddRange(IEnumerable<XRControl> controls)
        {
            foreach (var control in controls)
                Add(control);
        }

        public bool Remove(XRControl control)
        {
            if (!_items.Remove(control))
                return false;
            control.Parent = null;
            return true;
        }

        public void Clear()
        {
            foreach (var control in _items)
                control.Parent = null;
            _items.Clear();
        }

        public IEnumerator<XRControl> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A typed view of the children of one control (bands, rows, cells).</summary>
    public class XRTypedCollection<T> : IEnumerable<T> where T : XRControl
    {
        private readonly XRControl _owner;

        public XRTypedCollection(XRControl owner)
        {
            _owner = owner;
        }

        public int Count => _owner.Controls.OfType<T>().Count();
        public T this[int index] => _owner.Controls.OfType<T>().ElementAt(index);
        public void Add(T item) => _owner.Controls.Add(item);
        public bool Remove(T item) => _owner.Controls.Remove(item);

        public void Clear()
        {
            foreach (var item in this.ToList())
                _owner.Controls.Remove(item);
        }

        public IEnumerator<T> GetEnumerator() => _owner.Controls.OfType<T>().ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class XRLabel : XRControl
    {
        /// <summary>The value an expression binding gives the label, before it is formatted as text.</summary>
        public object Value { get; set; }
    }

    public class XRPanel : XRControl
    {
    }

    public class XRRichText : XRLabel
    {
        private string _html;

        public string Rtf { get; set; }

        /// <summary>Setting HTML puts its content in the control as RTF.</summary>
        public string Html
        {
            get => _html;
            set
            {
                _html = value;
                using var server = new DevExpress.XtraRichEdit.RichEditDocumentServer();
                server.LoadDocument(new MemoryStream(Encoding.UTF8.GetBytes(value ?? "")), DevExpress.XtraRichEdit.DocumentFormat.Html);
                Rtf = server.RtfText;
            }
        }

        /// <summary>A rich-text control prints its content: the plain text of the RTF it holds.</summary>
        internal override string PrintedText
        {
            get
            {
                if (string.IsNullOrEmpty(Rtf))
                    return null;
                using var server = new DevExpress.XtraRichEdit.RichEditDocumentServer();
                server.LoadDocument(new MemoryStream(Encoding.UTF8.GetBytes(Rtf)), DevExpress.XtraRichEdit.DocumentFormat.Rtf);
                return string.Join("\n", server.Document.Paragraphs.Select(x => x.Text)).TrimEnd('\n');
            }
        }
    }

    public class XRPictureBox : XRControl
    {
        public ImageSizeMode Sizing { get; set; }
        public DevExpress.XtraPrinting.Drawing.ImageSource ImageSource { get; set; }
    }

    public class XRBarCode : XRControl
    {
        public DevExpress.XtraPrinting.BarCode.BarCodeGeneratorBase Symbology { get; set; }
    }

    public class XRTableCell : XRLabel
    {
    }

    public class XRTableCellCollection : XRTypedCollection<XRTableCell>
    {
        public XRTableCellCollection(XRControl owner) : base(owner)
        {
        }
    }

    public class XRTableRow : XRControl
    {
        public XRTableRow()
        {
            Cells = new XRTableCellCollection(this);
        }

        public XRTableCellCollection Cells { get; }
    }

    public class XRTableRowCollection : XRTypedCollection<XRTableRow>
    {
        public XRTableRowCollection(XRControl owner) : base(owner)
        {
        }
    }

    public class XRTable : XRControl
    {
        public XRTable()
        {
            Rows = new XRTableRowCollection(this);
        }

        public XRTableRowCollection Rows { get; }

        /// <summary>Makes the table as high as its rows together and as wide as its widest row.</summary>
        public void AdjustSize()
        {
            if (Rows.Count == 0)
                return;
            HeightF = Rows.Sum(x => x.HeightF);
            WidthF = Rows.Max(x => x.Cells.Count == 0 ? x.WidthF : x.Cells.Sum(c => c.WidthF));
        }
    }

    public class Band : XRControl
    {
    }

    public class SubBand : Band
    {
    }

    public class DetailBand : Band
    {
        public DetailBand()
        {
            SubBands = new XRTypedCollection<SubBand>(this);
        }

        public XRTypedCollection<SubBand> SubBands { get; }
    }

    public class ReportHeaderBand : Band
    {
    }

    public class PageHeaderBand : Band
    {
    }

    public class PageFooterBand : Band
    {
    }

    public class ReportFooterBand : Band
    {
    }

    public class TopMarginBand : Band
    {
    }

    public class BottomMarginBand : Band
    {
    }

    public class BandCollection : XRTypedCollection<Band>
    {
        public BandCollection(XRControl owner) : base(owner)
        {
        }
    }

    public class XtraReportBase : Band
    {
        public XtraReportBase()
        {
            Bands = new BandCollection(this);
        }

        public BandCollection Bands { get; }
        public object DataSource { get; set; }
        public string DataMember { get; set; }
    }

    public class DetailReportBand : XtraReportBase
    {
    }

    public class CalculatedField
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string DataMember { get; set; }
        public string Expression { get; set; }
    }

    public class CalculatedFieldCollection : Collection<CalculatedField>
    {
    }

    public enum ReportUnit
    {
        HundredthsOfAnInch,
        TenthsOfAMillimeter,
        Pixels
    }

    public static class ReportUnitExtensions
    {
        /// <summary>Units per inch.</summary>
        public static float ToDpi(this ReportUnit unit) => unit switch
        {
            ReportUnit.TenthsOfAMillimeter => 254f,
            ReportUnit.Pixels => 96f,
            _ => 100f
        };
    }
}
