/*
 * Holds a list of RationFilterSwitch entries and the name of the logical operator that joins them,
 * persists both, and raises change notification when either changes. FiltersToUse is computed from
 * Filters on every read, so the Filters setter also announces a FiltersToUse change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Ration;

public class RationFilterGroup : BlobObject, IFilterGroup
{
    [DatabaseField]
    [JsonProperty]
    public string FilterLogicalOperatorName
    {
        get => filterLogicalOperatorName;

        set
        {
            // The ordinal comparison is case-sensitive, so changing "And" to "AND" counts as a
            // change and raises a notification.
            if (string.Equals(filterLogicalOperatorName, value, StringComparison.Ordinal))
            {
                return;
            }


            filterLogicalOperatorName = value;

            NotifyOfPropertyChange("FilterLogicalOperatorName");
        }
    }

    [DatabaseField]
    [JsonProperty]
    public List<RationFilterSwitch> Filters
    {
        get => filters;

        set
        {
            if (Equals(filters, value))
            {
                return;
            }

            filters = value;

            NotifyOfPropertyChange("FiltersToUse");
            NotifyOfPropertyChange("Filters");
        }
    }

    /// <summary>
    /// Not serialized. Each read builds a new list with one entry per switch, and a null switch
    /// gives a null entry: for example, [s1, null] maps to [s1.FilterToUse, null].
    /// </summary>
    [JsonIgnore]
    public List<object> FiltersToUse => Filters.Select(x => x?.FilterToUse).ToList();

    private string filterLogicalOperatorName;

    /// <summary>
    /// Starts empty, so a new group has no filters rather than a null list.
    /// </summary>
    private List<RationFilterSwitch> filters = new List<RationFilterSwitch>();
}
