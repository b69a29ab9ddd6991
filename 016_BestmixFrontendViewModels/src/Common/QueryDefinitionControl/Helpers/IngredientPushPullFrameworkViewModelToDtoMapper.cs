/*
 * Maps a filter group view model tree into an ingredient push-pull framework filter group DTO.
 * Groups and clauses alternate through two Map overloads: nested groups recurse into the public
 * Map and are wrapped in a switch, and clauses go through FilterSwitchMapper with a factory that
 * produces the switch.
 */
using Bestmix.Domain.Dtos.QueryDefinitions;
using Bestmix.Domain.Dtos.QueryDefinitions.IngredientPushPullFramework;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Helpers;

public class IngredientPushPullFrameworkViewModelToDtoMapper : IViewModelToDtoMapper
{
  public IFilterGroup Map(FilterGroupViewModel filter)
  {
    // With no children, a bare group is returned and Operator is ignored.
    if (filter.FilterClauseOrGroupCollection.Count == 0)
      return new IngredientPushPullFrameworkFilterGroup();
    return (IFilterGroup) new IngredientPushPullFrameworkFilterGroup()
    {
      FilterLogicalOperatorName = filter.Operator?.Name,
      Filters = filter.FilterClauseOrGroupCollection.Select(new Func<IFilterClauseOrGroupViewModel, IngredientPushPullFrameworkFilterSwitch>(this.Map)).ToList<IngredientPushPullFrameworkFilterSwitch>()
    };
  }

  private IngredientPushPullFrameworkFilterSwitch Map(
    IFilterClauseOrGroupViewModel clauseOrGroup)
  {
    switch (clauseOrGroup)
    {
      case FilterGroupViewModel filterGroupViewModel:
        // The public Map only constructs IngredientPushPullFrameworkFilterGroup, so this downcast
        // cannot fail.
        return new IngredientPushPullFrameworkFilterSwitch((IngredientPushPullFrameworkFilterGroup) this.Map(filterGroupViewModel));
      case FilterClauseViewModel filterClauseViewModel:
        return this.MapFilterClauseViewModel(filterClauseViewModel);
      default:
        // Any other IFilterClauseOrGroupViewModel implementation throws.
        throw new ArgumentOutOfRangeException();
    }
  }

  private IngredientPushPullFrameworkFilterSwitch? MapFilterClauseViewModel(
    FilterClauseViewModel clause)
  {
    // The nullable result from FilterSwitchMapper passes through unchanged when the clause has no
    // property or operator-and-value.
    return FilterSwitchMapper.MapFilterClauseViewModel<IngredientPushPullFrameworkFilterSwitch>(clause, (Func<IFilterClause, IngredientPushPullFrameworkFilterSwitch>) (filter => new IngredientPushPullFrameworkFilterSwitch(filter)));
  }
}
