namespace Norrorel.Framework.Frontend.Classes.Navigation;

using System;
using NorrorelEnums;
using Grid;

/// <summary>
/// Class NorrorelNavigationItemGridTree.
/// Implements the <see cref="NorrorelNavigationItemBase" />
/// </summary>
/// <seealso cref="NorrorelNavigationItemBase" />
public class NorrorelNavigationItemGridTree : NorrorelNavigationItemBase
{
    /// <summary>
    /// Gets or sets the grid context.
    /// </summary>
    /// <value>The grid context.</value>
    public INorrorelGridContext GridContext { get; set; }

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
    /// Gets or sets a value indicating whether this <see cref="NorrorelNavigationItemGridTree" /> is header visible.
    /// </summary>
    /// <value><c>true</c> if header visible; otherwise, <c>false</c>.</value>
    public bool HeaderVisible { get; set; } = true;

    /// <summary>
    /// Initializes a new instance of the <see cref="NorrorelNavigationItemGridTree" /> class.
    /// </summary>
    /// <param name="token">The token.</param>
    /// <param name="image">The image.</param>
    /// <param name="gridContext">The grid context.</param>
    /// <param name="onSelected">The on selected.</param>
    /// <param name="backgroundColor">Color of the background.</param>
    /// <param name="tag">The tag.</param>
    public NorrorelNavigationItemGridTree(NorrorelTranslateToken token, NorrorelImage image, INorrorelGridContext gridContext, Func<NorrorelNavigationItemBase, Task>? onSelected = null, NorrorelColor? backgroundColor = null, object? tag = null)
        : base(token, image, onSelected, tag)
    {
        // The grid context is stored as given; no null check is made here.
        this.GridContext = gridContext;
        // A null color is replaced with Transparent, as in the list type.
        this.BackgroundColor = backgroundColor ?? NorrorelColor.Transparent;
    }
}
