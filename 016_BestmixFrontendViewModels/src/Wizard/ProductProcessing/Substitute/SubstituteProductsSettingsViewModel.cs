/*
 * Settings page of the substitute products wizard, reusing the settings view and editor of the
 * generic configuration wizard. It reloads the settings editor from the shared configuration when
 * an earlier page flagged changes. It validates the chosen post-processing configuration and
 * recalculation options, and it caches the post-processing configuration and its report
 * configuration in the shared state.
 */
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Attributes;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.ProductProcessing.Substitute
{
    [UseViewFromAttribute(typeof(SettingsViewModel))]
    public class SubstituteProductsSettingsViewModel : SettingsViewModel
    {
        public SubstituteProductsSettingsViewModel(ISharedConfiguration sharedState) : base(sharedState, BestmixToken.UiLabel_Settings) { }

        public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_Settings;

        public override async Task OnActivated()
        {
            if (SharedState.HasPendingChanges)
            {
                // The editor is pointed at the shared configuration and re-initialized so it shows
                // values changed elsewhere in the wizard.
                ConfigurationSettingsViewModel.Entity = SharedState.Configuration;
                await ConfigurationSettingsViewModel.OnInitialized();
                SharedState.HasPendingChanges = false;
            }
        }

        public override async Task<bool> EvaluatePage()
        {
            await base.EvaluatePage();
            // Errors from the base evaluation are discarded, so only this page's own messages
            // remain.
            Errors.Clear();
            // A post-processing recipes configuration must be chosen and readable in every case.
            var isOk = SharedState.Configuration.Settings.PostProcessingRecipesConfigurationId.HasValue &&
                SharedState.Configuration.Settings.PostProcessingRecipesConfiguration.HasReadPermission;
            // Error messages are added only inside this branch; when neither flag is set, a
            // missing post-processing configuration makes the page invalid without an error text.
            if (SharedState.Configuration.Settings.UpdateRecalculatePrices || SharedState.Configuration.Settings.UpdateRecalculateAnalysis)
            {
                var atLeastOneActionIsMissing = false;
                if (SharedState.Configuration.Settings.UpdateRecalculatePrices)
                {
                    if (!SharedState.Configuration.Settings.UpdateIngredientPricelistId.HasValue ||
                        !SharedState.Configuration.Settings.UpdateIngredientPricelist.HasReadPermission)
                    {
                        isOk = false;
                    }

                    if (SharedState.Configuration.Settings.RecursiveUpdateRecalculateRecipePrices)
                    {
                        if (!SharedState.Configuration.Settings.RecursiveUpdateRecipePricelistId.HasValue ||
                            !SharedState.Configuration.Settings.RecursiveUpdateRecipePricelist.HasReadPermission)
                        {
                            isOk = false;
                        }
                    }

                    // Recalculating prices alone is not enough. For example, with prices on but
                    // recursive recipe prices, premix ingredient prices and analysis all off, the
                    // page fails with the "at least one more action" message.
                    if (!SharedState.Configuration.Settings.RecursiveUpdateRecalculateRecipePrices &&
                        !SharedState.Configuration.Settings.RecursiveUpdateRecalculatePremixIngredientPrices &&
                        !SharedState.Configuration.Settings.UpdateRecalculateAnalysis)
                    {
                        isOk = false;
                        atLeastOneActionIsMissing = true;
                    }
                }

                if (!isOk)
                {
                    // The missing-action message takes precedence over the required-fields message
                    // when both problems exist.
                    if (atLeastOneActionIsMissing)
                    {
                        Errors.Add(BestmixToken.ErrMsg_YouNeedToSelectAtLeastOneMoreAction);
                    }
                    else
                    {
                        Errors.Add(BestmixToken.UILabel_FillInRequiredFields);
                    }
                }
            }

            return isOk;
        }

        public override async Task UpdateState()
        {
            // Refreshes the cached post-processing and report configurations before leaving the
            // page.
            await UpdatePostProcessingConfiguration();
        }

        private async Task UpdatePostProcessingConfiguration()
        {
            // Assumes the shared state is a SharedSubstituteProductInfo, which holds the cached
            // configurations.
            var sharedState = (SharedState as SharedSubstituteProductInfo);
            var postProcessingConfigurationId = sharedState.Configuration.Settings.PostProcessingRecipesConfigurationId;
            if (postProcessingConfigurationId.HasValue)
            {
                var currentPostProcessingConfigurationId = sharedState.PostProcessingConfiguration?.Id;
                // The server is called only when the chosen id differs from the cached one. For
                // example, with id 5 cached and 7 chosen, configuration 7 is fetched; an unchanged
                // id keeps both caches as they are.
                if (currentPostProcessingConfigurationId != postProcessingConfigurationId.Value)
                {
                    sharedState.PostProcessingConfiguration = await ApiClient.Get<Bestmix.Domain.DomainObjects.Configuration>(postProcessingConfigurationId.Value);
                    var currentReportconfigurationId = sharedState.ReportConfiguration?.Id;
                    var postProcessingConfigurationReportId = sharedState.PostProcessingConfiguration.Settings.ReportConfigurationId;
                    // The report configuration is reloaded only when its id differs from the
                    // cached one; if the new id is null, the report cache becomes null.
                    if (currentReportconfigurationId != postProcessingConfigurationReportId)
                    {
                        var newReportConfigurationId = (await ApiClient.Get<Bestmix.Domain.DomainObjects.Configuration>(postProcessingConfigurationId.Value)).Settings.ReportConfigurationId;
                        sharedState.ReportConfiguration = newReportConfigurationId.HasValue ?
                            await ApiClient.Get<Bestmix.Domain.DomainObjects.Configuration>(newReportConfigurationId.Value)
                            : null;
                    }
                }
            }
            else
            {
                // Without a post-processing configuration, both caches are cleared so later pages
                // do not use stale configurations.
                sharedState.ReportConfiguration = null;
                sharedState.PostProcessingConfiguration = null;
            }
        }
    }
}
