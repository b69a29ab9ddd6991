/*
 * A bounded ConcurrentQueue that raises CollectionChanged. Enqueue adds the item, raises Add, and
 * then dequeues the oldest items until Count is no more than Size, raising a Remove at index 0 for
 * each one. For example, with Size 3, a fourth Enqueue raises Add at index 3 and then Remove of
 * the first item. Enqueue and Clear hide the base methods with new, so calls through a
 * ConcurrentQueue<T> reference raise no events and do no trimming.
 */
using System.Collections.Concurrent;
using System.Collections.Specialized;

namespace Norrorel.Framework.Core
{
    public class NorrorelObservableFixedSizedQueue<T> : ConcurrentQueue<T>, INotifyCollectionChanged
    {
        public int Size { get; }

        private readonly object syncObject = new object();

        public NorrorelObservableFixedSizedQueue(int size)
        {
            Size = size;
        }

        public new void Enqueue(T obj)
        {
            base.Enqueue(obj);

            var args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, obj, Count - 1);
            OnCollectionChanged(args);
            
            // The lock makes callers of this Enqueue trim one at a time. If the queue is emptied
            // elsewhere, the failed TryDequeue ends the loop.
            lock (syncObject)
            {
                while (Count > Size)
                {
                    if (!TryDequeue(out var dequeuedItem))
                    {
                        break;
                    }
                    
                    var dequeuedItemArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, dequeuedItem, 0);
                    OnCollectionChanged(dequeuedItemArgs);
                }
            }
        }

        public new void Clear()
        {
            // Dequeues until the queue is empty, then raises one Reset rather than a Remove for
            // each item.
            while (Count > 0)
            {
                TryDequeue(out _);
            }

            var args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
            OnCollectionChanged(args);
        }

        protected void OnCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            CollectionChanged?.Invoke(this, args);
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;
    }
}
