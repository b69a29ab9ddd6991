/*
 * Finishes the legacy create-products wizard by printing any auto-processed reports, sending the
 * products to the server in one create call, and then acting on what the server returns. All state
 * comes from the shared wizard object. OnFinish turns off the analysis option only while reports
 * print, reverts clones to base, and parks two product fields, nulling them and restoring them at
 * the end. It then posts a zipped JSON argument and reads back a zipped result, which drives
 * queued label, clean-up and send tasks, saving as ingredients and saving compendium rules. The
 * report chain runs PrintReportsAsync, PrepareReports, SetReportsToProcess and then
 * AddReportDefinition.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.WizardEx;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Reporting;
using Norrorel.Framework.Session;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.Dtos.PostProcessing;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.FunctionArguments.Ingredients;
using Bestmix.Domain.FunctionArguments.Labeling;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos.PostProcessing;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Threading.Tasks;
using Bestmix.Domain.DomainObjects.Formulas;
using System.Dynamic;
using Norrorel.Framework.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Wizard.CreateProducts.Legacy
{
    [UseViewFromAttribute(typeof(FinishViewModel))]
    public sealed class FinishLegacyViewModel : WizardExPageViewModelBase, IWizardExFinisher
    {
        public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_Finish;
        /// <summary>
        /// Wizard state shared with the other pages; it supplies the entity, its products and every
        /// setting this page reads, and OnFinish writes product fields back into it.
        /// </summary>
        private readonly ISharedCreateLegacyProducts _sharedState;
        private readonly ApplicationSettings _applicationSettings;
        /// <summary>
        /// The ReasonForChangeViewModel dialog in OnFinish fills this, and
        /// SaveProductsAsIngredients passes its ReasonForChange into every ingredient argument.
        /// </summary>
        private readonly AuditTrailReasonForChange _reasonForChange;

        /// <summary>
        /// Only SetReportsToProcess assigns this, always with a new list. Because List&lt;T&gt;
        /// compares by reference in Equals, each such assignment raises the change notification,
        /// while changing the list in place raises none.
        /// </summary>
        public List<ProcessReport> ReportsToProcess
        {
            get { return _reportsToProcess; }
            set
            {
                if (Equals(_reportsToProcess, value)) return;
                _reportsToProcess = value;
                OnPropertyChanged(nameof(ReportsToProcess));
            }
        }

        private List<ProcessReport> _reportsToProcess = new();
        public FinishLegacyViewModel(ISharedCreateLegacyProducts sharedState)
        {
            // The ArgumentNullException carries no parameter name.
            this._sharedState = sharedState ?? throw new ArgumentNullException();
            this.Header = DisplayToken;
            _applicationSettings = new ApplicationSettings(ClientContext);
            _reasonForChange = new AuditTrailReasonForChange();
        }

        /// <summary>
        /// Returns true only when the server create call succeeded and, if asked for, a reason for
        /// change was given. The label, clean-up and send work is queued rather than awaited, so it
        /// can still be running after this method returns.
        /// </summary>
        public async Task<bool> OnFinish()
        {
            bool canFinish = true;

            // ToList fixes the set once, so the finally block restores exactly these products even
            // if switching the option changes the flag the filter reads.
            var productsToToggle = _sharedState.Entity.Products.Where(p => p.CalculateAnalysisOnEndProduct).ToList();
            try
            {
                foreach (var productToToggle in productsToToggle)
                {
                    // The option stays off only while reports print, so reports run on these
                    // products with it switched off.
                    await ExecuteSharedFunction<Product>(SharedFunction.FormulaSetCalculateAnalysisOption, productToToggle, new FunctionArgument { Bool = false });
                }
                await PrintReportsAsync();
            }
            finally
            {
                // Runs even when printing throws, and then sets every listed product back to true,
                // including any not yet switched off. The exception still propagates, so nothing
                // after this block runs.
                foreach (var productToToggle in productsToToggle)
                {
                    await ExecuteSharedFunction<Product>(SharedFunction.FormulaSetCalculateAnalysisOption, productToToggle, new FunctionArgument { Bool = true });
                }
            }


            foreach (var product in _sharedState.Entity.Products)
            {
                // Every product is reverted from clones to base before its fields are parked and
                // the products are sent.
                await ExecuteSharedFunction<Product>(SharedFunction.FormulaChangeAllClonesToBase, product, new FunctionArgument());
            }

            // The products' recipe and cache fields are parked here and put back at the end of
            // the method; a duplicate product id would make Add throw.
            var includedSubRecipesByProductId = new Dictionary<int, OverwritableCollection<Recipe>>();
            var ingredientsCacheByProductId = new Dictionary<int, FormulaIngredientsCache>();
            // Each product is cast to Formula; a product of another type throws
            // InvalidCastException here.
            foreach (Formula subProduct in _sharedState.Entity.Products)
            {
                includedSubRecipesByProductId.Add(subProduct.Id, subProduct.IncludedSubRecipes);
                ingredientsCacheByProductId.Add(subProduct.Id, subProduct.IngredientsCache);
            }

            foreach (Formula subFormula in _sharedState.Entity.Products)
            {
                // Field not needed on server so clear if it set to some value to leave the object as close as possible 
                // to the original so there's no trouble when checkin out can be tracked
                subFormula.IncludedSubRecipes = null;

                // Field not needed on server so clear if it set to some value to leave the object as close as possible 
                // to the original so there's no trouble when checkin out can be tracked
                subFormula.IngredientsCache = null;

                // FormulaRelatedData is cleared but not parked, so unlike the two fields above it
                // is not put back at the end. Reports have already printed at this point, and they
                // need this data.
                subFormula.IncludedSubProducts.ForEach(x => x.FormulaRelatedData = null);
            }

            // Moved up to make sure we already set the right visibility for used versions on the recipe that we
            // collect and send to make sure the processes can use it when executed server side
            if (_sharedState.PostProcessingApplySettingsForAllProducts())
            {
                // Only when the apply-to-all setting is on. A missing shared VersionInformation
                // becomes a new empty instance, and both validity dates are copied as they are.
                foreach (Product createdProduct in _sharedState.Entity.Products)
                {
                    RecipeBase createdFormula = createdProduct;
                    createdFormula.VersionInformation = _sharedState.VersionInformation ?? new();
                    createdFormula.ValidFromLocal = _sharedState.ValidFromLocal;
                    createdFormula.ValidTillLocal = _sharedState.ValidTillLocal;
                }
            }

            // in case the product was partly updated
            var productsUpdatedRevision = _sharedState.Entity.Products
                .Where(x => x.IsSelected && x.Version !=
                            0) // version 0 means the products was already saved in the previous version of the post processing, in other words: saved on the revision that was updated
                .ToList();
            // in case all products were updated, we want to add the label information the last saved version, not the last revision that was updated
            var productMasterIdsSaved = productsUpdatedRevision.Select(x => x.ProductMasterId).Join(
                _sharedState.SendProductProductMasterIds, x => x, x => x, (productMasterId, _) => productMasterId).ToList();

            //set default information for product save settings
            int? recipePriceListId = _sharedState.IsRecipePostProcessing ? _sharedState.Entity.Id : (_sharedState.Entity as Product).RecipeId;

            //sets the preselection for pricelista selection on import in next steps
            var savedPriceListForProductMasterIds = new Dictionary<int, int>();
            // Every product master in this list is mapped to the same shared RecipePriceListId. A
            // repeated master id makes Add throw.
            foreach (var productMasterId in _sharedState.SaveProductPriceProductMasterIds)
            {
                savedPriceListForProductMasterIds.Add(productMasterId, _sharedState.RecipePriceListId);
            }

            //get used coumpund rules for the product masters == used for setting the visibility of the future product version
            var hideUsedCompundRules = _sharedState.MainLevelActionRows
                .Concat(_sharedState.SubLevelActionRows)
                .Where(x => x.SetValidTillDateForPreviousProduct)
                .Select(x => x.ProductMasterId)
                .ToHashSet();

            // Value requires recipePriceListId to be set, so a product entity with a null RecipeId
            // throws here. The boolean tells the server whether any label master info exists.
            RecipeBaseCreateProductsArg recipeBaseCreateProductsArg = new(productsUpdatedRevision, productMasterIdsSaved, recipePriceListId.Value, savedPriceListForProductMasterIds, _sharedState.LabelProductMasterInfos.Count > 0, _sharedState.SharedProductTags.LinkedTags, _sharedState.Labels.OfType<Label>().ToList(), hideUsedCompundRules);

            FunctionResponse functionResponse = await ExecuteFunction(ApiFunction.RecipeBaseCreateProducts, _sharedState.Entity, new FunctionArgument().WithString(recipeBaseCreateProductsArg.ToJson().Zip()));

            canFinish = functionResponse != null && functionResponse.Success;

            // On failure a default-constructed result stands in, so what later steps find depends
            // on that type's defaults.
            RecipeCreateProductsResult recipeCreateProductsResult = canFinish ? functionResponse.Result.String.Unzip().FromJson<RecipeCreateProductsResult>() : new();

            foreach (var label in _sharedState.Labels.Cast<Label>())
            {
                // Each label gets its own queued task. The foreach variable is scoped per
                // iteration, so every lambda captures its own label.
                ApplicationServices.TaskManager.EnqueueTask(BestmixToken.UiLabel_CreationOfLabel.WithParams(label.DisplayValue), async () =>
                {
                    // Picks the saved product whose master id and version equal the label's
                    // ProductMasterId and TentativeProductVersion; First throws if none matches.
                    var product = recipeCreateProductsResult.SavedInitializedProducts.First(x => x.ProductMasterId == label.ProductMasterId && x.Version == label.TentativeProductVersion);
                    await ExecuteFunction(ApiFunction.SaveLabel, new Label(), new SaveLabelArg(label, product, recipeCreateProductsResult.CreatedProductCommunicationIds, _sharedState.Entity.Version, _sharedState.Entity.VersionInformation));
                });
            }

            // The clean-up task is queued only when the server reported newly created
            // communication ids.
            if (!recipeCreateProductsResult.CreatedProductCommunicationIds.IsNullOrEmpty())
            {
                ApplicationServices.TaskManager.EnqueueTask(BestmixToken.UiLabel_CleanUpUnusedProductCommunications, async () =>
                {
                    await ExecuteFunction(ApiFunction.CleanUpProductCommunications, new ProductCommunication(), new FunctionArgument().WithIntList(recipeCreateProductsResult.CreatedProductCommunicationIds));
                });
            }

            // This task is always queued, and it decides inside whether there is anything to send.
            ApplicationServices.TaskManager.EnqueueTask(BestmixToken.UiLabel_SendProductsAndLabels, async () =>
            {
                if (recipeCreateProductsResult.PendingProductCommunicationIds.IsNotNullOrEmpty())
                {
                    // Pending ids are taken out before sending, for example ids [4,5,6] with
                    // pending [5] leave [4,6]. This changes the list on the result object itself.
                    recipeCreateProductsResult.ProductCommunicationIds.RemoveAll(x => recipeCreateProductsResult.PendingProductCommunicationIds.Contains(x));
                }

                if (recipeCreateProductsResult.ProductCommunicationIds.IsNotNullOrEmpty() && recipeCreateProductsResult.CommunicationRouteIds.IsNotNullOrEmpty())
                {
                    var helper = new ImportExportWizardHelper(this, tabManager: null);
                    var communicationRouteIdsHash = recipeCreateProductsResult.CommunicationRouteIds.ToHashSet();
                    // Fetches all communication routes, then keeps those named in the result and
                    // not using the PublicAPI file layout.
                    var communicationRoutes = (await ApiClient.GetListObjects<ListCommunicationRoute>(null))
                        .Where(c => c.FileLayoutName != BestmixImportExportFileLayoutType.PublicAPI.Name && communicationRouteIdsHash.Contains(c.Id))
                        .ToList();

                    // Sending happens only when the helper leaves at least one allowed route, and
                    // its log goes along with the send.
                    var (allowedCommunicationRoutes, importExportLogs) = helper.GetAllowedCommunicationRoutesAndLog(communicationRoutes);
                    if (allowedCommunicationRoutes.Any())
                    {
                        // Wizard.CurrentPage is read when the task runs, not when it was queued.
                        await helper.SendProductsAndLabels(recipeCreateProductsResult.ProductCommunicationIds, allowedCommunicationRoutes, Wizard.CurrentPage, log: importExportLogs);
                    }
                }
            });

            // Starts true, so without an ingredients step or without the audit settings the return
            // value depends only on canFinish.
            bool ingredientsReasonGiven = true;
            if (_sharedState.HasIngredientsStep)
            {
                // Asks only for an existing ingredient and only when both audit-trail settings are
                // on.
                if (_sharedState.IsExistingIngredient && _applicationSettings.IngredientAuditTrailAskReasonForChange && _applicationSettings.IngredientAuditTrailAnalysisValues)
                {
                    var reasonForChangeViewModel = new ReasonForChangeViewModel(_reasonForChange, null);
                    // Cancelling skips saving as ingredients and makes OnFinish return false,
                    // although the products were already created and their tasks queued.
                    if (!await DialogProvider.ShowDialog(reasonForChangeViewModel, this))
                    {
                        ingredientsReasonGiven = false;
                    }
                }

                if (ingredientsReasonGiven)
                {
                    await SaveProductsAsIngredients(recipeCreateProductsResult.SavedProductIdsWithDomainKey);
                }
            }

            // Requires a successful create call. UsedCompendiumRulesToSave only gates the call;
            // the saved data comes from the server result.
            if (canFinish && _sharedState.UsedCompendiumRulesToSave != null && _sharedState.UsedCompendiumRulesToSave.Any())
            {
                // Groups saved products by master id and joins their rule ids without removing
                // duplicates. For example, two versions of master 7 with [1,2] and [2,3] give 7 →
                // [1,2,2,3], and a repeated master id cannot occur as a key.
                Dictionary<int, List<int>> usedCompundRuleHashvalues = recipeCreateProductsResult.SavedInitializedProducts.GroupBy(product => product.ProductMasterId).ToDictionary(group => group.Key, group => group.SelectMany(product => product.UsedCompendiumRuleIds).ToList());
                await ExecuteFunction(ApiFunction.ProductMasterSaveUsedCompendiumRules, new ProductMaster(), new FunctionArgument().WithJsonObject(usedCompundRuleHashvalues));
            }

            var entityCreationLog = recipeCreateProductsResult.EntityCreationLog;
            // The log file and its dialog appear only when events were logged.
            if (entityCreationLog.AnyLoggedEvents())
            {
                await EntityCreationLogHelper.WriteEventsToLogFileAndShowOpenLogFileDialog(this, entityCreationLog, SharedBusinessServices, BestmixToken.MsgBox_PostProcessingSucceededWithComments);
            }

            // Puts back the fields parked earlier. There is no finally around the work above, so
            // an exception there leaves them null.
            foreach (Formula subProduct in _sharedState.Entity.Products)
            {
                subProduct.IncludedSubRecipes = includedSubRecipesByProductId.GetValueForKey(subProduct.Id);
                subProduct.IngredientsCache = ingredientsCacheByProductId.GetValueForKey(subProduct.Id);
            }

            return canFinish && ingredientsReasonGiven;
        }

        public NorrorelTranslateToken GoToFinishButtonText => NorrorelTranslateToken.Button_WizardFinish;

        public NorrorelTranslateToken FinishButtonText => NorrorelTranslateToken.Button_WizardFinish;

        /// <summary>
        /// PrepareReports fills ReportsToProcess, which is then validated and processed one report
        /// at a time in list order.
        /// </summary>
        private async Task PrintReportsAsync()
        {
            await PrepareReports();
            ReportProcessHelper.ValidateReportsToProcess(ReportsToProcess, this, DialogProvider);
            foreach (var reportToProcess in ReportsToProcess)
            {
                await ReportCreatePrintExportHelper.ProcessReportAsync(reportToProcess.Report, reportToProcess.Print, reportToProcess.ExportFilePath, reportToProcess.ExportFileLayoutTypeName);
            }
        }

        private async Task PrepareReports()
        {
            List<PostProcessingReportConfigurationRow> reportsToProcess = new();
            List<Configuration> configurationsOfPrintedReports = new();

            // Each distinct configuration id among rows that have one is fetched once, however
            // many rows share it.
            foreach (var configurationId in _sharedState.PostProcessingReportConfigurationRows.Where(x => x.ReportConfigurationId.HasValue).Select(x => x.ReportConfigurationId).Distinct())
            {
                var configuration = await ApiClient.Get<Configuration>(configurationId.Value);
                // Only auto-process configurations are kept, together with all their rows. For
                // example, rows with ids 3, 3 and 8 where only 3 auto-processes give two rows and
                // one configuration.
                if (configuration.Settings.AutoProcessReport)
                {
                    reportsToProcess.AddRange(_sharedState.PostProcessingReportConfigurationRows.Where(x => x.ReportConfigurationId == configurationId));
                    configurationsOfPrintedReports.Add(configuration);
                }
            }

            await SetReportsToProcess(reportsToProcess, configurationsOfPrintedReports);
        }

        /// <summary>
        /// Builds a fresh list and replaces ReportsToProcess with it. Every row's configuration
        /// must be in configurations, or First throws; PrepareReports always passes them together.
        /// </summary>
        public async Task SetReportsToProcess(List<PostProcessingReportConfigurationRow> reportsToProcess, List<Configuration> configurations)
        {
            var reports = new List<ProcessReport>();
            // One timestamp is shared by every report in the batch.
            var placeHolderDateTime = DateTime.Now;
            foreach (var reportConfigurationRow in reportsToProcess)
            {
                var selectedProduct = reportConfigurationRow.Product;
                // The changed flag is reset for each row processed.
                _sharedState.IsReportConfigurationChanged = false;

                Configuration entity = configurations.First(x => x.Id == reportConfigurationRow.ReportConfigurationId);

                var reportDefinitionIds = entity.ReportDefinitionIdsToProcess;

                if (reportDefinitionIds.Any())
                {
                    // Fetches the definitions in one batch call per row, even for rows sharing a
                    // configuration. ToDictionary throws on repeated definition ids.
                    var reportDefinitions = (await ExecuteFunction(NorrorelApiFunction.BatchGetByIds, new ReportDefinition(), new FunctionArgument().WithIntList(reportDefinitionIds))).Result.Json.FromJson<List<ReportDefinition>>().ToDictionary(x => x.Id);
                    List<int?> entityIds = new List<int?> { selectedProduct.Id };
                    // Only item-report configurations produce reports; rows of other types add
                    // nothing.
                    if (entity.ConfigurationTypeName == BestmixConfigurationType.ItemReport.Name)
                    {
                        bool multipleItemReports = entityIds.Count > 1;
                        await AddReportDefinition(reports, entity, reportDefinitionIds, reportDefinitions, entityIds, selectedProduct, placeHolderDateTime, multipleItemReports);
                    }
                }
            }

            ReportsToProcess = reports;
        }

        private async Task AddReportDefinition(List<ProcessReport> reports, Configuration entity, IEnumerable<int> reportDefinitionIds, Dictionary<int, ReportDefinition> reportDefinitions, List<int?> entityIds, Product product, DateTime placeHolderDateTime, bool multipleItemReports = false)
        {
            // Lends the main entity's FormulaCache to each included sub product while the data
            // source is built. It works because OnFinish prints reports before it nulls
            // FormulaRelatedData.
            _sharedState.Entity.IncludedSubProducts.ForEach(x => x.FormulaRelatedData.FormulaCache = _sharedState.Entity.FormulaRelatedData.FormulaCache);
            // One data source is built per call and shared by all of the configuration's
            // definitions.
            NorrorelReportDataSource reportDataSource = await new FrontEndReportHelper(this).GetReportDataSource(_sharedState.Entity, entity.DomainType3Name, entityIds, false, ClientContext.Session.LoggedInUserId,
                entity.Settings, reportDefinitionIds, null, null);

            // The lent cache is removed again, but not in a finally, so a throwing data source
            // call leaves it set.
            _sharedState.Entity.IncludedSubProducts.ForEach(x => x.FormulaRelatedData.FormulaCache = null);

            foreach (int reportDefinitionId in reportDefinitionIds)
            {
                // If we expect multiple reports of the configuration, clone the report definition to make sure the settings of the analysis overview don't inherit the filters
                var reportDefinition = reportDefinitions.GetValueForKey(reportDefinitionId);
                if (multipleItemReports)
                {
                    reportDefinition = reportDefinition.Clone();
                }

                // Without cloning, this changes the definition object stored in the dictionary
                // itself.
                reportDefinition.DataSource = reportDataSource;

                ProcessReport processReport = ReportProcessHelper.CreateProcessReport(entity, reportDefinition, product, ((NorrorelSessionBase)ClientContext.Session).UserFullname, placeHolderDateTime);
                reports.Add(processReport);
            }
        }

        private async Task SaveProductsAsIngredients(List<ProductIdWithDomainKey> savedProductIdsWithDomainKey)
        {
            List<int> ingredientWorkingCopyIds = [];
            var applicationSettings = new ApplicationSettings(ClientContext);
            // The user setting is stored as JSON for a nullable bool; a null result counts as
            // false.
            var equationsAlwaysExecute = ((IUserSettingsVault)UserSettingsService.Data).GetValueForKey(UserSettingKey.UserSettingsIngredient_EquationsAlwaysExecute.Name).FromJson<bool?>().GetValueOrDefault();
            _sharedState.ProductsWithIngredients.ForEach(x => ingredientWorkingCopyIds.Add(x.Value.WorkingCopyId));

            List<SaveProductsAsIngredientArg> saveProductsAsIngredientArgs = [];
            foreach (var productWithIngredient in _sharedState.ProductsWithIngredients)
            {
                var product = _sharedState.Entity.Products.Single(x => x.DomainKey == productWithIngredient.Key);
                SaveAsIngredientHelper saveAsIngredientHelper = _sharedState.ProductsWithIngredientToCreateOrUpdate[product.DomainKey].GetSaveAsIngredientHelper();

                int? savedForId;
                var analysisMode = saveAsIngredientHelper.SelectedAnalysisModeName;
                // Customer and site modes save for the chosen overlay's id; any other mode saves
                // for null.
                if (analysisMode == BestmixIngredientSaveAs.CustomerSpecific.Name)
                {
                    savedForId = saveAsIngredientHelper.CustomerForAnalysisOverlay.Id;
                }
                else if (analysisMode == BestmixIngredientSaveAs.SiteSpecific.Name)
                {
                    savedForId = saveAsIngredientHelper.SiteForAnalysisOverlay.Id;
                }
                else
                {
                    savedForId = null;
                }

                // Any mode other than customer-specific, including non-specific ones, takes the
                // site save-as name.
                var saveAsIngredientName = analysisMode == BestmixIngredientSaveAs.CustomerSpecific.Name ? applicationSettings.IngredientAnalysisCustomerSaveAsName : applicationSettings.IngredientAnalysisSiteSaveAsName;

                // An ingredient id of 0 marks the ingredient as new.
                var saveAsIngredientAnalysisArg = new SaveAsIngredientAnalysisArg(productWithIngredient.Value.Id == 0, product.Analysis, product.NutrientConstraints, analysisMode, savedForId, saveAsIngredientName, product.SiteId, equationsAlwaysExecute, productWithIngredient.Value.EnzymeTypeName,
                    productWithIngredient.Value.EnzymeInclusionRate, productWithIngredient.Value.EnzymeInclusionRateNutritionalRaises);

                var priceMode = saveAsIngredientHelper.SelectedPriceModeName;

                // Without saving the price the id is null. With it, the customer or site overlay
                // id is used, or null for other modes.
                var savedPriceForId = saveAsIngredientHelper.SavePrice switch
                {
                    true when priceMode == BestmixIngredientSaveAs.CustomerSpecific.Name => saveAsIngredientHelper.CustomerForPriceOverlay.Id,
                    true when priceMode == BestmixIngredientSaveAs.SiteSpecific.Name => saveAsIngredientHelper.SiteForPriceOverlay.Id,
                    true => null,
                    false => (int?)null
                };

                // No price argument at all is sent when the price is not saved.
                var saveAsIngredientPriceArgs = saveAsIngredientHelper.SavePrice switch
                {
                    true => new SaveAsIngredientPriceArg(saveAsIngredientHelper.IsNewIngredient, saveAsIngredientHelper.Price, saveAsIngredientHelper.SelectedPriceList.Id, priceMode, savedPriceForId),
                    false => null,
                };

                // SingleOrDefault throws on more than one match. A product the server did not save
                // is skipped, although its arguments were already built above.
                var savedProductId = savedProductIdsWithDomainKey.SingleOrDefault(x => x.DomainKey == product.DomainKey)?.ProductId;
                if (!savedProductId.HasValue)
                {
                    continue;
                }

                saveProductsAsIngredientArgs.Add(new SaveProductsAsIngredientArg(saveAsIngredientAnalysisArg, saveAsIngredientPriceArgs, savedProductId, productWithIngredient.Value.WorkingCopyId, saveAsIngredientHelper.SavePrice, this._reasonForChange.ReasonForChange));
            }

            // A single call carries every argument, and it is made even when the list is empty.
            await ExecuteFunction(ApiFunction.SaveProductsAsIngredients, new Recipe(), new FunctionArgument().WithJsonObject(saveProductsAsIngredientArgs));

            // Each distinct ingredient is closed once, including those whose product was skipped
            // above.
            foreach (var ingredient in _sharedState.ProductsWithIngredients.Values.Distinct())
            {
                await ApiClient.Close(ingredient);
            }
        }
    }
}
