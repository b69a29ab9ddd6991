/*
 * Observable collection of dynamic query fields that can be created empty, from a params array, or
 * from any sequence of fields.
 */
using System.Linq;
using Norrorel.Framework.Core;

namespace Norrorel.Framework.DynamicQueries
{
    public class NorrorelDynamicQueryFieldCollection : NorrorelObservableCollection<NorrorelDynamicQueryField>
    {
        public NorrorelDynamicQueryFieldCollection() : base()
        {
        }

        public NorrorelDynamicQueryFieldCollection(params NorrorelDynamicQueryField[] items)
            : this(items.ToList())
        {
        }

        public NorrorelDynamicQueryFieldCollection(System.Collections.Generic.IEnumerable<NorrorelDynamicQueryField> items) : base()
        {
            // A null sequence is ignored and leaves the collection empty instead of throwing.
            if (items != null) this.AddRange(items);
        }
    }
}
