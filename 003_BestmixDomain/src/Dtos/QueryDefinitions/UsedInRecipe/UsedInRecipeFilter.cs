/*
 * Holds the filter for a "used in recipe" query: one filter group plus the name of a
 * customer-specific filter, both stored as database fields and serialized to JSON. Each setter
 * skips assignments that would not change the value and raises property-change notifications
 * otherwise. The group can also be set through the general IFilter interface, which only accepts a
 * UsedInRecipeFilterGroup.
 */
using System;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.Dtos.QueryDefinitions.Recipe.Enums;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.UsedInRecipe;
public class UsedInRecipeFilter: BlobObject, IFilter, ICustomerSpecificFilter
{
    private string customerSpecificFilterName;
    private UsedInRecipeFilterGroup filterGroup;

    /// <inheritdoc />
    public UsedInRecipeFilter()
    {
        FilterGroup = new UsedInRecipeFilterGroup();
        // A new filter starts with an empty group and the All customer-specific filter.
        CustomerSpecificFilterName = RecipeCustomerSpecificFilter.All.Name;
    }

    public UsedInRecipeFilter(UsedInRecipeFilterGroup filterGroup, RecipeCustomerSpecificFilter? recipeCustomerSpecificFilter)
    {
        FilterGroup = filterGroup;
        // A null recipeCustomerSpecificFilter leaves the name null.
        CustomerSpecificFilterName = recipeCustomerSpecificFilter?.Name;
    }

    /// <inheritdoc />
    [DatabaseField, JsonProperty]
    public string CustomerSpecificFilterName
    {
        get => customerSpecificFilterName;
        set
        {
            // The comparison ignores case under the current culture, so "all" replacing "All"
            // keeps the old value and raises no notification.
            if (string.Equals(customerSpecificFilterName, value, StringComparison.CurrentCultureIgnoreCase))
            {
                return;
            }

            customerSpecificFilterName = value;
            NotifyOfPropertyChange();
        }
    }

    /// <inheritdoc />
    [DatabaseField, JsonProperty]
    public UsedInRecipeFilterGroup FilterGroup
    {
        get => filterGroup;
        set
        {
            if (Equals(filterGroup, value))
            {
                return;
            }

            filterGroup = value;
            // Listeners bound through the IFilter interface watch the explicitly implemented
            // property's full name, so it is raised as well.
            NotifyOfPropertyChange("Bestmix.Domain.Dtos.QueryDefinitions.IFilter.FilterGroup");
            NotifyOfPropertyChange();
        }
    }

    /// <inheritdoc />
    IFilterGroup IFilter.FilterGroup
    {
        get => FilterGroup;
        set
        {
            if (Equals(FilterGroup, value))
            {
                return;
            }

            // The cast lets null through but throws InvalidCastException for any other
            // IFilterGroup type.
            FilterGroup = (UsedInRecipeFilterGroup) value;
            NotifyOfPropertyChange("Bestmix.Domain.Dtos.QueryDefinitions.IFilter.FilterGroup");
        }
    }
}
