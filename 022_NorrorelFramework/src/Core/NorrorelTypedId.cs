/*
 * Identifies a domain object by the name of its domain type plus an integer id, serialized as T
 * and Id. Create returns null when either part is missing. Equality, hashing and the text form all
 * use both parts.
 */
using Norrorel.Framework.NorrorelEnums;
using Newtonsoft.Json;
using System;

namespace Norrorel.Framework.Core
{
    public class NorrorelTypedId
    {
        /// <summary>
        /// Session with id 0, built through Create, serves as the shared empty value.
        /// </summary>
        public static NorrorelTypedId None { get; } = NorrorelTypedId.Create(NorrorelDomainType.Session, 0);

        [JsonProperty(PropertyName = "Id")]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "T")]
        public string DomainTypeName { get; set; }

        /// <summary>
        /// Resolved from the name on every read, so it follows later changes to DomainTypeName.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType DomainType => NorrorelEnum.GetByName<NorrorelDomainType>(DomainTypeName);

        public static NorrorelTypedId Create(NorrorelDomainType domainType, int? id)
        {
            return Create(domainType?.Name, id);
        }

        public static NorrorelTypedId Create(string domainTypeName, int? id)
        {
            if (string.IsNullOrEmpty(domainTypeName) || id == null)
            {
                return null;
            }

            return new NorrorelTypedId(domainTypeName, id.Value);
        }

        public NorrorelTypedId()
        {
        }

        private NorrorelTypedId(string domainTypeName, int id)
        {
            Id = id;
            DomainTypeName = domainTypeName;
        }

        protected bool Equals(NorrorelTypedId other)
        {
            return Id == other.Id && string.Equals(DomainTypeName, other.DomainTypeName);
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requires the exact same runtime type, so a subclass instance never equals a base
            // instance through this method.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return Equals((NorrorelTypedId)obj);
        }

        /// <summary>
        /// Compares both parts through null propagation, without the type check that Equals makes.
        /// Two nulls are equal, and a null against an instance is unequal because Id is never null.
        /// </summary>
        public static bool operator ==(NorrorelTypedId a, NorrorelTypedId b)
        {
            return a?.Id == b?.Id && a?.DomainTypeName == b?.DomainTypeName;
        }

        public static bool operator !=(NorrorelTypedId a, NorrorelTypedId b)
        {
            return !(a == b);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Unchecked lets the multiplication by 397 wrap on overflow instead of throwing,
                // and a null name contributes 0.
                return (this.Id * 397) ^ (DomainTypeName != null ? DomainTypeName.GetHashCode() : 0);
            }
        }

        public override string ToString()
        {
            // For example, Session with id 7 prints as Session:7.
            return $"{DomainTypeName}:{Id}";
        }
    }
}
