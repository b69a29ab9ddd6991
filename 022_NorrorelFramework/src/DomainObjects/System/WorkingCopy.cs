/*
 * A per-user copy of a domain object, held either in memory as a cloned object or as JSON
 * snapshots. CreateMemoryWorkingCopy stores a clone in DomainObject together with access
 * timestamps. CreateJsonWorkingCopy serializes the object once into both OriginalJson and
 * LatestJson. CreateObject later deserializes either snapshot back into the class found from
 * DomainTypeName and stamps this copy's Id on the result. The key combines type name, object id,
 * user and creation time. The setters have no equality check, so every assignment raises
 * notifications.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.DomainObjectInterfaces;
using Newtonsoft.Json;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;

namespace Norrorel.Framework.DomainObjects.System
{
    public class WorkingCopy : DomainObject, IHasDomainType
    {
        private string domainTypeName;
        private int domainObjectId;
        private int userId;
        private DateTime createdOn;
        private int? parentWorkingCopyId;
        private IDomainObject domainObject;
        private DateTime lastAccessed;
        private string originalJson;
        private string latestJson;
        private bool hasChanges;

        public WorkingCopy()
        {
        }

        [JsonIgnore]
        public override string DomainKey => OverwritableObject.CreateDomainKey(
            DomainTypeName,
            DomainObjectId,
            UserId,
            CreatedOn);

        [JsonIgnore]
        public override string SecurityKey => Constants.SECURITYKEYNONE;

        [DatabaseField]
        [DomainKeyField(1)]
        public string DomainTypeName
        {
            get => domainTypeName;
            set
            {
                // There is no early return here, so assigning the same name again still raises all
                // three notifications.
                domainTypeName = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("DomainType");
                NotifyOfPropertyChange("DomainTypeName");
            }
        }

        [DatabaseField]
        [DomainKeyField(2)]
        public int DomainObjectId
        {
            get => domainObjectId;
            set
            {
                domainObjectId = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("DomainObjectId");
            }
        }

        [JsonIgnore]
        public NorrorelDomainType DomainType
        {
            // Resolved by name on every read; an unset or unknown name gives whatever GetByName
            // returns for it.
            get { return NorrorelDomainType.GetByName(DomainTypeName); }
        }

        [DatabaseField]
        [DomainKeyField(3)]
        public int UserId
        {
            get => userId;
            set
            {
                userId = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("UserId");
            }
        }

        [DatabaseField]
        [DomainKeyField(4)]
        public override DateTime CreatedOn
        {
            get => createdOn;
            set
            {
                createdOn = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("CreatedOn");
            }
        }

        [DatabaseField]
        public int? ParentWorkingCopyId
        {
            get => parentWorkingCopyId;
            set
            {
                parentWorkingCopyId = value;
                NotifyOfPropertyChange("ParentWorkingCopyId");
            }
        }

        public static WorkingCopy CreateMemoryWorkingCopy(int userId, IDomainObject domainObject)
        {
            // Throws before any working copy is built when domainObject is null.
            Ensure.NotNull(domainObject, "domainObject");
            return new WorkingCopy
            {
                CreatedOn = NorrorelDateTime.UtcNow,
                ModifiedOn = NorrorelDateTime.UtcNow,
                UserId = userId,
                DomainObject = NorrorelCloner.Clone(domainObject),
                DomainTypeName = domainObject.GetMappedDomainType().Name,
                DomainObjectId = domainObject.Id,
                LastAccessed = NorrorelDateTime.UtcNow
            };
        }

        [JsonIgnore]
        public IDomainObject DomainObject 
        {
            get { return domainObject; }
            set
            {
                domainObject = value;
                NotifyOfPropertyChange("DomainObject");
            }
        }

        [JsonIgnore]
        public DateTime LastAccessed
        {
            get { return lastAccessed; }
            set
            {
                lastAccessed = value;
                NotifyOfPropertyChange("LastAccessed");
            }
        }

        [DatabaseField]
        public string OriginalJson
        {
            get { return originalJson; }
            set
            {
                originalJson = value;
                NotifyOfPropertyChange("OriginalJson");
            }
        }

        [DatabaseField]
        public string LatestJson
        {
            get { return latestJson; }
            set
            {
                latestJson = value;
                NotifyOfPropertyChange("LatestJson");
            }
        }

        [DatabaseField]
        public bool HasChanges
        {
            get { return hasChanges; }
            set
            {
                hasChanges = value;
                NotifyOfPropertyChange("HasChanges");
            }
        }
        public static WorkingCopy CreateJsonWorkingCopy(int userId, IDomainObject domainObject, JsonSerializerSettings jsonSettings = null)
        {
            Ensure.NotNull(domainObject, "domainObject");

            // The object is serialized once and the same string fills both snapshots, so they
            // start identical and HasChanges keeps its default false.
            string json = domainObject.ToJson(jsonSettings);

            // Unlike the memory variant, this one sets neither ModifiedOn nor LastAccessed.
            return new WorkingCopy
            {
                CreatedOn = NorrorelDateTime.UtcNow,
                UserId = userId,
                OriginalJson = json,
                LatestJson = json,
                DomainTypeName = domainObject.GetMappedDomainType().Name,
                DomainObjectId = domainObject.Id
            };
        }

        public T CreateObject<T>(bool fromLatestJson) where T : IDomainObject
        {
            // The direct cast throws InvalidCastException when the rebuilt object is not a T.
            return (T)CreateObject(fromLatestJson);
        }
        public IDomainObject CreateObject(bool fromLatestJson)
        {
            // The class to deserialize into comes from DomainTypeName through DomainType.
            Type type = this.DomainType.DomainObjectType;
            
            // If the deserialized value is not an IDomainObject, as yields null and the following
            // assignment throws NullReferenceException.
            IDomainObject copy = (fromLatestJson ? LatestJson.FromJson(type) : OriginalJson.FromJson(type)) as IDomainObject;
            // Links the rebuilt object back to the working copy it came from.
            copy.WorkingCopyId = Id;
            return copy;
        }
    }
}
