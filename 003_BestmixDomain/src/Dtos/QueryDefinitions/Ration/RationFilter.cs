/*
 * Wraps a RationFilterGroup as a persisted filter root that raises change notifications. Callers
 * that go through IFilter and callers that use the concrete type share one backing field. Both
 * paths raise notifications under the interface-qualified name and the plain property name, so
 * bound listeners see updates either way.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Ration;

public class RationFilter : BlobObject, IFilter
{
    /// <summary>
    /// Starts with an empty group, so FilterGroup is not null on a newly created filter.
    /// </summary>
    public RationFilter()
    {
        FilterGroup = new RationFilterGroup();
    }

    public RationFilter(
        RationFilterGroup filterGroup
    )
    {
        FilterGroup = filterGroup;
    }

    [DatabaseField]
    [JsonProperty]
    public RationFilterGroup FilterGroup
    {
        get => filterGroup;

        set
        {
            if (Equals(filterGroup, value))
            {
                return;
            }

            filterGroup = value;
            NotifyOfPropertyChange("Bestmix.Domain.Dtos.QueryDefinitions.IFilter.FilterGroup");
            NotifyOfPropertyChange("FilterGroup");
        }
    }

    IFilterGroup IFilter.FilterGroup
    {
        get => FilterGroup;

        set
        {
            if (Equals(FilterGroup, value))
            {
                return;
            }

            // Goes through the concrete setter, so the field update and its notifications happen
            // in one place. The value must be a RationFilterGroup, or the cast throws
            // InvalidCastException.
            FilterGroup = (RationFilterGroup)value;
            NotifyOfPropertyChange("Bestmix.Domain.Dtos.QueryDefinitions.IFilter.FilterGroup");
        }
    }

    private RationFilterGroup filterGroup;
}
