/*
 * Bundles a grid row with a cell's new and previous values. The generic subclass exposes the row
 * with its concrete type.
 */
namespace Norrorel.Framework.Frontend.Classes.Grid
{
    public class RowCellValue<TRow> : RowCellValue
    {
        public RowCellValue(TRow currentRow, object cellValue) : base(currentRow, cellValue)
        {
        }

        public new TRow CurrentRow
        {
            // Casts the stored object, so a row of another type set through the base property
            // fails here.
            get => (TRow)base.CurrentRow;
            set => base.CurrentRow = value;
        }
    }

    public class RowCellValue
    {
        /// <summary>
        /// OldCellValue is null when only the current value is given.
        /// </summary>
        public RowCellValue(object currentRow, object cellValue) : this(currentRow, cellValue, null)
        {
        }

        public RowCellValue(object currentRow, object cellValue, object oldCellValue)
        {
            this.CurrentRow = currentRow;
            this.OldCellValue = oldCellValue;
            this.CellValue = cellValue;
        }

        public object CurrentRow { get; set; }

        public object CellValue { get; set; }

        public object OldCellValue { get; set; }

        public override string ToString()
        {
            // OldCellValue is left out of the text.
            return $"CurrentRow:{this.CurrentRow},CellValue:{this.CellValue}";
        }
    }
}
