/*
 * Wraps one compliance framework filter group as a persistable, change-notifying top-level filter.
 * The group is reachable both as its concrete type and through IFilter. Both setters write the
 * same backing field and raise change notifications only when the new value differs from the
 * current one.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.Dtos.QueryDefinitions.Formula;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.ComplianceFramework;

public class ComplianceFrameworkFilter : BlobObject, IFilter
{
    private ComplianceFrameworkFilterGroup _filterGroup;

    [DatabaseField]
	[JsonProperty]
	public ComplianceFrameworkFilterGroup FilterGroup
    {
        get
        {
            return _filterGroup;
        }
        set
        {
            if (!object.Equals(_filterGroup, value))
            {
                _filterGroup = value;
                NotifyOfPropertyChange("Bestmix.Domain.Dtos.QueryDefinitions.IFilter.FilterGroup");
                NotifyOfPropertyChange("FilterGroup");
            }
        }
    }

    IFilterGroup IFilter.FilterGroup
    {
        get
        {
            return FilterGroup;
        }
        set
        {
            if (!object.Equals(FilterGroup, value))
            {
                // A value of another IFilterGroup type makes this cast throw InvalidCastException,
                // while null passes through and clears the group.
                FilterGroup = (ComplianceFrameworkFilterGroup)value;
                NotifyOfPropertyChange("Bestmix.Domain.Dtos.QueryDefinitions.IFilter.FilterGroup");
            }
        }
    }

    public ComplianceFrameworkFilter()
	{
		// Starts with an empty group rather than null, so FilterGroup can be read without a null
		// check.
		FilterGroup = new ComplianceFrameworkFilterGroup();
	}

	public ComplianceFrameworkFilter(ComplianceFrameworkFilterGroup filterGroup)
	{
		FilterGroup = filterGroup;
	}
}
