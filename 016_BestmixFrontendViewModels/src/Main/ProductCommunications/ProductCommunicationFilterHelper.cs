/*
 * Builds the filter dropdown for a product communication list and turns the user's choices into
 * query arguments. The dropdown has up to three groups: communication status, product version, and
 * "my products". CreateProductCommunicationFilterButton must run before any edit handler, because
 * the handlers write to the context and button it stores. Each handler updates its property,
 * awaits the owner's refresh callback, then rewrites that group's selected values and calls
 * FilterEdited. The my-products choice is saved in user settings and read back when the button is
 * created. The static helpers build grid filters from the working data set and from customer id.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.ProductCommunications;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Main.ProductCommunications;

public class ProductCommunicationFilterHelper
{
    /// <summary>
    /// Supplied by the owner and awaited after each accepted filter change so the rows reload with
    /// the new values.
    /// </summary>
    private readonly Func<Task> _refreshProductCommunicationRows;
    private IUserSettingsService _userSettingsService;
    /// <summary>
    /// These two flags decide which optional groups the dropdown gets. The status group is shown by
    /// default and the version group is hidden by default.
    /// </summary>
    private readonly bool _showProductCommunicationStatusFilter;
    private readonly bool _showProductCommunicationVersionFilter;
    private readonly ApplicationSettings _applicationSettings;

    /// <summary>
    /// Each token is the key of its group in SelectedFilterValues. It is set only when that group
    /// is added, so the version and status tokens stay null while their group is switched off.
    /// </summary>
    public NorrorelEnum FilterVersionToken { get; private set; }
    public NorrorelEnum FilterMyProductsToken { get; private set; }
    public NorrorelEnum FilterProductCommunicationsToken { get; private set; }

    public string FilterVersionName { get; set; } = BestmixProductFilter.ActiveVersions.Name;
    public string FilterMyProductsName { get; set; } = BestmixUserProductFilter.AllProducts.Name;
    /// <summary>
    /// The list starts with only NotSent selected.
    /// </summary>
    public List<BestmixProductCommunicationStatus> FilterProductCommunications { get; set; } = [BestmixProductCommunicationStatus.NotSent];
    public int? CommunicationRouteId { get; set; } = null;

    public NorrorelFilterDropdownContext ProductCommunicationsFilterDropdownContext { get; private set; }
    public NorrorelMenuFilterButton ProductCommunicationsFilterButton { get; private set; }

    /// <summary>
    /// The user-settings key under which the my-products choice is stored as JSON.
    /// </summary>
    private string _userSettingsUserProductFilter = UserSettingKey.UserSettingsProduct_UserProductFilter.Name;

    public ProductCommunicationFilterHelper(Func<Task> refreshProductCommunicationRows, IUserSettingsService userSettingsService, ApplicationSettings applicationSettings
        , bool showProductCommunicationStatusFilter = true, bool showProductCommunicationVersionFilter = false)
    {
        _refreshProductCommunicationRows = refreshProductCommunicationRows;
        _userSettingsService = userSettingsService;
        _showProductCommunicationStatusFilter = showProductCommunicationStatusFilter;
        _showProductCommunicationVersionFilter = showProductCommunicationVersionFilter;
        _applicationSettings = applicationSettings;
    }

    public NorrorelMenuFilterButton CreateProductCommunicationFilterButton()
    {
        // Restores the saved my-products choice. When the stored value converts to null, the
        // current default name is kept.
        FilterMyProductsName = _userSettingsService.Data.GetValueForKey(_userSettingsUserProductFilter).FromJson<string>() ?? FilterMyProductsName;

        NorrorelFilterDropdownContext filterDropdownContext = new NorrorelFilterDropdownContext();
        if (_showProductCommunicationStatusFilter)
        {
            // The And variant lets several statuses be checked at once. The checked set starts
            // from FilterProductCommunications.
            filterDropdownContext.AddEnumFilterCheckFieldsAnd(BestmixProductCommunicationStatus.GetProductCommunicationFilter(), FilterProductCommunications.ToHashSet(), BestmixToken.Field_CommunicationRouteStatus, OnProductCommunicationFilterEdited);
            filterDropdownContext.DefaultFilterValues.AddRange(BestmixProductCommunicationStatus.GetProductCommunicationFilter());

            FilterProductCommunicationsToken = BestmixToken.Field_CommunicationRouteStatus;
            filterDropdownContext.SelectedFilterValues.Add(FilterProductCommunicationsToken, []);
            // The selected-values entry for a group mirrors the matching property by name, and
            // each handler keeps it in step.
            filterDropdownContext.SelectedFilterValues[FilterProductCommunicationsToken].AddRange(FilterProductCommunications.Select(x => x.Name));
        }

        if (_showProductCommunicationVersionFilter)
        {
            // The Or variant allows a single choice, preselected from FilterVersionName.
            filterDropdownContext.AddEnumFilterCheckFieldsOr(BestmixProductFilter.GetAll(), BestmixProductFilter.GetByName(FilterVersionName), NorrorelTranslateToken.Field_Version, OnProductFilterEdited);
            filterDropdownContext.DefaultFilterValues.Add(BestmixProductFilter.AllVersions);
            FilterVersionToken = NorrorelTranslateToken.Field_Version;
            // Unlike the other groups, the version entry starts empty and is filled only after the
            // first version edit.
            filterDropdownContext.SelectedFilterValues.Add(FilterVersionToken, []);
        }

        filterDropdownContext.AddEnumFilterCheckFieldsOr(BestmixUserProductFilter.GetAll(), BestmixUserProductFilter.GetByName(FilterMyProductsName), BestmixToken.Field_MyProducts, OnMyProductsFilterEdited);
        filterDropdownContext.DefaultFilterValues.Add(BestmixUserProductFilter.AllProducts);
        FilterMyProductsToken = BestmixToken.Field_MyProducts;
        filterDropdownContext.SelectedFilterValues.Add(FilterMyProductsToken, []);
        filterDropdownContext.SelectedFilterValues[FilterMyProductsToken].Add(FilterMyProductsName);

        ProductCommunicationsFilterDropdownContext = filterDropdownContext;
        ProductCommunicationsFilterButton = new NorrorelMenuFilterButton(ProductCommunicationsFilterDropdownContext);
        // Triggered once after setup so the button starts from the initial selections.
        ProductCommunicationsFilterButton.Filtercontext.FilterEdited();

        return ProductCommunicationsFilterButton;
    }

    /// <summary>
    /// Picking the value already chosen returns early with no refresh. Otherwise the property is
    /// set before the refresh, so anything the refresh reads sees the new version.
    /// </summary>
    private async Task OnProductFilterEdited(FilterArgs arg)
    {
        if (FilterVersionName == arg.FilterFieldName) return;

        FilterVersionName = arg.FilterFieldName;
        await _refreshProductCommunicationRows();

        ProductCommunicationsFilterDropdownContext.SelectedFilterValues[FilterVersionToken].Clear();
        ProductCommunicationsFilterDropdownContext.SelectedFilterValues[FilterVersionToken].Add(FilterVersionName);
        ProductCommunicationsFilterButton.Filtercontext.FilterEdited();
    }

    private async Task OnProductCommunicationFilterEdited(IList<FilterArgs> arg)
    {
        // Maps each checked field name back to a status. No checks gives an empty list, and the
        // refresh still runs.
        FilterProductCommunications = arg.Any() ? arg.Select(f => BestmixProductCommunicationStatus.GetByName(f.FilterFieldName)).ToList() : [];

        await _refreshProductCommunicationRows();

        ProductCommunicationsFilterDropdownContext.SelectedFilterValues[FilterProductCommunicationsToken].Clear();
        ProductCommunicationsFilterDropdownContext.SelectedFilterValues[FilterProductCommunicationsToken].AddRange(FilterProductCommunications.Select(x => x.Name));
        ProductCommunicationsFilterButton.Filtercontext.FilterEdited();
    }

    /// <summary>
    /// The new choice is written to user settings before the refresh, so it is kept even if the
    /// refresh fails. A repeat of the current choice is skipped entirely.
    /// </summary>
    private async Task OnMyProductsFilterEdited(FilterArgs arg)
    {
        if (FilterMyProductsName == arg.FilterFieldName) return;

        _userSettingsService.Data.SetValueForKey(_userSettingsUserProductFilter, arg.FilterFieldName.ToJson());
        FilterMyProductsName = arg.FilterFieldName;
        await _refreshProductCommunicationRows();

        ProductCommunicationsFilterDropdownContext.SelectedFilterValues[FilterMyProductsToken].Clear();
        ProductCommunicationsFilterDropdownContext.SelectedFilterValues[FilterMyProductsToken].Add(FilterMyProductsName);
        ProductCommunicationsFilterButton.Filtercontext.FilterEdited();
    }

    public Bestmix.Domain.FunctionArguments.ProductCommunications.ProductCommunicationsFilter GetProductCommunicationsFilter(int? communicationRouteId, IEnumerable<int>? productIds = null)
    {
        // The status name is All only when both Sent and NotSent are selected. Otherwise the first
        // entry's name is used: [NotSent] gives NotSent, while [Sent, NotSent] gives All. The
        // status list must hold at least one entry here, because First() is reached when it is
        // empty. OnlyActiveProducts is false whenever the version group is hidden.
        Bestmix.Domain.FunctionArguments.ProductCommunications.ProductCommunicationsFilter filter = new()
        {
            CommunicationRouteId = communicationRouteId,
            ProductCommunicationStatusName = !FilterProductCommunications.Any(x => x.Name == BestmixProductCommunicationStatus.Sent.Name) || !FilterProductCommunications.Any(x => x.Name == BestmixProductCommunicationStatus.NotSent.Name) ? FilterProductCommunications.First().Name : BestmixProductCommunicationStatus.All.Name,
            OnlyActiveProducts = _showProductCommunicationVersionFilter ? FilterVersionName == BestmixProductFilter.ActiveVersions.Name : false,
            OnlyUserProducts = FilterMyProductsName == BestmixUserProductFilter.UserProducts.Name,
            ProductIds = productIds,
            UseApprovalRoles = _applicationSettings.UseApprovalRoles
        };

        return filter;
    }

    /// <summary>
    /// Collects the site and customer restrictions of the current working data set and joins them
    /// with And into one row filter.
    /// </summary>
    public static NorrorelFilter<ProductCommunicationRow> SetGridWorkingDataSetFilter(INorrorelContext context)
    {
        WorkingDataSet workingDataSet = new(context);

        List<INorrorelFilter> customerFilters = [];
        FilterHelper.AddWorkingDataSetSiteFilter(workingDataSet, customerFilters);
        FilterHelper.AddWorkingDataSetCustomerFilter(workingDataSet, customerFilters);

        return new NorrorelFilter<ProductCommunicationRow>(NorrorelBooleanOperator.And, customerFilters.ToArray());
    }

    /// <summary>
    /// Returns an empty filter when general items are shown. Otherwise it adds a condition that
    /// drops rows whose CustomerId is -1.
    /// </summary>
    public static INorrorelFilter CreateNoBaseCustomerFilter(bool isShowingGeneralItems = false)
    {
        NorrorelFilter<ProductCommunicationRow> filterArguments = new();

        if (isShowingGeneralItems == false)
        {
            filterArguments.AddFilterField(NorrorelBooleanOperator.And, x => x.CustomerId, NorrorelFilterOperator.NotEquals, -1);
        }

        return filterArguments;
    }
}
