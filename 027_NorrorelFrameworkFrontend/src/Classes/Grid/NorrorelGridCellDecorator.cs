/*
 * Wraps a decoration rule written against a concrete row type so the grid can call it through the
 * untyped INorrorelGridCellDecorator interface. It also records the property paths of other fields
 * the rule reads.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Norrorel.Framework.Extensions;

namespace Norrorel.Framework.Frontend.Classes.Grid
{
    /// <summary>
    /// Adapts a rule typed on TRow to the untyped INorrorelGridCellDecorator used by the grid.
    /// </summary>
    public class NorrorelGridCellDecorator<TRow> : INorrorelGridCellDecorator where TRow : class
    {
        public NorrorelGridCellDecorator(Func<RowCellValue<TRow>, NorrorelGridCellDecoration> decorator,
            params Expression<Func<TRow, object>>[] otherboundfields)
        {
            Decorator = decorator;
            OtherBoundFields = new List<string>();

            foreach (var field in otherboundfields)
            {
                // PropertyPath turns each expression into its path string; a null expression adds
                // a null entry.
                OtherBoundFields.Add(field?.PropertyPath());
            }
        }

        public List<string> OtherBoundFields { get; }

        public Func<RowCellValue<TRow>, NorrorelGridCellDecoration> Decorator { get; set; }
        /// <summary>
        /// Exposes DecorateRow rather than the stored delegate, so a later reassignment of
        /// Decorator is still picked up.
        /// </summary>
        Func<RowCellValue, NorrorelGridCellDecoration> INorrorelGridCellDecorator.Decorator => DecorateRow;

        private NorrorelGridCellDecoration DecorateRow(RowCellValue value)
        {
            var row = value.CurrentRow as TRow;
            // Rows that are null or not a TRow get no decoration rather than an exception.
            if (row == null)
            {
                return null;
            }
            return Decorator(new RowCellValue<TRow>(row, value.CellValue));
        }
    }
}
