/*
 * Pairs an entity id with an integer sequence and a domain type name as one blob value. It
 * resolves the referenced list object to read its display text and security state. Sequence is
 * stored as an int and is also exposed as a nullable double through DisplaySequence. Every
 * security and permission member forwards to the resolved list object, so the setters of EntityId
 * and DomainTypeName raise change notices for all of them.
 */
namespace Norrorel.Framework.Blobs
{
    using System;

    using Newtonsoft.Json;

    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes;
    using Norrorel.Framework.Attributes.DomainPropertyAttributes;
    using Norrorel.Framework.BlobInterfaces;
    using Norrorel.Framework.Core;
    using Norrorel.Framework.DomainObjectInterfaces;
    using Norrorel.Framework.Enums;
    using Norrorel.Framework.ListObjects;

    public class EntityIdWithSequence : BlobValue, IHasDomainType, IHasDisplaySequence, IHasSequence, ISecurityItem, ICanBeBlockedBySecurity
    {
        private int _entityId;

        private int _sequence;
        private string _domainTypeName;

        public EntityIdWithSequence()
        {

        }

        /// <summary>
        /// The type is passed as an object, but only its Name is kept.
        /// </summary>
        public EntityIdWithSequence(NorrorelDomainType visualDomainType, int entityId, int sequence)
        {
            this.EntityId = entityId;
            this.Sequence = sequence;
            this.DomainTypeName = visualDomainType.Name;
        }

        [JsonIgnore]
        public override string DomainKey => OverwritableObject.CreateDomainKey(this.EntityId);

        [JsonProperty("Id")]
        [Attributes.DomainPropertyAttributes.DomainKeyField(sequence: 1)]
        [DatabaseField]
        [ForeignKeyIdVariableType(nameof(DomainTypeName), nameof(ListObject), NorrorelForeignKeyDeleteAction.Custom)]
        [ProtectedField]
        public int EntityId
        {
            get => this._entityId;

            set
            {
                if (this._entityId == value)
                {
                    return;
                }

                this._entityId = value;
                // EntityId feeds DomainKey, ListObject and, through ListObject, every security and
                // permission member, so each is announced before EntityId itself.
                this.NotifyOfPropertyChange(nameof(this.DomainKey));
                this.NotifyOfPropertyChange(nameof(this.ListObject));
                this.NotifyOfPropertyChange(nameof(this.BlockedBySecurity));
                this.NotifyOfPropertyChange(nameof(this.Permission));
                this.NotifyOfPropertyChange(nameof(this.HasReadPermission));
                this.NotifyOfPropertyChange(nameof(this.HasUpdatePermission));
                this.NotifyOfPropertyChange(nameof(this.HasDeletePermission));
                this.NotifyOfPropertyChange(nameof(this.EntityId));
            }
        }

        [JsonProperty("Seq")]
        [DatabaseField]
        public int Sequence
        {
            get => this._sequence;

            set
            {
                if (this._sequence == value)
                {
                    return;
                }

                this._sequence = value;
                // DisplaySequence mirrors Sequence, so it is announced along with it.
                this.NotifyOfPropertyChange(nameof(this.DisplaySequence));
                this.NotifyOfPropertyChange(nameof(this.Sequence));
            }
        }

        [JsonIgnore]
        public double? DisplaySequence
        {
            get => this.Sequence;

            set
            {
                // The getter never returns null, so assigning null passes this check.
                if (Nullable.Equals(this.DisplaySequence, value))
                {
                    return;
                }

                // Convert.ToInt32 rounds halves to even: 2.5 stores 2, 3.5 stores 4, and null
                // stores 0. Sequence raises its own notices, and this one is raised as well.
                this.Sequence = Convert.ToInt32(value);
                this.NotifyOfPropertyChange(nameof(this.DisplaySequence));
            }
        }

        [JsonProperty("DTN")]
        [DatabaseField]
        [ProtectedField]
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
                // Same dependents as EntityId, plus DomainType, because the list object is
                // resolved from the type name.
                this.NotifyOfPropertyChange(nameof(this.DomainType));
                this.NotifyOfPropertyChange(nameof(this.ListObject));
                this.NotifyOfPropertyChange(nameof(this.BlockedBySecurity));
                this.NotifyOfPropertyChange(nameof(this.Permission));
                this.NotifyOfPropertyChange(nameof(this.HasReadPermission));
                this.NotifyOfPropertyChange(nameof(this.HasUpdatePermission));
                this.NotifyOfPropertyChange(nameof(this.HasDeletePermission));
                this.NotifyOfPropertyChange(nameof(this.DomainTypeName));
            }
        }

        [JsonIgnore]
        public NorrorelDomainType DomainType => NorrorelDomainType.GetByName(this.DomainTypeName);

        [JsonIgnore]
        public IListObject ListObject => this.DomainType == null ? null : this.GetListObject(this.DomainType, this.EntityId);

        [JsonIgnore]
        public bool BlockedBySecurity
        {
            get => this.ListObject.BlockedBySecurity;

            set
            {
                // Security state is read-only here: assigning the current value is a no-op, and
                // any other value throws NotSupportedException.
                if (this.BlockedBySecurity == value)
                {
                    return;
                }

                throw new NotSupportedException();
            }
        }

        [JsonIgnore]
        public EntityPermission Permission
        {
            get => this.ListObject.Permission;

            set
            {
                // Same rule as BlockedBySecurity: only the current permission may be assigned.
                if (this.Permission == value)
                {
                    return;
                }

                throw new NotSupportedException();
            }
        }

        [JsonIgnore]
        public bool HasReadPermission => this.ListObject.HasReadPermission;

        [JsonIgnore]
        public bool HasUpdatePermission => this.ListObject.HasUpdatePermission;

        [JsonIgnore]
        public bool HasDeletePermission => this.ListObject.HasDeletePermission;

        /// <summary>
        /// The display text comes from the resolved list object, not from this value's own fields.
        /// </summary>
        public override string ToString() => this.ListObject.DisplayValue;
    }
}
