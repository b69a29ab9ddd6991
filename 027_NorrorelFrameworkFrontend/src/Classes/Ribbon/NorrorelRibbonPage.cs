namespace Norrorel.Framework.Frontend.Classes.Ribbon;

using NorrorelEnums;
using Menu;

/// <summary>
/// Class NorrorelRibbonPage.
/// Implements the <see cref="Menu.NorrorelMenuItem" />
/// </summary>
/// <seealso cref="Menu.NorrorelMenuItem" />
public class NorrorelRibbonPage : NorrorelMenuItem
{
    /// <summary>
    /// Initializes a new instance of the <see cref="NorrorelRibbonPage" /> class.
    /// </summary>
    /// <param name="token">The token.</param>
    public NorrorelRibbonPage(NorrorelTranslateToken token)
        : base(token)
    {
    }

    /// <summary>
    /// Adds the specified items.
    /// </summary>
    /// <param name="items">The items.</param>
    /// <returns>NorrorelRibbonPage.</returns>
    public NorrorelRibbonPage Add(params NorrorelMenuItem[] items)
    {
        // Returns the page itself so several Add calls can be chained.
        this.Items.AddRange(items);
        return this;
    }

    /// <summary>
    /// Gets the specified token.
    /// </summary>
    /// <param name="token">The token.</param>
    /// <returns>NorrorelRibbonGroup.</returns>
    public NorrorelRibbonGroup? GetGroup(NorrorelTranslateToken token)
    {
        // Items are matched by both token and type, so a non-group item with the same token is
        // ignored. Two groups sharing a token make this throw.
        var result = this.Items?.SingleOrDefault(x => x.Token == token && x is NorrorelRibbonGroup);
        return result as NorrorelRibbonGroup;
    }
}
