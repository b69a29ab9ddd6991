/*
 * Identifies a layout component together with a set of language ids, with value equality so that
 * keys with the same component and the same language ids match regardless of order. Equals and
 * GetHashCode are built on the same fields so the type can serve as a hash key.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Bestmix.Domain
{
	[TypeConverter(typeof(ManualCompositionComponentsKeyConverter))]
	public class ManualCompositionComponentsKey
	{
		/// <summary>
		/// A default key starts with an empty language set. The other constructor keeps the
		/// caller's set object itself, so later changes to that set change this key's equality and
		/// hash.
		/// </summary>
		public ManualCompositionComponentsKey()
		{
			LanguageIds = new HashSet<int>();
		}

		public ManualCompositionComponentsKey(int layoutComponentId, HashSet<int> languageIds)
		{
			LayoutComponentId = layoutComponentId;
			LanguageIds = languageIds;
		}

		public int LayoutComponentId { get; set; }
		public HashSet<int> LanguageIds { get; set; }

		protected bool Equals(ManualCompositionComponentsKey other)
		{
			return LayoutComponentId == other.LayoutComponentId && LanguageIds.SetEquals(other.LanguageIds);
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

			// An exact type match is required, so an instance of a derived type never equals a
			// base instance.
			if (obj.GetType() != GetType())
			{
				return false;
			}

			return Equals((ManualCompositionComponentsKey)obj);
		}

		public override int GetHashCode()
		{
			var hashCode = LayoutComponentId;

			if (LanguageIds != null)
			{
				// Equals compares the ids as a set, so the hash must not depend on the order the
				// set hands them out in: {1,2} and {2,1} must hash alike.
				foreach (var languageId in LanguageIds.OrderBy(x => x))
				{
					hashCode = (hashCode * 397) ^ languageId;
				}
			}
			return hashCode;
		}

		public override string ToString()
		{
			return $"{LayoutComponentId}:{string.Join(",", LanguageIds)}";
		}
	}
}
