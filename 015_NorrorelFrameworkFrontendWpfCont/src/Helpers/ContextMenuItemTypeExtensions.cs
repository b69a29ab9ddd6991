using Norrorel.Framework.Frontend.Enums;

namespace Norrorel.Framework.Frontend.WpfControls.Helpers
{
    /// <summary>
    /// Tells on which grid menus a context menu item appears: All items appear on both.
    /// </summary>
    public static class ContextMenuItemTypeExtensions
    {
        public static bool IsForColumn(this ContextMenuItemType type) => type is ContextMenuItemType.Column or ContextMenuItemType.All;

        public static bool IsForCell(this ContextMenuItemType type) => type is ContextMenuItemType.Cell or ContextMenuItemType.All;
    }
}
