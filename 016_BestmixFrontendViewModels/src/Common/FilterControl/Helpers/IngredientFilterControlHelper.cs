/*
 * Connects ingredient filters to the filter control: it reads stored JSON filters, turns each
 * stored clause into a clause view model, and turns the view models back into an ingredient filter
 * that is sent to the server as an ingredient query. Every clause view model it builds shares the
 * one FilterControlViewModel, which also runs the API call. Restoring goes through
 * CreateFilterClauseViewModel and then OnAfterFilterRestore. OnAfterFilterRestore may add a
 * default with-values clause and may remove customer clauses. Saving goes through CreateFilter,
 * and searching goes through ExecuteQuery, which returns the matching ids.
 */
using System.Linq.Expressions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Dtos;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.FilterControl;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.QueryDefinitions;
using Bestmix.Domain.Dtos.QueryDefinitions.Ingredient;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Bestmix.Domain.FunctionArguments.QueryDefinitions;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Common.FilterControl.ClauseViewModels;
using Bestmix.Frontend.ViewModels.Dtos;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Common.FilterControl.Helpers;

public class IngredientFilterControlHelper : IFilterControlHelper
{
    private readonly FilterControlViewModel _filterControlViewModel;
    /// <summary>
    /// Source of the parameter and status list objects used both to offer new clauses and to check
    /// restored ones.
    /// </summary>
    private readonly IListObjectCache _listObjectCache;
    /// <summary>
    /// Optional. When it is present, restores get a default with-values clause, and with-values
    /// view models receive it.
    /// </summary>
    private readonly FilterContext? _filterContext;

    public IngredientFilterControlHelper(FilterControlViewModel filterControlViewModel, IListObjectCache listObjectCache,
        FilterContext? filterContext = null)
    {
        _filterControlViewModel = filterControlViewModel;
        _listObjectCache = listObjectCache;
        _filterContext = filterContext;
    }

    public Domain.Dtos.QueryDefinitions.IFilter DeserializeFilter(string serializedFilter)
    {
        // The null-forgiving return passes on whatever FromJson yields, with no check.
        var filter = serializedFilter.FromJson<IngredientFilter?>();

        return filter!;
    }

    public AddFilterButtonViewModel CreateAddButtonViewModel()
    {
        var applicationSettings = new ApplicationSettings(_filterControlViewModel.ClientContext);
        // A parameter is offered only if all three hold: it is a field list, it is marked for the
        // ingredient overview filter, and the user may read it.
        var availableParameters = _listObjectCache
            .Get<ListParameter>()
            .Where(x => x.IsFieldList
                        && x.OverviewFilterSelection.Contains(ParameterOverviewFilterSelection.Ingredients.Name!)
                        && x.HasReadPermission)
            .ToList();

        // The status and customer buttons follow their application settings, so either can be
        // hidden.
        FilterButtonSelection filterButtonSelection = new()
        {
            Status = applicationSettings.UseStatuses,
            Customer = applicationSettings.EnableCustomerOverviewFilter
        };

        return new AddFilterButtonViewModel(_filterControlViewModel, availableParameters,
            filterButtonSelection);
    }

    public Domain.Dtos.QueryDefinitions.IFilter CreateFilter(IReadOnlyCollection<IFilterControlClauseViewModel> filterClausesViewModels)
    {
        // All clauses are combined with AND. Each view model becomes a switch, and switches whose
        // FilterToUse is null are dropped, so an empty clause list yields an empty group.
        var newFilter = new IngredientFilter
        {
            FilterGroup = new IngredientFilterGroup()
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

    public IFilterControlClauseViewModel? CreateFilterClauseViewModel(Domain.Dtos.QueryDefinitions.IFilterClause filterClause)
    {
        switch (filterClause)
        {
            case ParametersFieldListFilter parameterFilter:
                // A parameter clause with no id, with a parameter missing from the cache, or with
                // a parameter the user cannot read gives null instead of a view model, so callers
                // must handle null.
                if (!parameterFilter.ParameterId.HasValue)
                {
                    return null;
                }

                var parameter = _listObjectCache.Get<ListParameter>(parameterFilter.ParameterId.Value);
                if (parameter == null || !parameter.HasReadPermission)
                {
                    return null;
                }

                return new ParameterFieldListFilterViewModel(_filterControlViewModel, parameter, parameterFilter);

            case StatusFilter statusFilter:
                // Only ingredient statuses are offered. The Where is not materialized, so the view
                // model receives a deferred query over the cache.
                var availableStatuses = _listObjectCache
                    .Get<ListStatus>()
                    .Where(x => x.StatusType == BestmixStatusType.IngredientStatus);
                return new StatusFilterViewModel(_filterControlViewModel, availableStatuses, statusFilter);

            case CustomerFilter customerFilter:
                return new CustomerFilterViewModel(_filterControlViewModel, customerFilter);

            case WithValuesFilter withValuesFilter:
                // The filter context may be null here.
                return new WithValuesFilterViewModel(_filterControlViewModel, withValuesFilter, _filterContext);
        }

        // Any clause type not matched above throws.
        throw new ArgumentException();
    }

    /// <summary>
    /// Sets exactly one property of a fresh switch, chosen by the view model's runtime type. An
    /// unknown type throws ArgumentException, which aborts the whole CreateFilter call.
    /// </summary>
    private IngredientFilterSwitch CreateFilterSwitch(IFilterControlClauseViewModel viewModel)
    {
        var switchFilter = new IngredientFilterSwitch();
        switch (viewModel)
        {
            case ParameterFieldListFilterViewModel parameterFieldListFilterViewModel:
                switchFilter.ParametersFieldListFilter = parameterFieldListFilterViewModel.GetFilter();
                break;
            case StatusFilterViewModel statusFilterViewModel:
                switchFilter.StatusFilter = statusFilterViewModel.GetFilter();
                break;
            case CustomerFilterViewModel customerFilterViewModel:
                switchFilter.CustomerFilter = customerFilterViewModel.GetFilter();
                break;
            case WithValuesFilterViewModel withValuesFilterViewModel:
                switchFilter.WithValuesFilter = withValuesFilterViewModel.GetFilter();
                break;
            default:
                throw new ArgumentException();
        }

        return switchFilter;
    }

    public async Task<List<int>?> ExecuteQuery(Domain.Dtos.QueryDefinitions.IFilter filter)
    {
        // The cast requires an IngredientFilter; any other IFilter throws InvalidCastException.
        // The response JSON is read as an ExecuteQueryResponse, and null is returned when that
        // parse yields null.
        var ingredientFilter = (IngredientFilter)filter;
        var queryResult = await _filterControlViewModel.ExecuteFunction(ApiFunction.ExecuteIngredientQuery,
            new QueryDefinition(), new ExecuteIngredientQueryArgs(ingredientFilter));

        return queryResult.Result.Json
            .FromJson<ExecuteQueryResponse?>()
            ?.Ids;
    }

    public void OnAfterFilterRestore(NorrorelObservableCollection<object> filterItems, bool initialization)
    {
        // This runs on every restore, whatever the value of initialization. For example, restored
        // items [Status, Customer], with a context present and the customer filter off, become
        // [WithValues(All), Status].
        if (_filterContext != null)
        {
            var withValuesFilters = filterItems.OfType<WithValuesFilterViewModel>();
            if (!withValuesFilters.Any())
            {
                var withValuesFilter = new WithValuesFilter()
                {
                    WithValuesFilterName = BestmixWithValuesFilterMode.All.Name!
                };
                filterItems.Insert(0, CreateFilterClauseViewModel(withValuesFilter));
            }
        }

        var applicationSettings = new ApplicationSettings(_filterControlViewModel.ClientContext);
        if (!applicationSettings.EnableCustomerOverviewFilter)
        {
            // Customer clauses restored from an earlier save are dropped while the customer
            // overview filter is off, which matches the add button no longer offering them.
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
