/*
 * Shared shape of clauses and groups: a settable parent group and a logical-operator box
 * visibility flag.
 */
using Bestmix.Domain.Dtos.QueryDefinitions.Ingredient;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl;

public interface IFilterClauseOrGroupViewModel
{
    FilterGroupViewModel Parent { get; set; }

    bool LogicalOperatorGroupBoxVisible { get; set; }
}
