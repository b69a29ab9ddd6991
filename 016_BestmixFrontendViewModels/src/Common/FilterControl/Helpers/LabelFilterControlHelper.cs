/*
 * Connects label filters to the filter control, where only version and customer clauses exist.
 * Stored JSON becomes a LabelFilter, each clause becomes a view model that shares the control view
 * model, and the view models are turned back into an ANDed label filter. That filter is sent as a
 * label query that returns the matching ids. After a restore, a version clause set to Active is
 * added on initialization if none exists, and customer clauses are removed while the customer
 * filter is disabled.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Dtos;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.FilterControl;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.QueryDefinitions;
using Bestmix.Domain.Dtos.QueryDefinitions.Label;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Bestmix.Domain.FunctionArguments.QueryDefinitions;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Common.FilterControl.ClauseViewModels;
using Bestmix.Frontend.ViewModels.Dtos;

namespace Bestmix.Frontend.ViewModels.Common.FilterControl.Helpers;

public class LabelFilterControlHelper : IFilterControlHelper
{
    private readonly FilterControlViewModel _filterControlViewModel;

    public LabelFilterControlHelper(FilterControlViewModel filterControlViewModel)
    {
        _filterControlViewModel = filterControlViewModel;
    }
    
    public Domain.Dtos.QueryDefinitions.IFilter DeserializeFilter(string serializedFilter)
    {
        // The null-forgiving return passes on whatever FromJson yields, with no check.
        var filter = serializedFilter.FromJson<LabelFilter?>();

        return filter!;
    }
    
    public AddFilterButtonViewModel CreateAddButtonViewModel()
    {
        var applicationSettings = new ApplicationSettings(_filterControlViewModel.ClientContext);

        // Only the customer button depends on a setting here.
        FilterButtonSelection filterButtonSelection = new()
        {
            Customer = applicationSettings.EnableCustomerOverviewFilter
        };

        // Labels offer no parameter clauses, so an empty parameter list is passed.
        return new AddFilterButtonViewModel(_filterControlViewModel, new List<ListParameter>(),
            filterButtonSelection);
    }
    
    public Domain.Dtos.QueryDefinitions.IFilter CreateFilter(IReadOnlyCollection<IFilterControlClauseViewModel> filterClausesViewModels)
    {
        // Clauses are combined with AND, and switches whose FilterToUse is null are left out.
        var newFilter = new LabelFilter
        {
            FilterGroup = new LabelFilterGroup
            {
                FilterLogicalOperatorName = FilterLogicalOperator.And.Name!,
                Filters = filterClausesViewModels
                    .Select(CreateFilterSwitch)
                    .Where(x => x.FilterToUse != null)
                    .ToList()
            }
        };
        return newFilter;
    }
    
    public IFilterControlClauseViewModel CreateFilterClauseViewModel(Domain.Dtos.QueryDefinitions.IFilterClause filterClause)
    {
        // Only version and customer clauses are handled. Any other clause, such as a status or
        // parameter clause from another filter kind, throws ArgumentException.
        switch (filterClause)
        {
            case VersionFilter versionFilter:
                return new VersionFilterViewModel(_filterControlViewModel, versionFilter);

            case CustomerFilter customerFilter:
                return new CustomerFilterViewModel(_filterControlViewModel, customerFilter);
        }

        throw new ArgumentException();
    }

    /// <summary>
    /// Maps a clause view model to a switch with exactly one filter set. Other view model types
    /// throw, which aborts CreateFilter.
    /// </summary>
    private LabelFilterSwitch CreateFilterSwitch(IFilterControlClauseViewModel viewModel)
    {
        var switchFilter = new LabelFilterSwitch();
        switch (viewModel)
        {
            case VersionFilterViewModel versionFilterViewModel:
                switchFilter.VersionFilter = versionFilterViewModel.GetFilter();
                break;
            case CustomerFilterViewModel customerFilterViewModel:
                switchFilter.CustomerFilter = customerFilterViewModel.GetFilter();
                break;
            default:
                throw new ArgumentException();
        }

        return switchFilter;
    }
 
    public async Task<List<int>?> ExecuteQuery(Domain.Dtos.QueryDefinitions.IFilter filter)
    {
        // The filter must be a LabelFilter or the cast throws. The ids come from the response
        // JSON, or null when the parse yields null.
        var labelFilter = (LabelFilter)filter;
        var queryResult = await _filterControlViewModel.ExecuteFunction(ApiFunction.ExecuteLabelQuery,
            new QueryDefinition(), new ExecuteLabelQueryArgs(labelFilter));

        return queryResult.Result.Json
            .FromJson<ExecuteQueryResponse?>()
            ?.Ids;
    }

    public void OnAfterFilterRestore(NorrorelObservableCollection<object> filterItems, bool initialization)
    {
        var versionFilter = filterItems.OfType<VersionFilterViewModel>().FirstOrDefault();
        // A missing version clause is inserted at the front only when initialization is true.
        // Restores with initialization false leave a missing version clause missing.
        if (initialization && versionFilter == null)
        {
            var filter = new VersionFilter
            {
                VersionFilterName = BestmixLabelFilter.Active.Name!
            };
            filterItems.Insert(0, CreateFilterClauseViewModel(filter));
        }

        var applicationSettings = new ApplicationSettings(_filterControlViewModel.ClientContext);
        if (!applicationSettings.EnableCustomerOverviewFilter)
        {
            // Customer clauses are removed while the customer overview filter is off, which
            // matches the add button hiding them.
            filterItems.RemoveAll(f => f is CustomerFilterViewModel);
        }
    }

    /// <summary>
    /// The body is empty, so saving has no follow-up effect here.
    /// </summary>
    public void OnAfterFilterSave()
    {
    }
}
