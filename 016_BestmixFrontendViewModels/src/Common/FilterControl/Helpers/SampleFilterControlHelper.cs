/*
 * Builds and restores sample overview filters, which support only customer clauses. CreateFilter
 * wraps every clause switch that has a set FilterToUse in one AND group, while CreateFilterSwitch
 * and CreateFilterClauseViewModel throw ArgumentException for any other clause type. The add
 * button gets no parameters and no query definitions, only a customer flag taken from the
 * application setting. OnAfterFilterRestore removes restored customer clauses while that setting
 * is off. ExecuteQuery sends the SampleFilter to the sample query function of the owning control
 * and returns the ids it answers with.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.FilterControl;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.QueryDefinitions;
using Bestmix.Domain.Dtos.QueryDefinitions.Sample;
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

public class SampleFilterControlHelper : IFilterControlHelper
{
    private readonly FilterControlViewModel _filterControlViewModel;

    public SampleFilterControlHelper(FilterControlViewModel filterControlViewModel)
    {
        _filterControlViewModel = filterControlViewModel;
    }

    public IFilter DeserializeFilter(string serializedFilter)
    {
        return serializedFilter.FromJson<SampleFilter>();
    }

    public AddFilterButtonViewModel CreateAddButtonViewModel()
    {
        ApplicationSettings applicationSettings = new ApplicationSettings(_filterControlViewModel.ClientContext);

        FilterButtonSelection filterButtonSelection = new FilterButtonSelection
        {
            Customer = applicationSettings.EnableCustomerOverviewFilter,
        };

        // Passes no parameters and null for the query definitions, so only the customer selection
        // flag is supplied.
        return new AddFilterButtonViewModel(_filterControlViewModel, new List<ListParameter>(), filterButtonSelection, null);
    }

    public IFilter CreateFilter(IReadOnlyCollection<IFilterControlClauseViewModel> filterClausesViewModels)
    {
        return new SampleFilter
        {
            FilterGroup = new SampleFilterGroup
            {
                FilterLogicalOperatorName = FilterLogicalOperator.And.Name,
                Filters = filterClausesViewModels.Select(CreateFilterSwitch).Where(x => x.FilterToUse != null).ToList()
            }
        };
    }

    public IFilterControlClauseViewModel? CreateFilterClauseViewModel(IFilterClause filterClause)
    {
        var customerFilter = filterClause as CustomerFilter;
        if (customerFilter != null)
        {
            return new CustomerFilterViewModel(_filterControlViewModel, customerFilter);
        }

        // Any restored clause other than a customer filter is rejected.
        throw new ArgumentException();
    }

    private SampleFilterSwitch CreateFilterSwitch(IFilterControlClauseViewModel viewModel)
    {
        var sampleFilterSwitch = new SampleFilterSwitch();

        switch (viewModel)
        {
            case CustomerFilterViewModel customerFilterViewModel:
                sampleFilterSwitch.CustomerFilter = customerFilterViewModel.GetFilter();
                break;
            default:
                throw new ArgumentException();
        }

        return sampleFilterSwitch;
    }

    public async Task<List<int>> ExecuteQuery(IFilter filter)
    {
        var sampleFilter = (SampleFilter)filter;
        // This follows the same pattern as recipes: an empty QueryDefinition, ids read from the
        // JSON result, and null passed back when the response deserializes to null.
        var response = (await _filterControlViewModel.ExecuteFunction(ApiFunction.ExecuteSampleQuery, new QueryDefinition(), new ExecuteSampleQueryArgs(sampleFilter))).Result.Json.FromJson<ExecuteQueryResponse>();

        return response?.Ids;
    }

    public void OnAfterFilterRestore(Norrorel.Framework.Core.NorrorelObservableCollection<object> filterItems, bool initialization)
    {
        ApplicationSettings applicationSettings = new ApplicationSettings(_filterControlViewModel.ClientContext);
        // Restored filters are matched to the current customer setting by dropping customer
        // clauses while it is disabled.
        if (applicationSettings.EnableCustomerOverviewFilter == false)
        {
            filterItems.RemoveAll((object f) => f is CustomerFilterViewModel);
        }
    }

    public void OnAfterFilterSave()
    {
    }
}
