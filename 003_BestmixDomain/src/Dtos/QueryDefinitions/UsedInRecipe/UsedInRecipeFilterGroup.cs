/*
 * Groups "used in recipe" filter switches under a logical operator given by name, stored as
 * database fields and serialized to JSON. FiltersToUse is computed from Filters and is not
 * serialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.UsedInRecipe;
public class UsedInRecipeFilterGroup: BlobObject, IFilterGroup
{
    private List<UsedInRecipeFilterSwitch> filters = new List<UsedInRecipeFilterSwitch>();
    private string filterLogicalOperatorName;

    /// <inheritdoc />
    [JsonProperty, DatabaseField]
    public string FilterLogicalOperatorName
    {
        get => filterLogicalOperatorName;
        set
        {
            // The name is compared ignoring case, so a change of casing alone is dropped.
            if (string.Equals(filterLogicalOperatorName, value, StringComparison.CurrentCultureIgnoreCase))
            {
                return;
            }

            filterLogicalOperatorName = value;
            NotifyOfPropertyChange();
        }
    }

    [JsonProperty, DatabaseField]
    public List<UsedInRecipeFilterSwitch> Filters
    {
        get => filters;
        set
        {
            // List<T> does not override Equals, so only assigning a different list instance raises
            // notifications; adding to the current list raises none.
            if (Equals(filters, value))
            {
                return;
            }

            filters = value;
            // FiltersToUse is derived from Filters, so its listeners must be told too.
            NotifyOfPropertyChange(nameof(FiltersToUse));
            NotifyOfPropertyChange();
        }
    }

    /// <inheritdoc />
    [JsonIgnore]
    public List<object> FiltersToUse
    {
        // A new list is built on each read, one entry per switch, with null for a null switch.
        get { return Filters.Select(x => x?.FilterToUse).ToList(); }
    }
}
