/*
 * Builds query-definition view models: an empty clause synchronously, a clause filled from an
 * existing IFilterClause asynchronously, the operator-and-value part for a clause property, and a
 * view-model-to-DTO mapper.
 */
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.Dtos.QueryDefinitions;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Helpers.Factories;

public interface IViewModelFactory
{
    FilterClauseViewModel CreateClause();

    Task<FilterClauseViewModel> CreateClause(IFilterClause clause);

    Task<IOperatorAndValueViewModel> CreateOperatorAndValue(NorrorelEnum clauseProperty);

    IViewModelToDtoMapper CreateViewModelToDtoMapper();
}
