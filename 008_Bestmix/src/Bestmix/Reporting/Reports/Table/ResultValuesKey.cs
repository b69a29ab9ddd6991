/*
 * Identifies a table cell by row, column and value index, so it can serve as a dictionary key.
 */
using System;

namespace Bestmix.Reporting.Reports.Table;

public class ResultValuesKey
{
    public int RowIndex { get; private set; }
    public int ColumnIndex { get; private set; }
    public int ValueIndex { get; private set; }


    /// <summary>
    /// The step index is stored as the column index, and valueIndex defaults to 0.
    /// </summary>
    public ResultValuesKey(int rowIndex, int stepIndex, int valueIndex = 0)
    {
        RowIndex = rowIndex;
        ColumnIndex = stepIndex;
        ValueIndex = valueIndex;
    }

    public override bool Equals(object obj)
    {
        if (!(obj is ResultValuesKey key))
            return false;
        return RowIndex.Equals(key.RowIndex) && ColumnIndex.Equals(key.ColumnIndex) && ValueIndex.Equals(key.ValueIndex);
    }

    public override int GetHashCode()
    {
        // ValueIndex is left out of the hash, so keys that differ only in it share a hash but
        // still compare unequal.
        return RowIndex.GetHashCode() ^ ColumnIndex.GetHashCode();
    }
}
