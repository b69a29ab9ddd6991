/*
 * Maps a filter group view model tree to a ration filter group DTO. Child groups recurse through
 * the public Map and are wrapped in a switch, and clauses are converted by FilterSwitchMapper
 * using a factory that creates the switch from the mapped filter.
 */
using Bestmix.Domain.Dtos.QueryDefinitions;
using Bestmix.Domain.Dtos.QueryDefinitions.Ration;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Helpers;

public class RationViewModelToDtoMapper : IViewModelToDtoMapper
{
  public IFilterGroup Map(FilterGroupViewModel filter)
  {
    // An empty group returns a new group with no operator name or filters assigned.
    if (filter.FilterClauseOrGroupCollection.Count == 0)
      return new RationFilterGroup();
    return (IFilterGroup) new RationFilterGroup()
    {
      FilterLogicalOperatorName = filter.Operator?.Name,
      Filters = filter.FilterClauseOrGroupCollection.Select(new Func<IFilterClauseOrGroupViewModel, RationFilterSwitch>(this.Map)).ToList<RationFilterSwitch>()
    };
  }

  private RationFilterSwitch Map(IFilterClauseOrGroupViewModel clauseOrGroup)
  {
    switch (clauseOrGroup)
    {
      case FilterGroupViewModel filterGroupViewModel:
        // The public Map always returns RationFilterGroup, so the cast succeeds.
        return new RationFilterSwitch((RationFilterGroup) this.Map(filterGroupViewModel));
      case FilterClauseViewModel filterClauseViewModel:
        return this.MapFilterClauseViewModel(filterClauseViewModel);
      default:
        throw new ArgumentOutOfRangeException();
    }
  }

  private RationFilterSwitch? MapFilterClauseViewModel(FilterClauseViewModel clause)
  {
    // A clause lacking property or operator-and-value maps to null.
    return FilterSwitchMapper.MapFilterClauseViewModel<RationFilterSwitch>(clause, (Func<IFilterClause, RationFilterSwitch>) (filter => new RationFilterSwitch(filter)));
  }
}
