/*
 * Label filter group persisted as a blob, holding a logical operator name and a list of label
 * filter switches. FiltersToUse projects each switch to the one filter it holds. Replacing Filters
 * also raises a change for FiltersToUse, because that list is derived from it.
 */
using System.Collections.Generic;
using System.Linq;

using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;

using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Label
{
	public class LabelFilterGroup : BlobObject, IFilterGroup
	{
		private string _filterLogicalOperatorName;
		private List<LabelFilterSwitch> _filters = new List<LabelFilterSwitch>();

		[DatabaseField]
		[JsonProperty]
		public string FilterLogicalOperatorName
		{
			get => _filterLogicalOperatorName;
			set
			{
				if (string.Equals(_filterLogicalOperatorName, value)) return;

				_filterLogicalOperatorName = value;
				NotifyOfPropertyChange();
			}
		}

		[DatabaseField]
		[JsonProperty]
		public List<LabelFilterSwitch> Filters
		{
			get => _filters;
			set
			{
				// Lists compare by reference, so in-place edits to the current list raise no
				// notification.
				if (Equals(_filters, value)) return;
				_filters = value;
				NotifyOfPropertyChange(nameof(FiltersToUse));
				NotifyOfPropertyChange();
			}
		}

		[JsonIgnore]
		public List<object> FiltersToUse => Filters.Select(x => x?.FilterToUse).ToList();
	}
}
