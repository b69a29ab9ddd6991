/*
 * Group node of the ingredient filter tree, made of a logical operator name and a list of
 * switches. Each switch carries a nested group or a leaf filter. FiltersToUse flattens the
 * switches into the objects they carry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.IngredientPushPullFramework;

public class IngredientPushPullFrameworkFilterGroup : BlobObject, IFilterGroup
{
    [DatabaseField]
    [JsonProperty]
    public string FilterLogicalOperatorName
    {
        get => _filterLogicalOperatorName;
        set
        {
            if (string.Equals(_filterLogicalOperatorName, value, StringComparison.Ordinal))
                return;
            _filterLogicalOperatorName = value;
            NotifyOfPropertyChange(nameof(FilterLogicalOperatorName));
        }
    }
    private string _filterLogicalOperatorName;
    
    [DatabaseField]
    [JsonProperty]
    public List<IngredientPushPullFrameworkFilterSwitch> Filters
    {
        get => _filters;
        set
        {
            if (object.Equals(_filters, value))
                return;
            _filters = value;
            // FiltersToUse is derived from Filters, so replacing the list announces both. Adding
            // to or removing from the existing list raises nothing.
            NotifyOfPropertyChange(nameof(FiltersToUse));
            NotifyOfPropertyChange(nameof(Filters));
        }
    }
    private List<IngredientPushPullFrameworkFilterSwitch> _filters = [];

    [JsonIgnore]
    public List<object> FiltersToUse => Filters
        .Select(x => x?.FilterToUse)
        .ToList();
}
