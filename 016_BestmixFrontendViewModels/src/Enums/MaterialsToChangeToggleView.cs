/*
 * Toggles between a materials view and a blocked view.
 */
namespace Bestmix.Frontend.ViewModels.Enums;

public enum MaterialsToChangeToggleView
{
    MaterialsView,
    BlockedView
}
