/*
 * Builds, runs and restores the product-master filter for the shared filter control. Clause view
 * models become ProductMasterFilterSwitch entries joined with And in one group. That filter is
 * sent to the ExecuteProductMasterQuery API function, which returns the matching ids. A stored
 * JSON filter is turned back into status or customer clause view models. Application settings,
 * read from the control's client context on each call, decide which add-filter buttons appear and
 * which restored clauses are removed.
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
using Bestmix.Domain.Dtos.QueryDefinitions.ProductMaster;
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

public class ProductMasterFilterControlHelper : IFilterControlHelper
{
    private readonly FilterControlViewModel _filterControlViewModel;
    private readonly IListObjectCache _listObjectCache;

    public ProductMasterFilterControlHelper(FilterControlViewModel filterControlViewModel, IListObjectCache listObjectCache)
    {
        _filterControlViewModel = filterControlViewModel;
        _listObjectCache = listObjectCache;
    }

    public IFilter DeserializeFilter(string serializedFilter)
    {
        return serializedFilter.FromJson<ProductMasterFilter>();
    }

    public AddFilterButtonViewModel CreateAddButtonViewModel()
    {
        var applicationSettings = new ApplicationSettings(_filterControlViewModel.ClientContext);
        // The Status button depends on UseStatuses and the Customer button on
        // EnableCustomerOverviewFilter; OnAfterFilterRestore uses the same two settings to prune
        // restored clauses.
        var filterButtonSelection = new FilterButtonSelection { Status = applicationSettings.UseStatuses, Customer = applicationSettings.EnableCustomerOverviewFilter };
        return new AddFilterButtonViewModel(_filterControlViewModel, new List<ListParameter>(), filterButtonSelection);
    }

    public IFilter CreateFilter(IReadOnlyCollection<IFilterControlClauseViewModel> filterClausesViewModels)
    {
        // Every clause is combined with And, and switches whose FilterToUse is null are left out,
        // so an empty clause collection yields a group with no filters.
        return new ProductMasterFilter
        {
            FilterGroup = new ProductMasterFilterGroup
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
                // The status clause is offered only statuses of type ProductMasterStatus from the
                // cached list.
                var statuses = _listObjectCache.Get<ListStatus>().Where(x => x.StatusType == BestmixStatusType.ProductMasterStatus);
                return new StatusFilterViewModel(_filterControlViewModel, statuses, statusFilter);

            case CustomerFilter customerFilter:
                return new CustomerFilterViewModel(_filterControlViewModel, customerFilter);
        }

        // A status or customer clause returns above, and any other clause type throws here, so a
        // stored filter holding another clause type cannot be rebuilt by this helper.
        throw new ArgumentException();
    }

    /// <summary>
    /// Sets the switch property matching the view model's type; an unrecognised view model throws,
    /// which aborts the whole CreateFilter call.
    /// </summary>
    private ProductMasterFilterSwitch CreateFilterSwitch(IFilterControlClauseViewModel viewModel)
    {
        var filterSwitch = new ProductMasterFilterSwitch();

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
        // The cast throws InvalidCastException for any filter that is not a ProductMasterFilter,
        // such as a RationFilter.
        var productMasterFilter = (ProductMasterFilter)filter;
        var contractsQueryResponse =
            (await _filterControlViewModel.ExecuteFunction(ApiFunction.ExecuteProductMasterQuery, new QueryDefinition(), new ExecuteProductMasterQueryArgs(productMasterFilter)))
            .Result.Json.FromJson<ExecuteQueryResponse>();
        // Null is returned when the response JSON deserializes to null; otherwise the ids from the
        // query response are passed on.
        return contractsQueryResponse?.Ids;
    }

    public void OnAfterFilterRestore(NorrorelObservableCollection<object> filterItems, bool initialization)
    {
        var applicationSettings = new ApplicationSettings(_filterControlViewModel.ClientContext);
        // After a restore, clauses for features that are currently switched off are removed:
        // customer clauses when EnableCustomerOverviewFilter is false, status clauses when
        // UseStatuses is false.
        if (!applicationSettings.EnableCustomerOverviewFilter)
            filterItems.RemoveAll(f => f is CustomerFilterViewModel);

        if (!applicationSettings.UseStatuses)
            filterItems.RemoveAll(f => f is StatusFilterViewModel);
    }

    public void OnAfterFilterSave()
    {
    }
}
