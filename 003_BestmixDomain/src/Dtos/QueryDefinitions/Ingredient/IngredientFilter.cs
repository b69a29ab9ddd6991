/*
 * Top-level ingredient filter persisted as a blob: a root IngredientFilterGroup plus the name of a
 * customer-specific filter mode. Setters skip unchanged values and raise property-change
 * notifications otherwise. The explicit IFilter.FilterGroup lets generic code read and replace the
 * root group through the interface.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.Dtos.QueryDefinitions.Ingredient.Enums;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Ingredient
{
	public class IngredientFilter : BlobObject, IFilter, ICustomerSpecificFilter
	{
		private string _customerSpecificFilterName;
		private IngredientFilterGroup _filterGroup;

		public IngredientFilter()
		{
			// Parameterless construction gives an empty root group rather than null, and the All
			// mode.
			FilterGroup = new IngredientFilterGroup();
			CustomerSpecificFilterName = IngredientCustomerSpecificFilter.All.Name;
		}

		public IngredientFilter(IngredientFilterGroup filterGroup,
			IngredientCustomerSpecificFilter ingredientCustomerSpecificFilter)
		{
			FilterGroup = filterGroup;
			// No defaults apply here: a null mode leaves the name null, and a null group is stored
			// as given.
			CustomerSpecificFilterName = ingredientCustomerSpecificFilter?.Name;
		}

		[DatabaseField]
		[JsonProperty]
		public string CustomerSpecificFilterName
		{
			get => _customerSpecificFilterName;
			set
			{
				// Uses ordinal comparison, and an equal value raises no notification.
				if (string.Equals(_customerSpecificFilterName, value)) return;
				_customerSpecificFilterName = value;
				NotifyOfPropertyChange();
			}
		}

		[DatabaseField]
		[JsonProperty]
		public IngredientFilterGroup FilterGroup
		{
			get => _filterGroup;
			set
			{
				if (Equals(_filterGroup, value)) return;
				_filterGroup = value;
				NotifyOfPropertyChange(nameof(IFilter.FilterGroup));
				NotifyOfPropertyChange();
			}
		}

		IFilterGroup IFilter.FilterGroup
		{
			get => FilterGroup;
			set
			{
				if (Equals(FilterGroup, value)) return;
				// The cast throws InvalidCastException for any IFilterGroup that is not an
				// IngredientFilterGroup; null passes through.
				FilterGroup = (IngredientFilterGroup)value;
				NotifyOfPropertyChange(nameof(IFilter.FilterGroup));
			}
		}
	}
}
