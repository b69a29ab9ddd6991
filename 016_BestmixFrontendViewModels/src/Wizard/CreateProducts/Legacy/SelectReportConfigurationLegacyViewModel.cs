/*
 * Builds the report-configuration step of the legacy product creation wizard: one grid row per
 * product whose post-processing action generates reports, each row picking a report configuration
 * through a lookup. The rows and a cache of full configurations keyed by id live in the shared
 * wizard state, so other pages see the same selections. Rows are built once, on first
 * initialization or on a fast finish, and each later change re-runs SwitchReportPreview, which
 * adds or removes the report preview page. EvaluatePage blocks progress until at least one row has
 * a configuration and every chosen configuration has a readable report definition.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.PostProcessing;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Dtos.PostProcessing;

namespace Bestmix.Frontend.ViewModels.Wizard.CreateProducts.Legacy
{
    [UseViewFrom(typeof(SelectReportConfigurationViewModel))]
    public class SelectReportConfigurationLegacyViewModel : WizardExPageViewModelBase
    {
        /// <summary>
        /// State shared with the other legacy wizard pages: action rows, the entity, product master
        /// configurations, report rows and the configuration cache.
        /// </summary>
        private readonly ISharedCreateLegacyProducts _sharedState;
        /// <summary>
        /// Set from UnregisterPage, so the same preview page instance can be registered again at
        /// its own PageIndex.
        /// </summary>
        private ProductReportPreviewLegacyViewModel _previewViewModel;

        public SelectReportConfigurationLegacyViewModel(ISharedCreateLegacyProducts sharedState)
        {
            _sharedState = sharedState;
            this.Header = BestmixToken.UILabel_SelectTheItems.WithParamsToLower(DisplayToken);
        }

        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_ReportConfiguration;

        private NorrorelGridContext<PostProcessingReportConfigurationRow> _reportConfigurationGridContext;
        public NorrorelGridContext<PostProcessingReportConfigurationRow> ReportConfigurationGridContext
        {
            get { return _reportConfigurationGridContext; }
            set
            {
                // Skips the change notification when the same context is assigned again.
                if (Equals(_reportConfigurationGridContext, value))
                {
                    return;
                }
                _reportConfigurationGridContext = value;
                this.OnPropertyChanged(nameof(ReportConfigurationGridContext));
            }
        }

        /// <summary>
        /// Keeps the rows from being rebuilt when the page is shown again, which would discard the
        /// user's choices.
        /// </summary>
        private bool _reportConfigRowsInitialized = false;

        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            if (!_reportConfigRowsInitialized)
            {
                await this.PopulatePostProcessingReportConfigurationRows();
                _reportConfigRowsInitialized = true;
            }

            // The grid context is rebuilt on every initialization, but the rows it shows stay the
            // same shared list.
            ReportConfigurationGridContext = await CreateReportConfigurationGridContext();
            this.NotifyOfPropertyChange(() => _sharedState.PostProcessingReportConfigurationRows);
        }

        private async Task<NorrorelGridContext<PostProcessingReportConfigurationRow>> CreateReportConfigurationGridContext()
        {
            var ctx = new NorrorelGridContext<PostProcessingReportConfigurationRow>();

            // The label column shows the product's report text, and its tooltip binds to the
            // product's DisplayValue.
            ctx.AddFieldLabel(BestmixDomainType.Product.TranslateTokenPlural, x => x.Product.DisplayProductReportConfig)
                .WithDynamicTooltipBindingPath<PostProcessingReportConfigurationRow>(x => x.Product.DisplayValue);

            // Offers only configurations of the ItemReportProducts composed type; forceRefetch
            // false lets an earlier fetched list be reused.
            var configs = await ApiClient.GetListObjects<ListConfiguration>(ApiFilter.ForField(nameof(ListConfiguration.ConfigurationComposedTypeName), BestmixConfigurationComposedType.ItemReportProducts.Name), forceRefetch: false);

            ctx.AddFieldForeignKeyLookup(
                this,
                BestmixToken.Field_ReportConfiguration,
                x => x.ReportConfiguration,
                configs,
                SelectReportConfiguration,
                false);

            // A delegate rather than a copy, so the grid always reads the current shared list,
            // even after it is repopulated.
            ctx.DynamicItems = () => _sharedState.PostProcessingReportConfigurationRows;
            return ctx;
        }

        /// <summary>
        /// Runs when a lookup value is picked; a cleared lookup gives a null config and leaves the
        /// row without a configuration.
        /// </summary>
        private async Task SelectReportConfiguration(PostProcessingReportConfigurationRow row, ListConfiguration config)
        {
            row.ReportConfigurationId = config?.Id;
            this._sharedState.IsReportConfigurationChanged = true;

            // The full configuration is fetched only when it is not cached yet, because
            // EvaluatePage and SwitchReportPreview read settings and selections from the cache.
            if (row.ReportConfigurationId.HasValue && !this._sharedState.ReportConfigurations.ContainsKey(row.ReportConfigurationId.Value))
            {
                var result = await this.ExecuteFunction(
                    ApiFunction.GetConfigurationsById,
                    new Configuration(),
                    new FunctionArgument().WithIntList([row.ReportConfigurationId.Value]));

                var configs = result.Result.Json.FromJson<List<Configuration>>();
                configs.ForEach(c => this._sharedState.ReportConfigurations.Add(c.Id, c));
            }

            // A new choice can change whether any row still wants a preview.
            await this.SwitchReportPreview();
        }

        /// <summary>
        /// Rebuilds the rows from main-level action rows first, then sub-level ones, collects their
        /// distinct default configuration ids, and loads those configurations in one call.
        /// </summary>
        private async Task PopulatePostProcessingReportConfigurationRows()
        {
            this._sharedState.PostProcessingReportConfigurationRows.Clear();
            HashSet<int> reportConfigsUsed = new HashSet<int>();

            foreach (var actionRow in this._sharedState.MainLevelActionRows.Where(x => x.GenerateReports))
            {
                AddRow(actionRow);
            }

            foreach (var actionRow in this._sharedState.SubLevelActionRows.Where(x => x.GenerateReports))
            {
                AddRow(actionRow);
            }

            var result = await this.ExecuteFunction(
                ApiFunction.GetConfigurationsById,
                new Configuration(),
                new FunctionArgument().WithIntList(reportConfigsUsed));

            // Replaces the whole cache, so only configurations used as defaults stay after a
            // rebuild.
            this._sharedState.ReportConfigurations =
                result.Result.Json.FromJson<List<Configuration>>()
                    .ToDictionary(c => c.Id);

            await SwitchReportPreview();

            void AddRow(PostProcessingActionRow actionRow)
            {
                // A main product is matched by ProductMasterId; otherwise the row must belong to
                // exactly one included sub-product with that FormulaId, or Single throws.
                var product = this._sharedState.Entity.Products.SingleOrDefault(x => x.ProductMasterId == actionRow.ProductMasterId)
                              ?? this._sharedState.Entity.IncludedSubProducts.Single(x => x.Id == actionRow.FormulaId);

                var config = this._sharedState.ProductMasterConfigurations.FirstOrDefault(x => x.Id == actionRow.ConfigurationId);

                var row = new PostProcessingReportConfigurationRow
                {
                    Product = product,
                    ReportConfigurationId =  config?.Settings.ReportConfiguration?.HasReadPermission == true ? config?.Settings.ReportConfigurationId : null
                };

                if (row.ReportConfigurationId.HasValue)
                {
                    reportConfigsUsed.Add(row.ReportConfigurationId.Value);
                }

                this._sharedState.PostProcessingReportConfigurationRows.Add(row);
            }
        }

        /// <summary>
        /// The preview page is kept if any row has no configuration, has one missing from the
        /// cache, or has one with ShowReportPreview set. Example: two rows whose cached
        /// configurations both have ShowReportPreview false finish the loop, so the preview page is
        /// unregistered.
        /// </summary>
        private async Task SwitchReportPreview()
        {

            foreach (var row in this._sharedState.PostProcessingReportConfigurationRows)
            {
                if (row.ReportConfigurationId.HasValue)
                {
                    if (this._sharedState.ReportConfigurations.TryGetValue(row.ReportConfigurationId.Value, out var config) && !config.Settings.ShowReportPreview)
                    {
                        continue;
                    }
                }

                // Registers the preview page only when it is absent, so repeated calls do not add
                // it twice.
                if (!this.Wizard.HasPage<ProductReportPreviewLegacyViewModel>())
                {
                    await this.Wizard.RegisterPage(this._previewViewModel, this._previewViewModel.PageIndex);
                }

                return;
            }

            if (this.Wizard.HasPage<ProductReportPreviewLegacyViewModel>())
            {
                var unregistered = await this.Wizard.UnregisterPage<ProductReportPreviewLegacyViewModel>();
                this._previewViewModel = unregistered;
            }
        }

        /// <summary>
        /// A fast finish can skip this page, so the rows and cache are built here if OnInitialized
        /// never ran.
        /// </summary>
        public override async Task<bool> OnBeforeTryFinishFast()
        {
            await base.OnBeforeTryFinishFast();

            if (!_reportConfigRowsInitialized)
            {
                await this.PopulatePostProcessingReportConfigurationRows();
                _reportConfigRowsInitialized = true;
            }

            return true;
        }

        public override async Task<bool> EvaluatePage()
        {
            // While the user is still on an earlier page and the compliance step has not been
            // initialized, the page is reported invalid without adding any error.
            if (base.Wizard.CurrentPage.PageIndex < PageIndex
               && _sharedState.HasComplianceStep
               && !_sharedState.ComplianceIsInitialized)
            {
                return false;
            }

            this.Errors.Clear();
            // All is true on an empty list, so having no report rows at all also raises this
            // error.
            if (this._sharedState.PostProcessingReportConfigurationRows.All(x => !x.ReportConfigurationId.HasValue))
            {
                this.Errors.Add(BestmixToken.UILabel_YouNeedToSelectAReportConfiguration);
                return false;
            }

            foreach (var row in this._sharedState.PostProcessingReportConfigurationRows)
            {
                if (row.ReportConfigurationId.HasValue)
                {
                    // The indexer needs the configuration in the cache, which
                    // PopulatePostProcessingReportConfigurationRows or SelectReportConfiguration
                    // has filled.
                    var config = this._sharedState.ReportConfigurations[row.ReportConfigurationId.Value];
                    if (config.Selections.ObjectCollection1.EntityIds.IsNullOrEmpty())
                    {
                        this.Errors.Add(BestmixToken.UILabel_YouNeedAtLeastOneReportDefinition);
                        return false;
                    }

                    // Report definitions exist but none can be read by the user, which counts the
                    // same as having none.
                    if (!config.Selections.ObjectCollection1.ListObjects.Any(l => l.HasReadPermission))
                    {
                        this.Errors.Add(BestmixToken.UILabel_YouNeedAtLeastOneReportDefinition);
                        return false;
                    }
                }
            }

            await Task.CompletedTask;
            return true;
        }
    }
}
