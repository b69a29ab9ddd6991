/*
 * Filter control that holds clauses, accepts new filters, runs a query over them and exposes the
 * matches as read-only integers.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Norrorel.Framework.Frontend.Interfaces.FilterControl;

public interface IFilterControlViewModel
{
    IReadOnlyCollection<int> QueryResult { get; }
    void ExecuteQuery(bool forceExecution = false);
    Task RefreshFilterItems();
    IEnumerable<IFilterControlClauseViewModel> FilterControlClauseViewModels { get; }
    Task AddFilter(object filter);
    void ClearFilters();
}
