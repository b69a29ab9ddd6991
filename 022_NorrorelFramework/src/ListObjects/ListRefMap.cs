/*
 * A list-level projection of a reference between a source and a target domain object, held as
 * compact short and int ids and serialized under short JSON names. Each setter ignores unchanged
 * values and raises change notifications for the computed properties that depend on that field.
 * DomainKey, RefMapKey and DisplayValue are composed from these fields. Equality and hashing use
 * the id fields plus DeleteAction.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.System;
using Newtonsoft.Json;
using Norrorel.Framework.Enums;

namespace Norrorel.Framework.ListObjects
{
    public class ListRefMap : ListObject<RefMap>, IRefMap, IEquatable<IRefMap>
    {
        private short sourceDomainType;
        private int sourceId;
        private short sourceBlob;
        private short targetDomainType;
        private int targetId;
        private byte deleteAction;
        private bool isBlockedBySecurity;
        private bool isDatabaseForeignKey;
        private string fkFieldName;
        private bool fromReadTable;

        /// <summary>
        /// Makes most sense when using with persistence context
        /// </summary>
        [JsonIgnore]
        public override string DomainKey
        {
            // Built from six values, including FkFieldName, but not from DeleteAction or the
            // flags, so two maps that differ only in delete action share a domain key.
            get { return CreateDomainKey(SourceDomainType, SourceId, SourceBlob, TargetDomainType, TargetId, FkFieldName); }
        }

        /// <summary>
        /// no security context passed, so to be reachable, it is always visible (as long there is no DomainType security in place)
        /// </summary>
        [JsonIgnore]
        public override string SecurityKey
        {
            get { return Constants.SECURITYKEYNONE; }
        }

        /// <summary>
        /// Convert inttype to NorrorelDomainType
        /// </summary>
        /// <returns></returns>
        public NorrorelDomainType GetSourceDomainType()
        {
            // The short values are RefMap ids, not ordinal positions of NorrorelDomainType, so
            // they are resolved through GetByRefMapId.
            return NorrorelDomainType.GetByRefMapId(SourceDomainType);
        }

        /// <summary>
        /// Convert inttype to NorrorelDomainType
        /// </summary>
        /// <returns></returns>
        public NorrorelDomainType GetTargetDomainType()
        {
            return NorrorelDomainType.GetByRefMapId(TargetDomainType);
        }

        /// <summary>
        /// Every setter below follows one pattern: return early on an equal value, store the new
        /// value, then notify each computed property that reads the field and finally the property
        /// itself.
        /// </summary>
        [JsonProperty("S")]
        public short SourceDomainType
        {
            get { return sourceDomainType; }
            set
            {
                if (sourceDomainType == value)
                {
                    return;
                }
                sourceDomainType = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("SourceListObject");
                NotifyOfPropertyChange("DisplayValue");
                NotifyOfPropertyChange("RefMapKey");
                NotifyOfPropertyChange("SourceDomainType");
            }
        }

        [JsonProperty("SId")]
        public int SourceId
        {
            get { return sourceId; }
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
        
        [JsonProperty("SB")]
        public short SourceBlob
        {
            get { return sourceBlob; }
            set
            {
                if (sourceBlob == value)
                {
                    return;
                }
                sourceBlob = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("RefMapKey");
                NotifyOfPropertyChange("SourceBlob");
            }
        }

        [JsonProperty("T")]
        public short TargetDomainType
        {
            get { return targetDomainType; }
            set
            {
                if (targetDomainType == value)
                {
                    return;
                }
                targetDomainType = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("TargetDomainTypeImage");
                NotifyOfPropertyChange("DisplayValue");
                NotifyOfPropertyChange("RefMapKey");
                NotifyOfPropertyChange("TargetDomainType");
            }
        }

        [JsonProperty("TId")]
        public int TargetId
        {
            get { return targetId; }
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

        [JsonProperty("D")]
        public byte DeleteAction
        {
            get { return deleteAction; }
            set
            {
                if (deleteAction == value)
                {
                    return;
                }
                deleteAction = value;
                NotifyOfPropertyChange("IsBlockedByDeleteAction");
                NotifyOfPropertyChange("IsBlocked");
                NotifyOfPropertyChange("IsCascadeDeleteAction");
                NotifyOfPropertyChange("DeleteAction");
            }
        }

        [JsonProperty("BS")]
        public bool IsBlockedBySecurity
        {
            get { return isBlockedBySecurity; }
            set
            {
                if (isBlockedBySecurity == value)
                {
                    return;
                }
                isBlockedBySecurity = value;
                NotifyOfPropertyChange("IsBlocked");
                NotifyOfPropertyChange("IsBlockedBySecurity");
            }
        }

        [JsonProperty("FK")]
        public bool IsDatabaseForeignKey
        {
            get { return isDatabaseForeignKey; }
            set
            {
                if (isDatabaseForeignKey == value)
                {
                    return;
                }
                isDatabaseForeignKey = value;
                NotifyOfPropertyChange("IsDatabaseForeignKey");
            }
        }

        [JsonProperty("FF")]
        public string FkFieldName
        {
            get { return fkFieldName; }
            set
            {
                // FkFieldName is compared ordinally, so names differing only in case count as a
                // change and trigger notifications.
                if (string.Equals(fkFieldName, value, StringComparison.Ordinal))
                {
                    return;
                }
                fkFieldName = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("FkFieldName");
            }
        }

        [JsonIgnore]
        public IListObject SourceListObject
        {
            // Resolved on every read from the source type and id; it is not cached.
            get { return GetListObject(GetSourceDomainType(), SourceId); }
        }

        [JsonIgnore]
        public NorrorelImage TargetDomainTypeImage
        {
            get
            {
                var domType = GetTargetDomainType();
                // Returns null when the domain type cannot be resolved; DisplayValue has no such
                // guard.
                return domType?.Image;
            }
        }

        [JsonIgnore]
        public override string DisplayValue
        {
            // With source id 12 and target id 34 this reads "<source type name>:12-<target type
            // name>:34".
            get { return GetSourceDomainType().Name + ":" + SourceId + "-" + GetTargetDomainType().Name + ":" + TargetId; }
        }

        [JsonIgnore]
        public bool IsBlockedByDeleteAction => DeleteAction == (byte) NorrorelForeignKeyDeleteAction.Blocking;

        /// <summary>
        /// True when either security or a blocking delete action prevents the action, which is why
        /// both setters notify IsBlocked.
        /// </summary>
        [JsonIgnore]
        public bool IsBlocked => IsBlockedBySecurity || IsBlockedByDeleteAction;

        [JsonIgnore]
        public bool IsCascadeDeleteAction => DeleteAction == (byte)NorrorelForeignKeyDeleteAction.CascadeDeleteFullEntity;

        [JsonIgnore]
        public string RefMapKey
        {
            // Joins the raw short values; for example source type 3, blob 0 and target type 7 give
            // "3_0_7". The ids themselves are not included, so all maps between the same type pair
            // and blob share this key.
            get { return SourceDomainType + "_" + SourceBlob + "_" + TargetDomainType; }
        }

        /// <summary>
        /// For process purpose
        /// Indicates that instance comes from RefMap table in db, rather than source Collection table
        /// </summary>
        public bool FromReadTable
        {
            get { return fromReadTable; }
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
        /// Compares six fields against any IRefMap implementation; FkFieldName and the flags are
        /// not compared.
        /// </summary>
        public bool Equals(IRefMap other)
        {
            if (ReferenceEquals(null, other))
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
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            var listRefmap = obj as IRefMap;
            if (listRefmap == null)
            {
                return false;
            }
            return Equals(listRefmap);
        }

        /// <summary>
        /// Mixes the same six fields that Equals compares, so equal instances hash alike.
        /// Multiplying by 397 before each XOR may overflow, and unchecked lets it wrap instead of
        /// throwing.
        /// </summary>
        public override int GetHashCode()
        {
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

#pragma warning disable 660,661
        public static bool operator ==(ListRefMap left, IRefMap right)
#pragma warning restore 660,661
        {
            // This resolves to the static object.Equals, which treats two nulls as equal and one
            // null as unequal, then calls the Equals override above.
            return Equals(left, right);
        }

#pragma warning disable 660,661
        public static bool operator !=(ListRefMap left, IRefMap right)
#pragma warning restore 660,661
        {
            return !Equals(left, right);
        }

    }
}
