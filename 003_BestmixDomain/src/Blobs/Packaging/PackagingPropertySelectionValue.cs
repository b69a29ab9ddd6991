using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;

using System;

using BestmixDomainTypes = Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Packaging;

using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs.Packaging
{
    /// <summary>
    /// Blob value
    /// </summary>
    public class PackagingPropertySelectionValue : Norrorel.Framework.Blobs.BlobValue, ISecurityItem, ICanBeBlockedBySecurity
    {
        /// <summary>
        /// Gets the domain key.
        /// </summary>
        /// <value>
        /// The domain key.
        /// </value>
        public override string DomainKey
        {
            // The key is built from PackagingPropertyId alone.
            get { return Norrorel.Framework.Core.OverwritableObject.CreateDomainKey(PackagingPropertyId); }
        }

        private int packagingPropertyId;
        /// <summary>
        /// Gets or sets the status identifier.
        /// </summary>
        /// <value>
        /// The status identifier.
        /// </value>
        [DomainKeyField(1)]
        [DatabaseField]
        [JsonProperty("SId")]
        [ProtectedField]
        [RequiredField]
        [FieldToken("Field_Status")]
        public int PackagingPropertyId
        {
            get { return packagingPropertyId; }
            set
            {
                if (packagingPropertyId == value) 
                {
                    return;
                }

                packagingPropertyId = value;

                NotifyOfPropertyChange(nameof(DomainKey));
                // All the permission members read through PackagingProperty. A new id can change
                // each of them, so each is notified.
                NotifyOfPropertyChange(nameof(PackagingProperty));

                // Fire the notifications about the ISecurityItem Properties getting new values
                NotifyOfPropertyChange(nameof(HasReadPermission));
                NotifyOfPropertyChange(nameof(HasUpdatePermission));
                NotifyOfPropertyChange(nameof(HasDeletePermission));
                NotifyOfPropertyChange(nameof(BlockedBySecurity));
                NotifyOfPropertyChange(nameof(Permission));
                NotifyOfPropertyChange(nameof(PackagingPropertyId));
            }
        }

        /// <summary>
        /// Gets the packagingProperty.
        /// </summary>
        /// <value>
        /// The packagingProperty.
        /// </value>
        [JsonIgnore]
        public Bestmix.Domain.ListObjects.Packaging.ListPackagingProperty PackagingProperty
        {
            get { return GetListObject<Bestmix.Domain.ListObjects.Packaging.ListPackagingProperty>(PackagingPropertyId); }
        }

        /// <summary>
        /// The read permission, the user has on this SelectionItem.
        /// </summary>
        /// <value>
        /// The read permission.
        /// </value>
        [JsonIgnore]
        public bool HasReadPermission
        {
            // This uses PackagingProperty with no null check, so an id with no list object fails
            // on read. The same holds for the other permission members.
            get { return PackagingProperty.HasReadPermission; }
        }

        /// <summary>
        /// The update permission, the user has on this SelectionItem.
        /// </summary>
        /// <value>
        /// The update permission.
        /// </value>
        [JsonIgnore]
        public bool HasUpdatePermission
        {
            get { return PackagingProperty.HasUpdatePermission; }
        }

        /// <summary>
        /// The delete permission, the user has on this SelectionItem.
        /// </summary>
        /// <value>
        /// The delete permission.
        /// </value>
        [JsonIgnore]
        public bool HasDeletePermission
        {
            get { return PackagingProperty.HasDeletePermission; }
        }

        /// <summary>
        /// Indicates if this ListObject is blocked by the security system.
        /// </summary>
        /// <value>
        /// The security blocked.
        /// </value>
        /// <remarks>
        /// This is a derived property from the Permission. If the permission are know, this property
        /// will also have a known value.
        /// Setting this property will throw an InvalidOperationException, if the Unknown permission
        /// is set. To set the Unknown permission, set the Permission property.
        /// </remarks>
        [JsonIgnore]
        public bool BlockedBySecurity
        {
            get { return PackagingProperty.BlockedBySecurity; }
            // This member is read-only in practice. Assigning the current value is ignored and any
            // other value throws NotSupportedException, not the InvalidOperationException named
            // above.
            set { if (BlockedBySecurity == value) { return; } throw new NotSupportedException(); }
        }

        /// <summary>
        /// The permission the user has on this SelectionItem.
        /// </summary>
        /// <value>
        /// The permission.
        /// </value>
        [JsonIgnore]
        public Norrorel.Framework.Enums.EntityPermission Permission
        {
            get { return PackagingProperty.Permission; }
            // Permission comes from the packaging property. Setting it to a different value throws
            // NotSupportedException.
            set { if (Permission == value) { return; } throw new NotSupportedException(); }
        }
    }
}
