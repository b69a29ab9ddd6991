/*
 * Top-level ingredient filter that owns one filter group and the name of a customer-specific
 * filter option. It is a change-notifying blob object: each setter returns early when the value is
 * unchanged and otherwise raises a property change. The name comparison is ordinal, so a change in
 * letter case alone counts as a change. The group is reachable both through its typed property and
 * through IFilter, and a change by either route raises the interface-qualified notification name.
 */
using System;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.Dtos.QueryDefinitions.Ingredient.Enums;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.IngredientPushPullFramework;

public class IngredientPushPullFrameworkFilter : BlobObject, IFilter, ICustomerSpecificFilter
{
    public IngredientPushPullFrameworkFilter()
    {
        // A filter built with the default constructor starts with an empty group and the All
        // option, so its group is not null.
        FilterGroup = new IngredientPushPullFrameworkFilterGroup();
        CustomerSpecificFilterName = IngredientCustomerSpecificFilter.All.Name;
    }

    public IngredientPushPullFrameworkFilter(IngredientPushPullFrameworkFilterGroup filterGroup, IngredientCustomerSpecificFilter ingredientCustomerSpecificFilter)
    {
        FilterGroup = filterGroup;
        // A null option leaves the name null.
        CustomerSpecificFilterName = ingredientCustomerSpecificFilter?.Name;
    }

    [DatabaseField]
    [JsonProperty]
    public string CustomerSpecificFilterName
    {
        get => _customerSpecificFilterName;
        set
        {
            if (string.Equals(_customerSpecificFilterName, value, StringComparison.Ordinal))
                return;
            _customerSpecificFilterName = value;
            NotifyOfPropertyChange(nameof(CustomerSpecificFilterName));
        }
    }
    private string _customerSpecificFilterName;
    
    IFilterGroup IFilter.FilterGroup
    {
        get => FilterGroup;
        set
        {
            if (object.Equals(FilterGroup, value))
                return;
            // The cast throws InvalidCastException for any other IFilterGroup implementation.
            FilterGroup = (IngredientPushPullFrameworkFilterGroup)value;
            NotifyOfPropertyChange("Bestmix.Domain.Dtos.QueryDefinitions.IFilter.FilterGroup");
        }
    }
    
    [DatabaseField]
    [JsonProperty]
    public IngredientPushPullFrameworkFilterGroup FilterGroup
    {
        get => _filterGroup;
        set
        {
            if (object.Equals(_filterGroup, value))
                return;
            _filterGroup = value;
            // This is also raised under the interface-qualified name, so listeners bound through
            // IFilter see the change.
            NotifyOfPropertyChange("Bestmix.Domain.Dtos.QueryDefinitions.IFilter.FilterGroup");
            NotifyOfPropertyChange(nameof(FilterGroup));
        }
    }
    private IngredientPushPullFrameworkFilterGroup _filterGroup;
}
