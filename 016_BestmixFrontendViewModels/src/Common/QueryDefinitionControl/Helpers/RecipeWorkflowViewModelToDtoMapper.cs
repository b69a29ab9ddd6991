/*
 * Converts a filter group view model tree into recipe workflow filter DTOs by recursion. Each
 * group becomes a RecipeWorkflowFilterGroup whose Filters list holds one
 * RecipeWorkflowFilterSwitch per child, wrapping either a nested group or a clause built through
 * FilterSwitchMapper.
 */
using System;
using System.Linq;
using Bestmix.Domain.Dtos.QueryDefinitions.Workflow;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Helpers;

public class RecipeWorkflowViewModelToDtoMapper : IViewModelToDtoMapper
{
    public Bestmix.Domain.Dtos.QueryDefinitions.IFilterGroup Map(FilterGroupViewModel filter)
    {
        // With no children, the operator name and filters are left unset.
        if (filter.FilterClauseOrGroupCollection.Count == 0)
            return new RecipeWorkflowFilterGroup();
        return new RecipeWorkflowFilterGroup
        {
            FilterLogicalOperatorName = filter.Operator?.Name,
            Filters = filter.FilterClauseOrGroupCollection.Select(Map).ToList()
        };
    }

    private RecipeWorkflowFilterSwitch Map(IFilterClauseOrGroupViewModel clauseOrGroup)
    {
        return clauseOrGroup switch
        {
            FilterGroupViewModel x => new RecipeWorkflowFilterSwitch((RecipeWorkflowFilterGroup) Map(x)),
            FilterClauseViewModel x => MapFilterClauseViewModel(x),
            _ => throw new ArgumentOutOfRangeException()
        };
    }

    private RecipeWorkflowFilterSwitch MapFilterClauseViewModel(FilterClauseViewModel clause)
    {
        return FilterSwitchMapper.MapFilterClauseViewModel(clause, filter => new RecipeWorkflowFilterSwitch(filter));
    }
}
