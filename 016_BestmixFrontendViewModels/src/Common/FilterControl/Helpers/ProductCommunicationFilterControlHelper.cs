/*
 * Connects the filter control to product communication queries. Saved JSON is read back into a
 * ProductCommunicationFilter, and each customer or version clause view model becomes a filter
 * switch and back again. ExecuteQuery sends the combined filter through the owning view model's
 * ExecuteFunction and returns the matching ids. CommunicationRouteId is the only state set from
 * outside, and it is copied onto the filter on every run. After a restore, a default version
 * clause is added and clauses this control cannot show are removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.FilterControl;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.QueryDefinitions;
using Bestmix.Domain.Dtos.QueryDefinitions.ProductCommunication;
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
    public class ProductCommunicationFilterControlHelper : IFilterControlHelper
    {
        /// <summary>
        /// Owning filter control: it supplies the client context for settings, runs the API
        /// function and holds the current filter items.
        /// </summary>
        private readonly FilterControlViewModel _filterControlViewModel;

        /// <summary>
        /// When set, the ProductCommunication query also filters by this route
        /// (in addition to the saved filter).
        /// </summary>
        public int? CommunicationRouteId { get; set; }

        public ProductCommunicationFilterControlHelper(FilterControlViewModel filterControlViewModel)
        {
            _filterControlViewModel = filterControlViewModel;
        }

        public IFilter DeserializeFilter(string serializedFilter)
        {
            return serializedFilter.FromJson<ProductCommunicationFilter>();
        }

        public AddFilterButtonViewModel CreateAddButtonViewModel()
        {
            var applicationSettings = new ApplicationSettings(_filterControlViewModel.ClientContext);

            // Only the customer button can be offered, and only while the customer overview filter
            // setting is on.
            var filterButtonSelection = new FilterButtonSelection
            {
                Customer = applicationSettings.EnableCustomerOverviewFilter
            };

            // An empty parameter list means no parameter field buttons are offered for this
            // control.
            var listParameters = new List<ListParameter>();

            return new AddFilterButtonViewModel(_filterControlViewModel, listParameters, filterButtonSelection);
        }

        public IFilter CreateFilter(IReadOnlyCollection<IFilterControlClauseViewModel> filterClausesViewModels)
        {
            // All clauses are joined with AND. A clause whose switch ends with a null FilterToUse
            // is left out, so it does not narrow the result.
            return new ProductCommunicationFilter
            {
                FilterGroup = new ProductCommunicationFilterGroup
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
            // Only customer and version clauses are supported. Any other clause type, including
            // null, ends in the ArgumentException below, so a saved filter holding one cannot be
            // restored here.
            switch (filterClause)
            {
                case CustomerFilter customerFilter:
                    return new CustomerFilterViewModel(_filterControlViewModel, customerFilter);
                case VersionFilter versionFilter:
                    return new VersionFilterViewModel(_filterControlViewModel, versionFilter);
            }

            throw new ArgumentException();
        }

        /// <summary>
        /// Builds one switch per clause view model with exactly one filter property set. An unknown
        /// view model type throws and stops CreateFilter as a whole.
        /// </summary>
        private ProductCommunicationFilterSwitch CreateFilterSwitch(IFilterControlClauseViewModel viewModel)
        {
            var filterSwitch = new ProductCommunicationFilterSwitch();

            switch (viewModel)
            {
                case CustomerFilterViewModel customerFilterViewModel:
                    filterSwitch.CustomerFilter = customerFilterViewModel.GetFilter();
                    break;

                case VersionFilterViewModel versionFilterViewModel:
                    filterSwitch.VersionFilter = versionFilterViewModel.GetFilter();
                    break;

                default:
                    throw new ArgumentException();
            }

            return filterSwitch;
        }

        public async Task<List<int>> ExecuteQuery(IFilter filter)
        {
            var productCommunicationFilter = (ProductCommunicationFilter) filter;
            // The filter passed in is changed in place on every run. A null route also clears any
            // route already stored on that filter.
            productCommunicationFilter.CommunicationRouteId = CommunicationRouteId;

            var response = await _filterControlViewModel.ExecuteFunction(ApiFunction.ExecuteProductCommunicationQuery,
                new QueryDefinition(), new ExecuteProductCommunicationQueryArgs(productCommunicationFilter));

            // Returns null when the response JSON deserializes to null.
            return response.Result.Json.FromJson<ExecuteQueryResponse>()?.Ids;
        }

        public void OnAfterFilterRestore(NorrorelObservableCollection<object> filterItems, bool initialization)
        {
            // On first load only, and only when no version clause is present, an Active version
            // clause is put at the top of the list.
            if (initialization && filterItems.OfType<VersionFilterViewModel>().FirstOrDefault() == null)
            {
                filterItems.Insert(0, CreateFilterClauseViewModel(new VersionFilter { VersionFilterName = BestmixProductVersionFilter.Active.Name }));
            }

            var applicationSettings = new ApplicationSettings(_filterControlViewModel.ClientContext);
            // Saved customer clauses are removed whenever the setting is off, so a filter saved
            // while it was on loses them.
            if (!applicationSettings.EnableCustomerOverviewFilter)
            {
                filterItems.RemoveAll(f => f is CustomerFilterViewModel);
            }

            // Only parameters exposed for the Products selection are supported.
            filterItems.RemoveAll(f => f is ParameterFieldListFilterViewModel parameterFilterViewModel &&
                                       !parameterFilterViewModel.Parameter.OverviewFilterSelection.Contains(ParameterOverviewFilterSelection.Products.Name));
        }

        public void OnAfterFilterSave()
        {
            // No user-product style filter switch on the ProductCommunication filter control.
        }
    }
}
