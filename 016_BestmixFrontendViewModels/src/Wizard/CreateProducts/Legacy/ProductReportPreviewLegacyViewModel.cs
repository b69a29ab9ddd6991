/*
 * Drives a wizard page that previews reports for the products in the shared post-processing rows
 * that have a report configuration. The products grid lists only those rows, read live from the
 * shared state. Activating the page, or changing the grid selection, calls SelectedProductChanged.
 * That method loads the row's configuration, fetches its report definitions in one batch and
 * rebuilds Reports. While a product is shown, its analysis-on-end-product option is switched off
 * through a shared function. The option is switched back on when another product is selected or
 * the page is left. The view switches to multi view when more than one row has a configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.WizardEx;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Reporting;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos.PostProcessing;
using Bestmix.Frontend.ViewModels.Helpers;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Wizard.CreateProducts.Legacy
{
    [UseViewFrom(typeof(ProductReportPreviewViewModel))]
    public class ProductReportPreviewLegacyViewModel
        : WizardExPageViewModelBase, ICanHaveMultipleViews
    {
        /// <summary>
        /// State shared with the other wizard pages. It supplies the rows and the
        /// IsReportConfigurationChanged flag, which this page clears after it reloads reports.
        /// </summary>
        private readonly ISharedCreateLegacyProducts _sharedState;

        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_ReportPreview;


        private NorrorelGridContext<PostProcessingReportConfigurationRow> _productsGridContext;
        public NorrorelGridContext<PostProcessingReportConfigurationRow> ProductsGridContext
        {
            get => _productsGridContext;
            set
            {
                if (Equals(_productsGridContext, value)) return;
                _productsGridContext = value;
                OnPropertyChanged(nameof(ProductsGridContext));
            }
        }

        private NorrorelCompositeReport _reports;

        public NorrorelCompositeReport Reports
        {
            get => _reports;
            set
            {
                if (Equals(_reports, value)) return;
                _reports = value;
                OnPropertyChanged(nameof(Reports));
            }
        }

        private Product _selectedProduct;
        public Product SelectedProduct
        {
            get => _selectedProduct;
            set
            {
                if (Equals(_selectedProduct, value)) return;
                _selectedProduct = value;
                // SelectedProductToken has no setter because it is computed from SelectedProduct,
                // so its change is raised here as well.
                OnPropertyChanged(nameof(SelectedProductToken));
                OnPropertyChanged(nameof(SelectedProduct));
            }
        }
        public NorrorelTranslateToken SelectedProductToken => NorrorelTranslateToken.FromText(BestmixDomainType.Product.TranslateToken.TokenTranslatedValue, " - ", SelectedProduct?.DisplayValue);

        public NorrorelUserSettingKey LayoutControlWithProductsGridUserSettingKey =>
            UserSettingKey.CP_ProductReportPreviewStep_LayoutControlWithProductsGrid;

        private IControlUserSetting _layoutControlWithProductsGridUserSetting;
        public IControlUserSetting LayoutControlWithProductsGridUserSetting
        {
            get => _layoutControlWithProductsGridUserSetting;
            set
            {
                if (Equals(_layoutControlWithProductsGridUserSetting, value)) return;
                _layoutControlWithProductsGridUserSetting = value;
                OnPropertyChanged(nameof(LayoutControlWithProductsGridUserSetting));
            }
        }

        public NorrorelUserSettingKey ReportPreviewZoomUserSettingKey =>
            UserSettingKey.CP_ProductReportPreviewStep_PreviewZoom;

        private IControlUserSetting _reportPreviewZoomUserSetting;
        public IControlUserSetting ReportPreviewZoomUserSetting
        {
            get => _reportPreviewZoomUserSetting;
            set
            {
                if (Equals(_reportPreviewZoomUserSetting, value)) return;
                _reportPreviewZoomUserSetting = value;
                OnPropertyChanged(nameof(ReportPreviewZoomUserSetting));
            }
        }

        /// <summary>
        /// Starts in single view. OnActivated picks the real view once the number of configured
        /// rows is known.
        /// </summary>
        private string _currentView = EProductsView.SingleView.ToString();

        public string CurrentView
        {
            get => _currentView;
            set
            {
                // Ordinal comparison means that assigning the same view name again raises no
                // change notification.
                if (string.Equals(_currentView, value, StringComparison.Ordinal)) return;
                _currentView = value;
                OnPropertyChanged(nameof(CurrentView));
            }
        }

        /// <summary>
        /// Exposes the base class Views through the interface, typed as an object dictionary.
        /// </summary>
        IDictionary<object, object> ICanHaveMultipleViews.Views => Views;

        public ProductReportPreviewLegacyViewModel(ISharedCreateLegacyProducts sharedState)
        {
            _sharedState = sharedState;
            Header = BestmixToken.Navigation_ReportPreview;
        }

        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            // Both settings are stored under the CreateProducts category, using the names of the
            // step-specific keys as their keys.
            LayoutControlWithProductsGridUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(
                NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.CreateProducts,
                    LayoutControlWithProductsGridUserSettingKey.Name));

            ReportPreviewZoomUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(
                NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.CreateProducts,
                    ReportPreviewZoomUserSettingKey.Name));

            CreateAndSetProductsGridContext();

            // Because DynamicItems is a delegate, the filter runs against the shared rows each
            // time the grid asks for items. Rows configured after initialization therefore show up
            // without rebuilding the grid context.
            ProductsGridContext.DynamicItems = () => _sharedState.PostProcessingReportConfigurationRows.Where(x => x.ReportConfigurationId != null);
        }

        public override async Task OnActivated()
        {
            await base.OnActivated();

            // Loads reports for the first configured row. If no row has a configuration, null is
            // passed, nothing happens, and Reports keeps its earlier value.
            await SelectedProductChanged(_sharedState.PostProcessingReportConfigurationRows.FirstOrDefault(x => x.ReportConfigurationId != null));

            if (ProductsGridContext != null)
            {
                // The grid is pointed at the same first configured row, both as its current item
                // and in its selection list.
                ProductsGridContext.SelectedItem =
                    _sharedState.PostProcessingReportConfigurationRows.FirstOrDefault(x =>
                        x.ReportConfigurationId != null);

                ProductsGridContext.SelectedItems.Add(_sharedState.PostProcessingReportConfigurationRows
                    .FirstOrDefault(x => x.ReportConfigurationId != null));

                var numReports = _sharedState.PostProcessingReportConfigurationRows.Count(x =>
                    x.ReportConfigurationId != null);

                // For example, 2 configured rows give MultiView, while 0 or 1 give SingleView.
                CurrentView = numReports > 1
                    ? EProductsView.MultiView.ToString()
                    : EProductsView.SingleView.ToString();
            }
        }

        private void CreateAndSetProductsGridContext()
        {
            var gridContext = new NorrorelGridContext<PostProcessingReportConfigurationRow>();

            gridContext.AddFieldLabel(BestmixDomainType.Product.TranslateTokenPlural, x => x.Product.DisplayProductDetails)
                .WithWidthInStars(1)
                .WithDynamicTooltipBindingPath<PostProcessingReportConfigurationRow>(x => x.Product.DisplayValue);

            // Grid selection changes follow the same path as page activation, so reports are
            // reloaded only under the conditions checked in SelectedProductChanged.
            gridContext.SelectedItemChanged = SelectedProductChanged;

            gridContext.ShowAutoFilterRow = false;
            gridContext.ShowGridLines = false;

            gridContext.ShowColumnHeaders = false;

            ProductsGridContext = gridContext;
        }

        public override async Task<bool> OnLeave(WizardExPageDirection direction)
        {
            // Restores the option for the product still shown, since no later selection change
            // will do so once the page is left.
            if (_resetAnalysisOnEndProduct)
                await ExecuteSharedFunction(SharedFunction.FormulaSetCalculateAnalysisOption, SelectedProduct,
                    new FunctionArgument { Bool = true });

            return await base.OnLeave(direction);
        }

        /// <summary>
        /// Set to true when the shown product originally had CalculateAnalysisOnEndProduct on. That
        /// means this page turned the option off and has to turn it back on.
        /// </summary>
        private bool _resetAnalysisOnEndProduct;
        private async Task SelectedProductChanged(PostProcessingReportConfigurationRow row)
        {
            // Reloads only for a configured row that shows a different product, or when the shared
            // state reports a configuration change. Reselecting the current product otherwise does
            // nothing.
            if (row?.ReportConfigurationId != null && (SelectedProduct?.Id != row.Product.Id || _sharedState.IsReportConfigurationChanged))
            {
                // Switches the option back on for the previously shown product before the new one
                // replaces it.
                if (_resetAnalysisOnEndProduct)
                    await ExecuteSharedFunction(SharedFunction.FormulaSetCalculateAnalysisOption, SelectedProduct,
                        new FunctionArgument { Bool = true });

                SelectedProduct = row.Product;
                // Read after the assignment, so the flag reflects the newly selected product.
                _resetAnalysisOnEndProduct = SelectedProduct.CalculateAnalysisOnEndProduct;

                // Switches the option off while this product is previewed.
                if (_resetAnalysisOnEndProduct)
                    await ExecuteSharedFunction(SharedFunction.FormulaSetCalculateAnalysisOption, SelectedProduct,
                        new FunctionArgument { Bool = false });

                // Cleared here so that selecting the same product again does not trigger another
                // reload.
                _sharedState.IsReportConfigurationChanged = false;

                // A fresh composite report is built on every reload. It is assigned even when no
                // definitions are added, which clears the preview.
                var reports = new NorrorelCompositeReport();

                var configuration = await ApiClient.Get<Configuration>(row.ReportConfigurationId.Value);

                // Reports are only built when both domain types of the configuration are set;
                // otherwise Reports is set to an empty composite report.
                if (configuration?.DomainTypeName != null && configuration.DomainType2Name != null)
                {
                    // These ids are used as report definition ids in the batch request below.
                    var entityIds = configuration.Selections.ObjectCollection1.EntityIds;

                    if (entityIds.Any())
                    {
                        var reportDefinitions = await ExecuteFunction(NorrorelApiFunction.BatchGetByIds, new ReportDefinition(), new FunctionArgument()
                            .WithIntList(entityIds));

                        // The batch result is JSON that is deserialized and keyed by Id.
                        // ToDictionary throws if two definitions share an Id.
                        var reportDefinitionDict =
                            reportDefinitions.Result.Json.FromJson<List<ReportDefinition>>().ToDictionary(x => x.Id);

                        // Only the selected product is listed, so the final argument
                        // domainObjectIds.Count > 1 evaluates to false here.
                        var domainObjectIds = new List<int?>
                        {
                            SelectedProduct.Id,
                        };

                        // Definitions are added only for item-report configurations. Any other
                        // configuration type leaves the composite report empty.
                        if (configuration.ConfigurationTypeName == BestmixConfigurationType.ItemReport.Name)
                            await FrontEndReportHelper.AddReportDefinition(this, reports, configuration, entityIds,
                                reportDefinitionDict, domainObjectIds, _sharedState, domainObjectIds.Count > 1);
                    }
                }

                // reports is always a new instance, so the setter's equality check passes and a
                // change notification is raised on every reload.
                Reports = reports;
            }
        }
    }
}
