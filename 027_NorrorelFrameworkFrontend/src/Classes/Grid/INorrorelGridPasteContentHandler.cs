/*
 * Async paste hook receiving the grid context, the raw pasted text, the visible rows and the
 * visible column headers.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Norrorel.Framework.Frontend.Classes.Grid;

public interface INorrorelGridPasteContentHandler
{
    Task HandlePasteContent(INorrorelGridContext ctx, string pasteContent, IList visibleRows, IEnumerable<string> visibleGridColumnHeaders);
}
