/*
 * Provides two abstract collection bases for blob values. The first is addressed only through the
 * inherited domain-key map; the second is backed by a keyed collection, and a subclass turns
 * domain keys into typed keys. Both serialize for the database in three steps: build the key
 * dictionary, take WithoutEmpty, then write JSON with shared settings. The string indexers read
 * and write entries by domain key, and the IIndexed implementations forward to them.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Serialization;
using Norrorel.Framework.Extensions;
using Newtonsoft.Json;

namespace Norrorel.Framework.Blobs;

public abstract class BlobValueCollection<TBlobValue> :
            OverwritableCollection<TBlobValue>
            , IBlobValueCollection<TBlobValue>
            , IMetaModelObject 
            where TBlobValue : BlobValue, new()
{

    protected BlobValueCollection()
    {
        //default constructor
    }
    /// <summary>
    /// A null sequence is accepted and leaves the collection empty.
    /// </summary>
    protected BlobValueCollection(IEnumerable<TBlobValue> blobvalues)
    {
        if (blobvalues != null)
        {
            AddRange(blobvalues);
        }

    }
    protected BlobValueCollection(params TBlobValue[] blobvalues)
           : this(blobvalues.ToList())
    {

    }              

    /// <summary>
    /// Raises PropertyChanged for the named property of the collection (the collections call it with a name).
    /// </summary>
    protected void OnPropertyChanged(string propertyName)
    {
        OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }


    /// <summary>
    /// Returns the collection unchanged. Subclasses override it to drop empty entries, and ToDbJson
    /// always goes through it before writing.
    /// </summary>
    public virtual BlobValueCollection<TBlobValue> WithoutEmpty()
    {
        return this;
    }
    IBlobValueCollection IBlobValueCollection.WithoutEmpty()
    {
        return WithoutEmpty();
    }

    public virtual string ToDbJson()
    {
        //VERY IMPORTANT: WILL SET THE DOMAINKEYMAP!!!
        DomainKeyMap.CreateDictionary();
        // The dictionary is built on the full collection, before WithoutEmpty can return a
        // filtered one.
        return this.WithoutEmpty().ToJson(NorrorelJsonSettings.OnlyDatabaseFieldsAndFilterEmptyBlobValues);
    }


    [JsonIgnore]
    public TBlobValue this[string index]
    {
        get
        {
            // Reads go through GetByDomainKey, while the setter writes through the domain-key map
            // directly.
            return GetByDomainKey(index);
        }
        set
        {
            DomainKeyMap.SetValue(index, value);
        }
    }

    [JsonIgnore]
    object Scripting.Interfaces.IIndexed<string>.this[string index]
    {
        get => this[index];
        // The cast throws InvalidCastException when the assigned object is not a TBlobValue.
        set => this[index] = (TBlobValue)value;
    }
    
    

}

public abstract class BlobValueCollection<TKey,TBlobValue> :
            OverwritableCollection<TKey, TBlobValue >
            , IBlobValueCollection<TBlobValue>
            , IMetaModelObject where TBlobValue : BlobValue, new()
{
    /// <summary>
    /// Every read and write by domain key goes through this conversion before it reaches the keyed
    /// map.
    /// </summary>
    protected
        abstract TKey ConvertDomainKeyToKey(string domainKey);

    protected BlobValueCollection()
    {
        //default constructor
    }
    protected BlobValueCollection(IEnumerable<TBlobValue> blobvalues)
    {
        if (blobvalues != null)
        {
            AddRange(blobvalues);
        }

    }
    protected BlobValueCollection(params TBlobValue[] blobvalues)
           : this(blobvalues.ToList())
    {
            
    }              

    TBlobValue IBlobValueCollection<TBlobValue>.GetByDomainKey(string domainKey)
    {
        var key = ConvertDomainKeyToKey(domainKey);
        return GetObservableCollectionMap().GetValue(key);
    }
    

    public virtual BlobValueCollection<TKey, TBlobValue> WithoutEmpty()
    {
        return this;
    }
    IBlobValueCollection IBlobValueCollection.WithoutEmpty()
    {
        return WithoutEmpty();
    }

    public virtual string ToDbJson()
    {
        //VERY IMPORTANT: WILL SET THE DOMAINKEYMAP!!!
        GetObservableCollectionMap().CreateDictionary();
        return this.WithoutEmpty().ToJson(NorrorelJsonSettings.OnlyDatabaseFieldsAndFilterEmptyBlobValues);
    }


    [JsonIgnore]
    public TBlobValue this[string domainKey]
    {
        get
        {
            var key = ConvertDomainKeyToKey(domainKey);
            return GetObservableCollectionMap().GetValue(key);
        }
        set
        {
            var key = ConvertDomainKeyToKey(domainKey);
            GetObservableCollectionMap().SetValue(key, value);
        }
    }

    
    [JsonIgnore]
    object Scripting.Interfaces.IIndexed<string>.this[string index]
    {
        get => this[index];
        set => this[index] = (TBlobValue)value;
    }
    

}
