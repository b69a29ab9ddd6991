namespace Norrorel.Framework.Frontend.Classes.Navigation;

using System;
using System.Linq.Expressions;
using NorrorelEnums;
using PropertyChanged;

/// <summary>
/// Class NorrorelNavigationItem.
/// Implements the <see cref="NorrorelNavigationItemBase" />
/// </summary>
/// <seealso cref="NorrorelNavigationItemBase" />
[AddINotifyPropertyChangedInterface]
public class NorrorelNavigationItem : NorrorelNavigationItemBase
{
    /// <summary>
    /// Gets or sets the is visible expression.
    /// </summary>
    /// <value>The is visible.</value>
    public Expression<Func<bool>>? IsVisible { get; set; }

    /// <summary>
    /// Gets or sets the postfix image.
    /// </summary>
    /// <value>The postfix image.</value>
    public NorrorelImage? PostfixImage { get; set; }

    /// <summary>
    /// Gets or sets the overlay image.
    /// </summary>
    /// <value>The overlay image.</value>
    public NorrorelImage? OverlayImage { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether [show image overlay].
    /// </summary>
    /// <value><c>true</c> if [show image overlay]; otherwise, <c>false</c>.</value>
    public bool ShowImageOverlay { get; set; }

    /// <summary>
    /// Gets the sub items.
    /// </summary>
    /// <value>The sub items.</value>
    public NorrorelNavigationItemCollection SubItems { get; } = new();

    /// <summary>
    /// Gets or sets the entity id.
    /// </summary>
    /// <value>The entity id.</value>
    public int? EntityId { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="NorrorelNavigationItem" /> class.
    /// </summary>
    /// <param name="token">The token.</param>
    /// <param name="image">The image.</param>
    /// <param name="onSelected">The on selected.</param>
    /// <param name="isVisible">The is visible.</param>
    /// <param name="postfixImage">The postfix image.</param>
    /// <param name="entityId">The entity id.</param>
    public NorrorelNavigationItem(
        NorrorelTranslateToken token,
        NorrorelImage image,
        Func<NorrorelNavigationItemBase, Task>? onSelected = null,
        Expression<Func<bool>>? isVisible = null,
        NorrorelImage? postfixImage = null,
        int? entityId = null)
        : base(token, image, onSelected)
    {
        // A missing postfix image becomes NorrorelImage.None instead of null, so views can bind
        // without a null check.
        this.PostfixImage = postfixImage ?? NorrorelImage.None;
        // The visibility rule is kept as an expression and not evaluated here; null means no rule
        // was given.
        this.IsVisible = isVisible;
        this.EntityId = entityId;
    }

    /// <summary>
    /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
    /// </summary>
    public override void Dispose()
    {
        // The base clears the callback and tag first; then the child items are disposed, because
        // this item owns its sub items.
        base.Dispose();
        this.SubItems.Dispose();
    }
}
