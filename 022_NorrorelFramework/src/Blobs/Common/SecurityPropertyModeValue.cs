/*
 * Stores security modes keyed by string, with dictionary-style helpers over a plain collection.
 * Each helper scans the items linearly. Add does not check for an existing key, so duplicates can
 * occur; Remove then drops only the first match.
 */
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;

namespace Norrorel.Framework.Blobs.Common;

public class SecurityPropertyModeValue : BlobKeyValue<SecurityPropertyMode>
{
    public SecurityPropertyModeValue()
    {
    }
}

public class SecurityPropertyModeValueCollection : BlobValueCollection<SecurityPropertyModeValue>
{
    public void Add(string key, SecurityPropertyMode value)
    {
        base.Add(new SecurityPropertyModeValue { Key = key, Value = value });
    }

    /// <summary>
    /// A missing key leaves the collection unchanged.
    /// </summary>
    public void Remove(string key)
    {
        SecurityPropertyModeValue item = this.FirstOrDefault(x => x.Key == key);
        if (item != null)
        {
            Remove(item);
        }
    }

    public bool ContainsKey(string key)
    {
        return this.Any(x => x.Key == key);
    }
}
