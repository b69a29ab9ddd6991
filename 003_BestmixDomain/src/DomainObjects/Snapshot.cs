/*
 * Snapshot stores a domain object as compressed serialized text, tied to a working copy. Value
 * holds the text, and DomainTypeName names the type it is read back as. The first read of Entity
 * or GetEntity unzips Value, deserializes it into that type and caches the result in _entity.
 * EntityWorkingCopyId supplies the domain key, which in turn is the display value, while the
 * security key is the framework's "none" constant.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.Helpers;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects
{
    public sealed class Snapshot : DomainObject
    {
        #region Overrides of DomainObject

        /// <summary>
        /// The domain key comes from EntityWorkingCopyId alone.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(EntityWorkingCopyId);

        /// <summary>
        /// Also used in Access Permissions
        /// </summary>
        [JsonIgnore]
        public override string SecurityKey => Norrorel.Framework.Constants.SECURITYKEYNONE;

        #endregion

        #region EntityWorkingCopyId

        /// <summary>
        /// Entity work copy id
        /// </summary>
        [ProtectedField]
        [RequiredField]
        [DatabaseField]
        [DomainKeyField(1)]
        [AlwaysAvailableField]
        public Int32 EntityWorkingCopyId
        {
            get { return _entityWorkingCopyId; }
            // DomainKey, DisplayValue and WorkingCopy are all derived from this id, so they are
            // notified along with it.
            set
            {
                if(_entityWorkingCopyId == value)
                    return;
                _entityWorkingCopyId= value;
                NotifyOfPropertyChange(()=>DomainKey);
                NotifyOfPropertyChange(()=>DisplayValue);
                NotifyOfPropertyChange(()=>WorkingCopy);
                NotifyOfPropertyChange(()=>EntityWorkingCopyId);
            }
        }

        [JsonIgnore]
        public ListWorkingCopy WorkingCopy
        {
            get { return GetListObject<ListWorkingCopy>(EntityWorkingCopyId); }
        }

        #endregion

        #region DomainTypeName

        /// <summary>
        /// Domain Type Name
        /// </summary>
        [ProtectedField]
        [RequiredField]
        [ReadOnlyForExistingEntity]
        [DatabaseField]
        [AlwaysAvailableField]
        [EnumNameField("DomainType")]
        public String DomainTypeName
        {
            get { return _domainTypeName; }
            // DomainType and Entity both depend on the type name, so they are notified before
            // DomainTypeName itself.
            set
            {
                if (Equals(_domainTypeName, value))
                    return;
                _domainTypeName = value;
                NotifyOfPropertyChange(() => DomainType);
                NotifyOfPropertyChange(() => Entity);
                NotifyOfPropertyChange(() => DomainTypeName);
            }
        }

        [JsonIgnore]
        public NorrorelDomainType DomainType
        {
            // This looks up the type by name on every read.
            get { return NorrorelDomainType.GetByName(DomainTypeName); }
        }

        #endregion

        #region Value

        /// <summary>
        /// Value
        /// </summary>
        [DatabaseField]
        public String Value
        {
            get { return _value; }
            // Entity is decoded from this text, so it is notified on each change.
            set
            {
                if (_value == value)
                    return;
                _value = value;
                NotifyOfPropertyChange(() => Entity);
                NotifyOfPropertyChange(() => Value);
            }
        }

        #region shadow properties

        /// <summary>
        /// This caches the decoded object for GetEntity.
        /// </summary>
        private DomainObject _entity;

        [JsonIgnore]
        public DomainObject Entity
        {
            get { return GetEntity(); }
        }

        public DomainObject GetEntity()
        {
            // Value is unzipped, then deserialized as DomainType's object type and cast with as,
            // so a result that is not a DomainObject becomes null. A non-null result is cached and
            // returned on later calls without decoding again, while a null result is not cached,
            // so the next call decodes once more.
            return _entity ?? (_entity = Value.Unzip().FromJson(DomainType.DomainObjectType) as DomainObject);
        }

        #endregion

        #endregion

        #region DisplayValue

        [JsonIgnore]
        public override String DisplayValue
        {
            // The display text is the domain key.
            get { return DomainKey; }
        }

        #endregion

        #region UserSnapShot

        /// <summary>
        /// UserSnapShot
        /// </summary>
        [ProtectedField]
        [DatabaseField]
        public Boolean UserSnapShot
        {
            get { return _userSnapShot; }
            // This is a plain flag with a change notification.
            set
            {
                if (_userSnapShot == value)
                    return;
                _userSnapShot = value;
                NotifyOfPropertyChange(() => UserSnapShot);
            }
        }

        #endregion

        #region private variables

        private Int32 _entityWorkingCopyId;
        private String _domainTypeName;
        private String _value;
        private Boolean _userSnapShot;

        #endregion
    }
}
