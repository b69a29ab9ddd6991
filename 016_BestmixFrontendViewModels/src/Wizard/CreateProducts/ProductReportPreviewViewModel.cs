/*
 * Shows a report preview for one product at a time on a create-products wizard page. The products
 * are the shared wizard state's post-processing report configuration rows that carry a
 * configuration id. Activation and each grid selection change go through SelectedProductChanged,
 * which loads the row's configuration, fetches its report definitions in one batch and rebuilds
 * Reports. While a product is previewed, its calculate-analysis-on-end-product option is switched
 * off through a shared function, and it is switched back on when another product is selected or
 * the page is left. OnInitialized builds the grid context that OnActivated then fills.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.WizardEx;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Reporting;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.Enums;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos.PostProcessing;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.Frontend.ViewModels.Wizard.CreateProducts;

public class ProductReportPreviewViewModel : WizardExPageViewModelBase, ICanHaveMultipleViews
{
    /// <summary>
    /// Shared with the other wizard pages; it supplies the rows and the
    /// IsReportConfigurationChanged flag, which this page clears after each rebuild.
    /// </summary>
    private readonly ISharedCreateProducts _sharedState;

    /// <summary>
    /// True when the current product had CalculateAnalysisOnEndProduct set and this page switched
    /// it off; the option is set back to true for that product on the next product change or on
    /// leaving the page.
    /// </summary>
    private bool _resetAnalysisOnEndProduct;

    /// <summary>
    /// Starts as the single-product view; OnActivated may switch it to the multi view.
    /// </summary>
    private string currentView = EProductsView.SingleView.ToString();

    public ProductReportPreviewViewModel(ISharedCreateProducts sharedState)
    {
        // Fields
        _sharedState = sharedState;

        // Init
        Header = BestmixToken.Navigation_ReportPreview;
    }

    #region IWizardExPageViewModel

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_ReportPreview;

    #endregion

    #region ViewModelBase

    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        // Both settings are fetched or created under the CreateProducts category, keyed by the
        // names of the key properties below, so the layout and zoom are kept per user.
        LayoutControlWithProductsGridUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(
            userSettingKey: NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.CreateProducts,
                name: LayoutControlWithProductsGridUserSettingKey.Name));
        ReportPreviewZoomUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(
            userSettingKey: NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.CreateProducts,
                name: ReportPreviewZoomUserSettingKey.Name));

        CreateAndSetProductsGridContext();
        // The lambda reads the shared rows each time it is invoked, so the grid sees the current
        // rows rather than a copy taken here.
        ProductsGridContext.DynamicItems = // Filter products
            () => _sharedState.PostProcessingReportConfigurationRows.Where(x => x.ReportConfigurationId != null);
    }

    public override async Task OnActivated()
    {
        await base.OnActivated();
        // Previews the first row with a configuration id; if there is none, null is passed and
        // SelectedProductChanged returns without changes.
        await SelectedProductChanged(_sharedState.PostProcessingReportConfigurationRows.FirstOrDefault(x => x.ReportConfigurationId.HasValue));
        if (ProductsGridContext != null)
        {
            // If the grid reports this selection through SelectedItemChanged,
            // SelectedProductChanged returns early, because the product id matches and
            // IsReportConfigurationChanged was just cleared.
            ProductsGridContext.SelectedItem = _sharedState.PostProcessingReportConfigurationRows.FirstOrDefault(x => x.ReportConfigurationId.HasValue);
            ProductsGridContext.SelectedItems.Add(_sharedState.PostProcessingReportConfigurationRows.FirstOrDefault(x => x.ReportConfigurationId.HasValue));
            // Example: if two of three rows have configuration ids, the view is MultiView; with
            // only one such row it is SingleView.
            CurrentView = _sharedState.PostProcessingReportConfigurationRows.Count(x => x.ReportConfigurationId.HasValue) > 1
                ? EProductsView.MultiView.ToString()
                : EProductsView.SingleView.ToString();
        }
    }

    #endregion

    #region Properties

    public NorrorelGridContext<PostProcessingReportConfigurationRow> ProductsGridContext
    {
        get;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(ProductsGridContext));
        }
    }

    public NorrorelCompositeReport Reports
    {
        get;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(Reports));
        }
    }

    public Product SelectedProduct
    {
        get;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            // SelectedProductToken is derived from SelectedProduct, so both change notifications
            // are raised.
            OnPropertyChanged(nameof(SelectedProductToken));
            OnPropertyChanged(nameof(SelectedProduct));
        }
    }

    /// <summary>
    /// Joins the product type name, a dash and the selected product's display value; the value part
    /// is null when no product is selected.
    /// </summary>
    public NorrorelTranslateToken SelectedProductToken => NorrorelTranslateToken.FromText(
        BestmixDomainType.Product.TranslateToken.TokenTranslatedValue, " - ", SelectedProduct?.DisplayValue);

    public NorrorelUserSettingKey LayoutControlWithProductsGridUserSettingKey => UserSettingKey.CP_ProductReportPreviewStep_LayoutControlWithProductsGrid;

    public IControlUserSetting LayoutControlWithProductsGridUserSetting
    {
        get;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(LayoutControlWithProductsGridUserSetting));
        }
    }

    public NorrorelUserSettingKey ReportPreviewZoomUserSettingKey => UserSettingKey.CP_ProductReportPreviewStep_PreviewZoom;

    public IControlUserSetting ReportPreviewZoomUserSetting
    {
        get;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(ReportPreviewZoomUserSetting));
        }
    }

    #endregion

    #region ICanHaveMultipleViews

    public string CurrentView
    {
        get
        {
            return currentView;
        }
        set
        {
            // Uses an ordinal comparison, and an identical view name raises no notification.
            if (string.Equals(currentView, value, System.StringComparison.Ordinal))
            {
                return;
            }

            currentView = value;
            OnPropertyChanged(nameof(CurrentView));
        }
    }

    /// <summary>
    /// Explicit implementation that exposes the base class's Views dictionary.
    /// </summary>
    IDictionary<object, object> ICanHaveMultipleViews.Views => base.Views;

    #endregion

    #region WizardExPageViewModelBase

    private void CreateAndSetProductsGridContext()
    {
        var gridContext = new NorrorelGridContext<PostProcessingReportConfigurationRow>();

        // Builds one star-width column of product details, with the product's display value as the
        // tooltip; together with the hidden headers, grid lines and filter row, the grid acts as a
        // plain product list.
        gridContext
            .AddFieldLabel(BestmixDomainType.Product.TranslateTokenPlural, x => x.Product.DisplayProductDetails)
            .WithWidthInStars(1)
            .WithDynamicTooltipBindingPath<PostProcessingReportConfigurationRow>(x => x.Product.DisplayValue);

        // Selecting a row in the grid invokes SelectedProductChanged with that row.
        gridContext.SelectedItemChanged = SelectedProductChanged;
        gridContext.ShowAutoFilterRow = false;
        gridContext.ShowGridLines = false;
        gridContext.ShowColumnHeaders = false;

        ProductsGridContext = gridContext;
    }

    public override async Task<bool> OnLeave(WizardExPageDirection direction)
    {
        // Restores the option switched off for the current product before the wizard moves on, in
        // either direction.
        if (_resetAnalysisOnEndProduct)
        {
            await ExecuteSharedFunction(
                SharedFunction.FormulaSetCalculateAnalysisOption,
                SelectedProduct,
                new FunctionArgument
                {
                    Bool = true
                });
        }

        return await base.OnLeave(direction);
    }

    private async Task SelectedProductChanged(PostProcessingReportConfigurationRow row)
    {
        // Skips rows without a configuration and reselection of the shown product, unless the
        // shared state reports a changed configuration; in that case the same product is reloaded.
        if (row?.ReportConfigurationId == null ||
            (SelectedProduct?.Id == row.Product.Id && _sharedState.IsReportConfigurationChanged == false))
        {
            return;
        }

        // Hands the option back to the previously previewed product before switching. When the
        // same product is reloaded, the option is turned on here and then off again below.
        if (_resetAnalysisOnEndProduct)
        {
            await ExecuteSharedFunction(
                SharedFunction.FormulaSetCalculateAnalysisOption,
                SelectedProduct,
                new FunctionArgument
                {
                    Bool = true
                });
        }

        SelectedProduct = row.Product;
        // Records the product's own setting, so only products that had the option on get it
        // restored later.
        _resetAnalysisOnEndProduct = SelectedProduct.CalculateAnalysisOnEndProduct;
        if (_resetAnalysisOnEndProduct)
        {
            await ExecuteSharedFunction(
                SharedFunction.FormulaSetCalculateAnalysisOption,
                SelectedProduct,
                new FunctionArgument
                {
                    Bool = false
                });
        }

        // Cleared before the fetch, so a later selection of this same product is skipped until the
        // shared state marks the configuration changed again.
        _sharedState.IsReportConfigurationChanged = false;

        // Filled only on the item-report path; every other outcome publishes it empty.
        var reports = new NorrorelCompositeReport();

        var postProcessingReportConfiguration = await ApiClient.Get<Bestmix.Domain.DomainObjects.Configuration>(row.ReportConfigurationId.Value);

        // Without both domain type names the configuration cannot be shown; Reports is then set to
        // an empty composite report for the newly selected product.
        if (postProcessingReportConfiguration?.DomainTypeName == null || postProcessingReportConfiguration.DomainType2Name == null)
        {
            Reports = reports;
            return;
        }

        // The entity ids of the selections' first object collection are the report definition ids
        // to load.
        var ids = postProcessingReportConfiguration.Selections.ObjectCollection1.EntityIds;

        if (ids.Any())
        {
            // One batch call fetches all the report definitions. The JSON result is keyed by Id,
            // and ToDictionary throws if two definitions share an Id.
            var objects = await ExecuteFunction(NorrorelApiFunction.BatchGetByIds, new ReportDefinition(), new FunctionArgument().WithIntList(ids));

            var reportDefinitions = objects.Result.Json.FromJson<List<ReportDefinition>>().ToDictionary(x => x.Id);
            // Holds only the selected product's id, so the Count > 1 argument passed last to the
            // helper is false here.
            var currentReportDefinNames = new List<int?> { SelectedProduct.Id };

            // Report definitions are added only for item-report configurations; for other
            // configuration types, Reports stays empty.
            var currentReportHasOneReportDefinition = postProcessingReportConfiguration.ConfigurationTypeName == BestmixConfigurationType.ItemReport.Name;
            if (currentReportHasOneReportDefinition)
            {
                await FrontEndReportHelper.AddReportDefinition(
                    this,
                    reports,
                    postProcessingReportConfiguration,
                    ids,
                    reportDefinitions,
                    currentReportDefinNames,
                    _sharedState,
                    currentReportDefinNames.Count > 1);
            }
        }

        // Assigning the newly built composite raises the Reports change that refreshes the
        // preview.
        Reports = reports;
    }

    #endregion
}
