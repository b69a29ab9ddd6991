namespace Norrorel.Framework.Frontend.Classes.Navigation;

using System.Collections.Generic;
using System.Linq;
using Core;
using PropertyChanged;

/// <summary>
/// Class NorrorelNavigationItemCollection.
/// Implements the <see cref="NorrorelDisposableList{NorrorelNavigationItemBase}" />
/// </summary>
/// <seealso cref="NorrorelDisposableList{NorrorelNavigationItemBase}" />
[AddINotifyPropertyChangedInterface]
public class NorrorelNavigationItemCollection : NorrorelDisposableList<NorrorelNavigationItemBase>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="NorrorelNavigationItemCollection"/> class.
    /// </summary>
    public NorrorelNavigationItemCollection()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="NorrorelNavigationItemCollection"/> class.
    /// </summary>
    /// <param name="itemBase">The item base.</param>
    public NorrorelNavigationItemCollection(NorrorelNavigationItemBase? itemBase)
        : this()
    {
        // A null item yields an empty collection rather than a null entry.
        if (itemBase != null)
        {
            this.Add(itemBase);
        }
    }

    /// <summary>Initializes a new instance of the <see cref="NorrorelNavigationItemCollection" /> class.</summary>
    /// <param name="items">The items.</param>
    public NorrorelNavigationItemCollection(IEnumerable<NorrorelNavigationItemBase> items)
        : this()
    {
        // A null sequence yields an empty collection.
        if (items != null)
        {
            this.AddRange(items);
        }
    }

    /// <summary>Adds the specified item.</summary>
    /// <param name="item">The item.</param>
    /// <returns>NorrorelNavigationItemBase.</returns>
    public NorrorelNavigationItemBase Add(NorrorelNavigationItemBase item)
    {
        // Returns the added item so callers can configure it inline.
        base.Add(item);
        return item;
    }

    /// <summary>
    /// Gets or sets the default index of the selected.
    /// </summary>
    /// <value>The default index of the selected.</value>
    public int DefaultSelectedIndex { get; set; }

    /// <summary>
    /// Gets the <see cref="NorrorelNavigationItemBase"/> with the specified name.
    /// </summary>
    /// <value>The <see cref="NorrorelNavigationItemBase"/>.</value>
    /// <param name="name">The name.</param>
    /// <returns>NorrorelNavigationItemBase.</returns>
    public NorrorelNavigationItemBase? this[string name] =>
        this.FindRecursive(this, name);

    /// <summary>
    /// Finds the recursive.
    /// </summary>
    /// <param name="coll">
    /// The coll.
    /// </param>
    /// <param name="name">
    /// The name.
    /// </param>
    /// <returns>
    /// NorrorelNavigationItemBase.
    /// </returns>
    private NorrorelNavigationItemBase? FindRecursive(NorrorelNavigationItemCollection coll, string name)
    {
        // Direct children are checked before any nesting, so a shallow match wins over a deeper
        // one. Two direct children with the same Name make this throw.
        var result = coll.SingleOrDefault(x => x.Name == name);
        if (result != null)
        {
            return result;
        }

        // Only sub-navigation entries are searched deeper, depth first in list order; SubItems of
        // plain navigation items are not searched.
        foreach (var item in coll)
        {
            if (item is NorrorelNavigationItemSubNavigation subNav)
            {
                var subResult = this.FindRecursive(subNav.SubNavigationItems, name);
                if (subResult != null)
                {
                    return subResult;
                }
            }
        }

        // Null means the name was not found anywhere in the tree.
        return null;
    }
}
