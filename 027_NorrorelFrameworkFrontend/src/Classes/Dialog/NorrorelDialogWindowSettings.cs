/*
 * Dialog window settings with one flag for whether the window may be resized.
 */
using Norrorel.Framework.Frontend.Interfaces.Dialog;

namespace Norrorel.Framework.Frontend.Classes.Dialog;

public class NorrorelDialogWindowSettings : INorrorelDialogWindowSettings
{
    public bool CanResize { get; set; }
}
