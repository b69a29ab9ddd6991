/*
 * One node of a label filter tree: a nested LabelFilterGroup makes the structure recursive, while
 * customer and version conditions are leaves. ValidateFilterAssignment does the slot check for
 * every setter from a shared table of name/getter pairs. FilterToUse reports the filled slot, and
 * the IFilterClause constructor places a leaf condition by its runtime type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Label
{
	/// <summary>
	/// Holds at most one filter: a nested group, a customer condition or a version condition. Each
	/// setter throws if a non-null value is assigned while any other slot is already non-null.
	/// </summary>
	public class LabelFilterSwitch
	{
		private LabelFilterGroup _filterGroup;
		private CustomerFilter _customerFilter;
		private VersionFilter _versionFilter;

		[DatabaseField]
		[JsonProperty]
		public LabelFilterGroup FilterGroup
		{
			get => _filterGroup;
			set
			{
				// Assigning null always succeeds, which is how a slot is cleared before another
				// kind is set.
				if (value != null && !ValidateFilterAssignment(nameof(FilterGroup)))
					throw new NorrorelException(Norrorel.Framework.NorrorelEnums.NorrorelExceptionCode.Internal, "You cannot assign multiple filters");
				_filterGroup = value;
			}
		}

		[DatabaseField]
		[JsonProperty]
		public CustomerFilter CustomerFilter
		{
			get => _customerFilter;
			set
			{
				if (value != null && !ValidateFilterAssignment(nameof(CustomerFilter)))
					throw new NorrorelException(Norrorel.Framework.NorrorelEnums.NorrorelExceptionCode.Internal, "You cannot assign multiple filters");
				_customerFilter = value;
			}
		}

		[DatabaseField]
		[JsonProperty]
		public VersionFilter VersionFilter
		{
			get => _versionFilter;
			set
			{
				if (value != null && !ValidateFilterAssignment(nameof(VersionFilter)))
					throw new NorrorelException(Norrorel.Framework.NorrorelEnums.NorrorelExceptionCode.Internal, "You cannot assign multiple filters");
				_versionFilter = value;
			}
		}

		public LabelFilterSwitch()
		{
		}

		public LabelFilterSwitch(LabelFilterGroup filterGroup)
		{
			// Goes through the setter; on a new instance all slots are empty, so this cannot
			// throw.
			FilterGroup = filterGroup;
		}

		public LabelFilterSwitch(IFilterClause filter) : this()
		{
			// A null clause leaves every slot empty, so FilterToUse is null.
			if (filter == null)
				return;

			if (filter is CustomerFilter customerFilter2)
			{
				CustomerFilter = customerFilter2;
			}
			else if (filter is VersionFilter versionFilter2)
			{
				VersionFilter = versionFilter2;
			}
			else
			{
				// Only customer and version conditions are accepted here; groups go through the
				// other constructor.
				throw new ArgumentException("Unsupported filter type: " + filter.GetType().Name, "filter");
			}
		}

		[JsonIgnore]
		public object FilterToUse => (FilterGroup != null) ? FilterGroup : (CustomerFilter != null) ? CustomerFilter : (VersionFilter != null) ? VersionFilter : (object)null;

		private bool ValidateFilterAssignment(string nameOfFilterToBeFilled)
		{
			// For example, with CustomerFilter set, assigning VersionFilter removes the
			// VersionFilter pair, finds CustomerFilter non-null and returns false. Reassigning
			// CustomerFilter removes its own pair, finds the others null and returns true, so a
			// filled slot can be replaced in place.
			var filterProperties = FiltersPropertiesWithNames();
			filterProperties.RemoveAll(property => property.Item1 == nameOfFilterToBeFilled);
			return filterProperties.All(filter => filter.Item2(this) == null);
		}

		/// <summary>
		/// Built fresh on each call because ValidateFilterAssignment removes entries from it. A new
		/// slot must be added here, or the exclusivity check ignores it.
		/// </summary>
		private static List<(string, Func<LabelFilterSwitch, object>)> FiltersPropertiesWithNames() =>
			new List<(string, Func<LabelFilterSwitch, object>)>
			{
				(nameof(FilterGroup), x => x.FilterGroup),
				(nameof(CustomerFilter), x => x.CustomerFilter),
				(nameof(VersionFilter), x => x.VersionFilter)
			};
	}
}
