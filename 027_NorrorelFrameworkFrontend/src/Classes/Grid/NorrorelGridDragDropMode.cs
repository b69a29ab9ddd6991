using System;

namespace Norrorel.Framework.Frontend.Classes.Grid;

/// <summary>
/// Members are bit flags; for example Drag | Drop is 3 and Drag | Drop | IndicateDropPosition is 7.
/// </summary>
[Flags]
public enum NorrorelGridDragDropMode
{
    None = 0, Drag = 1, Drop = 2, IndicateDropPosition = 4,
    DropIntoRootAllowed = 8
}
