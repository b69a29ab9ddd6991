// Stand-in for DevExpress.Spreadsheet (Workbook, worksheets, cells, table data bindings): cells held in memory, Excel files read through ExcelDataReader; no formulas, formatting engine or pivot tables.
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Text;
using ExcelDataReader;

namespace DevExpress.Spreadsheet
{
    public class SheetRenamingEventArgs : CancelEventArgs
    {
        public SheetRenamingEventArgs(string oldName, string newName)
        {
            OldName = oldName;
            NewName = newName;
        }

        public string OldName { get; }
        public string NewName { get; }
    }

    public delegate void SheetRenamingEventHandler(object sender, SheetRenamingEventArgs e);

    public interface ISpreadsheetComponent
    {
        event SheetRenamingEventHandler SheetRenaming;
    }

    public interface IWorkbook
    {
        WorksheetCollection Worksheets { get; }
        PivotCacheCollection PivotCaches { get; }
    }

    public class Workbook : IWorkbook, ISpreadsheetComponent
    {
        public Workbook()
        {
            Worksheets = new WorksheetCollection(this);
            Worksheets.Add("Sheet1");
        }

        public WorksheetCollection Worksheets { get; }
        public PivotCacheCollection PivotCaches { get; } = new();

        public event SheetRenamingEventHandler SheetRenaming;

        /// <summary>Reads the sheets and cell values of an .xlsx, .xls or .csv file in place of the current sheets.</summary>
        public void LoadDocument(string fileName)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            using var stream = File.OpenRead(fileName);
            using var reader = Path.GetExtension(fileName).Equals(".csv", StringComparison.OrdinalIgnoreCase)
                ? ExcelReaderFactory.CreateCsvReader(stream)
                : ExcelReaderFactory.CreateReader(stream);
            Worksheets.Clear();
            do
            {
                var worksheet = Worksheets.Add(string.IsNullOrEmpty(reader.Name) ? "Sheet" + (Worksheets.Count + 1) : reader.Name);
                for (int row = 0; reader.Read(); row++)
                    for (int column = 0; column < reader.FieldCount; column++)
                        if (reader.GetValue(column) is { } value)
                            worksheet.Cells[row, column].Value = CellValue.FromObject(value);
            }
            while (reader.NextResult());
        }

        internal bool Renaming(string oldName, string newName)
        {
            var e = new SheetRenamingEventArgs(oldName, newName);
            SheetRenaming?.Invoke(this, e);
            return !e.Cancel;
        }
    }

    /// <summary>The stand-in reads and builds no pivot tables, so it holds no pivot cache to refresh.</summary>
    public class PivotCacheCollection
    {
        public void RefreshAll()
        {
        }
    }

    public class WorksheetCollection : IEnumerable<Worksheet>
    {
        private readonly Workbook _workbook;
        private readonly List<Worksheet> _items = [];
        private Worksheet _active;

        internal WorksheetCollection(Workbook workbook)
        {
            _workbook = workbook;
        }

        public int Count => _items.Count;
        public Worksheet this[int index] => _items[index];

        public Worksheet ActiveWorksheet
        {
            get => _active != null && _items.Contains(_active) ? _active : _items.FirstOrDefault();
            set => _active = value;
        }

        public Worksheet Add(string name)
        {
            if (_items.Any(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase)))
                throw new ArgumentException($"A worksheet named '{name}' already exists.", nameof(name));
            var worksheet = new Worksheet(_workbook, name);
            _items.Add(worksheet);
            return worksheet;
        }

        public void Remove(Worksheet worksheet) => _items.Remove(worksheet);

        internal void Clear() => _items.Clear();

        public IEnumerator<Worksheet> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Worksheet
    {
        private readonly Workbook _workbook;
        private string _name;

        internal Worksheet(Workbook workbook, string name)
        {
            _workbook = workbook;
            _name = name;
            Cells = new CellCollection(this);
            DataBindings = new WorksheetDataBindingCollection(this);
        }

        /// <summary>Renaming asks the workbook's SheetRenaming handlers first; a cancelled rename keeps the old name.</summary>
        public string Name
        {
            get => _name;
            set
            {
                if (_name != value && _workbook.Renaming(_name, value))
                    _name = value;
            }
        }

        public CellCollection Cells { get; }
        public WorksheetDataBindingCollection DataBindings { get; }

        /// <summary>The smallest range that holds every cell with a value; A1 on an empty sheet.</summary>
        public CellRange GetUsedRange()
        {
            var used = Cells.Used.ToList();
            if (used.Count == 0)
                return new CellRange(this, 0, 0, 0, 0);
            return new CellRange(this, used.Min(x => x.Row), used.Min(x => x.Column), used.Max(x => x.Row), used.Max(x => x.Column));
        }
    }

    public class CellCollection
    {
        private readonly Worksheet _worksheet;
        private readonly Dictionary<(int Row, int Column), Cell> _cells = [];

        internal CellCollection(Worksheet worksheet)
        {
            _worksheet = worksheet;
        }

        public Cell this[int row, int column]
        {
            get
            {
                if (!_cells.TryGetValue((row, column), out var cell))
                    _cells[(row, column)] = cell = new Cell(row, column);
                return cell;
            }
        }

        internal IEnumerable<Cell> Used => _cells.Values.Where(x => !x.Value.IsEmpty);

        /// <summary>Clears every cell's value; number formats stay.</summary>
        public void ClearContents()
        {
            foreach (var cell in _cells.Values)
                cell.Value = CellValue.Empty;
        }
    }

    public class Cell
    {
        private CellValue _value = CellValue.Empty;

        internal Cell(int row, int column)
        {
            Row = row;
            Column = column;
        }

        internal int Row { get; }
        internal int Column { get; }
        internal string NumberFormat { get; set; }

        public CellValue Value
        {
            get => _value;
            set => _value = value ?? CellValue.Empty;
        }
    }

    /// <summary>A cell's value: empty, text, number, date or boolean.</summary>
    public class CellValue
    {
        public static readonly CellValue Empty = new(null);

        private readonly object _value;

        private CellValue(object value)
        {
            _value = value;
        }

        public bool IsEmpty => _value == null;

        /// <summary>The text, or null when the value is not text.</summary>
        public string TextValue => _value as string;

        internal static CellValue FromObject(object value) => value switch
        {
            null or DBNull => Empty,
            string or bool or DateTime => new CellValue(value),
            IConvertible convertible => new CellValue(convertible.ToDouble(System.Globalization.CultureInfo.InvariantCulture)),
            _ => new CellValue(value.ToString())
        };

        public static implicit operator CellValue(string value) => FromObject(value);
        public static implicit operator CellValue(double value) => FromObject(value);
        public static implicit operator CellValue(DateTime value) => FromObject(value);
        public static implicit operator CellValue(bool value) => FromObject(value);

        public override string ToString() => Convert.ToString(_value, System.Globalization.CultureInfo.CurrentCulture) ?? string.Empty;
    }

    /// <summary>A rectangle of cells, from its top-left to its bottom-right cell.</summary>
    public class CellRange
    {
        private readonly Worksheet _worksheet;
        private readonly int _top, _left, _bottom, _right;

        internal CellRange(Worksheet worksheet, int top, int left, int bottom, int right)
        {
            _worksheet = worksheet;
            _top = top;
            _left = left;
            _bottom = bottom;
            _right = right;
        }

        public int RowCount => _bottom - _top + 1;
        public int ColumnCount => _right - _left + 1;
        public int BottomRowIndex => _bottom;
        public int RightColumnIndex => _right;

        /// <summary>Sets the number format of every cell in the range.</summary>
        public string NumberFormat
        {
            set
            {
                for (int row = _top; row <= _bottom; row++)
                    for (int column = _left; column <= _right; column++)
                        _worksheet.Cells[row, column].NumberFormat = value;
            }
        }
    }

    public class WorksheetDataBindingCollection
    {
        private readonly Worksheet _worksheet;

        internal WorksheetDataBindingCollection(Worksheet worksheet)
        {
            _worksheet = worksheet;
        }

        /// <summary>Writes the table at the given cell: a header row of column names, then one row per data row. The values are copied when bound; later changes to the table are not shown.</summary>
        public WorksheetTableDataBinding BindTableToDataSource(object dataSource, int topRow, int leftColumn)
        {
            var table = dataSource as DataTable ?? throw new NotSupportedException("The spreadsheet stand-in binds DataTable sources only.");
            var columns = new List<TableColumn>();
            for (int c = 0; c < table.Columns.Count; c++)
            {
                _worksheet.Cells[topRow, leftColumn + c].Value = table.Columns[c].ColumnName;
                for (int r = 0; r < table.Rows.Count; r++)
                    _worksheet.Cells[topRow + 1 + r, leftColumn + c].Value = CellValue.FromObject(table.Rows[r][c]);
                columns.Add(new TableColumn(_worksheet, c, topRow, leftColumn + c, topRow + Math.Max(table.Rows.Count, 1)));
            }
            return new WorksheetTableDataBinding(new Table(columns));
        }
    }

    public class WorksheetTableDataBinding
    {
        internal WorksheetTableDataBinding(Table table)
        {
            Table = table;
        }

        public Table Table { get; }
    }

    public class Table
    {
        internal Table(IReadOnlyList<TableColumn> columns)
        {
            Columns = columns;
        }

        public IReadOnlyList<TableColumn> Columns { get; }
    }

    /// <summary>A column of a bound table: its header cell holds the name, the cells below it the data.</summary>
    public class TableColumn
    {
        private readonly Worksheet _worksheet;
        private readonly int _headerRow, _column;

        internal TableColumn(Worksheet worksheet, int index, int headerRow, int column, int lastRow)
        {
            _worksheet = worksheet;
            _headerRow = headerRow;
            _column = column;
            Index = index;
            DataRange = new CellRange(worksheet, headerRow + 1, column, lastRow, column);
        }

        public int Index { get; }
        public CellRange DataRange { get; }

        public string Name
        {
            get => _worksheet.Cells[_headerRow, _column].Value.ToString();
            set => _worksheet.Cells[_headerRow, _column].Value = value;
        }
    }
}
