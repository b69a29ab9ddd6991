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
        None = Other
    }
}
