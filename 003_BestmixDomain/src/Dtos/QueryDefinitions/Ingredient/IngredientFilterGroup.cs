/*
 * Ingredient filter group persisted as a blob: a logical operator name combining a list of filter
 * switches. FiltersToUse unwraps each switch to the single filter it holds. The Filters setter
 * also announces FiltersToUse as changed, because that list is derived from Filters.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Ingredient
{
	public class IngredientFilterGroup : BlobObject, IFilterGroup
	{
		private string _filterLogicalOperatorName;
		private List<IngredientFilterSwitch> _filters = new List<IngredientFilterSwitch>();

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
		public List<IngredientFilterSwitch> Filters
		{
			get => _filters;
			set
			{
				// Lists compare by reference, so only assigning a different list instance
				// notifies; editing the current list in place raises nothing.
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
