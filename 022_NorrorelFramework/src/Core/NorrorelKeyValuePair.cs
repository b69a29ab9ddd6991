/*
 * A mutable key/value pair with a parameterless constructor and settable properties. The implicit
 * operator lets a KeyValuePair, such as a dictionary entry, be assigned to it directly.
 */
using System.Collections.Generic;

namespace Norrorel.Framework.Core
{
    public class NorrorelKeyValuePair<TKey, TValue>
    {
        public NorrorelKeyValuePair()
        {
        }

        public NorrorelKeyValuePair(TKey key, TValue value)
        {
            Key = key;
            Value = value;
        }

        public TKey Key { get; set; }

        public TValue Value { get; set; }

        public static implicit operator NorrorelKeyValuePair<TKey, TValue>(KeyValuePair<TKey, TValue> kvp)
        {
            return new NorrorelKeyValuePair<TKey, TValue>(kvp.Key, kvp.Value);
        }
    }
}
