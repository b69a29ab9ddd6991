/*
 * Builds, runs and restores the ration filter for the shared filter control. Clause view models
 * are mapped to RationFilterSwitch entries and joined with And in one RationFilterGroup. That
 * filter is sent through the ExecuteRationQuery API function, which returns the matching ids. A
 * stored JSON filter is rebuilt into status or customer clause view models. Settings from the
 * control's client context choose the add-filter buttons and, after a restore, remove customer
 * clauses when the customer overview filter is off.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.FilterControl;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.QueryDefinitions;
using Bestmix.Domain.Dtos.QueryDefinitions.Ration;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Bestmix.Domain.FunctionArguments.QueryDefinitions;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Common.FilterControl.ClauseViewModels;
using Bestmix.Frontend.ViewModels.Dtos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Common.FilterControl.Helpers;

public class RationFilterControlHelper : IFilterControlHelper
{
    private readonly FilterControlViewModel _filterControlViewModel;
    private readonly IListObjectCache _listObjectCache;

    public RationFilterControlHelper(FilterControlViewModel filterControlViewModel, IListObjectCache listObjectCache)
    {
        _filterControlViewModel = filterControlViewModel;
        _listObjectCache = listObjectCache;
    }

    public IFilter DeserializeFilter(string serializedFilter)
    {
        return serializedFilter.FromJson<RationFilter>();
    }

    public AddFilterButtonViewModel CreateAddButtonViewModel()
    {
        var applicationSettings = new ApplicationSettings(_filterControlViewModel.ClientContext);
        // The Status button follows UseStatuses and the Customer button follows
        // EnableCustomerOverviewFilter; both settings are read fresh from the client context on
        // each call.
        var filterButtonSelection = new FilterButtonSelection { Status = applicationSettings.UseStatuses, Customer = applicationSettings.EnableCustomerOverviewFilter };
        return new AddFilterButtonViewModel(_filterControlViewModel, new List<ListParameter>(), filterButtonSelection);
    }

    public IFilter CreateFilter(IReadOnlyCollection<IFilterControlClauseViewModel> filterClausesViewModels)
    {
        // All switches are joined with And, and any switch whose FilterToUse is null is dropped,
        // so an empty clause collection gives a group with no filters.
        return new RationFilter
        {
            FilterGroup = new RationFilterGroup
            {
                FilterLogicalOperatorName = FilterLogicalOperator.And.Name,
                Filters = filterClausesViewModels
                    .Select(CreateFilterSwitch)
                    .Where(x => x.FilterToUse != null)
                    .ToList()
            }
        };
    }

    public IFilterControlClauseViewModel CreateFilterClauseViewModel(IFilterClause filterClause)
    {
        switch (filterClause)
        {
            case StatusFilter statusFilter:
                // Only statuses of type RationStatus are offered, filtered from the full cached
                // ListStatus collection.
                var statuses = _listObjectCache.Get<ListStatus>().Where(x => x.StatusType == BestmixStatusType.RationStatus);
                return new StatusFilterViewModel(_filterControlViewModel, statuses, statusFilter);

            case CustomerFilter customerFilter:
                return new CustomerFilterViewModel(_filterControlViewModel, customerFilter);
        }

        // Status and customer clauses return above; any other clause type reaches this line and
        // throws, so restoring a stored filter with such a clause fails.
        throw new ArgumentException();
    }

    /// <summary>
    /// Exactly one of the two switch properties is set, chosen by the view model's runtime type;
    /// other types throw and abort CreateFilter.
    /// </summary>
    private RationFilterSwitch CreateFilterSwitch(IFilterControlClauseViewModel viewModel)
    {
        var filterSwitch = new RationFilterSwitch();

        switch (viewModel)
        {
            case StatusFilterViewModel statusFilterViewModel:
                filterSwitch.StatusFilter = statusFilterViewModel.GetFilter();
                break;
            case CustomerFilterViewModel customerFilterViewModel:
                filterSwitch.CustomerFilter = customerFilterViewModel.GetFilter();
                break;
            default:
                throw new ArgumentException();
        }

        return filterSwitch;
    }

    public async Task<List<int>?> ExecuteQuery(IFilter filter)
    {
        // Throws InvalidCastException if the filter is not a RationFilter.
        var rationFilter = (RationFilter)filter;
        var contractsQueryResponse =
            (await _filterControlViewModel.ExecuteFunction(ApiFunction.ExecuteRationQuery, new QueryDefinition(), new ExecuteRationQueryArgs(rationFilter)))
            .Result.Json.FromJson<ExecuteQueryResponse>();
        // Yields null when the response deserializes to null, and the returned ids otherwise.
        return contractsQueryResponse?.Ids;
    }

    public void OnAfterFilterRestore(NorrorelObservableCollection<object> filterItems, bool initialization)
    {
        var applicationSettings = new ApplicationSettings(_filterControlViewModel.ClientContext);
        // Only customer clauses are pruned here; status clauses stay after a restore even when
        // UseStatuses is false, although CreateAddButtonViewModel then hides the Status button.
        if (!applicationSettings.EnableCustomerOverviewFilter)
            filterItems.RemoveAll(f => f is CustomerFilterViewModel);
    }

    public void OnAfterFilterSave()
    {
    }
}
