/*
 * Converts a filter-group view-model tree into compliance-framework filter DTOs. The public Map
 * builds a group and turns each child through the private Map overload. That overload wraps a
 * nested group, after recursing back into the public Map, or a clause in a
 * ComplianceFrameworkFilterSwitch. Clause conversion is handed to FilterSwitchMapper along with a
 * factory for the switch type.
 */
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.Dtos.QueryDefinitions;
using Bestmix.Domain.Dtos.QueryDefinitions.ComplianceFramework;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using System;
using System.Linq;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Helpers
{
    public class ComplianceFrameworkViewModelToDtoMapper : IViewModelToDtoMapper
    {
        public IFilterGroup Map(FilterGroupViewModel filter)
        {
            // An empty group returns a bare DTO with no operator name, even when the view model
            // has an operator selected.
            if (filter.FilterClauseOrGroupCollection.Count == 0)
                return new ComplianceFrameworkFilterGroup();

            return new ComplianceFrameworkFilterGroup
            {
                FilterLogicalOperatorName = filter.Operator?.Name,
                Filters = filter.FilterClauseOrGroupCollection.Select(Map).ToList()
            };
        }

        private ComplianceFrameworkFilterSwitch Map(IFilterClauseOrGroupViewModel clauseOrGroup)
        {
            return clauseOrGroup switch
            {
                FilterGroupViewModel group => new ComplianceFrameworkFilterSwitch((ComplianceFrameworkFilterGroup)Map(group)),
                FilterClauseViewModel clause => MapFilterClauseViewModel(clause),
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        private ComplianceFrameworkFilterSwitch MapFilterClauseViewModel(FilterClauseViewModel clause)
        {
            // The lambda wraps whatever filter the shared mapper builds into the
            // compliance-specific switch.
            return FilterSwitchMapper.MapFilterClauseViewModel(clause, filter => new ComplianceFrameworkFilterSwitch(filter) );
        }
    }
}
