/*
 * Rebuilds a filter-group view-model tree from query-definition DTOs. Map sets the group operator,
 * starts mapping every child through MapFilterToUse, awaits them together and adds the results to
 * the group. MapFilterToUse recurses into Map for nested groups and asks the injected factory to
 * build clauses, so the whole tree is built asynchronously from one call.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Dtos.QueryDefinitions;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Helpers.Factories;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Helpers
{
    public class DtoToViewModelMapper
    {
        private readonly IViewModelFactory _viewModelFactory;

        public DtoToViewModelMapper(IViewModelFactory viewModelFactory)
        {
            _viewModelFactory = viewModelFactory;
        }

        public async Task<FilterGroupViewModel> Map(IFilterGroup filterGroup)
        {
            // A null group or a null operator name falls back to And, so a null DTO yields an
            // empty And group.
            var filterLogicalOperatorName = filterGroup?.FilterLogicalOperatorName ?? FilterLogicalOperator.And.Name;
            var filterGroupModel = new FilterGroupViewModel
            {
                Operator = NorrorelEnum.GetByName<FilterLogicalOperator>(filterLogicalOperatorName)
            };

            // ToList materialises the lazy Select once. Without it, the emptiness check and
            // WhenAll would each enumerate it and start every child task twice.
            var filtersToUse = filterGroup?.FiltersToUse?.Select(MapFilterToUse).ToList();

            if (filtersToUse.IsNullOrEmpty())
                return filterGroupModel;

            // Task.WhenAll returns results in input order, so children keep their DTO order
            // whatever order they finish in.
            foreach (var filterClauseOrGroup in await Task.WhenAll(filtersToUse))
                filterGroupModel.Add(filterClauseOrGroup);

            return filterGroupModel;
        }

        private async Task<IFilterClauseOrGroupViewModel> MapFilterToUse(object filterToUse)
        {
            if (filterToUse == null)
                return _viewModelFactory.CreateClause();

            return filterToUse switch
            {
                IFilterGroup group => await Map(group),
                IFilterClause clause => await _viewModelFactory.CreateClause(clause),
                _ => throw new ArgumentOutOfRangeException()
            };
        }
    }
}
