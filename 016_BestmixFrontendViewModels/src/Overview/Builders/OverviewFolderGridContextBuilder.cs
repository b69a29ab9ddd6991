/*
 * Sets up the folder tree grid. BuildContext swaps in a hierarchical grid with no column headers,
 * whose control handles drag-and-drop moves itself. AddFields then gives that grid a single code
 * column bound to DisplayExtendedValue.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

namespace Bestmix.Frontend.ViewModels.Overview.Builders;

public class OverviewFolderGridContextBuilder : OverviewGridContextBuilderBase<OverviewFolder>
{
    public override void BuildContext()
    {
        // The three drag-drop flags are OR-ed together, so rows can be moved onto the same data
        // type, into a folder, and onto the item itself.
        Context = new NorrorelGridContext<OverviewFolder>
        {
            ImmediateUpdateRowPosition = true,
            ShowGridLines = false,
            ShowIndicator = false,
            ShowAutoFilterRow = false,
            ShowColumnHeaders = false,
            AlternateRowColor = NorrorelColor.None,
            ShowSelectedOnFooter = true,
            ShowTotalOnFooter = true,
            IsHierarchical = true,
            DragDropRelocationHandledByGridControl = true,
            DragDropMode = NorrorelGridDragDropMode.MoveToSameDataType | NorrorelGridDragDropMode.MoveToFolder | NorrorelGridDragDropMode.MoveToSelf
        };
    }

    public override void AddFields()
    {
        Context.AddFieldLabel(NorrorelTranslateToken.Field_Code, "DisplayExtendedValue").WidthInStars = 1;
    }
}
