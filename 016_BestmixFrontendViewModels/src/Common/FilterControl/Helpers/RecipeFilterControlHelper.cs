/*
 * Translates between the recipe overview's filter clause view models and the RecipeFilter DTO that
 * is deserialized, built and sent to the server. CreateFilter maps each clause through
 * CreateFilterSwitch and nests the query-definition clauses in an OR group inside the top-level
 * AND group; CreateFilterClauseViewModel goes the other way, turning stored clauses back into view
 * models. CreateAddButtonViewModel passes on only the parameters and query definitions that the
 * list object cache marks as readable for recipes. After a restore, OnAfterFilterRestore adds
 * default clauses and drops the ones the current settings no longer allow. ExecuteQuery runs a
 * built filter through the owning FilterControlViewModel and returns the matching ids.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.FilterControl;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.QueryDefinitions;
using Bestmix.Domain.Dtos.QueryDefinitions.Recipe;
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

public class RecipeFilterControlHelper : IFilterControlHelper
{
    private readonly FilterControlViewModel _filterControlViewModel;
    private readonly IListObjectCache _listObjectCache;
    /// <summary>
    /// This is optional; when it is set, a restored filter gets a default WithValues clause, and
    /// WithValues clause view models receive this context.
    /// </summary>
    private readonly FilterContext? _filterContext;

    public RecipeFilterControlHelper(FilterControlViewModel filterControlViewModel, IListObjectCache listObjectCache, FilterContext? filterContext = null)
    {
        _filterControlViewModel = filterControlViewModel;
        _listObjectCache = listObjectCache;
        _filterContext = filterContext;
    }

    public IFilter DeserializeFilter(string serializedFilter)
    {
        return serializedFilter.FromJson<RecipeFilter>();
    }

    public AddFilterButtonViewModel CreateAddButtonViewModel()
    {
        ApplicationSettings applicationSettings = new ApplicationSettings(_filterControlViewModel.ClientContext);

        // A parameter is offered only if it is a field list, its overview selection includes the
        // recipe entry, and the user may read it.
        List<ListParameter> listParameters = _listObjectCache.Get<ListParameter>()
            .Where(x => x.IsFieldList && x.OverviewFilterSelection.Contains(ParameterOverviewFilterSelection.Recipes.Name) && x.HasReadPermission).ToList();

        // Both recipe and used-in-recipe query definitions qualify; query definitions of other
        // subtypes, or ones the user cannot read, are not passed on.
        List<ListQueryDefinition> listQueryDefinitions = _listObjectCache.Get<ListQueryDefinition>()
            .Where(x => (x.DomainSubTypeName == BestmixQueryDefinitionType.RecipeQueryDefinition.Name || x.DomainSubTypeName == BestmixQueryDefinitionType.UsedInRecipeQueryDefinition.Name) && x.HasReadPermission).ToList();

        // The status and customer buttons follow the application settings for recipe statuses and
        // for the customer overview filter.
        FilterButtonSelection filterButtonSelection = new FilterButtonSelection
        {
            Status = applicationSettings.UseRecipeStatuses,
            Customer = applicationSettings.EnableCustomerOverviewFilter
        };

        return new AddFilterButtonViewModel(_filterControlViewModel, listParameters, filterButtonSelection, listQueryDefinitions);
    }

    public IFilter CreateFilter(IReadOnlyCollection<IFilterControlClauseViewModel> filterClausesViewModels)
    {
        List<RecipeFilterSwitch> firstLevelFilters = new List<RecipeFilterSwitch>();
        List<RecipeFilterSwitch> queryDefinitionFilters = new List<RecipeFilterSwitch>();

        // Clauses that are not query definitions are ANDed directly, and their switches with a
        // null FilterToUse are skipped; the query-definition switches on the next line are kept as
        // built.
        firstLevelFilters.AddRange(filterClausesViewModels.Where(x => x is not QueryDefinitionFilterViewModel).Select(CreateFilterSwitch).Where(x => x.FilterToUse != null));
        queryDefinitionFilters.AddRange(filterClausesViewModels.Where(x => x is QueryDefinitionFilterViewModel).Select(CreateFilterSwitch));

        // For example, clauses Status, QD1 and QD2 give AND(Status, OR(QD1, QD2)), so a recipe
        // must match the status and at least one query definition; with no query definitions, no
        // OR group is added.
        if (queryDefinitionFilters.Any())
        {
            firstLevelFilters.Add(new RecipeFilterSwitch(new RecipeFilterGroup
            {
                FilterLogicalOperatorName = FilterLogicalOperator.Or.Name,
                Filters = queryDefinitionFilters
            }));
        }

        RecipeFilter recipeFilter = new RecipeFilter
        {
            FilterGroup = new RecipeFilterGroup
            {
                FilterLogicalOperatorName = FilterLogicalOperator.And.Name,
                Filters = firstLevelFilters
            }
        };

        return recipeFilter;
    }

    public IFilterControlClauseViewModel? CreateFilterClauseViewModel(IFilterClause filterClause)
    {
        var parametersFieldListFilter = filterClause as ParametersFieldListFilter;
        if (parametersFieldListFilter != null)
        {
            // ParameterId must be set, because a null id makes .Value throw. A parameter that is
            // missing from the cache or not readable yields null instead of a view model.
            var parameter = _listObjectCache.Get<ListParameter>(parametersFieldListFilter.ParameterId!.Value);
            return parameter != null && parameter.HasReadPermission ? new ParameterFieldListFilterViewModel(_filterControlViewModel, parameter, parametersFieldListFilter) : null;
        }

        var versionFilter = filterClause as VersionFilter;
        if (versionFilter != null)
        {
            return new VersionFilterViewModel(_filterControlViewModel, versionFilter);
        }

        var statusFilter = filterClause as StatusFilter;
        if (statusFilter != null)
        {
            // The status clause is given only the statuses of the recipe status type.
            var listStatuses = _listObjectCache.Get<ListStatus>().Where(x => x.StatusType == BestmixStatusType.RecipeStatus);
            return new StatusFilterViewModel(_filterControlViewModel, listStatuses, statusFilter);
        }

        var queryDefinitionFilter = filterClause as QueryDefinitionFilter;
        if (queryDefinitionFilter != null)
        {
            var listQueryDefinition = _listObjectCache.Get<ListQueryDefinition>(queryDefinitionFilter.QueryDefinitionId);
            // As with parameters, an uncached or unreadable query definition yields null.
            return listQueryDefinition != null && listQueryDefinition.HasReadPermission ? new QueryDefinitionFilterViewModel(_filterControlViewModel, listQueryDefinition, queryDefinitionFilter) : null;
        }

        var customerFilter = filterClause as CustomerFilter;
        if (customerFilter != null)
        {
            return new CustomerFilterViewModel(_filterControlViewModel, customerFilter);
        }

        var withValuesFilter = filterClause as WithValuesFilter;
        if (withValuesFilter != null)
        {
            return new WithValuesFilterViewModel(_filterControlViewModel, withValuesFilter, _filterContext);
        }

        // Clause types not handled above are rejected.
        throw new ArgumentException();
    }

    private RecipeFilterSwitch CreateFilterSwitch(IFilterControlClauseViewModel viewModel)
    {
        var recipeFilterSwitch = new RecipeFilterSwitch();

        switch (viewModel)
        {
            case ParameterFieldListFilterViewModel parameterFieldListFilterViewModel:
                recipeFilterSwitch.ParametersFieldListFilter = parameterFieldListFilterViewModel.GetFilter();
                break;
            case VersionFilterViewModel versionFilterViewModel:
                recipeFilterSwitch.VersionFilter = versionFilterViewModel.GetFilter();
                break;
            case StatusFilterViewModel statusFilterViewModel:
                recipeFilterSwitch.StatusFilter = statusFilterViewModel.GetFilter();
                break;
            case QueryDefinitionFilterViewModel queryDefinitionFilterViewModel:
                // Query-definition clauses hand over their stored filter object instead of a
                // GetFilter result.
                recipeFilterSwitch.QueryDefinitionFilter = queryDefinitionFilterViewModel.QueryDefinitionFilter;
                break;
            case CustomerFilterViewModel customerFilterViewModel:
                recipeFilterSwitch.CustomerFilter = customerFilterViewModel.GetFilter();
                break;
            case WithValuesFilterViewModel withValuesFilterViewModel:
                recipeFilterSwitch.WithValuesFilter = withValuesFilterViewModel.GetFilter();
                break;
            // Each clause view model type needs a case here, or CreateFilter throws for it.
            default:
                throw new ArgumentException();
        }

        return recipeFilterSwitch;
    }

    public async Task<List<int>> ExecuteQuery(IFilter filter)
    {
        var recipeFilter = (RecipeFilter)filter;
        // Sends the filter with an empty QueryDefinition and reads the ids from the JSON result;
        // when that JSON deserializes to null, null is returned.
        var response = (await _filterControlViewModel.ExecuteFunction(ApiFunction.ExecuteRecipeQuery, new QueryDefinition(), new ExecuteRecipeQueryArgs(recipeFilter))).Result.Json.FromJson<ExecuteQueryResponse>();

        return response?.Ids;
    }

    public void OnAfterFilterRestore(NorrorelObservableCollection<object> filterItems, bool initialization)
    {
        // Both defaults are inserted at index 0, so a newly added version clause ends up before a
        // newly added WithValues clause. The null-forgiving operators rely on
        // CreateFilterClauseViewModel always building these two clause types.
        if (_filterContext is not null && !filterItems.OfType<WithValuesFilterViewModel>().Any())
        {
            filterItems.Insert(0, CreateFilterClauseViewModel(new WithValuesFilter
            {
                WithValuesFilterName = BestmixWithValuesFilterMode.All.Name
            })!);
        }

        // The version setting is read from the application-wide client context, while the customer
        // setting below is read from the owning control's context.
        ApplicationSettings applicationSettings = new ApplicationSettings(ViewModelBase.ApplicationServices.ClientContext);
        if (applicationSettings.UseRecipeVersions && !filterItems.OfType<VersionFilterViewModel>().Any())
        {
            filterItems.Insert(0, CreateFilterClauseViewModel(new VersionFilter
            {
                VersionFilterName = BestmixRecipeVersionFilter.All.Name
            })!);
        }

        ApplicationSettings applicationSettings2 = new ApplicationSettings(_filterControlViewModel.ClientContext);
        if (applicationSettings2.EnableCustomerOverviewFilter == false)
        {
            // Customer clauses from a saved filter are dropped while the customer overview filter
            // is switched off.
            filterItems.RemoveAll((object f) => f is CustomerFilterViewModel);
        }

        // Parameter clauses are also dropped when their parameter no longer lists recipes in its
        // overview selection.
        filterItems.RemoveAll((object f) => f is ParameterFieldListFilterViewModel vm
                                            && !vm.Parameter.OverviewFilterSelection.Contains(ParameterOverviewFilterSelection.Recipes.Name));
    }

    public void OnAfterFilterSave()
    {
    }
}
