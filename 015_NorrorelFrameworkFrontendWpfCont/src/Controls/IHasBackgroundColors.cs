using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.Frontend.WpfControls.Controls
{
    /// <summary>
    /// Editors that paint their own background while read-only; the form control hands them the
    /// shared read-only colour.
    /// </summary>
    public interface IHasBackgroundColors
    {
        NorrorelColor BackgroundColorReadOnly { get; set; }
    }
}
