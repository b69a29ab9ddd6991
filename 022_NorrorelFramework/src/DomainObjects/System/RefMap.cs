/*
 * Records one reference from a source domain object, identified by a short type id, an object id
 * and a SourceBlob id, to a target object identified by a type id and an object id. The record
 * also holds a delete action and several flags that are not stored in the database. The short type
 * ids are turned into NorrorelDomainType values through GetByRefMapId for display, images and
 * ToString. Setters skip unchanged values and otherwise notify every computed property that
 * depends on the changed field. Equality and hashing use the five source and target fields plus
 * DeleteAction. DomainKey uses those five fields plus FkFieldName and leaves out DeleteAction.
 * JSON uses short property names.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.ListObjects;
using Newtonsoft.Json;

namespace Norrorel.Framework.DomainObjects.System
{
    public class RefMap : DomainObject, IRefMap, IEquatable<IRefMap>
    {
        private short sourceDomainType;
        private int sourceId;
        private short sourceBlob;
        private short targetDomainType;
        private int targetId;
        private string fkFieldName;
        private byte deleteAction;
        private bool isBlockedBySecurity;
        private bool fromReadTable;
        private bool _IsDatabaseForeignKey;

        [JsonIgnore]
        public override string DomainKey => OverwritableObject.CreateDomainKey(SourceDomainType, SourceId, SourceBlob, TargetDomainType, TargetId, FkFieldName);

        [JsonIgnore]
        public override string SecurityKey => Constants.SECURITYKEYNONE;

        [DomainKeyField(1)]
        [ProtectedField]
        [DatabaseField]
        [JsonProperty("S")]
        public short SourceDomainType
        {
            get => sourceDomainType;
            set
            {
                if (sourceDomainType == value)
                {
                    return;
                }

                sourceDomainType = value;
                NotifyOfPropertyChange("DomainKey");
                // SourceListObject is resolved from both the source type and the source id, so
                // both setters notify it.
                NotifyOfPropertyChange("SourceListObject");
                NotifyOfPropertyChange("DisplayValue");
                NotifyOfPropertyChange("RefMapKey");
                NotifyOfPropertyChange("SourceDomainType");
            }
        }

        [DomainKeyField(2)]
        [ProtectedField]
        [DatabaseField]
        [JsonProperty("SId")]
        public int SourceId
        {
            get => sourceId;
            set
            {
                if (sourceId == value)
                {
                    return;
                }

                sourceId = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("SourceListObject");
                NotifyOfPropertyChange("DisplayValue");
                NotifyOfPropertyChange("SourceId");
            }
        }

        [JsonIgnore]
        public IListObject SourceListObject => GetListObject(GetSourceDomainType(), SourceId);

        [DomainKeyField(3)]
        [ProtectedField]
        [DatabaseField]
        [JsonProperty("SB")]
        public short SourceBlob
        {
            get => sourceBlob;
            set
            {
                if (sourceBlob == value)
                {
                    return;
                }

                sourceBlob = value;
                NotifyOfPropertyChange("DomainKey");
                // SourceBlob is part of RefMapKey but not of DisplayValue, so only the key is
                // refreshed here.
                NotifyOfPropertyChange("RefMapKey");
                NotifyOfPropertyChange("SourceBlob");
            }
        }

        [DomainKeyField(4)]
        [ProtectedField]
        [DatabaseField]
        [JsonProperty("T")]
        public short TargetDomainType
        {
            get => targetDomainType;
            set
            {
                if (targetDomainType == value)
                {
                    return;
                }

                targetDomainType = value;
                NotifyOfPropertyChange("DomainKey");
                // TargetDomainTypeImage is looked up from this id, so it must refresh with it.
                NotifyOfPropertyChange("TargetDomainTypeImage");
                NotifyOfPropertyChange("DisplayValue");
                NotifyOfPropertyChange("RefMapKey");
                NotifyOfPropertyChange("TargetDomainType");
            }
        }

        [DomainKeyField(5)]
        [ProtectedField]
        [DatabaseField]
        [JsonProperty("TId")]
        public int TargetId
        {
            get => targetId;
            set
            {
                if (targetId == value)
                {
                    return;
                }

                targetId = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("DisplayValue");
                NotifyOfPropertyChange("TargetId");
            }
        }

        [DomainKeyField(6)]
        [ProtectedField]
        [NonDatabaseField]
        [JsonProperty("FF")]
        public string FkFieldName
        {
            get => fkFieldName;
            set
            {
                if (string.Equals(fkFieldName, value))
                {
                    return;
                }

                fkFieldName = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("FkFieldName");
            }
        }

        public NorrorelDomainType GetSourceDomainType()
        {
            // Maps the stored short id to a domain type through the registry lookup.
            return NorrorelDomainType.GetByRefMapId(SourceDomainType);
        }

        public NorrorelDomainType GetTargetDomainType()
        {
            return NorrorelDomainType.GetByRefMapId(TargetDomainType);
        }

        [JsonIgnore]
        public NorrorelImage TargetDomainTypeImage
        {
            get
            {
                NorrorelDomainType domainType = GetTargetDomainType();
                // The null-conditional yields no image when the lookup returns null.
                return domainType?.Image;
            }
        }

        [ProtectedField]
        [DatabaseField]
        [JsonProperty("D")]
        public byte DeleteAction
        {
            get => deleteAction;
            set
            {
                if (deleteAction == value)
                {
                    return;
                }

                deleteAction = value;
                // All three derived delete-action properties read this byte, so each is refreshed.
                NotifyOfPropertyChange("IsBlockedByDeleteAction");
                NotifyOfPropertyChange("IsBlocked");
                NotifyOfPropertyChange("IsCascadeDeleteAction");
                NotifyOfPropertyChange("DeleteAction");
            }
        }

        [JsonIgnore]
        public bool IsBlockedByDeleteAction =>
            DeleteAction == 4;

        [JsonIgnore]
        public bool IsBlocked => IsBlockedBySecurity || IsBlockedByDeleteAction;

        [JsonIgnore]
        public bool IsCascadeDeleteAction =>
            DeleteAction == 6;

        [NonDatabaseField]
        [JsonProperty("BS")]
        public bool IsBlockedBySecurity
        {
            get => isBlockedBySecurity;
            set
            {
                if (isBlockedBySecurity == value)
                {
                    return;
                }

                isBlockedBySecurity = value;
                // IsBlocked reads this flag, so it must refresh as well.
                NotifyOfPropertyChange("IsBlocked");
                NotifyOfPropertyChange("IsBlockedBySecurity");
            }
        }

        [NonDatabaseField]
        [JsonProperty("FK")]
        public bool IsDatabaseForeignKey
        {
            get => _IsDatabaseForeignKey;
            set
            {
                if (_IsDatabaseForeignKey == value)
                {
                    return;
                }

                _IsDatabaseForeignKey = value;
                NotifyOfPropertyChange("IsDatabaseForeignKey");
            }
        }

        [JsonIgnore]
        public override string DisplayValue => $"{GetSourceDomainType().Name}:{SourceId}" +
                                               $"-{GetTargetDomainType().Name}:{TargetId}";

        public override string ToString()
        {
            NorrorelDomainType sourceDomainType = NorrorelDomainType.GetByRefMapId(SourceDomainType);
            MetaModelFieldInfo sourceFieldInfo = NorrorelMetaModel
                .GetClassInfo(sourceDomainType)
                .GetByRefMapId(SourceBlob);
            NorrorelDomainType targetDomainType = NorrorelDomainType.GetByRefMapId(TargetDomainType);
            // A database foreign key reports the stored FkFieldName, and any other reference
            // reports the field name from the metamodel lookup, which is null when no field
            // matched.
            string fieldName = IsDatabaseForeignKey ? FkFieldName : sourceFieldInfo?.FieldName;
            return $"Source: {sourceDomainType.Name}:{SourceId} (RefMapId:{sourceDomainType.RefMapId}) \n" +
                   $"Target: {targetDomainType.Name}:{TargetId} (RefMapId:{targetDomainType.RefMapId}) \n" +
                   "FieldName : " + fieldName + " \n" +
                   $"IsDatabaseForeignKey : {IsDatabaseForeignKey} \n" +
                   $"IsBlockedByDeleteAction : {IsBlockedByDeleteAction} \n" +
                   $"IsBlockedBySecurity : {IsBlockedBySecurity} \n";
        }

        [JsonIgnore]
        public string RefMapKey => $"{SourceDomainType}_{SourceBlob}_{TargetDomainType}";

        [NonDatabaseField]
        public bool FromReadTable
        {
            get => fromReadTable;
            set
            {
                if (fromReadTable == value)
                {
                    return;
                }

                fromReadTable = value;
                NotifyOfPropertyChange("FromReadTable");
            }
        }

        /// <summary>
        /// Compares the five source and target fields and DeleteAction only. Two maps that differ
        /// only in FkFieldName or in the flags are equal even though their DomainKey values differ.
        /// </summary>
        public bool Equals(IRefMap other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return SourceDomainType == other.SourceDomainType
                   && SourceId == other.SourceId
                   && SourceBlob == other.SourceBlob
                   && TargetDomainType == other.TargetDomainType
                   && TargetId == other.TargetId
                   && DeleteAction == other.DeleteAction;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The pattern match accepts any IRefMap implementation, not just RefMap.
            if (!(obj is IRefMap refMap))
            {
                return false;
            }

            return Equals(refMap);
        }

        public override int GetHashCode()
        {
            // Unchecked lets the multiply-by-397 steps wrap around instead of throwing in a
            // checked build. The hash covers the same six fields as Equals, so equal maps hash
            // alike.
            unchecked
            {
                int hashCode = SourceDomainType.GetHashCode();
                hashCode = (hashCode * 397) ^ SourceId;
                hashCode = (hashCode * 397) ^ SourceBlob.GetHashCode();
                hashCode = (hashCode * 397) ^ TargetDomainType.GetHashCode();
                hashCode = (hashCode * 397) ^ TargetId;
                hashCode = (hashCode * 397) ^ DeleteAction.GetHashCode();
                return hashCode;
            }
        }

        public static bool operator ==(RefMap left, IRefMap right)
        {
            // Static object.Equals returns true for two nulls and false when only one side is
            // null. Otherwise it calls the overridden Equals on left.
            return Equals(left, right);
        }

        public static bool operator !=(RefMap left, IRefMap right)
        {
            return !Equals(left, right);
        }
    }
}
