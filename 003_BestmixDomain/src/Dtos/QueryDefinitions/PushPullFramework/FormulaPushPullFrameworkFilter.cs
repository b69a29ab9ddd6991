/*
 * Formula counterpart of the ingredient push-pull filter, without a customer-specific option. It
 * is a change-notifying blob object that owns one formula filter group, exposed both as a typed
 * property and through IFilter.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.PushPullFramework;

public class FormulaPushPullFrameworkFilter : BlobObject, IFilter
{
    public FormulaPushPullFrameworkFilter()
    {
        // A filter built with the default constructor starts with an empty group rather than null.
        FilterGroup = new FormulaPushPullFrameworkFilterGroup();
    }

    public FormulaPushPullFrameworkFilter(FormulaPushPullFrameworkFilterGroup filterGroup)
    {
        FilterGroup = filterGroup;
    }

    [DatabaseField]
    [JsonProperty]
    public FormulaPushPullFrameworkFilterGroup FilterGroup
    {
        get => _filterGroup;
        set
        {
            if (object.Equals(_filterGroup, value))
                return;
            _filterGroup = value;
            // This is also raised under the interface-qualified name, so IFilter bindings refresh.
            NotifyOfPropertyChange("Bestmix.Domain.Dtos.QueryDefinitions.IFilter.FilterGroup");
            NotifyOfPropertyChange(nameof(FilterGroup));
        }
    }
    private FormulaPushPullFrameworkFilterGroup _filterGroup;
    
    IFilterGroup IFilter.FilterGroup
    {
        get => FilterGroup;
        set
        {
            if (object.Equals(FilterGroup, value))
                return;
            // The cast throws InvalidCastException when given another IFilterGroup implementation.
            // Passing null succeeds and clears the group.
            FilterGroup = (FormulaPushPullFrameworkFilterGroup)value;
            NotifyOfPropertyChange("Bestmix.Domain.Dtos.QueryDefinitions.IFilter.FilterGroup");
        }
    }
}
