/*
 * Saves the products produced by the post-processing wizard, and handles the follow-up work the
 * save result makes possible. OnFinish first prints the configured reports. PrepareReports,
 * SetReportsToProcess and AddReportDefinition fill ReportsToProcess, and PrintReportsAsync then
 * processes it. OnFinish then strips heavy sub-recipe and cache data from the formulas, sends one
 * compressed create-products call, and puts the data back. The returned RecipeCreateProductsResult
 * drives queued tasks for labels, communication cleanup, sending and multi-site copying, then the
 * optional ingredient save, compendium rules and the creation log. Every input comes from the
 * shared wizard state, which this page also writes.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.WizardEx;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.Reporting;
using Norrorel.Framework.Session;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.PostProcessing;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.FunctionArguments.Ingredients;
using Bestmix.Domain.FunctionArguments.Labeling;
using Bestmix.Domain.FunctionArguments.Recipes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos.PostProcessing;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.CreateMultipleSitesProducts;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Bestmix.Domain.ApiFunctions;
using Norrorel.Framework.Blobs;

namespace Bestmix.Frontend.ViewModels.Wizard.CreateProducts;

/// <summary>
/// The ViewModel for the Finish page of the Products wizard.
/// It first saves the products and afterwards it saves the ingredients.
/// </summary>
public sealed class FinishViewModel : WizardExPageViewModelBase, IWizardExFinisher
{
    /// <summary>
    /// Source of the entity, its products and every choice made on earlier wizard pages.
    /// SetReportsToProcess also writes to it.
    /// </summary>
    private readonly ISharedCreateProducts _sharedState;
    private readonly ApplicationSettings _applicationSettings;
    /// <summary>
    /// The same instance is handed to ReasonForChangeViewModel and later read by
    /// SaveProductsAsIngredients, so the dialog must run before that save.
    /// </summary>
    private AuditTrailReasonForChange _reasonForChange;
    private List<ProcessReport> reportsToProcess;

    public FinishViewModel(ISharedCreateProducts sharedState)
    {
        _sharedState = sharedState ?? throw new ArgumentNullException();
        // Read in OnFinish to decide whether the ingredient reason dialog is shown.
        _applicationSettings = new(ClientContext);
        _reasonForChange = new AuditTrailReasonForChange();
        Header = DisplayToken;
        // Starts as an empty list so ReportsToProcess is never null before reports are prepared.
        ReportsToProcess = [];
    }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_Finish;

    /// <summary>
    /// SetReportsToProcess replaces the whole list. The setter raises a change notification only
    /// when a different list instance is assigned.
    /// </summary>
    public List<ProcessReport> ReportsToProcess
    {
        get => reportsToProcess;
        set
        {
            if (Equals(reportsToProcess, value)) return;
            reportsToProcess = value;
            OnPropertyChanged(nameof(ReportsToProcess));
        }
    }

    /// <summary>
    /// Handles the Finish button press. Executes the create products function and afterwards, if needed,
    /// the save as ingredient function.
    /// </summary>
    /// <inheritdoc cref="IWizardExFinisher.OnFinish"/>
    public async Task<bool> OnFinish()
    {
        var canFinish = true;
        // ToList takes a snapshot, so the finally block restores exactly the products whose option
        // was switched off here.
        var productsToToggle = _sharedState.Entity.Products.Where(p => p.CalculateAnalysisOnEndProduct).ToList();
        try
        {
            foreach (var product in productsToToggle)
            {
                // The calculate-analysis option is switched off for each such product only while
                // reports are prepared and printed.
                await ExecuteSharedFunction<Product>(SharedFunction.FormulaSetCalculateAnalysisOption, product, new FunctionArgument { Bool = false });
            }
            await PrintReportsAsync();

        }
        finally
        {
            // Runs even if printing throws, so the option is always switched back on. An exception
            // still leaves OnFinish before anything is saved.
            foreach (var product in productsToToggle)
            {
                await ExecuteSharedFunction<Product>(SharedFunction.FormulaSetCalculateAnalysisOption, product, new FunctionArgument { Bool = true });
            }
        }

        foreach (var product in _sharedState.Entity.Products)
        {
            // Applied to every product, selected or not.
            await ExecuteSharedFunction(SharedFunction.FormulaChangeAllClonesToBase, product, new FunctionArgument());
        }

        // Keyed by sub-product Id. Add throws if two included sub products share an Id.
        var includedSubRecipesByProductId = new Dictionary<int, OverwritableCollection<Recipe>>();
        var ingredientsCacheByProductId = new Dictionary<int, FormulaIngredientsCache>();
        // We temporarily remove IncludedSubRecipes and IngredientsCache from the subproducts (and its subproducts) to speed up the call to the api. However, we need
        // to return it the call in order to keep the currently loaded entity valid in this application.
        foreach (var includedSubProduct in ((Formula)_sharedState.Entity).IncludedSubProducts)
        {
            includedSubRecipesByProductId.Add(includedSubProduct.Id, includedSubProduct.IncludedSubRecipes);
            ingredientsCacheByProductId.Add(includedSubProduct.Id, includedSubProduct.IngredientsCache);
        }
        // Holds the main products' removed data so it can be reattached once the API call returns.
        var mainProductData = new List<(Formula Formula, OverwritableCollection<Recipe> SubRecipes, FormulaIngredientsCache Cache)>();
        foreach (var product in _sharedState.Entity.Products)
        {
            var formula = (Formula)product;
            mainProductData.Add((formula, formula.IncludedSubRecipes, formula.IngredientsCache));
            // The null! assignments only silence nullable warnings. These members really are null
            // during the call.
            formula.IncludedSubRecipes = null!;
            formula.IngredientsCache = null!;
            // Sub products also lose their FormulaRelatedData here.
            formula.IncludedSubProducts.ForEach(subProduct => subProduct.FormulaRelatedData = null!);
        }

        // Only when the settings apply to all products are each product's version text and
        // validity dates overwritten from shared state. A null version text becomes an empty
        // MultiLanguageText.
        if (_sharedState.PostProcessingApplySettingsForAllProducts())
        {
            foreach (var product in _sharedState.Entity.Products)
            {
                var recipe = (RecipeBase)product;
                recipe.VersionInformation = _sharedState.VersionInformation ?? new MultiLanguageText();
                recipe.ValidFromLocal = _sharedState.ValidFromLocal;
                recipe.ValidTillLocal = _sharedState.ValidTillLocal;
            }
        }

        // Only selected products with a nonzero Version are sent for saving.
        var saveProducts = _sharedState.Entity.Products.Where(x => x.IsSelected && x.Version != 0).ToList();
        // Save the ProductMasterIds, to be able to reload the products saved from the api (names may have been changed because of the auto translation).
        var productMasterIds = saveProducts.Select(x => x.ProductMasterId).Join(_sharedState.SendProductProductMasterIds, x => x, x => x, (productMasterId, _) => productMasterId)
            .ToList();
        // For recipe post-processing the entity's own Id is used. Otherwise the entity is a
        // Product, and .Value throws if its RecipeId is null.
        var postProcessingRecipeId = _sharedState.IsRecipePostProcessing ? _sharedState.Entity.Id : ((Product)_sharedState.Entity).RecipeId!.Value;
        // Maps product master id to price list id; every entry gets the same recipe price list.
        // Add throws on a repeated master id.
        var salesPrices = new Dictionary<int, int>();
        foreach (var productMasterId in _sharedState.SaveProductPriceProductMasterIds)
        {
            salesPrices.Add(productMasterId, _sharedState.RecipePriceListId);
        }

        // Combines main and sub level rows. The HashSet removes master ids that appear more than
        // once.
        var previousVersionValidToDateProductMasterIds = _sharedState.MainLevelActionRows.Concat(_sharedState.SubLevelActionRows).Where(x => x.SetValidTillDateForPreviousProduct).Select(x => x.ProductMasterId)
            .ToHashSet();
        // The label flag is true as soon as any label product master info exists.
        var createProductArg = new RecipeBaseCreateProductsArg(saveProducts, productMasterIds, postProcessingRecipeId, salesPrices, _sharedState.LabelProductMasterInfos.Count > 0,
            _sharedState.SharedProductTags.LinkedTags, _sharedState.Labels.OfType<Label>().ToList(), previousVersionValidToDateProductMasterIds);
        // The argument travels as JSON compressed with Zip inside a string; the result is unzipped
        // the same way below.
        var response = await ExecuteFunction(ApiFunction.RecipeBaseCreateProducts, _sharedState.Entity, new FunctionArgument().WithString(createProductArg.ToJson().Zip()));
        // Reattaches the main products' sub recipes and cache removed before the call.
        foreach (var (formula, subRecipes, cache) in mainProductData)
        {
            formula.IncludedSubRecipes = subRecipes;
            formula.IngredientsCache = cache;
        }

        // The property pattern is false for both a null response and an unsuccessful one.
        canFinish = response is { Success: true };
        // On failure an empty result is used, so the code below still runs, with default values.
        var recipeCreateProductsResult = canFinish ? response!.Result.String.Unzip().FromJson<RecipeCreateProductsResult>() : new RecipeCreateProductsResult();

        // Queues one background task per label. Each task captures the label and the result. First
        // throws if no saved product matches the label's master id and tentative version.
        foreach (var label in _sharedState.Labels.Cast<Label>())
        {
            ApplicationServices.TaskManager.EnqueueTask(BestmixToken.UiLabel_CreationOfLabel.WithParams(label.DisplayValue), async () =>
            {
                await ExecuteFunction(ApiFunction.SaveLabel, new Label(),
                    new SaveLabelArg(label,
                        recipeCreateProductsResult.SavedInitializedProducts.First(x => x.ProductMasterId == label.ProductMasterId && x.Version == label.TentativeProductVersion),
                        recipeCreateProductsResult.CreatedProductCommunicationIds, ((Formula)_sharedState.Entity).Version, ((Formula)_sharedState.Entity).VersionInformation));
            });
        }

        // Clean up product communications
        if (!recipeCreateProductsResult.CreatedProductCommunicationIds.IsNullOrEmpty())
        {
            // Cleanup is queued only when the save reported created communication ids.
            ApplicationServices.TaskManager.EnqueueTask(BestmixToken.UiLabel_CleanUpUnusedProductCommunications, async () =>
            {
                await ExecuteFunction(ApiFunction.CleanUpProductCommunications, new ProductCommunication(), new FunctionArgument().WithIntList(recipeCreateProductsResult.CreatedProductCommunicationIds));
            });
        }

        // Always queued; the checks inside the task decide whether anything is sent.
        ApplicationServices.TaskManager.EnqueueTask(BestmixToken.UiLabel_SendProductsAndLabels, async () =>
        {
            // Remove unfinished product communications
            if (recipeCreateProductsResult.PendingProductCommunicationIds.IsNotNullOrEmpty())
            {
                // Pending ids are removed from the result's own list, so only finished
                // communications are sent.
                recipeCreateProductsResult.ProductCommunicationIds.RemoveAll(x => recipeCreateProductsResult.PendingProductCommunicationIds.Contains(x));
            }
            if (recipeCreateProductsResult.ProductCommunicationIds.IsNotNullOrEmpty() && recipeCreateProductsResult.CommunicationRouteIds.IsNotNullOrEmpty())
            {
                var importExportWizardHelper = new ImportExportWizardHelper(this);
                var communicationRouteIdsHash = recipeCreateProductsResult.CommunicationRouteIds.ToHashSet();
                // Loads all communication routes and keeps those named in the result, excluding
                // the public API file layout.
                var communicationRoutes = (await ApiClient.GetListObjects<ListCommunicationRoute>()).Where(c => c.FileLayoutName != BestmixImportExportFileLayoutType.PublicAPI.Name &&
                                                                                                               communicationRouteIdsHash.Contains(c.Id)).ToList();
                // The helper narrows the routes further and returns a log that is passed on to the
                // send call.
                var (allowedCommunicationRoutes, log) = importExportWizardHelper.GetAllowedCommunicationRoutesAndLog(communicationRoutes);

                if (allowedCommunicationRoutes.Any())
                {
                    // Sends from the wizard's current page with no extra filter argument.
                    await importExportWizardHelper.SendProductsAndLabels(recipeCreateProductsResult.ProductCommunicationIds, allowedCommunicationRoutes, Wizard.CurrentPage, null, log);
                }
            }
        });

        // Only the multiple-sites variant of the shared state can request the copy, and only when
        // ExecuteCopy is set.
        if (_sharedState is ISharedCreateProductsMultipleSites sharedCreateProductsMultipleSites && sharedCreateProductsMultipleSites.ExecuteCopy)
        {
            // The reason text is translated now, so the queued task uses a fixed string.
            var reasonForChange = BestmixToken.Field_RecipeDataCopiedViaMultipleSitesPostProcessing.WithParams(_sharedState.Entity.DisplayValue).TokenTranslatedValue;
            ApplicationServices.TaskManager.EnqueueTask("RecipeCopyToExistingAfterPostProcessing".AsToken(), async () =>
            {
                await ApiClient.ExecuteTypedFunction<RecipeCopyToExistingAfterPostProcessingArg>(ApiFunction.RecipeCopyToExistingAfterPostProcessing, new Recipe(),
                    new RecipeCopyToExistingAfterPostProcessingArg(_sharedState.Entity as Recipe, sharedCreateProductsMultipleSites.AdditionalRecipeIds,
                        sharedCreateProductsMultipleSites.FormulaSelectionItems, reasonForChange));
                // The entity group is unlocked in the same task, right after the copy call.
                await sharedCreateProductsMultipleSites.EntityLockHelper.UnlockEntityGroup();
            });
        }

        // Stays true when there is no ingredient step or no dialog is needed. The return value is
        // then false only if the dialog is cancelled.
        bool ingredientsReasonGiven = true;
        if (_sharedState.HasIngredientsStep)
        {
            // The reason dialog appears only for an existing ingredient when both audit-trail
            // settings are on. Cancelling skips only the ingredient save; the products were
            // already saved and tasks queued.
            if (_sharedState.IsExistingIngredient && _applicationSettings.IngredientAuditTrailAskReasonForChange && _applicationSettings.IngredientAuditTrailAnalysisValues)
            {
                // The dialog edits the shared _reasonForChange instance that
                // SaveProductsAsIngredients reads.
                var reasonObserver = new ReasonForChangeViewModel(_reasonForChange);
                if (!await DialogProvider.ShowDialog(reasonObserver, this))
                {
                    ingredientsReasonGiven = false;
                }
            }

            if (ingredientsReasonGiven)
            {
                // Uses the saved product ids from the create result to match products to
                // ingredients.
                await SaveProductsAsIngredients(recipeCreateProductsResult.SavedProductIdsWithDomainKey);
            }
        }

        // Runs only after a successful save, and only when there are compendium rules to save.
        if (canFinish && _sharedState.UsedCompendiumRulesToSave?.Any() == true)
        {
            // Groups by product master and concatenates rule ids. For example, two versions of
            // master 12 with rules [1,2] and [2,3] give 12 → [1,2,2,3], because SelectMany keeps
            // duplicates.
            var productCompendiumRulesPerProductMaster = recipeCreateProductsResult.SavedInitializedProducts
                                                                                    .GroupBy(product => product.ProductMasterId)
                                                                                    .ToDictionary(group => group.Key, group => group.SelectMany(product => product.UsedCompendiumRuleIds).ToList());
            await ExecuteFunction(ApiFunction.ProductMasterSaveUsedCompendiumRules, new ProductMaster(),
                new FunctionArgument().WithJsonObject(productCompendiumRulesPerProductMaster));
        }

        // Logged events are written to a file and shown even though the post-processing succeeded.
        if (recipeCreateProductsResult.EntityCreationLog.AnyLoggedEvents())
        {
            await EntityCreationLogHelper.WriteEventsToLogFileAndShowOpenLogFileDialog(this, recipeCreateProductsResult.EntityCreationLog, SharedBusinessServices,
                BestmixToken.MsgBox_PostProcessingSucceededWithComments);
        }

        // Restores the sub products' sub recipes and caches captured before the API call.
        foreach (var includedSubProduct in ((Formula)_sharedState.Entity).IncludedSubProducts)
        {
            includedSubProduct.IncludedSubRecipes = includedSubRecipesByProductId.GetValueForKey(includedSubProduct.Id);
            includedSubProduct.IngredientsCache = ingredientsCacheByProductId.GetValueForKey(includedSubProduct.Id);
        }

        // False if the save failed or the reason dialog was cancelled. In the cancelled case the
        // products have already been saved and the tasks queued.
        return canFinish && ingredientsReasonGiven;
    }

    /// <summary>
    /// Both buttons use the same wizard finish token.
    /// </summary>
    public NorrorelTranslateToken GoToFinishButtonText => NorrorelTranslateToken.Button_WizardFinish;
    public NorrorelTranslateToken FinishButtonText => NorrorelTranslateToken.Button_WizardFinish;

    /// <summary>
    /// Fills ReportsToProcess first, validates it with a dialog provider, then processes each
    /// report in list order.
    /// </summary>
    private async Task PrintReportsAsync()
    {
        await PrepareReports();
        ReportProcessHelper.ValidateReportsToProcess(ReportsToProcess, this, DialogProvider);
        foreach (var reportConfig in ReportsToProcess)
        {
            await ReportCreatePrintExportHelper.ProcessReportAsync(reportConfig.Report, reportConfig.Print, reportConfig.ExportFilePath, reportConfig.ExportFileLayoutTypeName, "", true);
        }
    }

    private async Task PrepareReports()
    {
        // get allowed configurationTypes with reports that must be printed after post processing
        var reportsToProcess = new List<PostProcessingReportConfigurationRow>();
        var configurationsOfPrintedReports = new List<Configuration>();
        // Takes each distinct configuration id that has a value, so each configuration is fetched
        // only once.
        var configurationIds = _sharedState.PostProcessingReportConfigurationRows.Where(x => x.ReportConfigurationId.HasValue).Select(x => x.ReportConfigurationId).Distinct();
        foreach (var configurationId in configurationIds) // get filter rows per report configuration
        {
            // Despite the variable name, this is the Configuration itself.
            var postProcessingReportConfigurationRows = await ApiClient.Get<Configuration>(configurationId!.Value);
            // Only configurations with AutoProcessReport contribute their rows and are passed on.
            if (postProcessingReportConfigurationRows.Settings.AutoProcessReport)
            {
                reportsToProcess.AddRange(_sharedState.PostProcessingReportConfigurationRows.Where(x => x.ReportConfigurationId == configurationId));
                configurationsOfPrintedReports.Add(postProcessingReportConfigurationRows);
            }
        }

        // set reports to process
        await SetReportsToProcess(reportsToProcess, configurationsOfPrintedReports);
    }

    /// <summary>
    /// Builds a new list and assigns it to ReportsToProcess at the end. Every row's
    /// ReportConfigurationId must have a matching configuration, or First throws.
    /// </summary>
    public async Task SetReportsToProcess(List<PostProcessingReportConfigurationRow> reportsToProcess, List<Configuration> configurations)
    {
        var reports = new List<ProcessReport>(); // Contains the selected reports
        // One timestamp is shared by every report built in this run.
        var placeHolderDateTime = DateTime.Now;

        foreach (var reportConfigurationRow in reportsToProcess)
        {
            var selectedProduct = reportConfigurationRow.Product;
            // The shared changed flag is reset for each row processed.
            _sharedState.IsReportConfigurationChanged = false;
            var entity = configurations.First(x => x.Id == reportConfigurationRow.ReportConfigurationId);

            var reportDefinitionIds = entity.ReportDefinitionIdsToProcess;
            if (reportDefinitionIds.Any() == true)
            {
                // Fetches all definitions in one batch call and keys them by Id. ToDictionary
                // throws if an Id repeats.
                var reportDefinitions = (await ExecuteFunction(NorrorelApiFunction.BatchGetByIds, new ReportDefinition(), new FunctionArgument().WithIntList(reportDefinitionIds))).Result.Json
                    .FromJson<List<ReportDefinition>>()!.ToDictionary(x => x.Id);
                // The id list holds only the selected product's Id.
                var ids = new List<int?>
                      {
                          selectedProduct.Id
                      };
                // Only item-report configurations produce reports; rows of any other configuration
                // type add nothing.
                if (entity.ConfigurationTypeName == BestmixConfigurationType.ItemReport.Name)
                {
                    var multipleItemReports = ids.Count > 1;
                    await AddReportDefinition(reports, entity, reportDefinitionIds, reportDefinitions, ids, selectedProduct, placeHolderDateTime,
                        multipleItemReports: multipleItemReports);
                }
            }
        }
        ReportsToProcess = reports;
    }

    private async Task AddReportDefinition(List<ProcessReport> reports, Configuration entity, IEnumerable<int> reportDefinitionIds, Dictionary<int, ReportDefinition> reportDefinitions,
                                           List<int?> entityIds, Product product, DateTime placeHolderDateTime, bool multipleItemReports = false)
    {
        // DEC and FEC are retrieved based on the FormulaCache. The main product has already loaded this cache, but the subproducts need the cache to be the same as the main product.
        // This is a bit hacky, but it is the most efficient way to do it (for now).
        ((Formula)_sharedState.Entity).IncludedSubProducts.ForEach(x => ((Formula)x).FormulaRelatedData!.FormulaCache = ((Formula)_sharedState.Entity).FormulaRelatedData!.FormulaCache);

        // The data source is built once for all definitions, while the sub products share the main
        // product's formula cache. Their caches are set to null afterwards, not to their earlier
        // values.
        var siteContent = await new FrontEndReportHelper(this).GetReportDataSource(_sharedState.Entity, entity.DomainType3Name, entityIds, false, ClientContext.Session.LoggedInUserId,
            entity.Settings, reportDefinitionIds, null, null);

        ((Formula)_sharedState.Entity).IncludedSubProducts.ForEach(x => ((Formula)x).FormulaRelatedData!.FormulaCache = null);


        foreach (var reportDefinitionId in reportDefinitionIds)
        {
            // Looks up the batch-loaded definition for this id.
            var reportDefinition = reportDefinitions.GetValueForKey(reportDefinitionId);
            if (multipleItemReports)
            {
                // Cloning gives each report its own definition. Without it, the dictionary's
                // instance is modified in place.
                reportDefinition = reportDefinition.Clone();
            }
            // Attaches the shared data source to the definition.
            reportDefinition.DataSource = siteContent;

            // Each definition yields one ProcessReport, which is appended to the caller's list.
            var processReport = ReportProcessHelper.CreateProcessReport(entity, reportDefinition, product, ClientContext.Session.UserFullname, placeHolderDateTime);
            reports.Add(processReport);
        }
    }

    /// <summary>
    /// Builds one argument per product-ingredient pair whose product was saved, and sends them all
    /// in one call. Afterwards it closes the ingredient working copies.
    /// </summary>
    private async Task SaveProductsAsIngredients(List<ProductIdWithDomainKey> savedProductIdsWithDomainKey)
    {
        var ingredientWorkingCopyIds = new List<int>();
        var applicationSettings = new ApplicationSettings(ClientContext);

        // The user setting is stored as JSON; a missing or null value counts as false.
        var alwaysExecuteEquations = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_EquationsAlwaysExecute.Name).FromJson<bool?>() ?? false;

        _sharedState.ProductsWithIngredients.ForEach(x => ingredientWorkingCopyIds.Add(x.Value.WorkingCopyId));
        var saveAsIngredientInformation = new List<SaveProductsAsIngredientArg>();
        foreach (var productWithIngredient in _sharedState.ProductsWithIngredients)
        {
            // Single throws unless exactly one product has this domain key.
            var product = _sharedState.Entity.Products.Single(x => x.DomainKey == productWithIngredient.Key);

            var saveAsIngredientSharedInfo = _sharedState.ProductsWithIngredientToCreateOrUpdate[product.DomainKey];
            var saveAsIngredientHelper = saveAsIngredientSharedInfo.GetSaveAsIngredientHelper();

            var analysisMode = saveAsIngredientHelper.SelectedAnalysisModeName;
            // Customer-specific mode takes the customer overlay id, site-specific mode the site
            // overlay id, and any other mode gives null.
            int? analysisForId = analysisMode == BestmixIngredientSaveAs.CustomerSpecific.Name ? saveAsIngredientHelper.CustomerForAnalysisOverlay.Id :
                                 analysisMode == BestmixIngredientSaveAs.SiteSpecific.Name ? saveAsIngredientHelper.SiteForAnalysisOverlay.Id : null;
            // Every mode other than customer-specific uses the site save-as name.
            var saveAsName = analysisMode == BestmixIngredientSaveAs.CustomerSpecific.Name ? applicationSettings.IngredientAnalysisCustomerSaveAsName : applicationSettings.IngredientAnalysisSiteSaveAsName;

            // The first argument is true when the ingredient Id is 0, i.e. a not yet stored
            // ingredient.
            SaveAsIngredientAnalysisArg saveAsIngredientAnalysisArg = new(productWithIngredient.Value.Id == 0, product.Analysis, product.NutrientConstraints, analysisMode, analysisForId, saveAsName,
                product.SiteId, alwaysExecuteEquations, productWithIngredient.Value.EnzymeTypeName, productWithIngredient.Value.EnzymeInclusionRate, productWithIngredient.Value.EnzymeInclusionRateNutritionalRaises);

            var priceMode = saveAsIngredientHelper.SelectedPriceModeName;
            // Null when the price is not saved. Otherwise the id is chosen by the same mode rule
            // as for the analysis.
            int? priceForId = saveAsIngredientHelper.SavePrice ? priceMode == BestmixIngredientSaveAs.CustomerSpecific.Name ? saveAsIngredientHelper.CustomerForPriceOverlay.Id :
                              priceMode == BestmixIngredientSaveAs.SiteSpecific.Name ? saveAsIngredientHelper.SiteForPriceOverlay.Id : null : null;

            // No price argument is built when SavePrice is false.
            SaveAsIngredientPriceArg? saveAsIngredientPriceArg = saveAsIngredientHelper.SavePrice ?
                new SaveAsIngredientPriceArg(saveAsIngredientHelper.IsNewIngredient, saveAsIngredientHelper.Price, saveAsIngredientHelper.SelectedPriceList.Id, priceMode, priceForId) : null;

            // Products with no saved id are skipped. SingleOrDefault throws if a domain key
            // appears twice in the saved list.
            var productId = savedProductIdsWithDomainKey.SingleOrDefault(x => x.DomainKey == product.DomainKey)?.ProductId;
            if (productId != null)
            {
                saveAsIngredientInformation.Add(new SaveProductsAsIngredientArg(saveAsIngredientAnalysisArg, saveAsIngredientPriceArg, productId, productWithIngredient.Value.WorkingCopyId,
                                                                                saveAsIngredientHelper.SavePrice, _reasonForChange.ReasonForChange));
            }
        }

        // All arguments go in one JSON call, which is made even when the list is empty.
        await ExecuteFunction(ApiFunction.SaveProductsAsIngredients, new Recipe(), new FunctionArgument().WithJsonObject(saveAsIngredientInformation));

        // Distinct closes an ingredient only once when several products refer to the same
        // ingredient object.
        foreach (var ingredient in _sharedState.ProductsWithIngredients.Values.Distinct()) //distinct or gaat lekker fout
        {
            await ApiClient.Close(ingredient);
        }
    }
}
