/*
 * Runs the export side of the import/export wizard. The Show...Wizard methods build a list of
 * wizard pages (configuration choice, settings, entity selection, optional extra pages,
 * cross-reference table) and show it, handing each page the shared _sharedState. Export then reads
 * _sharedState.Configuration and dispatches on its domain type or composed type to a per-type
 * method. Each per-type method only picks translate tokens and a log file prefix for the common
 * Export routine. That routine enqueues the configuration as a queued backend function, waits up
 * to thirty minutes, writes each returned item to disk, logs write failures and builds the final
 * task result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Security;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Bestmix.Frontend.ViewModels.Wizard.ImportExport;
using Bestmix.Frontend.ViewModels.Wizard.ProductProcessing;
using Bestmix.ImportExport.Domain.Helpers;

namespace Bestmix.Frontend.ViewModels.Helpers
{
    public partial class ImportExportWizardHelper
    {
        /// <summary>
        /// Branches are tested top to bottom and the first match wins, so branch order decides
        /// routing. ProductionOrder and RecipeMultiblend configurations return a null result
        /// instead of a task result.
        /// </summary>
        public async Task<Helpers.FrontendTask.FrontendTaskResult> Export()
        {
            // Every branch but two compares the domain type name; the comparisons are plain string
            // equality on the registered type names.
            if (_sharedState.Configuration.DomainTypeName == BestmixDomainType.Recipe.Name)
            {
                return await ExportRecipes();
            }
            else if (_sharedState.Configuration.DomainTypeName == BestmixDomainType.Ration.Name)
            {
                return await ExportRations();
            }
            else if (_sharedState.Configuration.DomainTypeName == BestmixDomainType.RecipePricelist.Name)
            {
                return await ExportRecipePricelists();
            }
            else if (_sharedState.Configuration.DomainTypeName == BestmixDomainType.RecipeProject.Name)
            {
                return await ExportRecipeProjects();
            }
            else if (_sharedState.Configuration.DomainTypeName == BestmixDomainType.RationProject.Name)
            {
                return await ExportRationProjects();
            }
            else if (_sharedState.Configuration.DomainTypeName == BestmixDomainType.ReportDefinition.Name)
            {
                return await ExportReportDefinitions();
            }
            else if (_sharedState.Configuration.DomainTypeName == BestmixDomainType.Equation.Name)
            {
                return await ExportEquations();
            }
            else if (_sharedState.Configuration.DomainTypeName == BestmixDomainType.Ingredient.Name)
            {
                return await ExportIngredients();
            }
            else if (_sharedState.Configuration.DomainTypeName == BestmixDomainType.Contract.Name)
            {
                return await ExportContracts();
            }
            else if (_sharedState.Configuration.DomainTypeName == BestmixDomainType.CoefficientSet.Name)
            {
                return await ExportCoefficientSets();
            }
            else if (_sharedState.Configuration.DomainTypeName == BestmixDomainType.CompendiumRule.Name)
            {
                return await ExportCompendiumRules();
            }
            else if (_sharedState.Configuration.DomainTypeName == BestmixDomainType.ProductionOrder.Name)
            {
                // No export runs for this type; the caller receives null rather than an error or
                // success result.
                return null;
            }
            else if (_sharedState.Configuration.ConfigurationComposedTypeName ==
                BestmixConfigurationComposedType.ExportTranslations.Name)
            {
                // Reached only when the domain type matched none of the earlier branches, because
                // this and the next branch test the composed type name instead of the domain type.
                return await ExportTranslations();
            }
            else if (_sharedState.Configuration.ConfigurationComposedTypeName ==
                BestmixConfigurationComposedType.ExportRationTemplates.Name)
            {
                return await ExportRationTemplates();
            }
            else if (_sharedState.Configuration.DomainTypeName == BestmixDomainType.IngredientPricelist.Name)
            {
                return await ExportIngredientPricelist();
            }
            else if (_sharedState.Configuration.DomainTypeName == BestmixDomainType.RecipeMultiblend.Name)
            {
                return null;
            }

            // Thrown when the configuration matches neither a handled domain type nor one of the
            // two handled composed types.
            throw new ArgumentException();
        }

        /// <summary>
        /// Passes a literal log prefix, where the other per-type methods pass nameof of their own
        /// method name.
        /// </summary>
        private async Task<Helpers.FrontendTask.FrontendTaskResult> ExportIngredientPricelist()
        {
            return await Export(
                BestmixToken.UiLabel_ExportIngredientPrices,
                BestmixToken.UiLabel_IngredientPricesAreSuccessfullyExported,
                BestmixToken.UiLabel_IngredientPricesAreNotSuccessfullyExported,
                BestmixToken.UiLabel_IngredientPricesAreSuccessfullyExportedWithComments,
                "ExportIngredientPricelists"
            );
        }

        /// <summary>
        /// Shared by every per-type export. The backend builds the export data and this method
        /// writes it locally. Both backend log entries and local write failures end up in the one
        /// log handed to CreateResult. It returns early with an error result on timeout, and then
        /// no files are written.
        /// </summary>
        private async Task<Helpers.FrontendTask.FrontendTaskResult> Export(
            NorrorelTranslateToken titleToken,
            NorrorelTranslateToken successfullExportToken,
            NorrorelTranslateToken notSuccessfullExportToken,
            NorrorelTranslateToken succesfulExportWithCommentsToken,
            string logFilePrefix)
        {
            // Capture start time before delegating to the queue
            var startTime = NorrorelDateTime.UtcNow.ToLocalTime();

            // Delegate export execution to the backend function queue
            var exportJob = await _ownerViewModel.QueuedBackendClient.EnqueueFunction(
                BestmixDomainType.Configuration,
                ApiFunction.ExportQueued,
                new FunctionArgument().WithJsonObject(_sharedState.Configuration));

            // The whole configuration is serialized as the function argument, so the backend sees
            // exactly the settings the wizard left in _sharedState.
            var timeoutTask = Task.Delay(TimeSpan.FromMinutes(30));
            // Task.WhenAny completes as soon as either task finishes, whether the job succeeded or
            // faulted. A faulted job is therefore not treated as a timeout here and surfaces only
            // when its result is read.
            var completedTask = await Task.WhenAny(exportJob.Task, timeoutTask);

            // Reference comparison tells which task finished first. The backend job is not
            // cancelled by this method when the delay wins.
            if (completedTask == timeoutTask)
            {
                // Uses the failed message box token with a timed-out label; no log or file path is
                // reported in this case.
                return Helpers.FrontendTask.FrontendTaskResult.Error(BestmixToken.MsgBox_Failed, BestmixToken.UILabel_ExportTimedOut);
            }

            // Get the export result
            var exportResult = await exportJob.GetResult<Bestmix.ImportExport.Domain.ImportExportDtos.ExportResult>(
                ImportExportSettings.EntitySettings);

            // Fetched once and reused for every file written in the loop below.
            var datalanguageCode = await GetDataLanguageCode();

            // Write each export to the file system
            foreach (var export in exportResult.ExportData)
            {
                // The try sits inside the loop so one failed write does not stop the remaining
                // files. The backend's Success flag is left unchanged by such failures; they only
                // add log entries.
                try
                {
                    // Receives both the object and its JSON from ToExportJson, plus layout, data
                    // language, settings and the session user name. Each item goes to its own
                    // FilePath from the backend result.
                    await ImportExportFileIOHelper.WriteToFile(
                        _sharedState.Configuration.DomainType,
                        export.FilePath,
                        export.ImportExport,
                        ToExportJson(export.ImportExport),
                        _sharedState.Configuration.Settings.ExportFileLayout,
                        datalanguageCode,
                        _sharedState.Configuration.Settings,
                        _ownerViewModel.ClientContext.Session.Username);
                }
                catch (Exception e)
                {
                    // The entry uses the runtime type name of the exported object and its file
                    // path as key. Its text is the translated error label joined to the exception
                    // message, e.g. label + ": " + "Access denied".
                    exportResult.Log.Add(new Domain.FunctionArguments.ImportExport.ImportExportLog
                    {
                        DomainTypeName = export.ImportExport.GetType().Name,
                        DomainKey = export.FilePath,
                        OverrideToken = new TokenWithParameters(BestmixToken.UILabel_ExportError.TokenTranslatedValue + ": " + e.Message)
                    });
                }
            }

            // The export file path is reported only for layouts that are not a Bestmix Connect
            // layout; for those, an empty string is passed instead.
            return CreateResult(titleToken, successfullExportToken, notSuccessfullExportToken,
                succesfulExportWithCommentsToken, logFilePrefix, startTime, exportResult.Log,
                BestmixToken.UiLabel_ExportLogHeader,
                !BestmixImportExportFileLayoutType.HasBestmixConnectFileLayout(_sharedState.Configuration.Settings.ExportFileLayoutName)
                    ? _sharedState.Configuration.Settings.ExportFile
                    : string.Empty,
                exportResult.Success);
        }

        /// <summary>
        /// Loads the saved configurations and a default configuration for the composed type, then
        /// shows pages in a fixed order: select configuration, settings, select main entities of
        /// TList, any extra pages, and the cross-reference table. A fixed filter applies from the
        /// start, while getFilter lets the selection page derive its filter from the configuration
        /// the user picked. It returns whatever ShowWizard reports.
        /// </summary>
        private async Task<bool> ShowExportWizard<TList>(
            NorrorelEnum configurationComposedType, string domainTypeName, NorrorelTranslateToken exportToken,
            NorrorelImage exportImage, NorrorelFilter<TList> filter = null,
            List<IWizardPageViewModel> extraWizardPages = null,
            SelectedEntitiesForConfiguration selectedEntitiesForConfiguration = null,
            Func<Configuration, NorrorelFilter<TList>> getFilter = null)
            where TList : class, IListObject, new()
        {
            var configurations = await ConfigurationHelper.GetConfigurations(configurationComposedType);
            // Stored in the _defaultConfiguration field. It is built with an empty selection; any
            // preselected entities go to the configuration page instead.
            _defaultConfiguration = await ConfigurationHelper.GetDefaultConfiguration(configurationComposedType, new SelectedEntitiesForConfiguration(null, null), null, null);

            var wizardPages = new List<IWizardPageViewModel>
            {
                new SelectConfigurationViewModel(_sharedState,
                    _defaultConfiguration,
                    configurations,
                    selectedEntitiesForConfiguration,
                    UserSettingKey.CreateSelectConfigurationUserSettingKeysForImportExport(false, domainTypeName),
                    _providedTabManager
                ),
                new SettingsViewModel(_sharedState, BestmixToken.UILabel_SetTheExportSettings),
                new SelectWithListControlViewModel<TList>(
                    _sharedState,
                    ConfigurationObjectIndex.Main,
                    EntityPermission.Read,
                    multiSelectFolderNavigation: true,
                    filter: filter,
                    getFilterAfterConfigurationSelected: getFilter
                )
            };

            // Extra pages land after the main selection page and before the cross-reference page,
            // in the order the caller listed them.
            if (extraWizardPages != null)
            {
                wizardPages.AddRange(extraWizardPages);
            }

            // Always added last, after any extra pages.
            wizardPages.Add(new CrossReferenceTableViewModel(_sharedState, BestmixToken.UILabel_SelectTheCrossReferences, false, false));

            // The user setting key is derived from the domain type name, so each exported type
            // keeps its own wizard settings.
            return await ShowWizard(wizardPages, exportToken, UserSettingKey.GetOrCreateKeyForImportExportWizard(false, domainTypeName), exportImage);
        }

        /// <summary>
        /// Serializes with ExportSettings, while Export reads the backend result with
        /// EntitySettings; the JSON written to disk follows the export settings.
        /// </summary>
        public string ToExportJson(Bestmix.ImportExport.Domain.DomainInterfaces.IImportExport importExport)
        {
            return importExport.ToJson(ImportExportSettings.ExportSettings);
        }

        private async Task ShowExportIngredientsWizard()
        {
            // Only ingredient definition groups the user can read are offered on the extra
            // selection page, which fills Index2.
            var ingredientDefinitionGroups = (
                await ApiClient.GetListObjects<ListParameter>()
            ).Where(x => x.HasReadPermission).ToList();

            // The page's entities are preloaded from the filtered group list, so it shows no
            // groups the user cannot read.
            var wizardPages = new List<IWizardPageViewModel>
            {
                new SelectWithListControlViewModel<ListParameter>(
                    _sharedState,
                    ConfigurationObjectIndex.Index2,
                    EntityPermission.Read,
                    multiSelectFolderNavigation: true,
                    entities: ingredientDefinitionGroups)
            };

            // The generic type is inferred as ListIngredient from the site filter, so the main
            // page lists ingredients limited by that filter. The group page is inserted as an
            // extra page.
            await ShowExportWizard(
                BestmixConfigurationComposedType.ExportIngredients,
                BestmixDomainType.Ingredient.Name,
                BestmixToken.UiLabel_ExportIngredients,
                BestmixImage.ExportIngredients,
                FilterHelper.GetIngredientSiteFilters<ListIngredient>(),
                wizardPages);
        }

        /// <summary>
        /// nameof makes the log prefix equal the method name, "ExportIngredients".
        /// </summary>
        private async Task<Helpers.FrontendTask.FrontendTaskResult> ExportIngredients()
        {
            return await Export(
                BestmixToken.UiLabel_ExportIngredients,
                BestmixToken.UiLabel_IngredientsAreSuccessfullyExported,
                BestmixToken.UiLabel_IngredientsAreNotSuccessfullyExported,
                BestmixToken.UiLabel_IngredientsAreSuccessfullyExportedWithComments,
                nameof(ExportIngredients)
            );
        }

        /// <summary>
        /// No filter or extra pages, so every readable contract is offered. The wizard title is
        /// built from literal text with AsToken rather than a translate token.
        /// </summary>
        private async Task ShowExportContractsWizard()
        {
            await ShowExportWizard<ListContract>(
                BestmixConfigurationComposedType.ExportContracts,
                BestmixDomainType.Contract.Name,
                "Export contracts".AsToken(),
                BestmixImage.ExportContracts);
        }

        /// <summary>
        /// The result title uses a translate token, unlike the literal title of the contract wizard
        /// above.
        /// </summary>
        private async Task<Helpers.FrontendTask.FrontendTaskResult> ExportContracts()
        {
            return await Export(
                BestmixToken.UiLabel_ExportContracts,
                BestmixToken.UiLabel_ContractsAreSuccessfullyExported,
                BestmixToken.UiLabel_ContractsAreNotSuccessfullyExported,
                BestmixToken.UiLabel_ContractsAreSuccessfullyExportedWithComments,
                nameof(ExportContracts)
            );
        }

        /// <summary>
        /// Recipes and rations share ShowExportFormulaWizard and differ only in list type, composed
        /// type, domain name and title.
        /// </summary>
        private async Task ShowExportRecipesWizard()
        {
            await ShowExportFormulaWizard<ListRecipe>(BestmixConfigurationComposedType.ExportRecipes,
                BestmixDomainType.Recipe.Name, BestmixToken.UiLabel_ExportRecipes);
        }

        private async Task<Helpers.FrontendTask.FrontendTaskResult> ExportRecipes()
        {
            return await Export(
                BestmixToken.UiLabel_ExportRecipes,
                BestmixToken.UiLabel_RecipesAreSuccessfullyExported,
                BestmixToken.UiLabel_RecipesAreNotSuccessfullyExported,
                BestmixToken.UiLabel_RecipesAreSuccessfullyExportedWithComments,
                nameof(ExportRecipes)
            );
        }

        /// <summary>
        /// Builds the recipe filter in a list so FilterHelper can append working-data-set
        /// conditions before all of it is combined with And. Two extra pages are then added: one
        /// for recipes and one for products.
        /// </summary>
        private async Task ShowExportRecipePricelistsWizard()
        {
            List<INorrorelFilter> filters = new() {
                    new NorrorelFilter<ListRecipe>(
                        x => x.HasReadPermission, operation: NorrorelFilterOperator.Equal,
                        value: true)
                };

            var workingDataSet = new WorkingDataSet(ClientContext);
            FilterHelper.AddWorkingDataSetSiteFilter(workingDataSet, filters);
            FilterHelper.AddWorkingDataSetCustomerFilter(workingDataSet, filters);

            // Users without the ignore-blocked permission get an extra condition that hides
            // blocked recipes.
            if (!Permissions.HasFunctionPermission(
                BestmixFunctionPermission
                    .RecipeFunction_IgnoreBlockedRecipe))
            {
                filters.Add(
                    new NorrorelFilter<ListRecipe>(
                        x => x.BlockedRecipe, operation: NorrorelFilterOperator.Equal, value: false));
            }
            // All collected conditions must hold. For example, a user without the permission gets
            // HasReadPermission = true AND BlockedRecipe = false, plus whatever site and customer
            // conditions the helpers added.
            var recipeFilter = new NorrorelFilter<ListRecipe>(NorrorelBooleanOperator.And, filters.ToArray());

            // Products are offered only when the user may read them; no site or blocked condition
            // applies to them.
            var productFilter = new NorrorelFilter<ListProductMaster>(
                x => x.HasReadPermission, operation: NorrorelFilterOperator.Equal,
                value: true);

            // The recipe page selects into Main and targets Index2. The product page selects into
            // Index2 and gets a header with the plural product name in lower case.
            var wizardPages = new List<IWizardPageViewModel>
            {
                new SelectRecipesWithNoRestrictionsViewModel(_sharedState,
                    ConfigurationObjectIndex.Main, EntityPermission.Read, recipeFilter,
                    null, targetObjectIndex: ConfigurationObjectIndex.Index2),
                new SelectWithListControlViewModel<ListProductMaster>(_sharedState,
                    ConfigurationObjectIndex.Index2, EntityPermission.Read, multiSelectFolderNavigation: true,
                    filter: productFilter, domainTypeDisplayTokenOverwrite: BestmixDomainType.Product.TranslateTokenPlural)
                {
                    Header = BestmixToken.UILabel_SelectTheItems.WithParamsToLower(BestmixDomainType
                        .Product.TranslateTokenPlural)
                }
            };

            // No filter is passed for the generic ListRecipePricelist page, so the two pages above
            // come after it as extra pages.
            await ShowExportWizard<ListRecipePricelist>(
                BestmixConfigurationComposedType.ExportRecipePrices,
                BestmixDomainType.RecipePricelist.Name,
                BestmixToken.UiLabel_ExportRecipePrices,
                BestmixImage.ExportRecipePriceList, null, wizardPages);
        }

        /// <summary>
        /// The title uses the recipe prices token, while the success and failure messages use the
        /// product price tokens.
        /// </summary>
        private async Task<Helpers.FrontendTask.FrontendTaskResult> ExportRecipePricelists()
        {
            return await Export(
                BestmixToken.UiLabel_ExportRecipePrices,
                BestmixToken.UiLabel_ProductPricesAreSuccessfullyExported,
                BestmixToken.UiLabel_ProductPricesAreNotSuccessfullyExported,
                BestmixToken.UiLabel_ProductPricesAreSuccessfullyExportedWithComments,
                nameof(ExportRecipePricelists)
            );
        }

        private async Task ShowExportRationsWizard()
        {
            await ShowExportFormulaWizard<ListRation>(BestmixConfigurationComposedType.ExportRations,
                BestmixDomainType.Ration.Name, BestmixToken.UiLabel_ExportRations);
        }

        /// <summary>
        /// Same shape as the other per-type exports; only the ration tokens and the prefix
        /// "ExportRations" differ.
        /// </summary>
        private async Task<Helpers.FrontendTask.FrontendTaskResult> ExportRations()
        {
            return await Export(
                BestmixToken.UiLabel_ExportRations,
                BestmixToken.UiLabel_RationsAreSuccessfullyExported,
                BestmixToken.UiLabel_RationsAreNotSuccessfullyExported,
                BestmixToken.UiLabel_RationsAreSuccessfullyExportedWithComments,
                nameof(ExportRations)
            );
        }

        /// <summary>
        /// Opens the project export wizard preselected on the first main id of the given selection.
        /// The two checks are independent; a formula type that is neither project type shows no
        /// wizard.
        /// </summary>
        public async Task ShowExportFormulaProjectWizardFromWithinFormulaProject(
            SelectedEntitiesForConfiguration selectedEntitiesForConfiguration, NorrorelDomainType formulaType)
        {
            // One filter on the shared IListFormulaProject interface serves both project list
            // types. If MainIds is empty, FirstOrDefault supplies the default id value.
            var selectedEntityFilter = new NorrorelFilter<IListFormulaProject>(
                x => x.Id,
                operation: NorrorelFilterOperator.Equal,
                value: selectedEntitiesForConfiguration.MainIds.FirstOrDefault());

            if (formulaType == BestmixDomainType.RecipeProject)
            {
                // The selection is also passed on so the configuration page starts from the same
                // entities.
                await ShowExportFormulaProjectWizard<ListRecipeProject>(BestmixConfigurationComposedType.ExportRecipeProjects,
                        selectedEntityFilter, BestmixDomainType.RecipeProject.Name,
                    BestmixToken.UiLabel_ExportRecipeProjects, selectedEntitiesForConfiguration);
            }

            if (formulaType == BestmixDomainType.RationProject)
            {
                await ShowExportFormulaProjectWizard<ListRationProject>(BestmixConfigurationComposedType.ExportRationProjects,
                    selectedEntityFilter, BestmixDomainType.RationProject.Name,
                BestmixToken.UiLabel_ExportRationProjects, selectedEntitiesForConfiguration);
            }
        }

        private async Task ShowExportRecipeProjectsWizard()
        {
            // Passing a null filter and selection opens the wizard unrestricted, unlike the
            // preselected variant.
            await ShowExportFormulaProjectWizard<ListRecipeProject>(
                BestmixConfigurationComposedType.ExportRecipeProjects,
                null,
                BestmixDomainType.RecipeProject.Name,
                BestmixToken.UiLabel_ExportRecipeProjects, null);
        }

        /// <summary>
        /// The prefix "ExportRecipeProjects" comes from nameof, so renaming the method changes the
        /// log file prefix.
        /// </summary>
        private async Task<Helpers.FrontendTask.FrontendTaskResult> ExportRecipeProjects()
        {
            return await Export(
                BestmixToken.UiLabel_ExportRecipeProjects,
                BestmixToken.UiLabel_RecipeProjectsAreSuccessfullyExported,
                BestmixToken.UiLabel_RecipeProjectsAreNotSuccessfullyExported,
                BestmixToken.UiLabel_RecipeProjectsAreSuccessfullyExportedWithComments,
                nameof(ExportRecipeProjects)
            );
        }

        /// <summary>
        /// Null filter and selection open the unrestricted wizard, as for recipe projects.
        /// </summary>
        private async Task ShowExportRationProjectsWizard()
        {
            await ShowExportFormulaProjectWizard<ListRationProject>(BestmixConfigurationComposedType.ExportRationProjects,
                null, BestmixDomainType.RationProject.Name,
                BestmixToken.UiLabel_ExportRationProjects, null);
        }

        /// <summary>
        /// Mirrors ExportRecipeProjects with the ration project tokens and the prefix
        /// "ExportRationProjects".
        /// </summary>
        private async Task<Helpers.FrontendTask.FrontendTaskResult> ExportRationProjects()
        {
            return await Export(
                BestmixToken.UiLabel_ExportRationProjects,
                BestmixToken.UiLabel_RationProjectsAreSuccessfullyExported,
                BestmixToken.UiLabel_RationProjectsAreNotSuccessfullyExported,
                BestmixToken.UiLabel_RationProjectsAreSuccessfullyExportedWithComments,
                nameof(ExportRationProjects)
            );
        }
    }
}
