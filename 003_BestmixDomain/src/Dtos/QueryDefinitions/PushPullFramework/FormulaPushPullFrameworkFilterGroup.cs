/*
 * Persistable group of push-pull framework filter switches joined under a named logical operator,
 * with the same shape as the compliance group. FiltersToUse maps each switch to its FilterToUse,
 * so nested groups and clauses appear side by side in one list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.PushPullFramework;

public class FormulaPushPullFrameworkFilterGroup : BlobObject, IFilterGroup
{
    private string _filterLogicalOperatorName;

    private List<FormulaPushPullFrameworkFilterSwitch> _filters = new List<FormulaPushPullFrameworkFilterSwitch>();

    [DatabaseField]
	[JsonProperty]
	public string FilterLogicalOperatorName
    {
        get
        {
            return _filterLogicalOperatorName;
        }
        set
        {
            if (!string.Equals(_filterLogicalOperatorName, value, StringComparison.Ordinal))
            {
                _filterLogicalOperatorName = value;
                NotifyOfPropertyChange("FilterLogicalOperatorName");
            }
        }
    }

    [DatabaseField]
	[JsonProperty]
	public List<FormulaPushPullFrameworkFilterSwitch> Filters
    {
        get
        {
            return _filters;
        }
        set
        {
            // Lists are compared by reference, so editing the list in place raises no change
            // notification.
            if (!object.Equals(_filters, value))
            {
                _filters = value;
                // FiltersToUse is derived from Filters, so it is announced too whenever the list
                // is replaced.
                NotifyOfPropertyChange("FiltersToUse");
                NotifyOfPropertyChange("Filters");
            }
        }
    }

    [JsonIgnore]
    public List<object> FiltersToUse => Filters.Select((FormulaPushPullFrameworkFilterSwitch x) => x?.FilterToUse).ToList();
}
