/*
 * Holds the root of a recipe query: one RecipeFilterGroup plus a customer-specific filter name,
 * both persisted and serialized. Setters skip unchanged values and otherwise raise property-change
 * notifications. The explicit IFilter.FilterGroup lets generic code read and assign the group
 * through the interface while storing it as a RecipeFilterGroup.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;

using Bestmix.Domain.Dtos.QueryDefinitions.Recipe.Enums;

using Newtonsoft.Json;

#nullable enable

namespace Bestmix.Domain.Dtos.QueryDefinitions.Recipe;

public class RecipeFilter : BlobObject, IFilter, ICustomerSpecificFilter
{
    private string? recipeCustomerSpecificFilterName;
    private RecipeFilterGroup? filterGroup;

    public RecipeFilter()
    {
        this.FilterGroup = new RecipeFilterGroup();
        // A new filter starts with an empty group and the All customer-specific filter.
        this.CustomerSpecificFilterName = RecipeCustomerSpecificFilter.All.Name;
    }

    public RecipeFilter(
        RecipeFilterGroup filterGroup,
        RecipeCustomerSpecificFilter? recipeCustomerSpecificFilter
    )
    {
        this.FilterGroup = filterGroup;
        // A null customer-specific filter leaves the name null rather than falling back to All.
        this.CustomerSpecificFilterName = recipeCustomerSpecificFilter?.Name;
    }

    [DatabaseField, JsonProperty]
    public string? CustomerSpecificFilterName
    {
        get { return this.recipeCustomerSpecificFilterName; }
        set
        {
            // Returning on an equal string suppresses notifications when the same name is assigned
            // again.
            if (this.recipeCustomerSpecificFilterName == value) return;
            this.recipeCustomerSpecificFilterName = value;
            this.NotifyOfPropertyChange(() => this.CustomerSpecificFilterName!);
        }
    }

    [DatabaseField, JsonProperty]
    public RecipeFilterGroup? FilterGroup
    {
        get { return this.filterGroup; }
        set
        {
            if (Equals(this.filterGroup, value)) return;
            this.filterGroup = value;
            // Interface observers listen under the explicit member's full name, so that name is
            // raised here in addition to the class property.
            this.NotifyOfPropertyChange("Bestmix.Domain.Dtos.QueryDefinitions.IFilter.FilterGroup");
            this.NotifyOfPropertyChange(() => this.FilterGroup);
        }
    }

    IFilterGroup? IFilter.FilterGroup
    {
        get { return this.FilterGroup; }
        set
        {
            if (Equals(this.FilterGroup, value)) return;
            // The cast throws InvalidCastException when a different IFilterGroup implementation is
            // passed. Assigning through this.FilterGroup also runs the class setter's
            // notifications.
            this.FilterGroup = (RecipeFilterGroup?)value;
            this.NotifyOfPropertyChange("Bestmix.Domain.Dtos.QueryDefinitions.IFilter.FilterGroup");
        }
    }
}
