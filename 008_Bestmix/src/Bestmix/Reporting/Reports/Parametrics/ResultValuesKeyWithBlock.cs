/*
 * Extends the row/column cell key with a block index, so values can be told apart per block as
 * well as per cell; equality compares block, row and column, and the hash XORs those same three.
 */
using Bestmix.Reporting.Reports.Table;

namespace Bestmix.Reporting.Reports.Parametrics;

public class ResultValuesKeyWithBlock : ResultValuesKey
{
    public int BlockIndex { get; private set; }

    public ResultValuesKeyWithBlock(int blockIndex, int rowIndex, int stepIndex) : base(rowIndex, stepIndex)
    {
        BlockIndex = blockIndex;
    }

    public override bool Equals(object obj)
    {
        if (!(obj is ResultValuesKeyWithBlock key))
            return false;
        return BlockIndex.Equals(key.BlockIndex) && RowIndex.Equals(key.RowIndex) && ColumnIndex.Equals(key.ColumnIndex);
    }

    public override int GetHashCode()
    {
        return BlockIndex.GetHashCode() ^ RowIndex.GetHashCode() ^ ColumnIndex.GetHashCode();
    }
}
