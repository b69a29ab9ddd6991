/*
 * Maps a filter group view model tree to a product filter group DTO. Nested groups recurse through
 * the public Map and are wrapped in a switch; clauses go through FilterSwitchMapper, whose factory
 * here constructs the switch from the mapped filter.
 */
using Bestmix.Domain.Dtos.QueryDefinitions;
using Bestmix.Domain.Dtos.QueryDefinitions.Product;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Helpers;

public class ProductViewModelToDtoMapper : IViewModelToDtoMapper
{
  public IFilterGroup Map(FilterGroupViewModel filter)
  {
    // No children means a default group, without the view model's operator name.
    if (filter.FilterClauseOrGroupCollection.Count == 0)
      return new ProductFilterGroup();
    return (IFilterGroup) new ProductFilterGroup()
    {
      FilterLogicalOperatorName = filter.Operator?.Name,
      Filters = filter.FilterClauseOrGroupCollection.Select(new Func<IFilterClauseOrGroupViewModel, ProductFilterSwitch>(this.Map)).ToList<ProductFilterSwitch>()
    };
  }

  private ProductFilterSwitch Map(IFilterClauseOrGroupViewModel clauseOrGroup)
  {
    switch (clauseOrGroup)
    {
      case FilterGroupViewModel filterGroupViewModel:
        // The cast is valid because the public Map only builds ProductFilterGroup.
        return new ProductFilterSwitch((ProductFilterGroup) this.Map(filterGroupViewModel));
      case FilterClauseViewModel filterClauseViewModel:
        return this.MapFilterClauseViewModel(filterClauseViewModel);
      default:
        // An unknown child view model type throws.
        throw new ArgumentOutOfRangeException();
    }
  }

  private ProductFilterSwitch? MapFilterClauseViewModel(FilterClauseViewModel clause)
  {
    // Returns null for a clause missing its property or operator-and-value.
    return FilterSwitchMapper.MapFilterClauseViewModel<ProductFilterSwitch>(clause, (Func<IFilterClause, ProductFilterSwitch>) (filter => new ProductFilterSwitch(filter)));
  }
}
