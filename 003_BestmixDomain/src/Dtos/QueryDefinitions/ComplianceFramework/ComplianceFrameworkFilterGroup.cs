/*
 * Persistable group of compliance filter switches joined under a named logical operator.
 * FiltersToUse turns each switch into the single filter or nested group it carries, so groups can
 * nest through switches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.ComplianceFramework;

public class ComplianceFrameworkFilterGroup : BlobObject, IFilterGroup
{
    private string _filterLogicalOperatorName;

    private List<ComplianceFrameworkFilterSwitch> _filters = new List<ComplianceFrameworkFilterSwitch>();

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
            // An ordinal comparison means names that differ only in letter case still count as a
            // change.
            if (!string.Equals(_filterLogicalOperatorName, value, StringComparison.Ordinal))
            {
                _filterLogicalOperatorName = value;
                NotifyOfPropertyChange("FilterLogicalOperatorName");
            }
        }
    }

    [DatabaseField]
	[JsonProperty]
	public List<ComplianceFrameworkFilterSwitch> Filters
    {
        get
        {
            return _filters;
        }
        set
        {
            // Lists are compared by reference, so adding or removing items in place raises no
            // notification; only assigning a different list does.
            if (!object.Equals(_filters, value))
            {
                _filters = value;
                // FiltersToUse is derived from Filters, so it is announced too.
                NotifyOfPropertyChange("FiltersToUse");
                NotifyOfPropertyChange("Filters");
            }
        }
    }

    [JsonIgnore]
    public List<object> FiltersToUse => Filters.Select((ComplianceFrameworkFilterSwitch x) => x?.FiltersToUse).ToList();
}
