/*
 * Connects the filter control to product queries, which support more clause types than the
 * communication helper. The list object cache supplies readable parameters, tags and product
 * statuses for the clause view models. Date clauses are kept in UTC inside the filter and shown in
 * local time: CreateFilterClauseViewModel converts to local time and CreateFilterSwitch converts
 * back. The optional filter context adds a WithValues clause after each restore. OnAfterFilterSave
 * turns the chosen created-by value into the user-product setting in user settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Frontend.Interfaces.FilterControl;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.QueryDefinitions;
using Bestmix.Domain.Dtos.QueryDefinitions.Product;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.FunctionArguments.QueryDefinitions;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Common.FilterControl.ClauseViewModels;
using Bestmix.Frontend.ViewModels.Dtos;

namespace Bestmix.Frontend.ViewModels.Common.FilterControl.Helpers
{
    public class ProductFilterControlHelper : IFilterControlHelper
    {
        private readonly FilterControlViewModel _filterControlViewModel;
        /// <summary>
        /// Source of parameters, tags and statuses, read again each time a button or clause view
        /// model is built.
        /// </summary>
        private readonly IListObjectCache _listObjectCache;
        /// <summary>
        /// Optional. When set, every restore makes sure a WithValues clause exists, and that
        /// clause's view model receives this context.
        /// </summary>
        private readonly FilterContext _filterContext;

        public ProductFilterControlHelper(FilterControlViewModel filterControlViewModel, IListObjectCache listObjectCache, FilterContext? filterContext = null)
        {
            _filterControlViewModel = filterControlViewModel;
            _listObjectCache = listObjectCache;
            _filterContext = filterContext;
        }

        public IFilter DeserializeFilter(string serializedFilter)
        {
            return serializedFilter.FromJson<ProductFilter>();
        }

        public AddFilterButtonViewModel CreateAddButtonViewModel()
        {
            var applicationSettings = new ApplicationSettings(_filterControlViewModel.ClientContext);

            // A parameter gets a button only if it is a field list, is exposed for the Products
            // overview selection and can be read by the user.
            var listParameters = _listObjectCache.Get<ListParameter>()
                .Where(x => x.IsFieldList && x.OverviewFilterSelection.Contains(ParameterOverviewFilterSelection.Products.Name) && x.HasReadPermission)
                .ToList();

            // The valid-now, valid-on, created-by and created-before/after buttons are always
            // offered. The tag, status and customer buttons follow application settings.
            var filterButtonSelection = new FilterButtonSelection
            {
                ValidNow = true,
                ValidOn = true,
                CreatedBy = true,
                CreatedBeforeAndAfter = true,
                Tag = applicationSettings.UseProductTags,
                Status = applicationSettings.UseStatuses,
                Customer = applicationSettings.EnableCustomerOverviewFilter
            };

            return new AddFilterButtonViewModel(_filterControlViewModel, listParameters, filterButtonSelection);
        }

        public IFilter CreateFilter(IReadOnlyCollection<IFilterControlClauseViewModel> filterClausesViewModels)
        {
            // Clauses are joined with AND, and switches with a null FilterToUse are dropped, as in
            // the communication helper.
            return new ProductFilter
            {
                FilterGroup = new ProductFilterGroup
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
                case ParametersFieldListFilter parameterFilter:
                    // The null-forgiving operator does no checking, so a clause without a
                    // ParameterId throws at Value. A parameter that is missing from the cache or
                    // not readable yields null rather than a view model, and callers must allow
                    // for that.
                    var parameter = _listObjectCache.Get<ListParameter>(parameterFilter.ParameterId!.Value);
                    if (parameter == null || !parameter.HasReadPermission)
                    {
                        return null;
                    }
                    return new ParameterFieldListFilterViewModel(_filterControlViewModel, parameter, parameterFilter);
                case VersionFilter versionFilter:
                    return new VersionFilterViewModel(_filterControlViewModel, versionFilter);
                case CreatedByFilter createdByFilter:
                    return new CreatedByFilterViewModel(_filterControlViewModel, createdByFilter);
                case TagFilter tagFilter:
                    var tags = _listObjectCache.Get<ListTag>();
                    return new TagFilterViewModel(_filterControlViewModel, tags, tagFilter);
                case CreatedBeforeFilter createdBeforeFilter:
                    // The stored UTC time is shown in local time here and converted back with
                    // ToUniversalTime in CreateFilterSwitch. Any new date clause needs both steps
                    // to round-trip correctly.
                    return new CreatedBeforeFilterViewModel(_filterControlViewModel, createdBeforeFilter.ToLocalTime());
                case CreatedAfterFilter createdAfterFilter:
                    return new CreatedAfterFilterViewModel(_filterControlViewModel, createdAfterFilter.ToLocalTime());
                case StatusFilter statusFilter:
                    // Only product statuses are offered, so statuses of other types never appear
                    // as choices.
                    var statuses = _listObjectCache.Get<ListStatus>().Where(x => x.StatusType == BestmixStatusType.ProductStatus);
                    return new StatusFilterViewModel(_filterControlViewModel, statuses, statusFilter);
                case CustomerFilter customerFilter:
                    return new CustomerFilterViewModel(_filterControlViewModel, customerFilter);
                case ValidOnFilter validOnFilter:
                    return new ValidOnFilterViewModel(_filterControlViewModel, validOnFilter.ToLocalTime());
                case ValidNowFilter validNowFilter:
                    return new ValidNowFilterViewModel(_filterControlViewModel, validNowFilter.ToLocalTime());
                case WithValuesFilter withValuesFilter:
                    return new WithValuesFilterViewModel(_filterControlViewModel, withValuesFilter, _filterContext);
            }

            // Clause types not matched above, including null, are rejected.
            throw new ArgumentException();
        }

        /// <summary>
        /// Maps each clause view model to a switch with one filter set. Date filters are converted
        /// back to UTC, and an unknown view model type throws, which stops CreateFilter.
        /// </summary>
        private ProductFilterSwitch CreateFilterSwitch(IFilterControlClauseViewModel viewModel)
        {
            var filterSwitch = new ProductFilterSwitch();

            switch (viewModel)
            {
                case ParameterFieldListFilterViewModel parameterFilterViewModel:
                    filterSwitch.ParametersFieldListFilter = parameterFilterViewModel.GetFilter();
                    break;

                case VersionFilterViewModel versionFilterViewModel:
                    filterSwitch.VersionFilter = versionFilterViewModel.GetFilter();
                    break;

                case CreatedByFilterViewModel createdByFilterViewModel:
                    filterSwitch.CreatedByFilter = createdByFilterViewModel.GetFilter();
                    break;

                case TagFilterViewModel tagFilterViewModel:
                    filterSwitch.TagFilter = tagFilterViewModel.GetFilter();
                    break;

                case CreatedBeforeFilterViewModel createdBeforeFilterViewModel:
                    filterSwitch.CreatedBeforeFilter = createdBeforeFilterViewModel.GetFilter().ToUniversalTime();
                    break;

                case CreatedAfterFilterViewModel createdAfterFilterViewModel:
                    filterSwitch.CreatedAfterFilter = createdAfterFilterViewModel.GetFilter().ToUniversalTime();
                    break;

                case StatusFilterViewModel statusFilterViewModel:
                    filterSwitch.StatusFilter = statusFilterViewModel.GetFilter();
                    break;

                case CustomerFilterViewModel customerFilterViewModel:
                    filterSwitch.CustomerFilter = customerFilterViewModel.GetFilter();
                    break;

                case ValidOnFilterViewModel validOnFilterViewModel:
                    filterSwitch.ValidOnFilter = validOnFilterViewModel.GetFilter().ToUniversalTime();
                    break;

                case ValidNowFilterViewModel validNowFilterViewModel:
                    filterSwitch.ValidNowFilter = validNowFilterViewModel.GetFilter().ToUniversalTime();
                    break;

                case WithValuesFilterViewModel withValuesFilterViewModel:
                    filterSwitch.WithValuesFilter = withValuesFilterViewModel.GetFilter();
                    break;

                default:
                    throw new ArgumentException();
            }

            return filterSwitch;
        }

        public async Task<List<int>> ExecuteQuery(IFilter filter)
        {
            // The cast throws InvalidCastException for any IFilter that is not a ProductFilter.
            // Unlike the communication query, no route is added.
            var productFilter = (ProductFilter) filter;

            var response = await _filterControlViewModel.ExecuteFunction(ApiFunction.ExecuteProductQuery,
                new QueryDefinition(), new ExecuteProductQueryArgs(productFilter));

            // Returns null when the response JSON deserializes to null.
            return response.Result.Json.FromJson<ExecuteQueryResponse>()?.Ids;
        }

        public void OnAfterFilterRestore(NorrorelObservableCollection<object> filterItems, bool initialization)
        {
            // This runs on every restore, not just on first load, whenever a context exists and no
            // WithValues clause is present. The default mode is All.
            if (_filterContext != null && !filterItems.OfType<WithValuesFilterViewModel>().Any())
            {
                filterItems.Insert(0, CreateFilterClauseViewModel(new WithValuesFilter { WithValuesFilterName = BestmixWithValuesFilterMode.All.Name }));
            }

            // Both inserts go to index 0, so the version clause ends up first and the WithValues
            // clause second. For an empty list on initialization with a context, the result is
            // [Version Active, WithValues All].
            if (initialization && filterItems.OfType<VersionFilterViewModel>().FirstOrDefault() == null)
            {
                filterItems.Insert(0, CreateFilterClauseViewModel(new VersionFilter { VersionFilterName = BestmixProductVersionFilter.Active.Name }));
            }

            var applicationSettings = new ApplicationSettings(_filterControlViewModel.ClientContext);
            // Customer clauses are removed while the customer overview filter setting is off.
            if (!applicationSettings.EnableCustomerOverviewFilter)
            {
                filterItems.RemoveAll(f => f is CustomerFilterViewModel);
            }

            // Drops parameter clauses for parameters no longer exposed for the Products selection,
            // such as a parameter whose OverviewFilterSelection lists only other overviews.
            filterItems.RemoveAll(f => f is ParameterFieldListFilterViewModel parameterFilterViewModel &&
                                       !parameterFilterViewModel.Parameter.OverviewFilterSelection.Contains(ParameterOverviewFilterSelection.Products.Name));
        }

        public void OnAfterFilterSave()
        {
            // With no created-by clause, the value stays Anyone.
            var value = BestmixCreatedByFilter.Anyone.Name;
            var createdByFilterViewModel = _filterControlViewModel.FilterItems.OfType<CreatedByFilterViewModel>().FirstOrDefault();
            if (createdByFilterViewModel != null)
            {
                value = createdByFilterViewModel.EditValue.Name;
            }

            // Anyone maps to AllProducts and any other created-by value maps to UserProducts. The
            // setting is stored as the JSON of that name.
            _filterControlViewModel.UserSettingsService.Data.SetValueForKey(UserSettingKey.UserSettingsProduct_UserProductFilter.Name,
                value == BestmixCreatedByFilter.Anyone.Name
                    ? BestmixUserProductFilter.AllProducts.Name.ToJson()
                    : BestmixUserProductFilter.UserProducts.Name.ToJson(), false);
        }
    }
}
