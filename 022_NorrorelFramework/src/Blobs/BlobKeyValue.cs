/*
 * Stores a string key with a typed value as a blob entry whose domain key is built from the key,
 * plus a collection that adds, removes and finds entries by key. Changing Key also raises a
 * DomainKey change, so anything bound to the domain key refreshes.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Newtonsoft.Json;

namespace Norrorel.Framework.Blobs;

public class BlobKeyValue<T> : BlobValue
{
    private string? _key;
    private T? _value;

    [DomainKeyField(1)]
    [JsonProperty(PropertyName = "K")]
    [DatabaseField]
    public string? Key
    {
        get => _key;
        set
        {
            if (string.Equals(_key, value, StringComparison.Ordinal)) return;
            _key = value;
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(Key));
        }
    }

    [JsonProperty(PropertyName = "V")]
    [DatabaseField]
    public T? Value
    {
        get => _value;
        set
        {
            if (Equals(_value, value)) return;
            _value = value;
            NotifyOfPropertyChange(nameof(Value));
        }
    }
    
    [JsonIgnore]
    public override string? DomainKey
    {
        // A null Key still gives a key: CreateDomainKey receives one null field and returns the
        // prefix alone.
        get { return CreateDomainKey(Key); }
    }

}

public class BlobKeyValueCollection<T> : BlobValueCollection<BlobKeyValue<T>>
{
    public void Add(string key, T value)
    {
        var item = new BlobKeyValue<T>();
        item.Key = key;
        item.Value = value;
        Add(item);
    }

    public void Remove(string key)
    {
        // Removes only the first entry with that key. Add does not check for duplicates, so any
        // later entries with the same key remain.
        var item = this.FirstOrDefault(x => x.Key == key);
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
