/*
 * Turns a filter group view model tree into recipe filter DTOs. The public Map builds a
 * RecipeFilterGroup, then recurses through the private Map, which wraps each nested group or
 * clause in a RecipeFilterSwitch and hands clauses to FilterSwitchMapper.
 */
using System;
using System.Linq;
using Bestmix.Domain.Dtos.QueryDefinitions.Recipe;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Helpers;

public class RecipeViewModelToDtoMapper : IViewModelToDtoMapper
{
    public Bestmix.Domain.Dtos.QueryDefinitions.IFilterGroup Map(FilterGroupViewModel filter)
    {
        // An empty group yields a bare RecipeFilterGroup, leaving operator and filters unset.
        if (filter.FilterClauseOrGroupCollection.Count == 0)
            return new RecipeFilterGroup();
        return new RecipeFilterGroup
        {
            FilterLogicalOperatorName = filter.Operator?.Name,
            Filters = filter.FilterClauseOrGroupCollection.Select(Map).ToList()
        };
    }

    private RecipeFilterSwitch Map(IFilterClauseOrGroupViewModel clauseOrGroup)
    {
        return clauseOrGroup switch
        {
            FilterGroupViewModel x => new RecipeFilterSwitch((RecipeFilterGroup) Map(x)),
            FilterClauseViewModel x => MapFilterClauseViewModel(x),
            _ => throw new ArgumentOutOfRangeException()
        };
    }

    private RecipeFilterSwitch MapFilterClauseViewModel(FilterClauseViewModel clause)
    {
        return FilterSwitchMapper.MapFilterClauseViewModel(clause, filter => new RecipeFilterSwitch(filter));
    }
}
