/*
 * A list of sort entries, each a grid field with a flag that is true for ascending. It adds value
 * equality and conversion to a Dynamic LINQ ordering string.
 */
using System.Collections.Generic;
using System.Linq;

namespace Norrorel.Framework.Frontend.Classes.Grid
{
    public class NorrorelSortedFields : List<(NorrorelGridField, bool)>
    {
        public override bool Equals(object? obj)
        {
            return Equals(obj as NorrorelSortedFields);
        }

        /// <summary>
        /// Equal only when the counts match and, at each position, the same field instance
        /// (compared by reference) has the same direction; order matters.
        /// </summary>
        protected bool Equals(NorrorelSortedFields? other)
        {
            if (other is null)
            {
                return false;
            }
            if (other.Count != this.Count)
            {
                return false;
            }

            for (var i = 0; i < this.Count; i++)
            {
                if (!ReferenceEquals(this[i].Item1, other[i].Item1))
                {
                    return false;
                }
                if (this[i].Item2 != other[i].Item2)
                {
                    return false;
                }
            }

            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Two nulls are equal; a null and a non-null list are not.
        /// </summary>
        public static bool operator ==(NorrorelSortedFields? s1, NorrorelSortedFields? s2)
        {
            if (s1 is null)
            {
                return s2 is null;
            }
            return ReferenceEquals(s1, s2) || s1.Equals(s2);
        }

        public static bool operator !=(NorrorelSortedFields? s1, NorrorelSortedFields? s2)
        {
            return !(s1 == s2);
        }

        public string ToDynamicLinqString()
        {
            // Example: fields bound to Name ascending and Date descending give "Name asc, Date
            // desc"; an empty list gives an empty string.
            return string.Join(", ", this.Select(s => s.Item1.FieldBindingPath + " " + (s.Item2 ? "asc" : "desc")));
        }
    }
}
