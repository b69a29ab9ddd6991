/*
 * Read-only format: background and foreground colors, an icon and a double opacity.
 */
using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.Frontend.Classes.Grid;

public interface INorrorelGridFormat
{
    NorrorelColor Background { get; }

    NorrorelColor Foreground { get; }

    NorrorelImage Icon { get; }

    double Opacity { get; }
}
