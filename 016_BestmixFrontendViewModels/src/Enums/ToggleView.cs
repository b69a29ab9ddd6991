/*
 * Switches between tab and group presentation.
 */
namespace Bestmix.Frontend.ViewModels.Enums;

public enum ToggleView
{
    TabView,
    GroupView
}
