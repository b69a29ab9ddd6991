/*
 * Connects packaging material filters to the filter control, where the with-values clause is the
 * only supported clause. Stored JSON is read as a PackagingMaterialFilter, and with-values clauses
 * become view models that share the control view model. Those view models are turned back into an
 * ANDed filter, which is sent as a packaging material query that returns the matching ids. When a
 * filter context is supplied, every restore adds a with-values clause set to All if none is
 * present.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.FilterControl;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.QueryDefinitions;
using Bestmix.Domain.Dtos.QueryDefinitions.PackagingMaterial;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Bestmix.Domain.FunctionArguments.QueryDefinitions;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Common.FilterControl.ClauseViewModels;
using Bestmix.Frontend.ViewModels.Dtos;

namespace Bestmix.Frontend.ViewModels.Common.FilterControl.Helpers;

public class PackagingMaterialFilterControlHelper : IFilterControlHelper
{
    private readonly FilterControlViewModel _filterControlViewModel;
    /// <summary>
    /// Optional. When it is null, restores add no default clause, and with-values view models
    /// receive null.
    /// </summary>
    private readonly FilterContext? _filterContext;

    public PackagingMaterialFilterControlHelper(FilterControlViewModel filterControlViewModel,
        FilterContext? filterContext = null)
    {
        _filterControlViewModel = filterControlViewModel;
        _filterContext = filterContext;
    }

    public Domain.Dtos.QueryDefinitions.IFilter DeserializeFilter(string serializedFilter)
    {
        // The null-forgiving return passes on whatever FromJson yields, with no check.
        var filter = serializedFilter.FromJson<PackagingMaterialFilter?>();

        return filter!;
    }

    public AddFilterButtonViewModel CreateAddButtonViewModel()
    {
        var applicationSettings = new ApplicationSettings(_filterControlViewModel.ClientContext);

        // The selection keeps its default values.
        FilterButtonSelection filterButtonSelection = new();

        // An empty parameter list is passed, so no parameters are offered to the add button.
        return new AddFilterButtonViewModel(_filterControlViewModel, new List<ListParameter>(),
            filterButtonSelection);
    }

    public Domain.Dtos.QueryDefinitions.IFilter CreateFilter(IReadOnlyCollection<IFilterControlClauseViewModel> filterClausesViewModels)
    {
        // Each with-values view model becomes a switch, switches whose FilterToUse is null are
        // dropped, and the rest are combined with AND.
        var newFilter = new PackagingMaterialFilter
        {
            FilterGroup = new PackagingMaterialFilterGroup()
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
        // Any clause other than with-values throws ArgumentException, so a stored filter holding
        // other clause types cannot be restored through this helper.
        switch (filterClause)
        {
            case WithValuesFilter withValuesFilter:
                return new WithValuesFilterViewModel(_filterControlViewModel, withValuesFilter, _filterContext);
        }

        throw new ArgumentException();
    }

    /// <summary>
    /// Only with-values view models convert; any other type throws and aborts CreateFilter.
    /// </summary>
    private PackagingMaterialFilterSwitch CreateFilterSwitch(IFilterControlClauseViewModel viewModel)
    {
        var switchFilter = new PackagingMaterialFilterSwitch();
        switch (viewModel)
        {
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
        // The filter must be a PackagingMaterialFilter or the cast throws InvalidCastException.
        // Null is returned when the response JSON parses to null.
        var packagingMaterialFilter = (PackagingMaterialFilter)filter;
        var queryResult = await _filterControlViewModel.ExecuteFunction(ApiFunction.ExecutePackagingMaterialQuery,
            new QueryDefinition(), new ExecutePackagingMaterialQueryArgs(packagingMaterialFilter));

        return queryResult.Result.Json
            .FromJson<ExecuteQueryResponse?>()
            ?.Ids;
    }

    public void OnAfterFilterRestore(NorrorelObservableCollection<object> filterItems, bool initialization)
    {
        // Without a filter context, the restored items are left unchanged. With one, a with-values
        // clause set to All goes to index 0 when none was restored, and this happens whatever the
        // value of initialization.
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
    }

    /// <summary>
    /// The body is empty, so saving has no follow-up effect here.
    /// </summary>
    public void OnAfterFilterSave()
    {
    }
}
