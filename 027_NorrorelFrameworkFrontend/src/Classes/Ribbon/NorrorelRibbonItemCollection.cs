namespace Norrorel.Framework.Frontend.Classes.Ribbon;

using System.Linq;
using NorrorelEnums;
using Core;
using Exceptions;
using Menu;
using PropertyChanged;

/// <summary>
/// Ribbon model holding top-level pages plus custom categories; pages in either place are found by
/// translation token, and bound views are notified of property changes.
/// </summary>
[AddINotifyPropertyChangedInterface]
public class NorrorelRibbonItemCollection : NorrorelDisposableList<NorrorelRibbonPage>
{
    /// <summary>
    /// Gets or sets the image for the ribbon.
    /// </summary>
    public NorrorelImage Image { get; set; }

    /// <summary>
    /// Gets or sets the selected page name.
    /// </summary>
    public string? SelectedPageName { get; set; }

    /// <summary>
    /// Gets or sets the ribbon application menu.
    /// </summary>
    public NorrorelRibbonAppMenu? RibbonAppMenu { get; set; }

    /// <summary>
    /// Gets or sets the text for the application button.
    /// </summary>
    public string ApplicationButtonText { get; set; } = "Application";

    /// <summary>
    /// Gets or sets the quick menu links
    /// </summary>
    public List<NorrorelTranslateToken> QuickmenuLinks { get; set; }

    /// <summary>
    /// Gets or sets the ribbon custom categories.
    /// </summary>
    public List<NorrorelRibbonCategory> RibbonCustomCategories { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="NorrorelRibbonItemCollection"/> class.
    /// </summary>
    /// <param name="pages">
    /// The pages.
    /// </param>
    public NorrorelRibbonItemCollection(params NorrorelRibbonPage[] pages)
    {
        // Both lists are created before pages are added so lookups and category additions never
        // see null collections.
        this.RibbonCustomCategories = [];
        this.QuickmenuLinks = [];
        this.AddRange(pages);
        // The first page passed becomes the selected one; with no pages the selection stays null.
        this.SelectedPageName = this.FirstOrDefault()?.Name;
    }

    /// <summary>
    /// Adds the custom category.
    /// </summary>
    /// <param name="token">
    /// The token.
    /// </param>
    /// <param name="color">
    /// The color.
    /// </param>
    /// <returns>
    /// NorrorelRibbonCategory.
    /// </returns>
    public NorrorelRibbonCategory AddCustomCategory(NorrorelTranslateToken token, NorrorelColor? color = null)
    {
        // The category is returned so callers can fill it with pages right away.
        var c = new NorrorelRibbonCategory(token, color);
        this.RibbonCustomCategories.Add(c);
        return c;
    }

    /// <summary>
    /// Adds the page.
    /// </summary>
    /// <param name="token">
    /// The token.
    /// </param>
    /// <returns>
    /// NorrorelRibbonPage.
    /// </returns>
    /// <exception cref="NorrorelException">
    /// throws Norrorel Exception when it has been incorrectly instanciated
    /// </exception>
    public NorrorelRibbonPage AddPage(NorrorelTranslateToken token)
    {
        // Returned so the caller can add groups without looking the page up again.
        var item = new NorrorelRibbonPage(token);
        this.Add(item);
        return item;
    }

    /// <summary>
    /// Adds the group to page.
    /// </summary>
    /// <param name="pageToken">
    /// The page token.
    /// </param>
    /// <param name="groupToken">
    /// The group token.
    /// </param>
    /// <returns>
    /// NorrorelRibbonGroup.
    /// </returns>
    /// <exception cref="NorrorelException">
    /// throws Norrorel Exception when it has been incorrectly instanciated
    /// </exception>
    public NorrorelRibbonGroup AddGroupToPage(NorrorelTranslateToken pageToken, NorrorelTranslateToken groupToken)
    {
        // Custom categories are searched as well, so a group can be added to a page that lives
        // inside a category.
        var page = this.GetPage(pageToken);
        if (page == null)
        {
            throw new NorrorelException(NorrorelExceptionCode.ToRefactor, $"Couldn't find page {pageToken.TokenName} when trying to addd pagegroup " + groupToken.TokenName);
        }

        // A new group is always appended; an existing group with the same token is not checked
        // for, so repeats make later lookups by that token throw.
        var item = new NorrorelRibbonGroup(groupToken);
        page.Add(item);
        return item;
    }

    /// <summary>
    /// Gets the specified page token.
    /// </summary>
    /// <param name="pageToken">
    /// The page token.
    /// </param>
    /// <returns>
    /// NorrorelRibbonPage.
    /// </returns>
    public NorrorelRibbonPage? GetPage(NorrorelTranslateToken pageToken)
    {
        // Top-level pages win over category pages. SingleOrDefault throws when two pages at the
        // same level share a token, so tokens must be unique within each level.
        var result = this
                         .SingleOrDefault(x => x != null && x.Token == pageToken)
                     ?? this.RibbonCustomCategories.SelectMany(x => x.Items).SingleOrDefault(x => x is NorrorelRibbonPage && x.Token == pageToken) as NorrorelRibbonPage;

        return result;
    }

    /// <summary>
    /// Gets the group.
    /// </summary>
    /// <param name="pageToken">
    /// The page token.
    /// </param>
    /// <param name="groupToken">
    /// The group token.
    /// </param>
    /// <returns>
    /// NorrorelRibbonGroup.
    /// </returns>
    public NorrorelRibbonGroup? GetGroup(NorrorelTranslateToken pageToken, NorrorelTranslateToken groupToken)
    {
        // Returns null when the page is missing or holds no group with that token, and throws when
        // two groups share the token.
        var result = this.GetPage(pageToken)
            ?.Items.SingleOrDefault(x => x is NorrorelRibbonGroup && x.Token == groupToken);

        return result as NorrorelRibbonGroup;
    }

    /// <summary>
    /// Replaces the specified new page.
    /// </summary>
    /// <param name="newPage">
    /// The new page.
    /// </param>
    public void Replace(NorrorelRibbonPage newPage)
    {
        // When no page has this token, the removal finds nothing and the new page is simply
        // appended. A replaced page moves to the end instead of keeping its position.
        var currentPage = this.GetPage(newPage.Token);
        this.Remove(currentPage);
        this.Add(newPage);
    }
}
