/*
 * One node of a packaging material filter tree: a nested PackagingMaterialFilterGroup for
 * recursion, or a with-values leaf condition. Both setters check through ValidateFilterAssignment,
 * which reads a table of name/getter pairs and passes only when the other slot is empty.
 * FilterToUse returns the filled slot or null, and the IFilterClause constructor accepts only a
 * with-values condition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.PackagingMaterial
{
	/// <summary>
	/// Holds at most one filter, either a nested group or a with-values condition. Each setter
	/// throws if the other slot is already non-null (WithValuesFilter may always be set to null),
	/// so to switch kinds the filled slot must be set to null first.
	/// </summary>
	public class PackagingMaterialFilterSwitch
	{
		private PackagingMaterialFilterGroup _filterGroup;
		private WithValuesFilter _withValuesFilter;

		[DatabaseField]
		[JsonProperty]
		public PackagingMaterialFilterGroup FilterGroup
		{
			get => _filterGroup;
			set
			{
				// Unlike the WithValuesFilter setter, this check also runs for null. Assigning
				// FilterGroup, even null, throws whenever WithValuesFilter is filled, and that
				// includes a deserializer setting it.
				if (!ValidateFilterAssignment(nameof(FilterGroup)))
					throw new NorrorelException(Norrorel.Framework.NorrorelEnums.NorrorelExceptionCode.Internal, "You cannot assign multiple filters");
				_filterGroup = value;
			}
		}

		[DatabaseField]
		[JsonProperty]
		public WithValuesFilter WithValuesFilter
		{
			get => _withValuesFilter;
			set
			{
				if (value != null && !ValidateFilterAssignment(nameof(WithValuesFilter)))
					throw new NorrorelException(Norrorel.Framework.NorrorelEnums.NorrorelExceptionCode.Internal, "You cannot assign multiple filters");
				_withValuesFilter = value;
			}
		}

		public PackagingMaterialFilterSwitch()
		{
		}

		public PackagingMaterialFilterSwitch(PackagingMaterialFilterGroup filterGroup) : this()
		{
			// Goes through the setter on an empty instance, so it cannot throw, even for null.
			FilterGroup = filterGroup;
		}

		public PackagingMaterialFilterSwitch(IFilterClause filter) : this()
		{
			// A null clause leaves both slots empty.
			if (filter == null)
				return;

			if (filter is WithValuesFilter withValuesFilter2)
			{
				WithValuesFilter = withValuesFilter2;
				// Returns early so the throw below is reached only for other clause types.
				return;
			}
			throw new ArgumentException("Unsupported filter type: " + filter.GetType().Name, "filter");
		}

		[JsonIgnore]
		public object FilterToUse => (FilterGroup != null) ? FilterGroup : (WithValuesFilter != null) ? WithValuesFilter : (object)null;

		private bool ValidateFilterAssignment(string nameOfFilterToBeFilled)
		{
			// For example, with FilterGroup set, assigning WithValuesFilter removes its own pair,
			// finds FilterGroup non-null and fails. Replacing FilterGroup with another group
			// passes, because only WithValuesFilter is checked.
			var filterProperties = FiltersPropertiesWithNames();
			filterProperties.RemoveAll(property => property.Item1 == nameOfFilterToBeFilled);
			return filterProperties.All(filter => filter.Item2(this) == null);
		}

		/// <summary>
		/// Rebuilt on each call because the caller changes it with RemoveAll.
		/// </summary>
		private static List<(string, Func<PackagingMaterialFilterSwitch, object>)> FiltersPropertiesWithNames() =>
			new List<(string, Func<PackagingMaterialFilterSwitch, object>)>
			{
				(nameof(FilterGroup), x => x.FilterGroup),
				(nameof(WithValuesFilter), x => x.WithValuesFilter),
			};

	}
}
