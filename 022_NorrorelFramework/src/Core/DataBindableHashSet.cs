/*
 * Extends HashSet with a bool indexer so membership can be read and toggled per item. Reading
 * calls Contains, setting true adds the item, and setting false removes it.
 */
using System.Collections.Generic;

namespace Norrorel.Framework.Core
{
    public class DataBindableHashSet<T> : HashSet<T>
    {
        public bool this[T category]
        {
            get { return this.Contains(category); }
            set
            {
                if (value)
                {
                    this.Add(category);
                }
                else
                {
                    if (this.Contains(category))
                        this.Remove(category);
                }
            }
        }
    }
}
