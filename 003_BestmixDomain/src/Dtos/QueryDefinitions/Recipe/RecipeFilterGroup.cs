/*
 * Holds a list of recipe filter switches joined by a stored logical operator name. Changes raise
 * property notifications. FiltersToUse projects each switch to its active filter for consumers of
 * IFilterGroup.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;

using Newtonsoft.Json;

#nullable enable

namespace Bestmix.Domain.Dtos.QueryDefinitions.Recipe;

public class RecipeFilterGroup : BlobObject, IFilterGroup
{
    private string filterLogicalOperatorName;
    /// <summary>
    /// Starting with an empty list lets FiltersToUse be read before any list is assigned.
    /// </summary>
    private List<RecipeFilterSwitch> filters = new List<RecipeFilterSwitch>();

    [DatabaseField, JsonProperty]
    public string FilterLogicalOperatorName
    {
        get { return this.filterLogicalOperatorName; }
        set
        {
            if (this.filterLogicalOperatorName == value) return;
            this.filterLogicalOperatorName = value;
            this.NotifyOfPropertyChange(() => this.FilterLogicalOperatorName);
        }
    }

    [DatabaseField, JsonProperty]
    public List<RecipeFilterSwitch> Filters
    {
        get { return this.filters; }
        set
        {
            // List equality is by reference, so reassigning the same instance after mutating it
            // raises no notification.
            if (Equals(this.filters, value)) return;
            this.filters = value;
            this.NotifyOfPropertyChange(() => this.FiltersToUse);
            this.NotifyOfPropertyChange(() => this.Filters);
        }
    }

    [JsonIgnore]
    public List<object> FiltersToUse =>
        this.Filters.Select(x => x?.FilterToUse).ToList()!;
}
