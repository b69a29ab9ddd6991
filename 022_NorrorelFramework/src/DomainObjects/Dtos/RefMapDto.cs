/*
 * Describes one reference from a source entity, through the source field given by SourceBlob, to a
 * target entity. Domain types are stored as short ref-map ids that GetSourceDomainType and
 * GetTargetDomainType resolve. Stored values are serialized under short JSON names, while the key
 * and the blocking flags are derived on read. Equality and hashing use only the two types, the two
 * ids, SourceBlob and DeleteAction, so references that differ only in IsBlockedBySecurity, the
 * foreign-key values or FromReadTable still match.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Properties;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace Norrorel.Framework.DomainObjects.Dtos
{
    public class RefMapDto : IRefMap, IEquatable<IRefMap>
    {

        public RefMapDto()
        {
        }
        /// <summary>
        /// Copies the other reference's values one by one, so refmap must not be null.
        /// </summary>
        public RefMapDto([NotNull] IRefMap refmap)
        {
            SourceDomainType = refmap.SourceDomainType;
            SourceId = refmap.SourceId;
            SourceBlob = refmap.SourceBlob;
            TargetDomainType = refmap.TargetDomainType;
            TargetId = refmap.TargetId;
            IsDatabaseForeignKey = refmap.IsDatabaseForeignKey;
            FkFieldName = refmap.FkFieldName;
            DeleteAction = refmap.DeleteAction;
            FromReadTable = refmap.FromReadTable;
        }


        /// <summary>
        /// Builds a reference from its raw key values, and the foreign-key, field-name, security
        /// and read-table values keep their defaults.
        /// </summary>
        public RefMapDto( short sourceDomainType, int sourceId, short sourceBlob, short targetDomainType, int targetId, byte deleteAction)
        {


            SourceDomainType = sourceDomainType;
            SourceId = sourceId;
            SourceBlob = sourceBlob;
            TargetDomainType = targetDomainType;
            TargetId = targetId;
            DeleteAction = deleteAction;
        }

       

        public NorrorelDomainType GetSourceDomainType()
        {
            return NorrorelDomainType.GetByRefMapId(SourceDomainType);
        }


        public NorrorelDomainType GetTargetDomainType()
        {
            return NorrorelDomainType.GetByRefMapId(TargetDomainType);
        }

        /// <summary>
        /// These short names are the serialized shape, so renaming one changes what is written and
        /// which JSON can be read back in.
        /// </summary>
        [JsonProperty("S")]
        public short SourceDomainType { get; set; }
        [JsonProperty("SId")]
        public int SourceId { get; set; }
        [JsonProperty("SB")]
        public short SourceBlob { get; set; }
        [JsonProperty("T")]
        public short TargetDomainType { get; set; }
        [JsonProperty("TId")]
        public int TargetId { get; set; }
        [JsonProperty("D")]
        public byte DeleteAction { get; set; }
        [JsonProperty("BS")]
        public bool IsBlockedBySecurity { get; set; }
        [JsonProperty("FK")]
        public bool IsDatabaseForeignKey { get; set; }
        [JsonProperty("FF")]
        public string FkFieldName { get; set; }

        /// <summary>
        /// Leaves out both ids, so source type 12, blob 3 and target type 7 give "12_3_7" for every
        /// entity pair.
        /// </summary>
        [JsonIgnore]
        public string RefMapKey => $"{SourceDomainType}_{SourceBlob}_{TargetDomainType}";
        public bool FromReadTable { get; set; }

        /// <summary>
        /// A DeleteAction of exactly 4 counts as blocking, and IsBlocked also turns true when
        /// IsBlockedBySecurity is set.
        /// </summary>
        [JsonIgnore]
        public bool IsBlockedByDeleteAction => DeleteAction == 4;
        [JsonIgnore]
        public bool IsBlocked => IsBlockedBySecurity || IsBlockedByDeleteAction; 

        /// <summary>
        /// A DeleteAction of exactly 6 counts as cascading.
        /// </summary>
        [JsonIgnore]
        public bool IsCascadeDeleteAction => DeleteAction == 6;

        public override string ToString()
        {
            // For references that are not database foreign keys, the field name comes from the
            // meta-model field matching SourceBlob, and it is null when no field matches.
            var SourceDomainType = NorrorelDomainType.GetByRefMapId(this.SourceDomainType);
            MetaModelFieldInfo field =
                NorrorelMetaModel.GetClassInfo(SourceDomainType).GetByRefMapId(SourceBlob);
            var targetDomainType = NorrorelDomainType.GetByRefMapId(TargetDomainType);
            var fieldname = IsDatabaseForeignKey ? FkFieldName : field?.FieldName;

            var output = $"Source: {SourceDomainType.Name}:{SourceId} (RefMapId:{SourceDomainType.RefMapId}) \n";
            output += $"Target: {targetDomainType.Name}:{TargetId} (RefMapId:{targetDomainType.RefMapId}) \n";
            output += "FieldName : " + fieldname + " \n";
            output += $"IsDatabaseForeignKey : {IsDatabaseForeignKey} \n";
            output += $"IsBlockedByDeleteAction : {IsBlockedByDeleteAction} \n";
            output += $"IsBlockedBySecurity : {IsBlockedBySecurity} \n";
            return output;
        }

        /// <summary>
        /// Null is never equal; otherwise all six key values must match, the same values
        /// GetHashCode mixes.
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

            return SourceDomainType == other.SourceDomainType && SourceId == other.SourceId &&
                   (SourceBlob == other.SourceBlob) && TargetDomainType == other.TargetDomainType && TargetId == other.TargetId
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

            if (!(obj is IRefMap refmap))
            {
                return false;
            }

            return Equals(refmap);
        }


        /// <summary>
        /// Each next key value is XOR-ed into the running hash after multiplying by 397, and
        /// unchecked lets the multiplication wrap on overflow instead of throwing.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = SourceDomainType.GetHashCode();
                hashCode = (hashCode * 397) ^ SourceId;
                hashCode = (hashCode * 397) ^ (SourceBlob.GetHashCode());
                hashCode = (hashCode * 397) ^ TargetDomainType.GetHashCode();
                hashCode = (hashCode * 397) ^ TargetId;
                hashCode = (hashCode * 397) ^ DeleteAction.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// object.Equals returns true for two nulls and false when only one is null; otherwise it
        /// calls the Equals override above.
        /// </summary>
        public static bool operator ==(RefMapDto left, IRefMap right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(RefMapDto left, IRefMap right)
        {
            return !Equals(left, right);
        }
    }
}
