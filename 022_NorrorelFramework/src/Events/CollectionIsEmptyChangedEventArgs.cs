/*
 * Event data that records whether a collection is now empty, fixed when the event is created.
 */
using System;
namespace Norrorel.Framework.Events
{
    public class CollectionIsEmptyChangedEventArgs : EventArgs
    {
        public CollectionIsEmptyChangedEventArgs(bool collectionIsEmpty)
        {
            CollectionIsEmpty = collectionIsEmpty;
        }

        public bool CollectionIsEmpty { get; }
    }
}
