/*
 * Builds a formula push-pull framework filter group DTO from a tree of filter group view models.
 * The public Map and the private Map call each other: a nested group becomes a switch that wraps a
 * recursively mapped group, and a clause goes to FilterSwitchMapper with a factory that builds the
 * switch.
 */
using Bestmix.Domain.Dtos.QueryDefinitions;
using Bestmix.Domain.Dtos.QueryDefinitions.PushPullFramework;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Helpers;

public class FormulaPushPullFrameworkViewModelToDtoMapper : IViewModelToDtoMapper
{
  public IFilterGroup Map(FilterGroupViewModel filter)
  {
    // An empty collection returns a default group; the operator name is not copied even when one
    // is set.
    if (filter.FilterClauseOrGroupCollection.Count == 0)
      return new FormulaPushPullFrameworkFilterGroup();
    return (IFilterGroup) new FormulaPushPullFrameworkFilterGroup()
    {
      FilterLogicalOperatorName = filter.Operator?.Name,
      Filters = filter.FilterClauseOrGroupCollection.Select(new Func<IFilterClauseOrGroupViewModel, FormulaPushPullFrameworkFilterSwitch>(this.Map)).ToList<FormulaPushPullFrameworkFilterSwitch>()
    };
  }

  private FormulaPushPullFrameworkFilterSwitch Map(
    IFilterClauseOrGroupViewModel clauseOrGroup)
  {
    switch (clauseOrGroup)
    {
      case FilterGroupViewModel filterGroupViewModel:
        // The cast holds because the public Map always builds this group type.
        return new FormulaPushPullFrameworkFilterSwitch((FormulaPushPullFrameworkFilterGroup) this.Map(filterGroupViewModel));
      case FilterClauseViewModel filterClauseViewModel:
        return this.MapFilterClauseViewModel(filterClauseViewModel);
      default:
        // Children that are neither a group nor a clause throw.
        throw new ArgumentOutOfRangeException();
    }
  }

  private FormulaPushPullFrameworkFilterSwitch? MapFilterClauseViewModel(
    FilterClauseViewModel clause)
  {
    // An incomplete clause yields null here, and Map returns that null as the list element.
    return FilterSwitchMapper.MapFilterClauseViewModel<FormulaPushPullFrameworkFilterSwitch>(clause, (Func<IFilterClause, FormulaPushPullFrameworkFilterSwitch>) (filter => new FormulaPushPullFrameworkFilterSwitch(filter)));
  }
}
