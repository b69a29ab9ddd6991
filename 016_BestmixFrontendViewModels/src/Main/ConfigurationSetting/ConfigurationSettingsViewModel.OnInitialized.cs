/*
 * Works out which kind of configuration the edited Configuration entity is by comparing its
 * ConfigurationTypeName, ConfigurationComposedTypeName and DomainType names against named
 * constants, giving one boolean flag per kind. If no supported kind matches, it clears the tab
 * contexts and stops. Otherwise it builds the form and grid contexts for each matching kind, fills
 * defaults from user settings, and replays change handlers for options that are already stored.
 * The kind checks are separate if statements, not an else chain, so when several flags are true
 * every matching block runs and the last SelectedTabIndex assignment wins. It then derives the tab
 * visibility flags, applies overrides from a shared multiblend prices state, and removes or hides
 * blocked list objects depending on whether the wizard opened the view.
 */
using System;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Business.Helpers;
using Bestmix.ImportExport.Business.Helpers;
using Bestmix.Domain.DomainTypes;
using Bestmix.Frontend.ViewModels.Helpers;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.NorrorelEnums;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Bestmix.Frontend.ViewModels.Helpers.MultiblendPricesReport;
using Newtonsoft.Json;
using Norrorel.Framework.Cloning;

namespace Bestmix.Frontend.ViewModels.Main.ConfigurationSetting;

public sealed partial class ConfigurationSettingsViewModel : EditViewModelPartBase<Configuration>
{
    /// <summary>
    /// Rebuilds all view state from Entity and its Settings. Everything below reads Entity first
    /// and derives context objects and flags from it, so Entity must be assigned before this runs.
    /// </summary>
    public override async Task OnInitialized()
    {
		// Reset before any setup so that the view model starts out not dirty. The defaults written
		// further down pass saveDirty: false, in line with this clean start.
		IsDirty = false;
        // Item, overview and flash reports count only when both DomainTypeName and DomainType2Name
        // are set. When Entity is null, each ?. comparison yields false, so this flag and most of
        // the flags below are false.
        var isReportConfiguration = (Entity?.ConfigurationTypeName == BestmixConfigurationType.ItemReport.Name ||
                                    Entity?.ConfigurationTypeName == BestmixConfigurationType.OverviewReport.Name||
                                    Entity?.ConfigurationTypeName == BestmixConfigurationType.FlashReport.Name) &&
                                    Entity?.DomainTypeName != null && Entity?.DomainType2Name != null;
        // Ingredient analysis batch processing needs exactly the Ingredient and Nutrient domain
        // pair. DomainType3Name then narrows it down further.
        var isBatchProcessingIngredientAnalysis =
            Entity?.ConfigurationTypeName == BestmixConfigurationType.BatchProcessing.Name &&
            Entity?.DomainTypeName == BestmixDomainType.Ingredient.Name &&
            Entity?.DomainType2Name == BestmixDomainType.Nutrient.Name;
        // Site and customer analysis are refinements of the flag above, never separate kinds, so
        // both imply isBatchProcessingIngredientAnalysis.
        var isBatchProcessingIngredientSiteAnalysis = isBatchProcessingIngredientAnalysis &&
                                                      Entity?.DomainType3Name == BestmixDomainType.Site.Name;
        var isBatchProcessingIngredientCustomerAnalysis = isBatchProcessingIngredientAnalysis &&
                                                          Entity?.DomainType3Name == BestmixDomainType.Customer.Name;
        // Recipe post-processing requires that no second domain type is set (null or empty). The
        // multiblend variant below does not check DomainType2Name.
        var isPostProcessingRecipe =
            Entity?.ConfigurationTypeName == BestmixConfigurationType.PostProcessing.Name &&
            Entity?.DomainTypeName == BestmixDomainType.Recipe.Name &&
            string.IsNullOrEmpty(Entity?.DomainType2Name);
        var isPostProcessingMultiblend = Entity?.ConfigurationTypeName ==
                                         BestmixConfigurationType.PostProcessingMultiblend.Name &&
                                         Entity?.DomainTypeName == BestmixDomainType.Recipe.Name;
        // Import and export count only once a DomainTypeName has been chosen. The composed type
        // then selects the sub-behaviour further down.
        var isImport = Entity?.ConfigurationTypeName == BestmixConfigurationType.Import.Name &&
                       Entity?.DomainTypeName != null;
        var isExport = Entity?.ConfigurationTypeName == BestmixConfigurationType.Export.Name &&
                       Entity?.DomainTypeName != null;
        var isBatchProcessingLotsDetail = Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingLotsDetail.Name;
        var isBatchProcessingLotsAnalysis = Entity?.ConfigurationComposedTypeName ==
                                            BestmixConfigurationComposedType.BatchProcessingLotsAnalysis.Name;
        // Recipe or ration batch processing with no second or third domain type. The
        // AssignLabelSelections composed type is excluded explicitly, so only the label-selection
        // block near the end handles it and Create() is not also run for it.
        var isBatchProcessingFormulaDetail =
            Entity?.ConfigurationTypeName == BestmixConfigurationType.BatchProcessing.Name &&
            (Entity?.DomainTypeName == BestmixDomainType.Recipe.Name ||
             Entity?.DomainTypeName == BestmixDomainType.Ration.Name) &&
            string.IsNullOrEmpty(Entity?.DomainType2Name) && string.IsNullOrEmpty(Entity?.DomainType3Name) &&
            Entity?.ConfigurationComposedTypeName !=
            BestmixConfigurationComposedType.BatchProcessingRecipesAssignLabelSelections.Name;
        // Differs from formula detail only through the Product second domain type, so the two
        // flags cannot both be true.
        var isBatchProcessingProductsDetail =
            Entity?.ConfigurationTypeName == BestmixConfigurationType.BatchProcessing.Name &&
            Entity?.DomainTypeName == BestmixDomainType.Recipe.Name &&
            Entity?.DomainType2Name == BestmixDomainType.Product.Name;
        // Requiring an empty DomainType2Name keeps ingredient analysis, which has Nutrient as its
        // second type, out of ingredient detail.
        var isBatchProcessingIngredientDetail =
            Entity?.ConfigurationTypeName == BestmixConfigurationType.BatchProcessing.Name &&
            Entity?.DomainTypeName == BestmixDomainType.Ingredient.Name &&
            string.IsNullOrEmpty(Entity?.DomainType2Name);
        var isBatchProcessingCustomerDetail =
            Entity?.ConfigurationTypeName == BestmixConfigurationType.BatchProcessing.Name &&
            Entity?.DomainTypeName == BestmixDomainType.Customer.Name &&
            string.IsNullOrEmpty(Entity?.DomainType2Name);
        var isBatchProcessingSamplesDetail = Entity?.ConfigurationComposedTypeName ==
                                             BestmixConfigurationComposedType.BatchProcessingSamplesDetail.Name;
        var isBatchProcessingProductionOrdersDetail = Entity?.ConfigurationComposedTypeName ==
                                                      BestmixConfigurationComposedType.BatchProcessingProductionOrdersDetail.Name;
        var isBatchProcessingProductsSubstitution = Entity?.ConfigurationComposedTypeName ==
                                                    BestmixConfigurationComposedType.BatchProcessingProductsSubstitution.Name;
        var isBatchProcessingProductsRefresh = Entity?.ConfigurationComposedTypeName ==
                                               BestmixConfigurationComposedType.BatchProcessingProductsRefresh.Name;
        var isBatchProcessingProductsRecursiveUpdate = Entity?.ConfigurationComposedTypeName ==
                                                       BestmixConfigurationComposedType.BatchProcessingProductsRecursiveUpdate.Name;
        var isBatchProcessingIngredientsUpdatePremixIngredients = Entity?.ConfigurationComposedTypeName ==
                                                                  BestmixConfigurationComposedType
                                                                      .BatchProcessingIngredientsUpdatePremixIngredients.Name;
        var isLivestockFeeding = Entity?.ConfigurationTypeName == BestmixConfigurationType.LivestockFeeding.Name;
        var isApproveProductionOrders = Entity?.ConfigurationComposedTypeName ==
                                        BestmixConfigurationComposedType.ApproveProductionOrders.Name;
        var isRecipePriceCalculation = Entity?.ConfigurationComposedTypeName ==
                                       BestmixConfigurationComposedType.BatchProcessingRecipePriceCalculation.Name;
        var isRationMaterialEvaluation = Entity?.ConfigurationComposedTypeName ==
                                         BestmixConfigurationComposedType.MaterialEvaluationRations.Name;
        // The match is delegated to a static helper. The block further down separates the recipe
        // equations and ration equations composed types; any other composed type accepted by the
        // helper only gets tab 0.
        var isBatchProcessingRecipesRationsEquations =
            BestmixConfigurationComposedType.IsBatchProcessingRecipesRationsEquation(Entity?.ConfigurationComposedTypeName);
        var isBatchProcessingRecipesAssignLabelSelections = Entity?.ConfigurationComposedTypeName ==
                                                  BestmixConfigurationComposedType.BatchProcessingRecipesAssignLabelSelections.Name;
        var isBatchProcessingProductMastersDetail = Entity?.ConfigurationComposedTypeName
            == BestmixConfigurationComposedType.BatchProcessingProductMastersDetail.Name;

        // True for sixteen import and export composed types. It is assigned before the early
        // return, so it is refreshed even for configurations that get no settings tabs.
        OnlyJson = Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportReportDefinitions.Name ||
                   Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportEquations.Name ||
                   Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportProductionOrders.Name ||
                   Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportRationTemplates.Name ||
                   Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportCompendiumRules.Name ||
                   Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportReportDefinitions.Name ||
                   Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportEquations.Name ||
                   Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportCompendiumRules.Name ||
                   Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportProductionOrders.Name ||
                   Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportMultiblendProjects.Name ||
                   Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportRationProjects.Name ||
                   Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportRations.Name ||
                   Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportRationTemplates.Name ||
                   Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportRecipeProjects.Name ||
                   Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportContracts.Name ||
                   Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportContracts.Name;

        // The list report sub-kinds below are not part of the early-return test. They only refine
        // visibility and behaviour once another flag, such as isListReport or
        // isReportConfiguration, is true.
        var isListReport = Entity?.ConfigurationTypeName == BestmixConfigurationType.ListReport.Name;
        var isListReportIngredientAnalysisValues = Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ListReportIngredientAnalysisValues.Name;
        var isLotAnalysisReport = Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.LotAnalysis.Name;
        var isIngredientPricesReport = Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ListReportIngredientPrices.Name;
        var isBatchProcessingRecipesCopyToDimensions = Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingRecipesCopyToDimensions.Name;
        // Compared against the ListReportProductionOrderProjects composed type. Further down it
        // hides the composition, analysis, report parameter and consumption areas.
        var isItemReportPOProject = Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ListReportProductionOrderProjects.Name;
        var isItemReportProduct = Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ItemReportProducts.Name;
        var isItemReportRecipe = Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ItemReportRecipes.Name;
        var isListReportForecastListCompare = Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ListReportForecastListCompare.Name;
        var isListReportIngredientDeclaration = Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ListReportIngredientDeclaration.Name;
        var isListReportIngredientAllergensAndClaims = Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ListReportIngredientAllergensAndClaims.Name;
        var isListReportRecipeNutrientDeviation = Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ListReportRecipeNutrientDeviation.Name;
        var isCompareRecipe = Entity?.ConfigurationTypeName == BestmixConfigurationType.CompareRecipe.Name;
        // Deviation reports count only for the Recipe domain type. Compare recipe has no domain
        // check.
        var isDeviationReport = Entity?.ConfigurationTypeName == BestmixConfigurationType.DeviationReport.Name &&
                                Entity?.DomainTypeName == BestmixDomainType.Recipe.Name;
        // If none of the supported kinds matches, there is nothing to configure. Only the primary
        // flags are tested here, so a sub-kind such as isItemReportProduct on its own does not
        // pass.
        if (!(isReportConfiguration || isBatchProcessingIngredientAnalysis || isPostProcessingRecipe
            || isPostProcessingMultiblend || isImport || isExport ||
            isBatchProcessingFormulaDetail || isBatchProcessingProductsDetail || isListReport
            || isBatchProcessingIngredientDetail || isBatchProcessingCustomerDetail || isBatchProcessingLotsDetail
            || isBatchProcessingLotsAnalysis || isBatchProcessingSamplesDetail || isBatchProcessingProductionOrdersDetail
            || isBatchProcessingProductsSubstitution || isBatchProcessingProductsRefresh
            || isLivestockFeeding || isApproveProductionOrders || isRecipePriceCalculation
            || isBatchProcessingProductsRecursiveUpdate || isBatchProcessingIngredientsUpdatePremixIngredients
            || isRationMaterialEvaluation || isBatchProcessingRecipesRationsEquations || isBatchProcessingRecipesCopyToDimensions
            || isDeviationReport || isBatchProcessingRecipesAssignLabelSelections || isCompareRecipe
            || isBatchProcessingProductMastersDetail))
        {
            // Sets the listed tab contexts to null so no previously assigned context remains
            // bound. The visibility flags and blocked-object handling at the end are not reached
            // on this path.
            GeneralSettingsFormContext = null;
            CompositionFormContext = null;
            AnalysisSettingsFormContext = null;
            ReportParameterSettingsGridContext = null;
            CopyDimensionSettingsGridContext = null;
            ParameterSettingsFormContext = null;
            ActionsSettingsFormContext = null;
            PostProcessingGeneralSettingsFormContext = null;
            PostProcessingActionsSettingsGridContext = null;
            PostProcessingReportConfigurationSettingsFormContext = null;
            PostProcessingIngredientSettingsFormContext = null;
            PostProcessingMultiblendActionsSettingsFormContext = null;
            SettingsViewModel = null;
            ConsumptionSettingsFormContext = null;
            return;
        }

        // Entity is dereferenced without ?. from here on. An Ingredient second domain type
        // suppresses the composition context and the composition tab.
        var isSubTypeIngredient = Entity.DomainType2Name == BestmixDomainType.Ingredient.Name;

        // The report contexts are awaited one after another in a fixed order. The composition
        // context is skipped for the ingredient subtype, matching CompositionSettingsVisible
        // further down.
        if (isReportConfiguration)
        {
            await CreateAndSetGeneralSettingsFormContext();
            if (!isSubTypeIngredient)
                await CreateAndSetCompositionFormContext();
            await CreateAndSetAnalysisSettingsFormContext();
            await CreateAndSetAllergensSettingsFormContext();
            await CreateAndSetClaimsSettingsFormContext();
            CreateAndSetReportParameterSettingsGridContext();
            SelectedTabIndex = 0;
        }

        if (isBatchProcessingIngredientAnalysis)
        {
            // Chooses the parameter domain. For example, DomainType3Name Site gives Site, Customer
            // gives Customer, and any other value, including null, falls back to Ingredient.
            var analysisType = isBatchProcessingIngredientSiteAnalysis
                ? BestmixDomainType.Site.Name
                : isBatchProcessingIngredientCustomerAnalysis
                    ? BestmixDomainType.Customer.Name
                    : BestmixDomainType.Ingredient.Name;
            await SetBatchProcessingIngredientsAnalysisParametersContext(analysisType);
            // Both analysis kinds select tab 8, while the detail and action kinds select tab 9.
            SelectedTabIndex = 8;
        }

        if (isBatchProcessingLotsAnalysis)
        {
            await CreateAndSetParametersSettingsFormContext(BestmixDomainType.Lot.Name);
            SelectedTabIndex = 8;
        }

        if (isBatchProcessingFormulaDetail)
        {
            await Create();
            SelectedTabIndex = 9;
        }

        if (isBatchProcessingProductsDetail)
        {
            await CreateAndSetProductsDetailActionsSettingsFormContext();
            SelectedTabIndex = 9;
        }

        if (isBatchProcessingIngredientDetail)
        {
            await CreateAndSetIngredientDetailActionsSettingsFormContext();
            SelectedTabIndex = 9;
        }

        if (isBatchProcessingCustomerDetail)
        {
            await CreateAndSetCustomerActionsSettingsFormContext();
            SelectedTabIndex = 9;
        }

        if (isBatchProcessingLotsDetail)
        {
            await CreateAndSetBatchProcessingLotDetailActionsSettingsFormContextAsync();
            SelectedTabIndex = 9;
        }

        if (isBatchProcessingSamplesDetail)
        {
            await CreateAndSetBatchProcessingSamplesDetailActionsSettingsFormContextAsync();
            SelectedTabIndex = 9;
        }

        if (isBatchProcessingProductionOrdersDetail)
        {
            await CreateAndSetBatchProcessingProductionOrdersDetailActionsSettingsFormContextAsync();
            SelectedTabIndex = 9;
        }

        if (isBatchProcessingProductsSubstitution)
        {
            // A stored price save type is kept. Only when it is missing is a default taken from
            // the user setting: a parsed value of exactly true picks SiteSpecific, and false, null
            // or any other result picks General.
            if (Entity.Settings.SaveIngredientPriceType == null)
            {
                if ((UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_SavePricesSiteSpecific
                    .Name)).FromJson<bool?>() == true)
                {
                    // saveDirty: false writes the default without the call's dirty-marking path,
                    // keeping the earlier IsDirty reset in effect.
                    await SetSettingsEnum(BestmixIngredientSaveAs.SiteSpecific.Name, nameof(Settings.SaveIngredientPriceTypeName), saveDirty: false);
                }
                else
                {
                    await SetSettingsEnum(BestmixIngredientSaveAs.General.Name, nameof(Settings.SaveIngredientPriceTypeName), saveDirty: false);
                }
            }

            // Same defaulting rule for the analysis save type, driven by the separate
            // site-specific analysis user setting.
            if (Entity.Settings.SaveIngredientAnalysisType == null)
            {
                if ((UserSettingsService.Data.GetValueForKey(
                        UserSettingKey.UserSettingsIngredient_SaveAnalysisSiteSpecific
                            .Name)).FromJson<bool?>() == true)
                {
                    await SetSettingsEnum(BestmixIngredientSaveAs.SiteSpecific.Name, nameof(Settings.SaveIngredientAnalysisTypeName), saveDirty: false);
                }
                else
                {
                    await SetSettingsEnum(BestmixIngredientSaveAs.General.Name, nameof(Settings.SaveIngredientAnalysisTypeName), saveDirty: false);
                }
            }
            // The required flags are computed after the context is created, from the stored
            // settings.
            await CreateAndSetBatchProcessingProductsSubstitution();
            RecursiveUpdateSettingsVisible = Entity.Settings.RecursiveUpdate;
            // Price requirements apply only when prices are shown; otherwise all three are forced
            // false. Example: UpdateRecalculatePrices true and
            // RecursiveUpdateRecalculatePremixIngredientPrices false gives pricelist required but
            // ingredient price saving not required.
            if (ShowPrices)
            {
                RecursiveUpdateSaveIngredientPriceRequired = Entity.Settings.UpdateRecalculatePrices &&
                                                             Entity.Settings.RecursiveUpdateRecalculatePremixIngredientPrices;
                UpdateIngredientPricelistRequired = Entity.Settings.UpdateRecalculatePrices;
                RecursiveUpdateRecalculateRecipePricesRequired = Entity.Settings.UpdateRecalculatePrices &&
                                                                 Entity.Settings.RecursiveUpdateRecalculateRecipePrices;
            }
            else
            {
                RecursiveUpdateSaveIngredientPriceRequired = false;
                UpdateIngredientPricelistRequired = false;
                RecursiveUpdateRecalculateRecipePricesRequired = false;
            }
            // The post-processing requirement depends only on analysis settings, never on
            // ShowPrices.
            RecursiveUpdatePostProcessingRequired = Entity.Settings.UpdateRecalculateAnalysis &&
                                                    Entity.Settings.RecursiveUpdateRefreshProducts;
            UpdateAnalysisFieldsRequired = Entity.Settings.UpdateRecalculateAnalysis;
            UpdateStatusOfSaveIngredientPrice(Entity.Settings.UpdateIngredientPricelist);
            // Recipe updating is allowed only when the shared state passes
            // ValidateSubstitutionProductInfo. When it fails, a stored UpdateRecipes value is
            // overwritten with false, so the option cannot stay on while disabled.
            UpdateRecipeForSubstitutionEnabled = ValidateSubstitutionProductInfo(_sharedState);
            if(!UpdateRecipeForSubstitutionEnabled)
            {
                Entity.Settings.UpdateRecipes = false;            
            }
            // Unlike the other batch-processing action kinds, substitution opens on tab 0, and it
            // is also the only one counted in GeneralSettingsVisible.
            SelectedTabIndex = 0;
        }

        if (isBatchProcessingProductsRefresh)
        {
            await CreateAndSetBatchProcessingProductRefreshFormContextAsync();
            SelectedTabIndex = 9;
        }

        // Uses the same save-type defaulting and price and analysis requirement logic as
        // substitution. It does not set RecursiveUpdateSettingsVisible, does not check the
        // substitution product info, and opens tab 9.
        if (isBatchProcessingProductsRecursiveUpdate)
        {
            if (Entity.Settings.SaveIngredientPriceType == null)
            {
                if ((UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_SavePricesSiteSpecific
                        .Name)).FromJson<bool?>() == true)
                {
                    await SetSettingsEnum(BestmixIngredientSaveAs.SiteSpecific.Name, nameof(Settings.SaveIngredientPriceTypeName), saveDirty: false);
                }
                else
                {
                    await SetSettingsEnum(BestmixIngredientSaveAs.General.Name, nameof(Settings.SaveIngredientPriceTypeName), saveDirty: false);
                }
            }

            if (Entity.Settings.SaveIngredientAnalysisType == null)
            {
                if ((UserSettingsService.Data.GetValueForKey(
                        UserSettingKey.UserSettingsIngredient_SaveAnalysisSiteSpecific
                            .Name)).FromJson<bool?>() == true)
                {
                    await SetSettingsEnum(BestmixIngredientSaveAs.SiteSpecific.Name, nameof(Settings.SaveIngredientAnalysisTypeName), saveDirty: false);
                }
                else
                {
                    await SetSettingsEnum(BestmixIngredientSaveAs.General.Name, nameof(Settings.SaveIngredientAnalysisTypeName), saveDirty: false);
                }
            }
            await CreateAndSetBatchProcessingProductsRecursiveUpdate();
            if (ShowPrices)
            {
                RecursiveUpdateSaveIngredientPriceRequired = Entity.Settings.UpdateRecalculatePrices &&
                                                             Entity.Settings.RecursiveUpdateRecalculatePremixIngredientPrices;
                UpdateIngredientPricelistRequired = Entity.Settings.UpdateRecalculatePrices;
                RecursiveUpdateRecalculateRecipePricesRequired = Entity.Settings.UpdateRecalculatePrices &&
                                                                 Entity.Settings.RecursiveUpdateRecalculateRecipePrices;
            }
            else
            {
                RecursiveUpdateSaveIngredientPriceRequired = false;
                UpdateIngredientPricelistRequired = false;
                RecursiveUpdateRecalculateRecipePricesRequired = false;
            }
            RecursiveUpdatePostProcessingRequired = Entity.Settings.UpdateRecalculateAnalysis &&
                                                    Entity.Settings.RecursiveUpdateRefreshProducts;
            UpdateAnalysisFieldsRequired = Entity.Settings.UpdateRecalculateAnalysis;
            UpdateStatusOfSaveIngredientPrice(Entity.Settings.UpdateIngredientPricelist);
            SelectedTabIndex = 9;
        }

        // Premix updating repeats the defaulting, but the analysis check reads
        // SaveIngredientAnalysisTypeName rather than SaveIngredientAnalysisType.
        if (isBatchProcessingIngredientsUpdatePremixIngredients)
        {
            if (Entity.Settings.SaveIngredientPriceType == null)
            {
                if ((UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_SavePricesSiteSpecific
                        .Name)).FromJson<bool?>() == true)
                {
                    await SetSettingsEnum(BestmixIngredientSaveAs.SiteSpecific.Name, nameof(Settings.SaveIngredientPriceTypeName), saveDirty: false);
                }
                else
                {
                    await SetSettingsEnum(BestmixIngredientSaveAs.General.Name, nameof(Settings.SaveIngredientPriceTypeName), saveDirty: false);
                }
            }

            if (Entity.Settings.SaveIngredientAnalysisTypeName == null)
            {
                if ((UserSettingsService.Data.GetValueForKey(
                        UserSettingKey.UserSettingsIngredient_SaveAnalysisSiteSpecific
                            .Name)).FromJson<bool?>() == true)
                {
                    await SetSettingsEnum(BestmixIngredientSaveAs.SiteSpecific.Name, nameof(Settings.SaveIngredientAnalysisTypeName), saveDirty: false);
                }
                else
                {
                    await SetSettingsEnum(BestmixIngredientSaveAs.General.Name, nameof(Settings.SaveIngredientAnalysisTypeName), saveDirty: false);
                }
            }
            await CreateAndSetIngredientsUpdatePremixActionsSettingsFormContext();
            // With prices hidden, UpdateIngredientPricelistRequired is not reset here and keeps
            // whatever value it already had. This block never touches the recursive requirement
            // flags.
            if (ShowPrices)
            {
                UpdateIngredientPricelistRequired = Entity.Settings.UpdateRecalculatePrices;
            }

            UpdateAnalysisFieldsRequired = Entity.Settings.UpdateRecalculateAnalysis;
            UpdateStatusOfSaveIngredientPrice(Entity.Settings.UpdateIngredientPricelist);
            SelectedTabIndex = 9;
        }

        if (isBatchProcessingProductMastersDetail)
        {
            await SetFormFields();
            SelectedTabIndex = 9;
        }

        // Recipe post-processing builds six contexts. The site selectors are shown only when the
        // stored analysis or price mode is SiteSpecific.
        if (isPostProcessingRecipe)
        {
            CreateAndSetPostProcessingGeneralSettingsFormContext();
            CreateAndSetPostProcessingActionsSettingsGridContext();
            await CreateAndSetPostProcessingReportConfigurationSettingsFormContext();
            await CreateAndSetPostProcessingIngredientSettingsFormContext();
            await CreateAndSetPostProcessingProductSettingsFormContext();
            CreateAndSetFormulaTabsContext();
            PostProcessingAnalysisSiteVisible =
                Entity.Settings.PostProcessingAnalysisModeName == BestmixIngredientSaveAs.SiteSpecific.Name;
            PostProcessingPriceSiteVisible =
                Entity.Settings.PostProcessingPriceModeName == BestmixIngredientSaveAs.SiteSpecific.Name;
            // When product prices are hidden, the actions grid filter drops rows whose ActionName
            // contains the SaveProductPrice action name. Otherwise the filter is left as it was.
            if (!ShowProductPrices)
            {
                PostProcessingActionsFilter = new NorrorelFilter<PostProcessingActionSetting>(x => x.ActionName,
                    NorrorelFilterOperator.NotContains, PostProcessingAction.SaveProductPrice.Name);
            }

            SelectedTabIndex = TabIndexPostProcessingGeneralForm;
        }

        // Multiblend post-processing copies each stored PPMB option into its matching checkbox
        // property, then offers every BestmixIngredientSaveAs value as both an analysis and a
        // price mode.
        if (isPostProcessingMultiblend)
        {
            CreateAndSetPostProcessingGeneralSettingsFormContext();
            CreateAndSetPostProcessingGeneralSettingsMultiblendGridContext();
            await CreateAndSetPostProcessingMultiblendActionsSettingsFormContext();
            SelectedTabIndex = TabIndexPostProcessingGeneralForm;
            IsPPMBMainGenerateRecipeItemReportsChecked = Entity.Settings.PPMBRecipeGenerateReports;
            IsPPMBSubGenerateRecipeItemReportsChecked = Entity.Settings.PPMBSubRecipeGenerateReports;
            IsPPMBGenerateRecipePricesReportsChecked = Entity.Settings.PPMBRecipeGeneratePricesReport;
            IsPPMBGenerateConsumptionReportsChecked = Entity.Settings.PPMBRecipeGenerateConsumptionReport;
            IsPPMBSaveAsIngredientPriceChecked = Entity.Settings.PPMBSaveAsIngredientPrice;
            IsPPMBSubSaveAsIngredientPriceChecked = Entity.Settings.PPMBSubSaveAsIngredientPrice;
            IsPPMBSaveRecipePriceChecked = Entity.Settings.PPMBSaveRecipePrice;
            IsPPMBSaveSubRecipePriceChecked = Entity.Settings.PPMBSaveSubRecipePrice;
            IsPPMBSaveAsIngredientChecked = Entity.Settings.PPMBSaveAsIngredient;
            IsPPMBSubSaveAsIngredientChecked = Entity.Settings.PPMBSubSaveAsIngredient;
            IsPPMBExportMultiblendProjectChecked = Entity.Settings.PPMBExportMultiblendProject;
            AnalysisModes = BestmixIngredientSaveAs.GetAll();
            PriceModes = BestmixIngredientSaveAs.GetAll();
            // ??= fills only missing mode names, so stored choices survive. Note that the default
            // is written with ToString() rather than .Name.
            Entity.Settings.PPMBAnalysisModeName ??= BestmixIngredientSaveAs.General.ToString();
            Entity.Settings.PPMBSubAnalysisModeName ??= BestmixIngredientSaveAs.General.ToString();
            Entity.Settings.PPMBPriceModeName ??= BestmixIngredientSaveAs.General.ToString();
            Entity.Settings.PPMBSubPriceModeName ??= BestmixIngredientSaveAs.General.ToString();
        }

        if (isImport)
        {
            // For equation imports the description update option is unavailable only when all five
            // update flags are off. For example, ImportUpdateNutrient alone being true makes it
            // available. The manual-uncheck marker is reset on every initialization.
            if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportEquations.Name)
            {
                IsUpdateDescriptionsNotAvailable = !Entity.Settings.ImportUpdateParameter
                                                   && !Entity.Settings.ImportUpdateNutrient
                                                   && !Entity.Settings.ImportUpdateCoefficient
                                                   && !Entity.Settings.ImportUpdateLookupTable
                                                   && !Entity.Settings.ImportUpdateUnitSystem;
                UpdateSubDescriptionsUncheckedManually = false;
            }

            if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportProducts.Name)
            {
                ShowProductConstraintsImport = Entity.Settings.ImportUpdateConstraints;
            }

            // Whether fields and a language are required follows the stored create-new and
            // update-descriptions options directly.
            FieldIsRequired = Entity.Settings.ImportCreateNew;
            LanguageIsRequired = Entity.Settings.ImportUpdateDescriptions;
            await CreateAndSetGeneralImportSettingsFormContext();
            SelectedTabIndex = 0;
        }

        if (isExport)
        {
            // Translation exports use their own context builder, which is not awaited. All other
            // exports use the general export context.
            if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportTranslations.Name)
            {
                CreateAndSetTranslationsExportSettingsFormContext();
            }
            else
            {
                await CreateAndSetGeneralExportSettingsFormContext();
            }

            if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportIngredients.Name)
            {
                ShowSiteAnalysisValuesExport = Entity.Settings.ExportSiteAnalysisValues;
                ShowCustomerAnalysisValuesExport = Entity.Settings.ExportCustomerAnalysisValues;
            }

            // If a stored ingredient price export already includes site prices, the same handler
            // that runs when the option is checked is replayed with true, so the dependent UI
            // matches the stored setting.
            if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportIngredientPrices.Name &&
                Entity.Settings.ExportSitePrices)
            {
                await OnExportFromSitesSelected(true);
            }

            SelectedTabIndex = 0;
        }

        if (isLivestockFeeding)
        {
            await CreateAndSetFeedingLivestockRationSettingsGridContextAsync();
            SelectedTabIndex = 0;
        }

        if (isApproveProductionOrders)
        {
            IsGenerateReportChecked = Entity.Settings.ApprovePoGenerateReport;
            IsExportChecked = Entity.Settings.ApprovePoExport;
            await CreateAndSetApproveProductionOrdersSettingsGridContext();
            SelectedTabIndex = 9;
        }

        // Builds the list report contexts first, because the handlers replayed below run on top of
        // them.
        if (isListReport)
        {
            await BuildListReportContexts();
            SelectedTabIndex = 0;

            if (Entity.Settings.IsSelectIndividualMaterials)
            {
                await OnIsIndividualMaterialsSelected(true);
            }

            // Runs when either selection table is set, but only for formula compare, ingredient
            // analysis values and lot analysis reports. The ingredient table id is the one passed
            // here, whichever of the two ids was set.
            if (Entity.Settings.NutrientSelectionTableForIngredientId != null ||
                Entity.Settings.NutrientSelectionTableForLotId != null)
            {
               if  (BestmixConfigurationComposedType.IsListReportFormulaCompare(Entity.ConfigurationComposedTypeName)
                    || Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ListReportIngredientAnalysisValues.Name
                    || Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.LotAnalysis.Name)
                    {
                       await FillObjectCollectionWithNutrientsIds(Entity.Settings.NutrientSelectionTableForIngredientId);
                    }
            }

            // For lot analysis with a lot table, a second fill runs after the ingredient one,
            // using the lot table id.
            if (Entity.Settings.NutrientSelectionTableForLotId != null && Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.LotAnalysis.Name)
            {
                await FillObjectCollectionWithNutrientsIds(Entity.Settings.NutrientSelectionTableForLotId);
            }

            // Allergen and claim fills happen only for the allergens and claims report. Both calls
            // run once either id is set, even if the other id is null.
            if (Entity.Settings.AllergenSelectionTableId != null ||
                Entity.Settings.ClaimSelectionTableId != null)
            {
                if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ListReportIngredientAllergensAndClaims.Name)
                {
                    await FillObjectCollectionWithAllergenIds(Entity.Settings.AllergenSelectionTableId);
                    await FillObjectCollectionWithClaimIds(Entity.Settings.ClaimSelectionTableId);
                }
            }

            // Copies the dimension's forecast into ForecastListId unless the shared state is a
            // multiblend prices report whose ListSourceFromProject is true. For example, with
            // _sharedState null the `is not` test is true and the forecast is copied.
            if (Entity.Settings.Dimension?.ForecastId != null)
            {
                if (_sharedState is not SharedMultiblendPricesReport || ((SharedMultiblendPricesReport)_sharedState)?.ListSourceFromProject == false)
                    await SetSettingsForeignKey(Entity.Settings.Dimension.Forecast, nameof(Settings.ForecastListId));
            }

            // A stored forecast-for type replays its selection handler so the dependent controls
            // are rebuilt.
            if (Entity.Settings.ForecastForTypeName is not null)
            {
                await OnForecastListForSelected(Entity.Settings.ForecastForTypeName);
            }
        }

        // In the wizard, an import that refers to an ingredient equation the user cannot read has
        // that reference cleared through SetSettingsForeignKey with null.
        if (IsOpenedFromWizard && isImport)
        {
            if (Entity.Settings.IngredientEquationId != null && !Entity.Settings.IngredientEquation.HasReadPermission)
            {
                await SetSettingsForeignKey(null, nameof(Settings.IngredientEquationId));
            }
        }

        // The equation id is cached in RecipePriceEquationId after the context exists.
        if (isRecipePriceCalculation)
        {
            await CreateAndSetRecipePriceCalculationFormContext();
            SelectedTabIndex = 0;
            RecipePriceEquationId = Entity?.Settings.RecipePriceCalculationEquationId;
        }

        if (isRationMaterialEvaluation)
        {
            await CreateAndSetRationMaterialEvaluationSettingsFormContextAsync();
            SelectedTabIndex = 0;
        }

        if (isBatchProcessingRecipesRationsEquations)
        {
            // The composed type decides the equation type: recipe equations get RecipeEquation and
            // ration equations get RationEquation.
            if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType
                    .BatchProcessingRecipesEquations.Name)
                await CreateBatchProcessingFormulaEquationsContext(BestmixEquationType.RecipeEquation.Name);
            else if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType
                         .BatchProcessingRationsEquations.Name)
                await CreateBatchProcessingFormulaEquationsContext(BestmixEquationType.RationEquation.Name);
            SelectedTabIndex = 0;
        }
        
        if (isBatchProcessingRecipesCopyToDimensions)
        {
            await CreateBatchProcessingRecipesCopyToDimensionsContext();
            SelectedTabIndex = 0;
        }

        // Multiple pricelists are shown for product item reports only when the Current price
        // option is selected and prices are visible. This block is reachable only through another
        // kind such as isReportConfiguration, since isItemReportProduct is not in the early-return
        // test.
        if (isItemReportProduct)
        {
            AreMultiplePricelistsVisible = Entity.Settings.ProductUsePricesOptionName ==
                                           BestmixProductUsePricesOption.Current.Name && ShowPrices;
        }

        if (isDeviationReport)
        {
            CreateDeviationReportContext();
            // External constraint output depends on validating against recipe constraints. For
            // example, ExternalSum true with any other ValidateWith value still gives
            // ShowExternalSumValues false.
            ShowExternalConstraints = Entity.Settings.ValidateWith ==
                                      BestmixValidateWithConstraints.RecipeConstraints.Name;
            ShowCompositionValues = Entity.Settings.Composition;
            ShowConsolidatedCompositionValues = Entity.Settings.ConsolidatedComposition;
            ShowAnalysisValues = Entity.Settings.Analysis;
            ShowExternalSumValues = Entity.Settings.ExternalSum && ShowExternalConstraints;
            ShowExternalRatioValues = Entity.Settings.ExternalRatio && ShowExternalConstraints;
            ShowExternalCombinationValues = Entity.Settings.ExternalCombination && ShowExternalConstraints;
            // A rounded batch needs composition and the Recipe validate type. Analysis
            // recalculation needs analysis and the ActiveProduct validate type, so the two never
            // both depend on the same ValidateType value.
            ShowRoundedBatch = ShowCompositionValues &&
                               Entity.Settings.ValidateType == BestmixRecipeCompositionDisplayType.Recipe.Name;
            ShowCompositionSwingMinMax = ShowCompositionValues &&
                                         Entity.Settings.ValidateWith ==
                                         BestmixValidateWithConstraints.RecipeConstraints.Name;
            ShowAnalysisSwingMinMax = ShowAnalysisValues &&
                                      Entity.Settings.ValidateWith ==
                                      BestmixValidateWithConstraints.RecipeConstraints.Name;
            ShowDeviationRecalculateAnalysis = ShowAnalysisValues &&
                                               Entity.Settings.ValidateType ==
                                               BestmixRecipeCompositionDisplayType.ActiveProduct.Name;
            SelectedTabIndex = 0;
        }

        // Compare recipe shows the external sum, ratio and combination options straight from
        // Settings, with no constraint gate. Its swing comparisons use ToString() of the constant
        // where the deviation report uses .Name.
        if (isCompareRecipe)
        {
            CreateCompareRecipeContext();
            ShowCompositionValues = Entity.Settings.Composition;
            ShowConsolidatedCompositionValues = Entity.Settings.ConsolidatedComposition;
            ShowAnalysisValues = Entity.Settings.Analysis;
            ShowInputParametersValues = Entity.Settings.InputParameters;
            ShowResultParametersValues = Entity.Settings.ResultParameters;
            ShowExternalSumValues = Entity.Settings.ExternalSum;
            ShowExternalRatioValues = Entity.Settings.ExternalRatio;
            ShowExternalCombinationValues = Entity.Settings.ExternalCombination;
            ShowCompositionSwingMinMax = ShowCompositionValues &&
                                         Entity.Settings.ValidateWith ==
                                         BestmixValidateWithConstraints.RecipeConstraints.ToString();
            ShowAnalysisSwingMinMax = ShowAnalysisValues &&
                                      Entity.Settings.ValidateWith ==
                                      BestmixValidateWithConstraints.RecipeConstraints.ToString();
            ShowDeclarationValues = Entity.Settings.Declaration;
            SelectedTabIndex = 0;
        }

        // Shared multiblend prices state overrides the dimension and forecast settings for
        // whichever kind passed the early return. It runs after the list report block, so its
        // ForecastListId replaces the one set there.
        if (_sharedState is SharedMultiblendPricesReport)
        {

            if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ListReportRecipePrices.Name)
            {
                // Data without a dimension is shown only when no positive DimensionId is set and
                // the report is not multi-dimension. For example, DimensionId 0 with
                // IsMultiDimension false gives true.
                if (((SharedMultiblendPricesReport)_sharedState).DimensionId > 0 || ((SharedMultiblendPricesReport)_sharedState).IsMultiDimension)
                {
                    Entity.Settings.ShowDataWithoutDimension = false;
                }
                else
                {
                    Entity.Settings.ShowDataWithoutDimension = true;
                }

                // Clearing first means ObjectCollection3 holds exactly the helper's dimension ids,
                // not the ids appended to the old ones.
                Entity.Selections.ObjectCollection3.EntityIds.Clear();
                Entity.Selections.ObjectCollection3.EntityIds.AddRange(((SharedMultiblendPricesReport)_sharedState).PricesReportHelper.GetDimensionIds());
            }
            else
            {
                Entity.Settings.DimensionId = ((SharedMultiblendPricesReport)_sharedState).DimensionId;
            }
            Entity.Settings.ForecastListId = ((SharedMultiblendPricesReport)_sharedState).ForecastListId;
        }

        // A missing label settings collection is created before the button, alternative sets and
        // grid are built from it.
        if (isBatchProcessingRecipesAssignLabelSelections)
        {
            Entity.Settings.RecipeLabelSettings ??= new RecipeLabelSettingsValueCollection();
            CreateAddLabelButton();
            await InitializeAlternativeSetLists(Entity.Settings.RecipeLabelSettings);
            await CreateDefaultLabelSelectionGridContext();
            SelectedTabIndex = 9;
            // The snapshot is taken after setup and cleared first, so repeated initialization does
            // not pile up entries.
            InitialLabelSettings.Clear();
            InitialLabelSettings.AddRange(Entity.Settings.RecipeLabelSettings.Select(x => NorrorelCloner.Clone(x)));
        }
        // The visibility flags below are computed only after all contexts are built.
        IsShowReportPreviewEnabled = Entity.Settings.ExportFile.IsNotNullOrEmpty();
        // The general tab is shown for these kinds only. Most batch-processing action kinds rely
        // on the actions form instead.
        GeneralSettingsVisible = isReportConfiguration || isImport || isExport || isListReport || isLivestockFeeding ||
                                 isBatchProcessingProductsSubstitution || isRecipePriceCalculation || isRationMaterialEvaluation || isBatchProcessingRecipesRationsEquations
                                 || isBatchProcessingRecipesCopyToDimensions || isDeviationReport || isCompareRecipe;
        // Matches the context creation above: composition is skipped for the ingredient subtype,
        // and the PO project report also hides composition, analysis and report parameters.
        CompositionSettingsVisible = isReportConfiguration && !isSubTypeIngredient && !isItemReportPOProject;
        AnalysisSettingsVisible = isReportConfiguration && !isItemReportPOProject;
        // The non-short-circuit & and | give the same results as && and || here, because the
        // operands are plain local booleans.
        AllergensSettingsVisible = isReportConfiguration & isItemReportRecipe;
        ClaimsSettingsVisible =  isReportConfiguration && (isItemReportRecipe | isItemReportProduct); 
        ReportParameterSettingsVisible = isReportConfiguration && !isItemReportPOProject;
        CopyDimensionSettingsVisible =  isBatchProcessingRecipesCopyToDimensions;
        ParameterSettingsVisible = isBatchProcessingIngredientAnalysis || isBatchProcessingLotsAnalysis;
        BatchProcessingRecipesAssignLabelSettingsVisible = isBatchProcessingRecipesAssignLabelSelections;
        // Covers every kind that opens tab 9, plus premix updating and approval. Substitution is
        // absent because it uses the general tab.
        ActionsSettingsFormVisible = isBatchProcessingFormulaDetail || isBatchProcessingProductsDetail
                                                                    || isBatchProcessingIngredientDetail || isBatchProcessingCustomerDetail
                                                                    || isBatchProcessingLotsDetail || isBatchProcessingSamplesDetail || isBatchProcessingProductionOrdersDetail
                                                                    || isApproveProductionOrders || isBatchProcessingProductsRecursiveUpdate || isBatchProcessingIngredientsUpdatePremixIngredients 
                                                                    || isBatchProcessingRecipesAssignLabelSelections || isBatchProcessingProductMastersDetail
                                                                    || isBatchProcessingProductsRefresh;

        PostProcessingSubTabsVisible = isPostProcessingRecipe;
        // The product sub-tab follows the same ShowProductPrices gate as the actions filter above.
        PostProcessingProductSubTabVisible = isPostProcessingRecipe && ShowProductPrices;
        PostProcessingMultiblendSubTabsVisible = isPostProcessingMultiblend;
        PostProcessingGeneralSettingsSubTabVisible = isPostProcessingRecipe || isPostProcessingMultiblend;

        // Consumption settings appear for list reports except the listed sub-kinds and the formula
        // compare and prices groups recognised by the static helpers.
        ConsumptionSettingsFormVisible = isListReport && !isListReportIngredientAnalysisValues && !isItemReportPOProject
                                                      && !isLotAnalysisReport && !isListReportForecastListCompare
                                                      && !BestmixConfigurationComposedType.IsListReportFormulaCompare(Entity.ConfigurationComposedTypeName)
                                                      && !BestmixConfigurationComposedType.IsListReportPrices(Entity.ConfigurationComposedTypeName)
                                                      && !isIngredientPricesReport && !isListReportIngredientDeclaration
                                                      && !isListReportIngredientAllergensAndClaims && !isListReportRecipeNutrientDeviation;

        // Stored site print options replay their check handlers with true, whatever the
        // configuration kind.
        if (Entity.Settings.DoPrintSiteAnalysis)
        {
            await OnPrintSiteAnalysisChecked(true);
        }
        if (Entity.Settings.DoPrintSitePrices)
        {
            await OnPrintSitePricesChecked(true);
        }

        // Runs for every kind, passing false when Entity is null.
        await OnUpdateParamsEdited(Entity?.Settings.ImportUpdateParameter ?? false);

        // Opened from the wizard, blocked list objects are removed synchronously through
        // AsyncHelpers.RunSync, using the non-working-copy variant when UseSharedFunctions is set.
        // Otherwise they are only hidden.
        if (IsOpenedFromWizard)
        {
            if (UseSharedFunctions)
            {
                AsyncHelpers.RunSync(()
                    => ConfigurationHelper.RemoveBlockedListObjectsNonWorkingCopy(Entity, this));
            }
            else
            {
                AsyncHelpers.RunSync(()
                => ConfigurationHelper.RemoveBlockedListObjects(Entity, this));
            }
        }
        else
        {
            HideBlockedListObjects();
        }
    }
}
