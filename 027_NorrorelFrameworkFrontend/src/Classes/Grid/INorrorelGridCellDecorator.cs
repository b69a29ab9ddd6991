/*
 * Pairs a function from RowCellValue to NorrorelGridCellDecoration with the names of other fields
 * it binds.
 */
using System;
using System.Collections.Generic;

namespace Norrorel.Framework.Frontend.Classes.Grid;

public interface INorrorelGridCellDecorator
{
    List<string> OtherBoundFields { get; }
    Func<RowCellValue, NorrorelGridCellDecoration> Decorator { get; }
}
