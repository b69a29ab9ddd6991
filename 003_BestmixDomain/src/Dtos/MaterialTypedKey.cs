/*
 * Key for a material made of its typed id and a concentrate flag, compared by value so it can key
 * dictionaries and sets.
 */
using Norrorel.Framework.Core;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos
{
    public class MaterialTypedKey
    {
        [JsonConstructor]
        public MaterialTypedKey(NorrorelTypedId typedId, bool isConcentrate = false)
        {
            TypedId = typedId;
            IsConcentrate = isConcentrate;
        }

        public NorrorelTypedId TypedId { get; }
        public bool IsConcentrate { get; }

        protected bool Equals(MaterialTypedKey other)
        {
            return TypedId == other.TypedId && IsConcentrate == other.IsConcentrate;
        }

        public override bool Equals(object obj)
        {
            if(obj == null)
                return false;

            if (ReferenceEquals(this, obj)) 
                return true;

            // The exact type must match, so an instance of a derived type never equals a base
            // instance.
            if (obj.GetType() != GetType()) 
                return false;

            return Equals((MaterialTypedKey) obj);
        }

        public static bool operator ==(MaterialTypedKey a, MaterialTypedKey b)
        {
            // Null-conditional access lets either operand be null, and two null keys compare
            // equal.
            return a?.TypedId == b?.TypedId && a?.IsConcentrate == b?.IsConcentrate;
        }

        public static bool operator !=(MaterialTypedKey a, MaterialTypedKey b)
        {
            return !(a == b);
        }

        public override int GetHashCode()
        {
            // The flag XORs in 7 or 11, so the same typed id gives different hashes for the two
            // flag values; a typed id hashing to 0 gives 7 or 11.
            return TypedId.GetHashCode() ^ (IsConcentrate ? 7 : 11);
        }

        public override string ToString()
        {
            return $"{TypedId} IsConcentrate:{IsConcentrate}";
        }
    }
}
