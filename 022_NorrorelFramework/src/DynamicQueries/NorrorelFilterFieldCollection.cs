/*
 * Holds the NorrorelFilterField items behind NorrorelFilter.FilterFields as an observable
 * collection. Its constructors take fields as params or as a sequence, and a null sequence leaves
 * the collection empty.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Core;

namespace Norrorel.Framework.DynamicQueries
{
    public sealed class NorrorelFilterFieldCollection : NorrorelObservableCollection<NorrorelFilterField>
    {
        public NorrorelFilterFieldCollection()
        {

        }
        public NorrorelFilterFieldCollection(params NorrorelFilterField[] items)
            : this(items.ToList())
        {

        }
        public NorrorelFilterFieldCollection(IEnumerable<NorrorelFilterField> items)
        {
            if (items != null)
            {
                AddRange(items);
            }
        }
    }
}
