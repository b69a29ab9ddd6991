/*
 * Pairs a nutrient id with a constraint type name and compares instances by value on both fields,
 * which suits dictionary or hash-set keys.
 */
namespace Bestmix.Domain.Dtos.Nutrients {
    public class NutrientTypedId {

        public NutrientTypedId(int nutrientId, string constraintTypeName) {
            this.NutrientId = nutrientId;
            this.ConstraintTypeName = constraintTypeName;
        }

        public int NutrientId { get; set; }
        public string ConstraintTypeName { get; set; }

        protected bool Equals(NutrientTypedId other) {
            return NutrientId == other.NutrientId && string.Equals(ConstraintTypeName, other.ConstraintTypeName);
        }

        public override bool Equals(object obj) {
            if(ReferenceEquals(null, obj)) return false;
            if(ReferenceEquals(this, obj)) return true;
            // The exact type check means a subclass instance never equals a base instance, even
            // when the fields match.
            if(obj.GetType() != this.GetType()) return false;
            return Equals((NutrientTypedId) obj);
        }

        /// <summary>
        /// Two nulls compare equal. A null against a non-null compares unequal because the lifted
        /// null id differs from any real id.
        /// </summary>
        public static bool operator ==(NutrientTypedId a, NutrientTypedId b) => a?.NutrientId == b?.NutrientId && a?.ConstraintTypeName == b?.ConstraintTypeName;

        public static bool operator !=(NutrientTypedId a, NutrientTypedId b) => !(a == b);

        public override int GetHashCode() {
            unchecked {
                // unchecked lets the multiplication wrap on overflow instead of throwing. A null
                // type name adds 0 to the hash.
                return (NutrientId * 397) ^ (ConstraintTypeName != null ? ConstraintTypeName.GetHashCode() : 0);
            }
        }

        /// <summary>
        /// For example, type name "X" with id 12 gives "X:12".
        /// </summary>
        public override string ToString() => $"{ConstraintTypeName}:{NutrientId}";
    }
}
