/*
 * Two concrete price-list view models, one for product prices and one for recipe prices, both
 * built on the generic PriceListViewModel and shown through its view. Each one sets its own
 * materials-grid user setting before base initialization runs, and creates a filter control once
 * an entity is open. Each also defines the price grid columns. The grid reads PriceValues and
 * MaterialPricesFilter lazily through delegates and sends price edits back through
 * SetMaterialPriceValue and ReplaceMaterialPriceValues. Both narrow rows to the working data set's
 * customer and site, and the product variant also applies a version view whenever the filter query
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.EmptyStatesView;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.FilterControl;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Utilities;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.MaterialPriceLists;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Common.FilterControl.ClauseViewModels;
using DevExpress.Mvvm;
using Microsoft.Extensions.Configuration;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;

namespace Bestmix.Frontend.ViewModels.Main.MaterialPriceLists;

/// <summary>
/// The attribute makes this type reuse the view declared for the open generic PriceListViewModel,
/// so it needs no view of its own.
/// </summary>
[UseViewFrom(typeof(PriceListViewModel<>))]
public class ProductPriceListViewModel : PriceListViewModel<ListProduct>
{
    public ProductPriceListViewModel(MaterialPriceListEditViewModel parentViewModel) : base(parentViewModel)
    {
    }

    /// <summary>
    /// The product-specific grid setting is assigned first, so it is already in place when base
    /// initialization runs.
    /// </summary>
    public override async Task OnInitialized()
    {
        MaterialsGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.MaterialPriceList_Edit_ProductGrid);
        await base.OnInitialized();
    }

    /// <summary>
    /// The filter control is awaited to completion before the base open logic continues.
    /// </summary>
    protected override async Task OnAfterEntityOpen()
    {
        await CreateFilterControl();
        await base.OnAfterEntityOpen();
    }

    /// <summary>
    /// Builds a new grid context on each call. The delegates assigned below are read later, not
    /// during construction.
    /// </summary>
    protected override NorrorelGridContext<MaterialPriceValueDto> CreateMaterialPricesGridContext()
    {
        var result = new NorrorelGridContext<MaterialPriceValueDto>();

        result.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.MaterialCode);
        result.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.MaterialDescription);
        result.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.MaterialExtendedDescription).WithIsVisible(false);
        result.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.MaterialFolder);
        result.AddFieldLabel(BestmixToken.Field_Status, x => x.MaterialStatus);
        result.AddFieldLabel(BestmixToken.Field_Site, x => x.MaterialSite);
        result.AddFieldLabel(BestmixToken.Field_Customer, x => x.MaterialCustomer);
        result.AddFieldLabel(NorrorelTranslateToken.Field_Version, x => (IComparable)x.MaterialVersion);
        result.AddFieldLabel(NorrorelTranslateToken.Field_VersionInformation, x => x.MaterialVersionInformation);
        result.AddFieldLabel(BestmixToken.Field_AnimalType, x => x.MaterialAnimalType);

        if (ApplicationSettings.UseStatuses)
            result.AddFieldLabel(BestmixToken.Field_Status, x => x.MaterialStatus).WithIsVisible(false);

        result.AddFieldCheckBox(BestmixToken.Field_Active, x => x.MaterialIsActive, false);
        result.AddFieldLabel(NorrorelTranslateToken.Field_ArticleCode, x => x.MaterialArticleCode).WithIsVisible(false);
        result.AddFieldLabel(NorrorelTranslateToken.Field_ArticleDescription, x => x.MaterialArticleDescription).WithIsVisible(false);
        result.AddFieldLabel(BestmixToken.Field_Unit, x => x.Unit);
        // Price is the only numeric column. It uses _priceValuesDecimals decimals. A single-cell
        // edit goes to SetMaterialPriceValue, and a whole-column replacement goes to
        // ReplaceMaterialPriceValues, each called with true.
        result.AddFieldNumeric(BestmixToken.Field_Price, x => x.Price, false, _priceValuesDecimals, x => SetMaterialPriceValue(x, true)).OnColumnReplaceValues = x => ReplaceMaterialPriceValues(x, true);

        // Because DynamicItems and DynamicFixedFilter are delegates, the grid gets the current
        // PriceValues and MaterialPricesFilter each time it evaluates them, not the values that
        // existed when this context was built.
        result.DynamicItems = () => PriceValues;
        result.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.MaterialPriceList_Edit_ProductPriceGrid);
        result.ShowAutoFilterRow = true;
        result.DynamicFixedFilter = () => MaterialPricesFilter;
        result.HideEntitiesBlockedBySecurity = true;
        // All default empty states are configured, and DetermineCurrentEmptyStateCallback decides
        // which one applies.
        result.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(DetermineCurrentEmptyStateCallback));

        return result;
    }

    /// <summary>
    /// Rebuilds MaterialPricesWorkingDataSetFilter from a fresh WorkingDataSet each call, joining
    /// the collected conditions with And. For example, CustomerId 7 and SiteId 3 keep rows whose
    /// customer id is -1 or 7 and whose site id is 3. CustomerId -2 with SiteId 0 adds no
    /// condition, so the And filter gets an empty list.
    /// </summary>
    protected override void ApplyMaterialPricesWorkingDataSetFilter()
    {
        var workingDataSet = new WorkingDataSet(ClientContext);

        var workingDataSetFilters = new List<NorrorelFilter<MaterialPriceValueDto>>();

        // Customer narrowing is skipped only for CustomerId -2. Any other value, including -1,
        // adds the customer condition.
        if (workingDataSet.CustomerId != -2)
        {
            // -1 is listed next to the working customer id, so rows whose MaterialCustomerId is -1
            // pass for every customer.
            var customerIds = new List<int> { -1, workingDataSet.CustomerId };
            workingDataSetFilters.Add(new NorrorelFilter<MaterialPriceValueDto>(x => x.MaterialCustomerId, customerIds, false));
        }

        // Site narrowing applies only to positive ids. Zero and negative SiteId leave sites
        // unrestricted.
        if (workingDataSet.SiteId > 0)
            workingDataSetFilters.Add(new NorrorelFilter<MaterialPriceValueDto>(x => x.MaterialSiteId, new[] { workingDataSet.SiteId }));

        MaterialPricesWorkingDataSetFilter = new NorrorelFilter<MaterialPriceValueDto>(NorrorelBooleanOperator.And, workingDataSetFilters);
    }

    /// <summary>
    /// VersionViewName is refreshed from the current version selection and is null when there is
    /// none. The base handler runs only after ApplyFilterVersionView has completed.
    /// </summary>
    protected override async void OnFilterControlQueryResultChanged()
    {
        var versionFilter = GetVersionFilterSelection();
        VersionViewName = versionFilter?.Name;

        await ApplyFilterVersionView();

        base.OnFilterControlQueryResultChanged();
    }

    /// <summary>
    /// Looks for the first clause whose runtime type is exactly VersionFilterViewModel; derived
    /// types do not match this comparison. Returns null when there is no filter control, no such
    /// clause, or the clause's EditValue is not a BestmixProductVersionFilter.
    /// </summary>
    private BestmixProductVersionFilter GetVersionFilterSelection()
    {
        BestmixProductVersionFilter result = null;

        var filterControl = FilterControlViewModel;
        var clause = filterControl?.FilterControlClauseViewModels.FirstOrDefault(x => x.GetType() == typeof(VersionFilterViewModel));
        if (clause != null)
            if (((VersionFilterViewModel)clause).EditValue is BestmixProductVersionFilter version)
                result = version;

        return result;
    }
}

/// <summary>
/// Recipe counterpart of the product view model. It does not override
/// OnFilterControlQueryResultChanged, so filter changes use the base handling with no version view
/// step.
/// </summary>
[UseViewFrom(typeof(PriceListViewModel<>))]
public class RecipePriceListViewModel : PriceListViewModel<ListRecipe>
{
    public RecipePriceListViewModel(MaterialPriceListEditViewModel parentViewModel) : base(parentViewModel)
    {
    }

    /// <summary>
    /// Uses the recipe grid setting key and assigns it before base initialization, just as the
    /// product variant does.
    /// </summary>
    public override async Task OnInitialized()
    {
        MaterialsGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.MaterialPriceList_Edit_RecipeGrid);
        await base.OnInitialized();
    }

    protected override async Task OnAfterEntityOpen()
    {
        await CreateFilterControl();
        await base.OnAfterEntityOpen();
    }

    protected override NorrorelGridContext<MaterialPriceValueDto> CreateMaterialPricesGridContext()
    {
        var result = new NorrorelGridContext<MaterialPriceValueDto>();

        // A local settings instance built from ClientContext supplies UseRecipeVersions and
        // UseStatuses. UseRecipeStatuses is read through ApplicationSettings directly.
        var appSettings = new ApplicationSettings(ClientContext);

        result.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.MaterialCode);
        result.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.MaterialDescription);
        result.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.MaterialExtendedDescription).WithIsVisible(false);
        result.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.MaterialFolder);

        // A hidden status column is added only when recipe statuses are enabled.
        if (ApplicationSettings.UseRecipeStatuses)
            result.AddFieldLabel(BestmixToken.Field_Status, x => x.MaterialStatus).WithIsVisible(false);

        result.AddFieldLabel(BestmixToken.Field_Site, x => x.MaterialSite);
        result.AddFieldLabel(BestmixToken.Field_Customer, x => x.MaterialCustomer);

        // Unlike the product grid, the version and version information columns appear only when
        // recipe versions are enabled.
        if (appSettings.UseRecipeVersions)
        {
            result.AddFieldLabel(NorrorelTranslateToken.Field_Version, x => (IComparable)x.MaterialVersion);
            result.AddFieldLabel(NorrorelTranslateToken.Field_VersionInformation, x => x.MaterialVersionInformation);
        }

        result.AddFieldLabel(BestmixToken.Field_AnimalType, x => x.MaterialAnimalType);

        // A visible status column is added only when UseStatuses is set.
        if (appSettings.UseStatuses)
            result.AddFieldLabel(BestmixToken.Field_Status, x => x.MaterialStatus);

        result.AddFieldLabel(NorrorelTranslateToken.Field_ArticleCode, x => x.MaterialArticleCode).WithIsVisible(false);
        result.AddFieldLabel(NorrorelTranslateToken.Field_ArticleDescription, x => x.MaterialArticleDescription).WithIsVisible(false);
        result.AddFieldLabel(BestmixToken.Field_Unit, x => x.Unit);
        result.AddFieldNumeric(BestmixToken.Field_Price, x => x.Price, false, _priceValuesDecimals, x => SetMaterialPriceValue(x, true)).OnColumnReplaceValues = x => ReplaceMaterialPriceValues(x, true);

        result.DynamicItems = () => PriceValues;
        // A separate key from the product price grid, so the two grids keep their user settings
        // apart.
        result.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.MaterialPriceList_Edit_RecipePriceGrid);
        result.ShowAutoFilterRow = true;
        result.DynamicFixedFilter = () => MaterialPricesFilter;
        result.HideEntitiesBlockedBySecurity = true;
        result.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(DetermineCurrentEmptyStateCallback));

        return result;
    }

    /// <summary>
    /// Applies the same customer and site narrowing as the product variant: the customer id or -1
    /// unless CustomerId is -2, plus the site only when SiteId is positive, all joined with And.
    /// </summary>
    protected override void ApplyMaterialPricesWorkingDataSetFilter()
    {
        var workingDataSet = new WorkingDataSet(ClientContext);

        var workingDataSetFilters = new List<NorrorelFilter<MaterialPriceValueDto>>();

        if (workingDataSet.CustomerId != -2)
        {
            var customerIds = new List<int> { -1, workingDataSet.CustomerId };
            workingDataSetFilters.Add(new NorrorelFilter<MaterialPriceValueDto>(x => x.MaterialCustomerId, customerIds, false));
        }

        if (workingDataSet.SiteId > 0)
            workingDataSetFilters.Add(new NorrorelFilter<MaterialPriceValueDto>(x => x.MaterialSiteId, new[] { workingDataSet.SiteId }));

        MaterialPricesWorkingDataSetFilter = new NorrorelFilter<MaterialPriceValueDto>(NorrorelBooleanOperator.And, workingDataSetFilters);
    }
}
