/*
 * Reads the first worksheet of a spreadsheet file into rows of trimmed strings. Each public method
 * loads the workbook from the filename on its own. Both readers first call GetFirstNonEmptyColumn,
 * which loads the file again, to size their column loop. ReadExcelToMatrix keeps every row with a
 * non-blank cell, while GetHeaders returns only the first row holding non-blank text. Columns
 * always start at index 0, so leading empty columns still take slots in each row.
 */
using Bestmix.Frontend.ViewModels.Interfaces;
using DevExpress.Spreadsheet;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Frontend.Views.Common.ExcelHelper;

public class ExcelHelper : IExcelHelper
{
    public List<List<string>> ReadExcelToMatrix(string filename)
    {
        int firstNonEmptyColumn = GetFirstNonEmptyColumn(filename);
        var matrix = new List<List<string>>();

        var workbook = new Workbook();
        workbook.LoadDocument(filename);
        Worksheet worksheet = workbook.Worksheets[0];

        int rowCount = worksheet.GetUsedRange().BottomRowIndex + 1;
        // Adding the first non-empty column index lets the loop from column 0 reach the used
        // range's right edge: a used range C:E has ColumnCount 3, and adding index 2 gives 5,
        // which covers A through E.
        int colCount = worksheet.GetUsedRange().ColumnCount + firstNonEmptyColumn;
        //Row skippen solange der Header gesucht wird
        bool startAddRow = false;

        for (int r = 0; r < rowCount; r++)
        {
            var row = new List<string>();
            bool isRowEmpty = true;

            for (int c = 0; c < colCount; c++)
            {
                // ToString converts any value type, so numeric cells count here, unlike
                // GetHeaders, which reads only TextValue.
                var value = worksheet.Cells[r, c].Value?.ToString().Trim();
                row.Add(value);

                if (!string.IsNullOrWhiteSpace(value))
                {
                    isRowEmpty = false;
                }
            }

            if (!startAddRow)
            {
                if (isRowEmpty)
                {
                    continue;
                }
                startAddRow = true;
            }

            // Every all-blank row, leading or later, is left out, so matrix indices need not match
            // sheet row numbers.
            if (!row.All(value => string.IsNullOrWhiteSpace(value)))
            {
                matrix.Add(row);
            }
        }

        return matrix;
    }

    public List<string> GetHeaders(string filename)
    {
        var firstNonEmptyColumn = GetFirstNonEmptyColumn(filename);

        var workbook = new Workbook();
        workbook.LoadDocument(filename);
        Worksheet worksheet = workbook.Worksheets[0];

        int rowCount = worksheet.GetUsedRange().BottomRowIndex + 1;
        int colCount = worksheet.GetUsedRange().ColumnCount + firstNonEmptyColumn;

        for (int r = 0; r < rowCount; r++)
        {
            var headers = new List<string>();
            bool isRowEmpty = true;

            for (int c = 0; c < colCount; c++)
            {
                // Only TextValue is checked, unlike ReadExcelToMatrix, which converts any value
                // with ToString.
                var value = worksheet.Cells[r, c].Value.TextValue?.Trim();
                headers.Add(value);

                if (!string.IsNullOrWhiteSpace(value))
                {
                    isRowEmpty = false;
                }
            }

            if (!isRowEmpty)
            {
                return headers;
            }
        }

        // Reached when no row holds non-blank text, including an empty sheet.
        return [];
    }

    public int GetFirstNonEmptyColumn(string filename)
    {
        var workbook = new Workbook();
        workbook.LoadDocument(filename);
        Worksheet worksheet = workbook.Worksheets[0];

        int rowCount = worksheet.GetUsedRange().BottomRowIndex + 1;
        int colCount = worksheet.GetUsedRange().RightColumnIndex + 1;

        // Stays -1 when no column in the used range holds non-blank text, and callers then add -1
        // to their column count.
        int firstNonEmptyColumn = -1;

        for (int c = 0; c < colCount; c++)
        {
            bool isColumnEmpty = true;
            for (int r = 0; r < rowCount; r++)
            {
                var value = worksheet.Cells[r, c].Value.TextValue?.Trim();
                if (!string.IsNullOrWhiteSpace(value))
                {
                    isColumnEmpty = false;
                    break;
                }
            }

            // The break stops at the leftmost column with text, so the -1 check only guards that
            // first hit.
            if (!isColumnEmpty && firstNonEmptyColumn == -1)
            {
                firstNonEmptyColumn = c;
                break;
            }
        }

        return firstNonEmptyColumn;
    }
}
