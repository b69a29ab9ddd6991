using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Core;

namespace Norrorel.Framework.Frontend.Classes.Menu
{
    /// <summary>
    /// A list of menu groups, each a NorrorelMenuItemCollection carrying its own GroupPriority. The
    /// groups are joined into one flat menu with separators between them.
    /// </summary>
    public class NorrorelMenuItemGroupCollection : NorrorelDisposableList<NorrorelMenuItemCollection>
    {
        public NorrorelMenuItemGroupCollection Add(params NorrorelMenuItemCollection[] items)
        {
            AddRange(items);
            return this;
        }

        /// <summary>
        /// Adds the items to the group with the given priority and creates that group if none
        /// exists. The items are added only when the group is a List&lt;NorrorelMenuItem&gt;.
        /// Otherwise the call does nothing and still returns this.
        /// </summary>
        public NorrorelMenuItemGroupCollection AddToSpecificGroup(int groupPriority, params NorrorelMenuItem[] items)
        {
            if (GetOrCreateGroupWithPriority(groupPriority) is List<NorrorelMenuItem> group)
            {
                group.AddRange(items);
            }

            return this;
        }

        /// <summary>
        /// If several groups share a priority, the first one in list order is returned. A new group
        /// is appended at the end, not placed in priority order.
        /// </summary>
        public NorrorelMenuItemCollection GetOrCreateGroupWithPriority(int groupPriority)
        {
            if (this.Any(x => x.GroupPriority == groupPriority))
            {
                return this.Where(x => x.GroupPriority == groupPriority)
                    .FirstOrDefault();
            }

            var collection = new NorrorelMenuItemCollection(groupPriority);
            Add(collection);
            return collection;
        }

        /// <summary>
        /// Returns a new collection and leaves this one in its original order. OrderBy is stable,
        /// so groups with equal priority keep their insertion order.
        /// </summary>
        public NorrorelMenuItemGroupCollection OrderGroupsByPriority()
        {
            var collection = new NorrorelMenuItemGroupCollection();
            collection.AddRange(this.OrderBy(x => x.GroupPriority));
            return collection;
        }

        /// <summary>
        /// A separator follows every group, including the last one. RemoveExcessSeparator then
        /// drops the separators that would stand with no visible item before them, and the trailing
        /// one.
        /// </summary>
        public NorrorelMenuItemCollection GetJoinedGroupCollections()
        {
            var joinedCollection = new NorrorelMenuItemCollection();
            foreach (var collection in this)
            {
                joinedCollection.AddRange(collection.OrderItemsByPriority());
                joinedCollection.Add(new NorrorelMenuSeparator());
            }

            return RemoveExcessSeparator(joinedCollection);
        }

        /// <summary>
        /// Removes any separator that has no visible item between it and the previous separator or
        /// the start of the list. Hidden items stay in the list. For example, [hidden A, Sep, B,
        /// Sep] becomes [hidden A, B].
        /// </summary>
        private NorrorelMenuItemCollection RemoveExcessSeparator(NorrorelMenuItemCollection menuItemsCollection)
        {
            var hadVisibleItem = false;
            for (var i = 0; i < menuItemsCollection.Count; i++)
            {
                var item = menuItemsCollection[i];

                if (item is NorrorelMenuSeparator)
                {
                    if (!hadVisibleItem)
                    {
                        // The i-- makes the loop re-read the index that the next item has shifted
                        // into.
                        menuItemsCollection.RemoveAt(i--);
                    }

                    // Each separator starts a new section, so visibility is tracked again from
                    // here.
                    hadVisibleItem = false;
                    continue;
                }

                if (item.IsVisible)
                {
                    hadVisibleItem = true;
                }
            }

            // Removes the trailing separator, even when the items before it are visible.
            if (menuItemsCollection.Count > 0 && menuItemsCollection[menuItemsCollection.Count - 1] is NorrorelMenuSeparator)
            {
                menuItemsCollection.RemoveAt(menuItemsCollection.Count - 1);
            }

            return menuItemsCollection;
        }
    }
}
