/*
 * Maps a filter group view model and its nested children into used-in-recipe filter DTOs. Groups
 * recurse through the public Map, and each child, whether group or clause, is wrapped in a
 * UsedInRecipeFilterSwitch.
 */
using System;
using System.Linq;
using Bestmix.Domain.Dtos.QueryDefinitions.UsedInRecipe;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Helpers;

public class UsedInRecipeViewModelToDtoMapper : IViewModelToDtoMapper
{
    public Bestmix.Domain.Dtos.QueryDefinitions.IFilterGroup Map(FilterGroupViewModel filter)
    {
        if (filter.FilterClauseOrGroupCollection.Count == 0)
            return new UsedInRecipeFilterGroup();
        return new UsedInRecipeFilterGroup
        {
            FilterLogicalOperatorName = filter.Operator?.Name,
            Filters = filter.FilterClauseOrGroupCollection.Select(Map).ToList()
        };
    }

    private UsedInRecipeFilterSwitch Map(IFilterClauseOrGroupViewModel clauseOrGroup)
    {
        return clauseOrGroup switch
        {
            FilterGroupViewModel x => new UsedInRecipeFilterSwitch((UsedInRecipeFilterGroup) Map(x)),
            FilterClauseViewModel x => MapFilterClauseViewModel(x),
            _ => throw new ArgumentOutOfRangeException()
        };
    }

    private UsedInRecipeFilterSwitch MapFilterClauseViewModel(FilterClauseViewModel clause)
    {
        // FilterSwitchMapper receives the clause plus a factory that wraps a filter in a
        // UsedInRecipeFilterSwitch.
        return FilterSwitchMapper.MapFilterClauseViewModel(clause, filter => new UsedInRecipeFilterSwitch(filter));
    }
}
