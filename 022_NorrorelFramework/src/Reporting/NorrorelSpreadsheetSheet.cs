/*
 * Defines spreadsheet columns and a sheet that turns them into an empty DataTable, keeping
 * captions and decimal counts in lists keyed by column position. AddRows then fills the table by
 * mapping each item to an object array in column order.
 */
using System.Data;

namespace Norrorel.Framework.Reporting
{
    public class NorrorelSpreadsheetColumn
    {
        public string Name { get; }
        public string Caption { get; }
        public Type DataType { get; }
        public int Decimals { get; }
        public NorrorelSpreadsheetColumn(string name, string caption, Type dataType, int decimals = 0)
        {
            Name = name;
            Caption = caption;
            DataType = dataType;
            Decimals = decimals;
        }
    }

    public class NorrorelSpreadsheetSheet
    {
        public NorrorelSpreadsheetSheet()
        {
        }

        /// <summary>
        /// The DataTable columns use the column names and types, while captions and decimals are
        /// kept apart, keyed by the same position.
        /// </summary>
        public NorrorelSpreadsheetSheet(string title, List<NorrorelSpreadsheetColumn> columns)
        {
            var dataColumns = columns.Select(x => new DataColumn(x.Name, x.DataType));
            var tbl = new DataTable();
            foreach (var dataColumn in dataColumns)
            {
                tbl.Columns.Add(dataColumn);
            }
            SourceTable = tbl;
            Title = title;
            ColumnCaptions = columns.Select(x => x.Caption).ToList();
            // Maps each column's index to its decimals, so columns A(2) and B(0) give {0: 2, 1:
            // 0}.
            ColumnDecimals = columns.Select((x, i) => new
            {
                i,
                Decimals = x.Decimals
            }
            ).ToDictionary(x => x.i, x => x.Decimals);
        }

        public string Title { get; set; }
        public DataTable SourceTable { get; set; }

        public List<string> ColumnCaptions { get; set; }
        public Dictionary<int, int> ColumnDecimals { get; set; }

        /// <summary>
        /// The parameterless constructor leaves SourceTable null, so this needs the column
        /// constructor or an assigned table first; each array must match the column order and
        /// types.
        /// </summary>
        public void AddRows<T>(List<T> rows, Func<T, object[]> map)
        {
            foreach (var row in rows)
            {
                var mappedRow = map.Invoke(row);
                SourceTable.Rows.Add(mappedRow);
            }
        }

    }

}
