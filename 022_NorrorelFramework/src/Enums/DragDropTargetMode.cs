/*
 * Says where a dragged item lands relative to a target row: before it, on it, after it, at the
 * bottom of the grid, or elsewhere. Other names for these places are aliases.
 */
using System;

namespace Norrorel.Framework.Enums
{
    [Flags]
    public enum DragDropTargetMode
    {
        Other = 0,
        Before = 1,
        On = 2,
        After = 3,
        BottomOfGrid = 4,
        DropBeforeRow = Before,
        DropIntoRow = On,
        DropAfterRow = After,
        DropOutOfRow = BottomOfGrid,
        None = Other,
        // More names the callers use for the members above.
        Into = On, DropInside = On, OnItem = On, IntoGroup = On,
        IntoTargetItemBefore = Before,
        IntoTargetItemAfter = After, AfterTargetRow = After, BelowTarget = After, DropAfter = After,
        /// <summary>
        /// Bottom is After (3), not BottomOfGrid (4).
        /// </summary>
        Bottom = After,
        /// <summary>
        /// Row and Add take BottomOfGrid (4), the same value as DropAtEndOfGrid.
        /// </summary>
        DropAtEndOfGrid = BottomOfGrid, Row = BottomOfGrid, Add = BottomOfGrid
    }
}
