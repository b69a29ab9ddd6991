using System;

namespace Bestmix.Domain.Dtos.AuditTrail.Records {
    /// <summary>
    /// Carries the insert and copy-source facts of one entity change, together with the user's
    /// reason.
    /// </summary>
    public class AuditEntityDataSourceChange {
        public AuditEntityDataSourceChange(bool isInserted, int? copiedFromId, DateTime? copiedFromOn, string reasonForChange) {
            IsInserted = isInserted;
            CopiedFromId = copiedFromId;
            CopiedFromOn = copiedFromOn;
            ReasonForChange = reasonForChange;
        }

        public bool IsInserted { get; set; }
        public int? CopiedFromId { get; set; }
        public DateTime? CopiedFromOn { get; set; }
        public string ReasonForChange { get; set; }
    }

    /// <summary>
    /// One stored audit entry for an entity, with its changes typed as T.
    /// </summary>
    public class AuditRecord<T> : IAuditRecord where T : IAuditChanges {
        /// <summary>
        /// Id from the database table
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Domain object type (e.g. LabelDefinition)
        /// </summary>
        public string DomainTypeName { get; set; }

        /// <summary>
        /// The entity id
        /// </summary>
        public int EntityId { get; set; }

        /// <summary>
        /// Code of the user that updated this record
        /// </summary>
        public string UserCode { get; set; }

        /// <summary>
        /// Timestamp
        /// </summary>
        public DateTime ModifiedOn { get; set; }

        /// <summary>
        /// the reason that was entered by the user
        /// </summary>
        public string ReasonForChange { get; set; }

        /// <summary>
        /// All the changes
        /// </summary>
        public T Changes { get; set; }

        public bool IsInserted { get; set; }
        public int? CopiedFromId { get; set; }
        public DateTime? CopiedFromOn { get; set; }

        /// <summary>
        /// Derived from two facts: IsInserted picks created or modified, and a non-null
        /// CopiedFromId picks the copy variant. For example, IsInserted false with CopiedFromId 7
        /// gives ModifiedByCopy.
        /// </summary>
        public AuditRecordChangeType ChangeType {
            get {
                if (!IsInserted) {
                    if (CopiedFromId == null) return AuditRecordChangeType.Modified;
                    return AuditRecordChangeType.ModifiedByCopy;
                }

                if (CopiedFromId == null) return AuditRecordChangeType.CreatedAsNew;
                return AuditRecordChangeType.CreatedAsCopy;
            }
        }

        /// <summary>
        /// Explicit implementation for callers that see only IAuditRecord; the cast throws if the
        /// value set is not a T.
        /// </summary>
        IAuditChanges IAuditRecord.Changes {
            get => Changes;
            set => Changes = (T) value;
        }
    }
}
