/*
 * Converts a filter group view model and its nested children into an ingredient filter group DTO.
 * The public Map builds the group, the private Map sorts each child into a nested group (handled
 * recursively) or a clause, and clauses go through FilterSwitchMapper with a factory that produces
 * the switch.
 */
using Bestmix.Domain.Dtos.QueryDefinitions;
using Bestmix.Domain.Dtos.QueryDefinitions.Ingredient;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Helpers;

public class IngredientViewModelToDtoMapper : IViewModelToDtoMapper
{
  public IFilterGroup Map(FilterGroupViewModel filter)
  {
    // An empty collection skips the operator name and returns a default group.
    if (filter.FilterClauseOrGroupCollection.Count == 0)
      return new IngredientFilterGroup();
    return (IFilterGroup) new IngredientFilterGroup()
    {
      FilterLogicalOperatorName = filter.Operator?.Name,
      Filters = filter.FilterClauseOrGroupCollection.Select(new Func<IFilterClauseOrGroupViewModel, IngredientFilterSwitch>(this.Map)).ToList<IngredientFilterSwitch>()
    };
  }

  private IngredientFilterSwitch Map(IFilterClauseOrGroupViewModel clauseOrGroup)
  {
    switch (clauseOrGroup)
    {
      case FilterGroupViewModel filterGroupViewModel:
        // The public Map always returns IngredientFilterGroup, so the cast is valid.
        return new IngredientFilterSwitch((IngredientFilterGroup) this.Map(filterGroupViewModel));
      case FilterClauseViewModel filterClauseViewModel:
        return this.MapFilterClauseViewModel(filterClauseViewModel);
      default:
        throw new ArgumentOutOfRangeException();
    }
  }

  private IngredientFilterSwitch? MapFilterClauseViewModel(
    FilterClauseViewModel clause)
  {
    // An incomplete clause produces null, which becomes the list element.
    return FilterSwitchMapper.MapFilterClauseViewModel<IngredientFilterSwitch>(clause, (Func<IFilterClause, IngredientFilterSwitch>) (filter => new IngredientFilterSwitch(filter)));
  }
}
