/*
 * A wizard page where the user picks a report configuration for each product whose post-processing
 * action generates reports. It also keeps a separate preview page in the wizard only while at
 * least one row may need a preview. On first initialization, or before a fast finish, it builds
 * one row per report-generating main- and sub-level action into shared state. It then fetches
 * those configurations by id in one call and caches them in a dictionary. The grid reads the rows
 * live from shared state, each grid selection updates the cache and preview registration, and
 * EvaluatePage validates the rows against the cache.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Dtos.PostProcessing;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Dtos.PostProcessing;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Wizard.CreateProducts;

public class SelectReportConfigurationViewModel : WizardExPageViewModelBase
{
    private readonly ISharedCreateProducts _sharedState;

    /// <summary>
    /// Set only when the preview page is unregistered, and handed back to RegisterPage with its own
    /// PageIndex to restore it.
    /// </summary>
    private ProductReportPreviewViewModel _previewViewModel;

    private NorrorelGridContext<PostProcessingReportConfigurationRow> _reportConfigurationGridContext;

    /// <summary>
    /// Lets OnInitialized and OnBeforeTryFinishFast build the rows once, so returning to this page
    /// does not clear the user's selections.
    /// </summary>
    private bool _reportConfigRowsInitialized;

    public SelectReportConfigurationViewModel(ISharedCreateProducts sharedState)
    {
        _sharedState = sharedState;

        Header = BestmixToken.UILabel_SelectTheItems.WithParamsToLower(DisplayToken);
    }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_ReportConfiguration;

    public NorrorelGridContext<PostProcessingReportConfigurationRow> ReportConfigurationGridContext
    {
        get => _reportConfigurationGridContext;
        set
        {
            if (Equals(_reportConfigurationGridContext, value)) return;
            _reportConfigurationGridContext = value;
            OnPropertyChanged(nameof(ReportConfigurationGridContext));
        }
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        // Ensure that the main and sub rows are generated, as this isnt the case for "fast"-production.
        if (!_reportConfigRowsInitialized)
        {
            await PopulatePostProcessingReportConfigurationRows();
            _reportConfigRowsInitialized = true;
        }

        // The grid context is rebuilt on every initialization, which also re-reads the list of
        // selectable configurations.
        ReportConfigurationGridContext = await CreateReportConfigurationGridContext();

        NotifyOfPropertyChange(() => _sharedState.PostProcessingReportConfigurationRows);
    }

    private async Task<NorrorelGridContext<PostProcessingReportConfigurationRow>> CreateReportConfigurationGridContext()
    {
        var ctx = new NorrorelGridContext<PostProcessingReportConfigurationRow>();
        ctx.AddFieldLabel(BestmixDomainType.Product.TranslateTokenPlural, x => x.Product.DisplayProductReportConfig)
            .WithDynamicTooltipBindingPath<PostProcessingReportConfigurationRow>(x => x.Product.DisplayValue);

        // The lookup offers only configurations whose composed type is ItemReportProducts.
        var configurations = await ApiClient.GetListObjects<ListConfiguration>(ApiFilter.ForField(
            nameof(Configuration.ConfigurationComposedTypeName),
            BestmixConfigurationComposedType.ItemReportProducts.Name));

        ctx.AddFieldForeignKeyLookup(this, BestmixToken.Field_ReportConfiguration, 
            x => x.ReportConfiguration, 
            configurations, SelectReportConfiguration);

        // A delegate rather than a copied list, so the grid always shows the current contents of
        // the shared row collection.
        ctx.DynamicItems = () => _sharedState.PostProcessingReportConfigurationRows;

        return ctx;
    }

    private async Task SelectReportConfiguration(PostProcessingReportConfigurationRow row, ListConfiguration config)
    {
        // A null config clears the row's selection; the fetch below is then skipped, but the
        // preview check still runs.
        row.ReportConfigurationId = config?.Id;
        _sharedState.IsReportConfigurationChanged = true;

        // Only uncached ids are fetched, so the Add calls below do not meet an id already in the
        // dictionary.
        if (row.ReportConfigurationId.HasValue && !_sharedState.ReportConfigurations.ContainsKey(row.ReportConfigurationId.Value))
        {
            var response = await ExecuteFunction(ApiFunction.GetConfigurationsById, new Configuration(),
                new FunctionArgument().WithIntList([row.ReportConfigurationId.Value]));

            var configs = response.Result.Json.FromJson<List<Configuration>>();

            configs.ForEach(c => _sharedState.ReportConfigurations.Add(c.Id, c));
        }

        await SwitchReportPreview();
    }

    private async Task PopulatePostProcessingReportConfigurationRows()
    {
        // Cleared first so a rebuild replaces rows instead of appending duplicates.
        _sharedState.PostProcessingReportConfigurationRows.Clear();

        var reportConfigsUsed = new HashSet<int>();
        foreach (var actionRow in _sharedState.MainLevelActionRows.Where(x => x.GenerateReports))
        {
            PopulateRow(actionRow);
        }

        foreach (var actionRow in _sharedState.SubLevelActionRows.Where(x => x.GenerateReports))
        {
            PopulateRow(actionRow);
        }

        void PopulateRow(PostProcessingActionRow actionRow)
        {
            // Looks for a product with the action's master id first, then falls back to an
            // included sub-product by formula id; Single throws when no sub-product or more than
            // one matches.
            var product = _sharedState.Entity.Products.SingleOrDefault(x => x.ProductMasterId == actionRow.ProductMasterId) 
                          ?? _sharedState.Entity.IncludedSubProducts.Single(x => x.Id == actionRow.FormulaId);

            var config = _sharedState.ProductMasterConfigurations.FirstOrDefault(x => x.Id == actionRow.ConfigurationId);

            var row = new PostProcessingReportConfigurationRow
            {
                Product = product,
                ReportConfigurationId = config?.Settings.ReportConfiguration?.HasReadPermission == true 
                    ? config?.Settings.ReportConfigurationId 
                    : null,
            };

            if (row.ReportConfigurationId.HasValue)
            {
                // The HashSet keeps each id once, so rows sharing a configuration cause a single
                // entry in the batch request.
                reportConfigsUsed.Add(row.ReportConfigurationId.Value);
            }

            _sharedState.PostProcessingReportConfigurationRows.Add(row);
        }

        var response = await ExecuteFunction(ApiFunction.GetConfigurationsById, new Configuration(),
            new FunctionArgument().WithIntList(reportConfigsUsed));

        var configurations = response.Result.Json.FromJson<List<Configuration>>();

        // Replaces the whole cache, so it holds exactly the preselected configurations after a
        // rebuild.
        _sharedState.ReportConfigurations = configurations.ToDictionary(c => c.Id);

        await SwitchReportPreview();
    }

    private async Task SwitchReportPreview()
    {
        // A row needs a preview unless it has a cached configuration with ShowReportPreview turned
        // off; rows with no selection count as needing one. For example, one row whose
        // configuration hides the preview plus one row with no selection still registers the page.
        // Registration happens on the first such row, and the method returns there.
        foreach (var postProcessingReportConfigurationRow in _sharedState.PostProcessingReportConfigurationRows)
        {
            if (postProcessingReportConfigurationRow.ReportConfigurationId.HasValue &&
                _sharedState.ReportConfigurations.TryGetValue(postProcessingReportConfigurationRow.ReportConfigurationId.Value, out var config) 
                && !config.Settings.ShowReportPreview)
            {
                continue;
            }

            if (!Wizard.HasPage<ProductReportPreviewViewModel>())
            {
                await Wizard.RegisterPage(_previewViewModel, _previewViewModel.PageIndex);
            }

            return;
        }

        // Reached only when every row has a cached configuration that hides the preview, or when
        // there are no rows.
        if (Wizard.HasPage<ProductReportPreviewViewModel>())
        {
            _previewViewModel = await Wizard.UnregisterPage<ProductReportPreviewViewModel>();
        }
    }

    public override async Task<bool> OnBeforeTryFinishFast()
    {
        await base.OnBeforeTryFinishFast();

        // A fast finish can skip OnInitialized, so the rows may not exist yet.
        if (!_reportConfigRowsInitialized)
        {
            await PopulatePostProcessingReportConfigurationRows();
            _reportConfigRowsInitialized = true;
        }

        return true;
    }

    public override async Task<bool> EvaluatePage()
    {
        // Evaluation has to be skipped when going backwards and no configuration is initialized yet 
        if (Wizard.CurrentPage.PageIndex < PageIndex && _sharedState.HasComplianceStep && !_sharedState.ComplianceIsInitialized)
        {
            return false;
        }

        // Errors from an earlier evaluation are cleared so only this run's result is shown.
        Errors.Clear();

        // All returns true on an empty collection, so having no rows also reports a missing
        // selection.
        if (_sharedState.PostProcessingReportConfigurationRows.All(x => !x.ReportConfigurationId.HasValue))
        {
            Errors.Add(BestmixToken.UILabel_YouNeedToSelectAReportConfiguration);
            return false;
        }

        foreach (var production in _sharedState.PostProcessingReportConfigurationRows)
        {
            if (production.ReportConfigurationId.HasValue)
            {
                // The indexer expects every selected id to be cached, which
                // PopulatePostProcessingReportConfigurationRows and SelectReportConfiguration
                // maintain.
                Configuration config = _sharedState.ReportConfigurations[production.ReportConfigurationId.Value];

                // A configuration must list at least one report definition, and at least one of
                // them must be readable by the user; both failures show the same message.
                if (config.Selections.ObjectCollection1.EntityIds.IsNullOrEmpty())
                {
                    Errors.Add(BestmixToken.UILabel_YouNeedAtLeastOneReportDefinition);
                    return false;
                }

                if (!config.Selections.ObjectCollection1.ListObjects.Any(l => l.HasReadPermission))
                {
                    Errors.Add(BestmixToken.UILabel_YouNeedAtLeastOneReportDefinition);
                    return false;
                }
            }
        }

        await Task.CompletedTask;
        return true;
    }
}
