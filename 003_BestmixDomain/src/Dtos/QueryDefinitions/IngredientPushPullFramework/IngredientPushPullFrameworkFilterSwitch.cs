/*
 * One node of an ingredient filter tree: a nested group or one of three leaf filter types, each in
 * its own typed property so each kind persists under its own key. The constructors fill a single
 * slot, and FilterToUse reads it back for the group's FiltersToUse.
 */
using System;
using Norrorel.Framework.Attributes;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.IngredientPushPullFramework;

public class IngredientPushPullFrameworkFilterSwitch
{
    [DatabaseField]
    [JsonProperty]
    public IngredientPushPullFrameworkFilterGroup FilterGroup { get; set; }
    
    [DatabaseField]
    [JsonProperty]
    public StringFilter StringFilter { get; set; }

    [DatabaseField]
    [JsonProperty]
    public ForeignKeyFilter ForeignKeyFilter { get; set; }

    [DatabaseField]
    [JsonProperty]
    public EqualToFrameworkIngredientFilter EqualToFrameworkIngredientFilter { get; set; }
    
    public IngredientPushPullFrameworkFilterSwitch() 
    {
    }

    public IngredientPushPullFrameworkFilterSwitch(IngredientPushPullFrameworkFilterGroup filterGroup) : this() 
    {
        FilterGroup = filterGroup;
    }

    public IngredientPushPullFrameworkFilterSwitch(IFilterClause filter) : this()
    {
        // A null filter gives an empty switch whose FilterToUse is null, rather than an error.
        if (filter == null)
            return;

        // Type pattern match: any clause type other than the three below is rejected with
        // ArgumentException.
        switch (filter)
        {
            case StringFilter stringFilter: 
                StringFilter = stringFilter;
                break;
            
            case ForeignKeyFilter foreignKeyFilter:
                ForeignKeyFilter = foreignKeyFilter;
                break;
            
            case EqualToFrameworkIngredientFilter equalToFrameworkIngredientFilter:
                EqualToFrameworkIngredientFilter = equalToFrameworkIngredientFilter;
                break;
            
            default: 
                throw new ArgumentException($"Unsupported filter type: {filter.GetType().Name}", nameof(filter));
        }
    }

    [JsonIgnore]
    public object FilterToUse => FilterGroup != null ? 
        FilterGroup : StringFilter == null ? 
            ForeignKeyFilter == null ? 
                EqualToFrameworkIngredientFilter : 
                ForeignKeyFilter : 
            StringFilter;
}
