namespace Norrorel.Framework.Frontend.Classes.Navigation;

using System;
using System.Collections.Generic;
using NorrorelEnums;

/// <summary>
/// Class NorrorelNavigationItemList.
/// Implements the <see cref="NorrorelNavigationItemBase" />
/// </summary>
/// <seealso cref="NorrorelNavigationItemBase" />
public class NorrorelNavigationItemList : NorrorelNavigationItemBase
{
    /// <summary>
    /// Gets or sets the color of the header.
    /// </summary>
    /// <value>The color of the header.</value>
    public NorrorelColor HeaderColor { get; set; } = NorrorelColor.Navigation_Header;

    /// <summary>
    /// Gets or sets the color of the background.
    /// </summary>
    /// <value>The color of the background.</value>
    public NorrorelColor BackgroundColor { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="NorrorelNavigationItemList" /> is header visible.
    /// </summary>
    /// <value><c>true</c> if header visible; otherwise, <c>false</c>.</value>
    public bool HeaderVisible { get; set; } = true;

    /// <summary>
    /// Gets or sets the nav items.
    /// </summary>
    /// <value>The nav items.</value>
    public IList<NorrorelNavigationItem> NavItems { get; set; }

    /// <summary>
    /// Gets the selected item.
    /// </summary>
    /// <value>The selected item.</value>
    public NorrorelNavigationItem? SelectedItem => this.SelectedIndex >= 0 && this.SelectedIndex < this.NavItems.Count ? this.NavItems[this.SelectedIndex.Value] : null;

    /// <summary>
    /// Gets or sets the index of the selected.
    /// </summary>
    /// <value>The index of the selected.</value>
    public int? SelectedIndex { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether [allow custom styling].
    /// </summary>
    /// <value><c>true</c> if [allow custom styling]; otherwise, <c>false</c>.</value>
    public bool AllowCustomStyling { get; set; }

    /// <summary>
    /// Gets or sets the text style for custom format.
    /// </summary>
    /// <value>The text style for custom format.</value>
    public NorrorelTextStyle TextStyleForCustomFormat { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="NorrorelNavigationItemList"/> class.
    /// </summary>
    /// <param name="token">The token.</param>
    /// <param name="image">The image.</param>
    /// <param name="backgroundColor">Color of the background.</param>
    /// <param name="items">The items.</param>
    /// <param name="selectedIndex">Index of the selected.</param>
    /// <param name="onSelected">The on selected.</param>
    /// <param name="tag">The tag.</param>
    /// <param name="allowCustomStyling">if set to <c>true</c> [allow custom styling].</param>
    /// <param name="textStyleForCustomFormat">The text style for custom format.</param>
    public NorrorelNavigationItemList(NorrorelTranslateToken token, NorrorelImage image, NorrorelColor? backgroundColor = null, IList<NorrorelNavigationItem>? items = null, int? selectedIndex = 0, Func<NorrorelNavigationItemBase, Task>? onSelected = null, object? tag = null, bool allowCustomStyling = false, NorrorelTextStyle? textStyleForCustomFormat = null)
        : base(token, image, onSelected, tag)
    {
        // A missing list becomes an empty one, so SelectedItem can read Count safely.
        this.NavItems = items ?? [];
        // No background color given means Transparent.
        this.BackgroundColor = backgroundColor ?? NorrorelColor.Transparent;
        // The default index 0 selects the first item when items exist; an index that is null or
        // out of range gives a null SelectedItem instead of an exception.
        this.SelectedIndex = selectedIndex;
        this.AllowCustomStyling = allowCustomStyling;
        // No text style given means NorrorelTextStyle.None.
        this.TextStyleForCustomFormat = textStyleForCustomFormat ?? NorrorelTextStyle.None;
    }

    /// <summary>Selects the specified item at the navigationlist.</summary>
    /// <param name="index">The index.</param>
    /// <param name="executeOnSelected">if set to <c>true</c> [execute on selected].</param>
    /// <returns>Task.</returns>
    public Task Select(int index, bool executeOnSelected = false)
    {
        // The index is stored even when it is out of range, and SelectedItem then returns null.
        this.SelectedIndex = index;

        Task? result = null;

        // When executeOnSelected is false, only the selection changes and no callback runs.
        if (executeOnSelected)
        {
            // The callback belongs to the selected child item and receives that item, not the
            // list.
            result = this.SelectedItem?.OnSelected?.Invoke(this.SelectedItem);
        }

        // With no callback, or no valid selection, a completed task is returned so callers can
        // always await the result.
        return result ?? Task.FromResult(true);
    }
}
