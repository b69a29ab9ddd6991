/*
 * Dictionary whose string keys compare by invariant culture ignoring case, so "Tenant" and
 * "TENANT" reach one entry; each constructor passes that comparer to the base.
 */
using System.Collections.Generic;

namespace Norrorel.Framework.Helpers;

public class CaseInsensitiveDictionary<TValue> : Dictionary<string, TValue>
{
    #region Constructors and Destructors

    public CaseInsensitiveDictionary() : base(StringComparer.InvariantCultureIgnoreCase) { }
    public CaseInsensitiveDictionary(int capacity) : base(capacity, StringComparer.InvariantCultureIgnoreCase) { }
    public CaseInsensitiveDictionary(IDictionary<string, TValue> source) : base(source, StringComparer.InvariantCultureIgnoreCase) { }
    #endregion Constructors and Destructors
}
