/*
 * Turns a serialized string into an IFilter, builds view models for the add button and for each
 * clause, rebuilds a filter from the clause view models, and runs it asynchronously to get a list
 * of integers. Two hooks follow a restore and a save; the restore hook gets the filter item
 * collection and an initialization flag.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Interfaces.FilterControl;
using Bestmix.Domain.Dtos.QueryDefinitions;

namespace Bestmix.Frontend.ViewModels.Common.FilterControl.Helpers;

public interface IFilterControlHelper
{
    IFilter DeserializeFilter(string serializedFilter);

    AddFilterButtonViewModel CreateAddButtonViewModel();

    IFilterControlClauseViewModel CreateFilterClauseViewModel(IFilterClause filterClause);

    IFilter CreateFilter(IReadOnlyCollection<IFilterControlClauseViewModel> filterClausesViewModels);

    Task<List<int>> ExecuteQuery(IFilter filter);

    void OnAfterFilterRestore(NorrorelObservableCollection<object> filterItems, bool initialization);

    void OnAfterFilterSave();
}
