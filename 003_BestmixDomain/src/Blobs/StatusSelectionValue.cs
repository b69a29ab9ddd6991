/*
 * Wraps one selected status id as a blob value and exposes that status's security state through
 * ISecurityItem. The status list object is resolved from StatusId on each read, and every
 * permission member delegates to it through a ListObject cast, holding no state of its own.
 * Changing StatusId therefore re-announces the key, the status and every permission member.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Core;
using Norrorel.Framework.ListObjects;

using Bestmix.Domain.ListObjects;

using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    public class StatusSelectionValue : BlobValue, ISecurityItem, ICanBeBlockedBySecurity
    {
        /// <summary>
        /// Keyed by StatusId alone.
        /// </summary>
        public override string DomainKey => OverwritableObject.CreateDomainKey(this.StatusId);

        private int statusId;

        [DomainKeyField(1)]
        [DatabaseField]
        [JsonProperty(PropertyName = "SId")]
        [ProtectedField]
        [RequiredField]
        [FieldToken("Field_Status")]
        public int StatusId
        {
            get => this.statusId;
            set
            {
                if (this.statusId == value)
                {
                    return;
                }
                this.statusId = value;
                // Each member notified here is derived from StatusId, so all of them are announced
                // before the property itself.
                this.NotifyOfPropertyChange(nameof(DomainKey));
                this.NotifyOfPropertyChange(nameof(Status));
                this.NotifyOfPropertyChange(nameof(HasReadPermission));
                this.NotifyOfPropertyChange(nameof(HasUpdatePermission));
                this.NotifyOfPropertyChange(nameof(HasDeletePermission));
                this.NotifyOfPropertyChange(nameof(BlockedBySecurity));
                this.NotifyOfPropertyChange(nameof(Permission));
                this.NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public ListStatus Status => this.GetListObject<ListStatus>(this.StatusId);

        #region ISecurityItem Members

        /// <summary>
        /// Each permission is read from the resolved status, cast to ListObject, and is not
        /// serialized.
        /// </summary>
        [JsonIgnore]
        public bool HasReadPermission => ((ListObject)this.Status).HasReadPermission;

        [JsonIgnore]
        public bool HasUpdatePermission => ((ListObject)this.Status).HasUpdatePermission;

        [JsonIgnore]
        public bool HasDeletePermission => ((ListObject)this.Status).HasDeletePermission;

        [JsonIgnore]
        public bool BlockedBySecurity
        {
            get => ((ListObject)this.Status).BlockedBySecurity;
            set
            {
                // The flag belongs to the status: assigning its current value is a no-op, and any
                // other value throws NotSupportedException.
                if (this.BlockedBySecurity == value)
                {
                    return;
                }
                throw new System.NotSupportedException();
            }
        }
        
        [JsonIgnore]
        public EntityPermission Permission
        {
            get => ((ListObject)this.Status).Permission;
            set
            {
                // Same rule as BlockedBySecurity: an equal value is ignored and a different one
                // raises NotSupportedException.
                if (this.Permission == value)
                {
                    return;
                }
                throw new System.NotSupportedException();
            }
        }

        #endregion
    }
}
