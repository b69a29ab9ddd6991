/*
 * Builds the export menu, opens import and export wizards, runs the chosen import or export once a
 * wizard is confirmed, and turns import/export logs into a task result. ShowWizard looks at the
 * type of the first page to choose a save-configuration plugin and to decide whether to hook
 * OnWizardClosed. It also runs a one-shot action before the dialog appears. OnWizardClosed reads
 * the configuration type from `_sharedState` to choose Import or Export, then closes
 * `_defaultConfiguration` and cleans up temporary store records. The CreateResult overloads format
 * logs and pick an error or success outcome. GetImportEntitiesFromFile dispatches on the
 * configured domain type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.Builders;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.Security;
using Norrorel.Framework.Session;
using Norrorel.Framework.UserSettings;
using Bestmix.Business.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.ImportExport;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers.FrontendTask;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.Generic;
using Bestmix.Frontend.ViewModels.Wizard.ImportExport;

namespace Bestmix.Frontend.ViewModels.Helpers
{
    public partial class ImportExportWizardHelper
    {
        //MENU BUTTONS
        public NorrorelMenuItemCollection GetExportButtons()
        {
            // Each button's visibility is worked out here, while the collection is built, so a
            // permission or feature change takes effect only when the collection is rebuilt. The
            // `() => true` can-execute delegate leaves every visible button enabled.
            var exportButtons = new NorrorelMenuItemCollection();

            exportButtons.Add(new NorrorelMenuButton(BestmixToken.Navigation_Recipes, BestmixImage.ExportRecipes, CommandBuilder.CreateAsync(ShowExportRecipesWizard), () => true).WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ExportRecipes, false)));
            exportButtons.Add(new NorrorelMenuButton(BestmixToken.Navigation_Ingredients, BestmixImage.ExportIngredients, CommandBuilder.CreateAsync(ShowExportIngredientsWizard), () => true).WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientFunction_ExportIngredients, false)));
            exportButtons.Add(new NorrorelMenuButton(BestmixToken.Navigation_Contracts, BestmixImage.ExportContracts, CommandBuilder.CreateAsync(ShowExportContractsWizard), () => true).WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.ContractFunction_ExportContracts, false)));
            exportButtons.Add(new NorrorelMenuButton(BestmixToken.Navigation_RecipePriceLists, BestmixImage.ExportRecipePriceList, CommandBuilder.CreateAsync(ShowExportRecipePricelistsWizard), () => true).WithIsVisible(HasAccessExportRecipePriceLists));
            exportButtons.Add(new NorrorelMenuButton(BestmixToken.Navigation_RecipeProjects, BestmixImage.ExportRecipeProjects, CommandBuilder.CreateAsync(ShowExportRecipeProjectsWizard), () => true).WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeProjectFunction_ExportRecipeProjects, false)));
            // This button needs two things: the export function permission and the ManageReports
            // feature. If either is missing, it is hidden.
            exportButtons.Add(new NorrorelMenuButton(BestmixToken.Navigation_ReportDefinitions, BestmixImage.ExportReportDefinitions, CommandBuilder.CreateAsync(ShowExportReportDefinitionWizard), () => true).WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.ReportDefinitionFunction_ExportReportDefinitions, false) && Permissions.HasFeature(BestmixFeature.ManageReports, false)));
            exportButtons.Add(new NorrorelMenuButton(BestmixDomainType.CoefficientSet.TranslateTokenPlural, BestmixImage.ExportCoefficientSets, CommandBuilder.CreateAsync(ShowExportCoefficientSetWizard), () => true).WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.CoefficientSetFunction_ExportCoefficientSets, false)));
            // Compendium rule export also depends on the application setting `UseCompendiumRules`,
            // as well as the function permission.
            exportButtons.Add(new NorrorelMenuButton(BestmixDomainType.CompendiumRule.TranslateTokenPlural, BestmixImage.ExportCompendiumRules, CommandBuilder.CreateAsync(ShowExportCompendiumRulesWizard), () => true).WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.CompendiumRuleFunction_ExportCompendiumRule, false) && _appSettings.UseCompendiumRules));
            exportButtons.Add(new NorrorelMenuButton(BestmixDomainType.IngredientPricelist.TranslateTokenPlural, BestmixImage.ExportIngredientPriceLists, CommandBuilder.CreateAsync(ShowExportIngredientPriceList), () => true).WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientPricelist_ExportIngredientPrices, false)));
            // Feature checks like this one decide whether a button is added at all. The function
            // permission inside only sets its visibility. Without the Procision feature, the
            // production order button does not exist in the collection.
            if (Permissions.HasFeature(BestmixFeature.Procision, false))
            {
                exportButtons.Add(new NorrorelMenuButton(BestmixDomainType.ProductionOrder.TranslateTokenPlural, BestmixImage.ExportProductionOrders, CommandBuilder.CreateAsync(ShowExportProductionOrdersWizard), () => true).WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductionOrderFunction_ExportProductionOrder, false)));
            }

            if (Permissions.HasFeature(BestmixFeature.ManageEquations, false))
            {
                exportButtons.Add(new NorrorelMenuButton(BestmixToken.UiLabel_Equations, BestmixImage.ExportEquations, CommandBuilder.CreateAsync(ShowExportEquationWizard), () => true).WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.EquationFunction_ExportEquations, false)));
            }

            if (Permissions.HasFeature(BestmixFeature.Feed, false))
            {
                exportButtons.Add(new NorrorelMenuButton(BestmixToken.Navigation_Rations, BestmixImage.ExportRations, CommandBuilder.CreateAsync(ShowExportRationsWizard), () => true).WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_ExportRations, false)));
                exportButtons.Add(new NorrorelMenuButton(BestmixToken.Navigation_RationProjects, BestmixImage.ExportRationProjects, CommandBuilder.CreateAsync(ShowExportRationProjectsWizard), () => true).WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.RationProjectFunction_ExportRationProjects, false)));
                // Ration template export is nested inside the Feed check, so it needs both the
                // Feed and ManageTemplates features, and then the function permission too.
                if (Permissions.HasFeature(BestmixFeature.ManageTemplates, false))
                {
                    exportButtons.Add(new NorrorelMenuButton(BestmixToken.Navigation_RationTemplates, BestmixImage.ExportRationTemplate, CommandBuilder.CreateAsync(ShowExportRationTemplatesWizard), () => true).WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.RationTemplateFunction_ExportRationTemplates, false)));
                }
            }

            // The translations button is added after all feature-gated buttons, so it stays last
            // in the collection whichever features are on.
            exportButtons.Add(new NorrorelMenuButton(BestmixToken.UiLabel_Translations, BestmixImage.ExportTranslations, CommandBuilder.CreateAsync(ShowExportTranslationWizard), () => true).WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.DataLanguageFunction_ExportTranslations, false)));

            return exportButtons;
        }

        /// <summary>
        /// Returns the result of `DialogProvider.ShowWizard`. `wizardPages` must hold at least one
        /// page, because `First()` throws InvalidOperationException on an empty list. Only the two
        /// configuration-page branches subscribe OnWizardClosed, so only those wizards go on to
        /// import, export and cleanup when they close.
        /// </summary>
        public async Task<bool> ShowWizard(List<IWizardPageViewModel> wizardPages, NorrorelTranslateToken displayToken, NorrorelUserSettingKey userSettingKey, NorrorelImage image)
        {
            // The window settings come from `userSettingKey`, so each wizard kind keeps its own
            // stored window settings. All wizards share one key for the collapsed state of the
            // progress bar.
            var wizardSettings = new WizardSettings(displayToken, image, UserSettingsService.Controls.GetOrCreateUserSettingForWindow(userSettingKey), Bestmix.Domain.NorrorelEnums.UserSettingKey.WizardProgressBarIsCollapsed);

            var firstPage = wizardPages.First();
            if (firstPage is SelectConfigurationViewModel selectConfigurationViewModel)
            {
                // Page selections are captured on save in two cases: the wizard is the multiblend
                // project export, or the default configuration is an export. In that case every
                // page implementing IHasSelection is passed to the plugin. Otherwise the list is
                // empty. `_defaultConfiguration` must be non-null here unless the token comparison
                // already succeeds, because the `||` short-circuits.
                List<IHasSelection> pagesToUpdateWhenSaving = displayToken.Name == BestmixToken.UiLabel_ExportMultiblendProject.Name || _defaultConfiguration.ConfigurationTypeName == BestmixConfigurationType.Export.Name ?
                    wizardPages.OfType<IHasSelection>().ToList() :
                    new List<IHasSelection>();

                var saveConfigurationPlugin = new SaveConfigurationPlugin(selectConfigurationViewModel, pagesToUpdateWhenSaving);
                var wizardContext = new WizardContext(wizardPages, new List<IWizardPlugin> { saveConfigurationPlugin }, wizardSettings);
                // The handler is attached to this context instance. OnWizardClosed detaches it
                // through the sender once the dialog result is positive.
                wizardContext.WizardClosed += OnWizardClosed;

                // This action runs at most once per assignment, because it is cleared after it
                // completes. If it throws, the field stays set and the dialog is not shown.
                if (_actionBeforeWizardStart != null)
                {
                    await _actionBeforeWizardStart();
                    _actionBeforeWizardStart = null;
                }
                return await DialogProvider.ShowWizard(wizardContext, _ownerViewModel);
            }
            // The perf variant follows the same steps as the branch above. The difference is the
            // plugin type, and that the production order export token (not the multiblend token)
            // forces all selectable pages to be saved.
            if (firstPage is SelectConfigurationPerfViewModel selectConfigurationPerfViewModel)
            {
                // For example, if the display token is the production order export, all
                // IHasSelection pages are passed. If it is some other token and the configuration
                // type is Import, the list is empty.
                List<IHasSelection> pagesToUpdateWhenSaving = displayToken.Name == BestmixToken.UiLabel_ExportProductionOrders.Name || _defaultConfiguration.ConfigurationTypeName == BestmixConfigurationType.Export.Name ?
                    wizardPages.OfType<IHasSelection>().ToList() :
                    new List<IHasSelection>();
                var saveConfigurationPlugin = new SaveConfigurationPerfPlugin(selectConfigurationPerfViewModel, pagesToUpdateWhenSaving);
                var wizardContext = new WizardContext(wizardPages, new List<IWizardPlugin> { saveConfigurationPlugin }, wizardSettings);
                wizardContext.WizardClosed += OnWizardClosed;

                if (_actionBeforeWizardStart != null)
                {
                    await _actionBeforeWizardStart();
                    _actionBeforeWizardStart = null;
                }
                return await DialogProvider.ShowWizard(wizardContext, _ownerViewModel);
            }

            // A first page of any other type gets a context with no plugins and no closed handler.
            // Closing such a wizard runs no import or export and no configuration cleanup from
            // this class.
            var context = new WizardContext(wizardPages, wizardSettings);
            if (_actionBeforeWizardStart != null)
            {
                await _actionBeforeWizardStart();
                _actionBeforeWizardStart = null;
            }
            return await DialogProvider.ShowWizard(context, _ownerViewModel);
        }

        /// <summary>
        /// This is an async void handler, so its exceptions do not reach the code that raised the
        /// event. The import or export runs only on a positive dialog result. The configuration
        /// close and the temp store cleanup below run on cancel as well.
        /// </summary>
        private async void OnWizardClosed(object sender, WizardClosedEventArgs e)
        {
            if (e.DialogResult)
            {
                ((IWizardContext)sender).WizardClosed -= OnWizardClosed;
                // The wait cursor covers the import or export and its message. It is disposed
                // before `_onAfterImportExportHandler` runs.
                using (_ownerViewModel.WaitCursor.CreateWaitCursor())
                {
                    // The branch follows the configuration in `_sharedState`, not
                    // `_defaultConfiguration`. If the type name is neither Import nor Export,
                    // nothing is run and no message is shown.
                    if (_sharedState.Configuration.ConfigurationTypeName == BestmixConfigurationType.Import.Name)
                    {
                        var result = await Import();
                        ShowMessage(_ownerViewModel, result);
                    }
                    else if (_sharedState.Configuration.ConfigurationTypeName == BestmixConfigurationType.Export.Name)
                    {
                        var result = await Export();
                        ShowMessage(_ownerViewModel, result);
                    }
                }

                // This runs after any confirmed wizard, whether the import or export result was a
                // success or an error.
                if (_onAfterImportExportHandler != null)
                {
                    await _onAfterImportExportHandler();
                }
            }

            // Setting the field to null after closing means a later close of the same helper skips
            // this step. It also means that ShowWizard's `_defaultConfiguration` check needs a new
            // configuration before the next wizard.
            if (_defaultConfiguration != null)
            {
                await ConfigurationHelper.CloseConfiguration(_sharedState, _defaultConfiguration);
                _defaultConfiguration = null;
            }

            if (_sharedState.TempStoreIds.IsNotNullOrEmpty())
            {
                // The cleanup call sends a new, empty Configuration, and the temp store ids go
                // only through the function argument's int list.
                await ApiClient.ExecuteFunction(ApiFunction.CleanupTempStoreRecords, new Configuration(), new FunctionArgument().WithIntList(_sharedState.TempStoreIds));
            }
        }

        //RESULT MAIN
        public FrontendTaskResult CreateResult(NorrorelTranslateToken titleToken, NorrorelTranslateToken successfullToken, NorrorelTranslateToken notSuccessfullToken, NorrorelTranslateToken successfullyImportedWithCommentsToken, string logFilePrefix, DateTime startTime, IEnumerable<ImportExportLog> logs, NorrorelTranslateToken headerToken, string importExportFilePath, bool success)
        {
            // The three parts are concatenated with no separator, in this order: domain prefix,
            // domain text, token text.
            static string ToLogLine(ImportExportLog logging)
            {
                var line = new StringBuilder();
                line.Append(logging.GetPrefixDomainLog());
                line.Append(logging.GetDomainLog());
                line.Append(logging.GetTokenLog());
                return line.ToString();
            }

            // The lines are built into a list once, so the count in the header and the later log
            // file use the same lines without enumerating `logs` again.
            var logLines = logs.Select(ToLogLine).ToList();
            // The header parameters come in this order: the start time in the current culture's
            // default format, the session user's full name, the file path, and the number of log
            // lines. With three logs, the last parameter is "3".
            var header = headerToken.WithParams(new object[] { startTime.ToString(), ClientContext.Session.UserFullname, importExportFilePath, logLines.Count.ToString() });

            return CreateResult(titleToken, successfullToken, notSuccessfullToken, successfullyImportedWithCommentsToken, logFilePrefix, startTime, header, logLines, success);
        }

        //RESULT OVERLOAD
        public FrontendTaskResult CreateResult(NorrorelTranslateToken titleToken, NorrorelTranslateToken successfullToken, NorrorelTranslateToken notSuccessfullToken, NorrorelTranslateToken successfullyImportedWithCommentsToken, string logFilePrefix, DateTime startTime, NorrorelTranslateToken header, IReadOnlyCollection<string> logLines, bool success)
        {
            // There are three outcomes. With log lines and `success` false, the result is an Error
            // that names the line count and the log file path. With log lines and `success` true,
            // it is a Success carrying the with-comments token and the path. With no lines, it is
            // a plain Success with no log file, whatever `success` is.
            if (logLines.Any())
            {
                // The log file path is derived from the prefix and the start time. The same
                // `startTime` that goes into the header also names the file.
                var logFilePath = LogFileHelper.GetLogFilePath(logFilePrefix, startTime);

                var logFileData = new LogFileData(logFilePath, startTime, header, logLines);
                // In both branches the LogFileData carries the path, the header and the lines, so
                // the result can give access to the full log alongside the message.
                return !success
                    ? FrontendTaskResult.Error(titleToken, notSuccessfullToken.WithParams(new object[] { logLines.Count.ToString(), logFilePath }), logFileData)
                    : FrontendTaskResult.Success(titleToken, successfullyImportedWithCommentsToken.WithParams(new object[] { logFilePath }), logFileData);
            }

            return FrontendTaskResult.Success(titleToken, successfullToken, null);

        }
        /// <summary>
        /// The domain type name of the shared configuration picks one loader. Only the
        /// FrontendTaskResult in each tuple's first item is returned. The other items are discarded
        /// here.
        /// </summary>
        public async Task<FrontendTaskResult> GetImportEntitiesFromFile(INorrorelViewModel dialogOwner)
        {
            FrontendTaskResult result;

            if (_sharedState.Configuration.DomainTypeName == BestmixDomainType.IngredientPricelist.Name)
            {
                result = (await GetIngredientPricelistsFromFile()).Item1;
            }
            else if (_sharedState.Configuration.DomainTypeName == BestmixDomainType.ReportDefinition.Name)
            {
                result = (await GetReportDefinitionsFromFile()).Item1;
            }
            else if (_sharedState.Configuration.DomainTypeName == BestmixDomainType.Equation.Name)
            {
                result = (await GetEquationsFromFile()).Item1;
            }
            else if (_sharedState.Configuration.DomainTypeName == BestmixDomainType.Sample.Name)
            {
                result = (await GetSamplesFromFile()).Item1;
            }
            else if (_sharedState.Configuration.DomainTypeName == BestmixDomainType.Lot.Name)
            {
                result = (await GetLotsFromFile()).Item1;
            }
            else if (_sharedState.Configuration.DomainTypeName == BestmixDomainType.Ingredient.Name)
            {
                result = (await GetIngredientsFromFile()).Item1;
            }
            else if (_sharedState.Configuration.DomainTypeName == BestmixDomainType.ProductionOrder.Name)
            {
                result = (await GetProductionOrdersFromFile()).Item1;
            }
            else if (_sharedState.Configuration.DomainTypeName == BestmixDomainType.Stocklist.Name)
            {
                result = (await GetStockListsFromFile()).Item1;
            }
            else if (_sharedState.Configuration.DomainTypeName == BestmixDomainType.ForecastList.Name)
            {
                result = (await GetForecastListsFromFile()).Item1;
            }
            else if (_sharedState.Configuration.DomainTypeName == BestmixDomainType.CoefficientSet.Name)
            {
                result = (await GetCoefficientSetsFromFile()).Item1;
            }
            else if (_sharedState.Configuration.DomainTypeName == BestmixDomainType.Recipe.Name)
            {
                result = (await GetRecipesFromFile()).Item1;
            }
            else if (_sharedState.Configuration.DomainTypeName == BestmixDomainType.Product.Name)
            {
                result = (await GetProductsFromFile()).Item1;
            }
            else if (_sharedState.Configuration.DomainTypeName == BestmixDomainType.RationTemplate.Name)
            {
                result = (await GetRationTemplatesFromFile()).Item1;
            }
            else if (_sharedState.Configuration.DomainTypeName == BestmixDomainType.Contract.Name)
            {
                result = (await GetContractsFromFile()).Item1;
            }
            else
            {
                // A domain type that is not listed, including a Rations or Translations
                // configuration, ends in an ArgumentException with no message. It is not turned
                // into an error result.
                throw new ArgumentException();
            }

            return result;
        }
    }
}
