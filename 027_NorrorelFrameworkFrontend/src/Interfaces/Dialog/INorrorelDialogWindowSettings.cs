/*
 * Window options passed to ShowWindow; holds only whether resizing is allowed.
 */
namespace Norrorel.Framework.Frontend.Interfaces.Dialog;

public interface INorrorelDialogWindowSettings
{
    bool CanResize { get; set; }
}
