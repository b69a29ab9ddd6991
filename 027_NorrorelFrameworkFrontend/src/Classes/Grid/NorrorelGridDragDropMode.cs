/*
 * Flags for a grid's drag-and-drop behavior, assigned to INorrorelGridContext.DragDropMode.
 * Members from 1 to 32768 are single bits, so values combine with |, e.g. Drag | Drop |
 * IndicateDropPosition = 7.
 */
using System;

namespace Norrorel.Framework.Frontend.Classes.Grid;

[Flags]
public enum NorrorelGridDragDropMode
{
    /// <summary>
    /// None is 0, so HasFlag(None) and HasFlag(DisableBothRowAndColumnMove) are true for every
    /// value; compare with == to test for no flags.
    /// </summary>
    None = 0, Drag = 1, Drop = 2, IndicateDropPosition = 4,
    DropIntoRootAllowed = 8,
    // Flags the callers set that no member above means; the grid reads none of them.
    Scroll = 16, UseActiveDataObjectsSelection = 32, ControlledByEventHandling = 64, DefaultSelectRow = 128,
    MultiSelect = 256, AllowReadOnly = 512, ItemProperties = 1024, Single = 2048, ItemOnly = 4096,
    TargetFromOutsideGrid = 8192, MoveToFolder = 16384, DragDropSamePosition = 32768,
    // Other names the callers use for the members above; names for moving or reordering rows
    // mean Drag | Drop.
    DisableBothRowAndColumnMove = None,
    Source = Drag, RowDrag = Drag,
    Target = Drop, Insert = Drop, EnableFileDragDrop = Drop, Replace = Drop,
    WithArrowLines = IndicateDropPosition, Between = IndicateDropPosition, Top = IndicateDropPosition,
    Bottom = IndicateDropPosition, AllowMoveToTop = IndicateDropPosition,
    AllowMoveToBottom = IndicateDropPosition,
    /// <summary>
    /// All these names equal 3, so HasFlag(Move) holds only when both Drag and Drop are set.
    /// Because aliases share a value, ToString may print any of them.
    /// </summary>
    Move = Drag | Drop, Both = Drag | Drop, SourceAndTarget = Drag | Drop, DragAndDropRow = Drag | Drop,
    DragDropReorder = Drag | Drop, EnableRowDragDrop = Drag | Drop, InternalRelocation = Drag | Drop,
    MoveAllowed = Drag | Drop, AllowMoveItem = Drag | Drop, ManualReorder = Drag | Drop,
    OnlyReorderRowsInSameGrid = Drag | Drop, AllowUpOrDown = Drag | Drop, Order = Drag | Drop,
    Sorting = Drag | Drop, IsSortable = Drag | Drop, Rows = Drag | Drop, Items = Drag | Drop,
    ReorderAllowedForModifiableItems = Drag | Drop, DragDropCurrentParentOnly = Drag | Drop,
    DragDropSiblings = Drag | Drop, MoveWithinSelection = Drag | Drop, MoveSelfcreatedRows = Drag | Drop,
    Demoting = Drag | Drop, Promoting = Drag | Drop, MoveToSameDataType = Drag | Drop,
    MoveToSelf = Drag | Drop, EnableDataContextFieldDragDrop = Drag | Drop, ShowAndEdit = Drag | Drop
}
