/*
 * Holds entity ids of one domain type, named by a string, as a blob object, and turns them into
 * list objects on demand. The id list is observable. Its change events and the type name setter
 * both raise change notices for ListObjects, so bound views refresh when the ids or the type
 * change. The ids are also reported as foreign-key references tied to a blob field, removed on
 * request and counted.
 */
namespace Norrorel.Framework.Blobs
{
    using System.Collections.Generic;
    using System.Linq;

    using Newtonsoft.Json;

    using Norrorel.Framework.Attributes;
    using Norrorel.Framework.BlobInterfaces;
    using Norrorel.Framework.Core;
    using Norrorel.Framework.DomainObjectInterfaces;
    using Norrorel.Framework.Enums;
    using Norrorel.Framework.Extensions;
    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.ListObjects;

    public class EntityIdBlobCollection : BlobObject, IHasDomainType, IHasCustomBlobReferences, IHasNumberOfElements
    {
        private NorrorelObservableCollection<int> _entityIds;

        private string _domainTypeName;

        /// <summary>
        /// The cast picks the IEnumerable overload, which passes a null array on; the params
        /// constructor then leaves an empty list.
        /// </summary>
        public EntityIdBlobCollection()
            : this(null, (IEnumerable<int>)null)
        {
        }

        public EntityIdBlobCollection(NorrorelDomainType domainType, params int[] ids)
            : this(domainType.Name, ids)
        {
        }

        public EntityIdBlobCollection(string domainTypeName, IEnumerable<int> ids = null)
            : this(domainTypeName, ids?.ToArray())
        {
        }

        public EntityIdBlobCollection(string domainTypeName, params int[] ids)
        {
            this.DomainTypeName = domainTypeName;
            this.EntityIds = new NorrorelObservableCollection<int>();
            if (ids.IsNotNullOrEmpty())
            {
                this.EntityIds.AddRange(ids);
            }
        }

        [JsonProperty("Ids")]
        [DatabaseField]
        public NorrorelObservableCollection<int> EntityIds
        {
            get => this._entityIds;

            set
            {
                // Assigning the same list again does nothing. Otherwise the handler moves from the
                // old list to the new one, so changes to a replaced list no longer raise notices.
                if (object.Equals(this._entityIds, value))
                {
                    return;
                }

                if (this._entityIds != null)
                {
                    this._entityIds.CollectionChanged -= this.EntityIdsOnCollectionChanged;
                }

                this._entityIds = value;
                this.NotifyOfPropertyChange(nameof(this.ListObjects));
                this.NotifyOfPropertyChange(nameof(this.EntityIds));
                this._entityIds.CollectionChanged += this.EntityIdsOnCollectionChanged;
            }
        }

        private void EntityIdsOnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.NotifyOfPropertyChange(nameof(this.ListObjects));
        }

        [JsonProperty("Type")]
        [DatabaseField]
        public string DomainTypeName
        {
            get => this._domainTypeName;

            set
            {
                if (string.Equals(this._domainTypeName, value))
                {
                    return;
                }

                this._domainTypeName = value;
                this.NotifyOfPropertyChange(nameof(this.DomainType));
                this.NotifyOfPropertyChange(nameof(this.ListObjects));
                this.NotifyOfPropertyChange(nameof(this.DomainTypeName));
            }
        }

        [JsonIgnore]
        public NorrorelDomainType DomainType => NorrorelDomainType.GetByName(this.DomainTypeName);

        [JsonIgnore]
        public IEnumerable<IListObject> ListObjects
        {
            get
            {
                // Null when GetByName yields no domain type for DomainTypeName.
                if (this.DomainType == null)
                {
                    return null;
                }

                // The result is made queryable so that Queryable.Cast<T> can be called by
                // reflection with T set to the domain type's list object type. Returning it as
                // IEnumerable<IListObject> relies on covariance, so that type must be a reference
                // type implementing IListObject.
                var cast = GetListObjects(this.DomainType.ListObjectType, this.EntityIds).AsQueryable();
                return (IEnumerable<IListObject>)typeof(Queryable).GetMethod("Cast")                  // hämta generisk Cast<T>
                    .MakeGenericMethod(this.DomainType.ListObjectType)   // fixa <T>
                    .Invoke(null, new object[] { cast });
            }
        }

        public Dictionary<int, IListObject> GetEntityDictionary()
        {
            // Null when ListObjects is null; a repeated Id among the list objects makes
            // ToDictionary throw.
            return this.ListObjects?.ToDictionary(x => x.Id, x => x);
        }

        public virtual EntityBlobReferenceCollection GetCustomBlobReferences(string blobfieldname)
        {
            // Duplicate ids are collapsed before references are built, and each is marked
            // DeleteBlobRow; no domain type or no ids gives null.
            return (this.DomainType != null && this.EntityIds.IsNotNullOrEmpty()) ? new EntityBlobReferenceCollection(blobfieldname, this.DomainType, this.EntityIds.Distinct(), NorrorelForeignKeyDeleteAction.DeleteBlobRow) : null;
        }

        public virtual int RemoveCustomBlobReference(NorrorelDomainType domaintype, int id)
        {
            if (this.DomainType == domaintype && this.EntityIds.Contains(id))
            {
                // Removes every occurrence of the id, yet returns 1 whatever the count removed. A
                // result of 0 means another domain type or an absent id.
                while (this.EntityIds.Contains(id))
                {
                    this.EntityIds?.Remove(id);
                }

                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Repeated ids are counted too; a null list counts as 0.
        /// </summary>
        public int GetNumberOfElements() => this.EntityIds?.Count ?? 0;
    }
}
