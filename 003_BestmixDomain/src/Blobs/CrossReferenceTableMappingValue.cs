using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Newtonsoft.Json;
using System;

namespace Bestmix.Domain.Blobs
{
    /// <summary>
    /// Valueobject for items in a crossreference set.
    /// </summary>
    public class CrossReferenceTableMappingValue : BlobValue, ISecurityItem, ICanBeBlockedBySecurity
    {
        #region Fields

        /// <summary>
        /// Only EntityId is a key field, so two mappings for the same id but different types
        /// collide in a collection.
        /// </summary>
        private string _DomainTypeName;
        private int _Id;
        private string _relationCode;
        #endregion Fields

        #region Properties

        /// <summary>
        /// Gets the domain key to identify this object.
        /// </summary>
        /// <value>The domain key.</value>
		[JsonIgnore]
        public override string DomainKey
        {
            // Built from EntityId alone; DomainTypeName is not part of it.
            get { return CreateDomainKey(EntityId); }
        }
        /// <summary>
        /// Gets or sets the name of the domain type.
        /// </summary>
        /// <value>The name of the domain type.</value>
        [FieldToken("Field_Type")]
        [EnumNameField("DomainType")]
        public string DomainTypeName
        {
            get
            {
                return this._DomainTypeName;
            }
            set
            {
                // Ordinal comparison, so a change in letter case alone counts as a change.
                if (!string.Equals(this._DomainTypeName, value, StringComparison.Ordinal))
                {
                    this._DomainTypeName = value;
                    // Entity and every permission value depend on the type, so all of them are
                    // raised.
                    NotifyOfPropertyChange(() => DomainType);
                    NotifyOfPropertyChange(() => Entity);
                    NotifyOfPropertyChange(() => BlockedBySecurity);
                    NotifyOfPropertyChange(() => Permission);
                    NotifyOfPropertyChange(() => HasReadPermission);
                    NotifyOfPropertyChange(() => HasUpdatePermission);
                    NotifyOfPropertyChange(() => HasDeletePermission);
                    NotifyOfPropertyChange(() => DomainTypeName);
				}
            }
        }

        /// <summary>
        /// Gets the domain type.
        /// </summary>
        /// <value>The domain type.</value>
        [JsonIgnore]
		public NorrorelDomainType DomainType
        {
            get
            {
                // The result depends on GetByName for an unknown or null name.
                return NorrorelDomainType.GetByName(DomainTypeName);
            }
        }


        /// <summary>
        /// Gets or sets the Id
        /// </summary>
        /// <value>The Id.</value>
        [DomainKeyField(1), RequiredField, ProtectedField]
        [JsonProperty("Id")]
        [DatabaseField]
        [FieldToken("Field_Item")]
        public int EntityId
        {
            get { return this._Id; }
            set
            {
                if (this._Id != value)
                {
                    // Entity and all permission values depend on the id, so all of them are
                    // raised.
                    this._Id = value;
                    NotifyOfPropertyChange(() => DomainKey);
                    NotifyOfPropertyChange(() => Entity);
                    NotifyOfPropertyChange(() => BlockedBySecurity);
                    NotifyOfPropertyChange(() => Permission);
                    NotifyOfPropertyChange(() => HasReadPermission);
                    NotifyOfPropertyChange(() => HasUpdatePermission);
                    NotifyOfPropertyChange(() => HasDeletePermission);
                    NotifyOfPropertyChange(() => EntityId);
				}
            }
        }

        /// <summary>
        /// Gets the entity.
        /// </summary>
        /// <value>The entity.</value>
		[JsonIgnore]
        public IListObject Entity
        {
            // The type and the id together select the linked list item.
            get { return GetListObject(DomainType, EntityId); }
        }

        /// <summary>
        /// Relatiecode.
        /// </summary>
        [DatabaseField, JsonProperty(propertyName: "C"), FieldToken("Field_Code")]
		public string RelationCode
		{
			get { return this._relationCode; }
			set
			{
				if (!string.Equals(this._relationCode, value, StringComparison.Ordinal))
				{
                    // The value stored is trimmed at the end, so a later set with trailing spaces
                    // compares unequal and sets the same trimmed value again.
                    this._relationCode = value?.TrimEnd();
					NotifyOfPropertyChange(() => RelationCode);
				}
			}
		}

        /// <summary>
        /// Gets a value indicating whether the item is blocked by security.
        /// </summary>
		[JsonIgnore]
        public bool BlockedBySecurity
        {
            // Access rights come from the linked entity; this object keeps none of its own.
            get
            {
                return Entity.BlockedBySecurity;
            }
            // Read-only in effect: setting the current value is allowed, and any other value
            // throws.
            set
            {
                if (this.BlockedBySecurity != value)
                {
                    throw new NotSupportedException();
                }
            }
        }

        /// <summary>
        /// Gets or sets the permission.
        /// </summary>
        /// <value>The permission.</value>
		[JsonIgnore]
		public EntityPermission Permission
        {
            get
            {
                return Entity.Permission;
            }
            // Same pattern as BlockedBySecurity; only the current value may be assigned.
            set
            {
                if (this.Permission != value)
                {
                    throw new NotSupportedException();
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has read permission.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has read permission; otherwise, <c>false</c>.
        /// </value>
		[JsonIgnore]
		public bool HasReadPermission
        {
            get { return Entity.HasReadPermission; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has update permission.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has update permission; otherwise, <c>false</c>.
        /// </value>
		[JsonIgnore]
		public bool HasUpdatePermission
        {
            get { return Entity.HasUpdatePermission; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has delete permission.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has delete permission; otherwise, <c>false</c>.
        /// </value>
		[JsonIgnore]
		public bool HasDeletePermission
		{
			get { return Entity.HasDeletePermission; }
		}
        #endregion Properties
    }
}
