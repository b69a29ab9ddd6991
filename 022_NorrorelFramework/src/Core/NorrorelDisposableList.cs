/*
 * A List of disposable items whose Dispose calls Dispose on each non-null element in list order.
 * It also exposes PropertyChanged, which derived classes raise through OnPropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Norrorel.Framework.Core
{
    public abstract class NorrorelDisposableList<T> : List<T>, INorrorelDisposableList, IDisposable, INotifyPropertyChanged where T : IDisposable
    {
        protected NorrorelDisposableList()
        {
        }
        
        protected NorrorelDisposableList(int capacity) : base(capacity)
        {
        }
        
        protected NorrorelDisposableList(IEnumerable<T> collection) : base(collection)
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }

        public virtual void Dispose()
        {
            GC.SuppressFinalize(this);

            if (Count == 0) { return; }

            foreach (var item in this)
            {
                // Null entries are skipped. The items stay in the list, so a second Dispose call
                // disposes them again.
                item?.Dispose();
            }
        }
    }
}
