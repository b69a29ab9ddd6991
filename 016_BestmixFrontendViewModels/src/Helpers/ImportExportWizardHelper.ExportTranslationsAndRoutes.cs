/*
 * Runs the export actions of the import/export wizard helper and sends product communications over
 * communication routes. Most exportable types get a pair of methods: one opens the shared export
 * wizard for that type's configurations, and the other passes result tokens to the shared Export
 * routine. Translations build their own wizard pages. They are then written to files by
 * TranslationFileSystemHelper, using settings read from the state shared with those pages. Sending
 * products first validates each route's export directory. It then fetches the communications,
 * sends products and then labels into one shared log and id set, and marks the collected ids as
 * sent.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Session;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Dtos.Translations;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Bestmix.Frontend.ViewModels;
using Bestmix.Frontend.ViewModels.Wizard.ImportExport;
using Bestmix.Frontend.ViewModels.Wizard.Translation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Bestmix.Frontend.ViewModels.Helpers.FrontendTask;
using Bestmix.ImportExport.Business;
using Bestmix.Domain.FunctionArguments;
using Bestmix.ImportExport.Domain.Helpers;
using System.Runtime.CompilerServices;
using Bestmix.Domain.FunctionArguments.ProductCommunications;
using Bestmix.Domain.FunctionArguments.ImportExport;
using Bestmix.Frontend.ViewModels.Helpers.FrontendTask;

namespace Bestmix.Frontend.ViewModels.Helpers;

public partial class ImportExportWizardHelper
{
    /// <summary>
    /// Passes the title, success, failure and success-with-comments tokens plus a result name to
    /// the shared Export routine; the other Export methods below follow the same pattern with their
    /// own tokens.
    /// </summary>
    private async Task<FrontendTaskResult> ExportRationTemplates()
    {
        return await Export(BestmixToken.UiLabel_ExportRationTemplates,
            BestmixToken.UiLabel_RationTemplatesAreSuccessfullyExported,
            BestmixToken.UiLabel_RationTemplatesAreNotSuccessfullyExported,
            BestmixToken.UiLabel_RationTemplatesAreSuccessfullyExportedWithComments,
            "ExportRationTemplates");
    }

    /// <summary>
    /// The list type argument, the composed configuration type, the domain type name, the label
    /// token and the image must all refer to the same domain type, because ShowExportWizard
    /// receives them together.
    /// </summary>
    private async Task ShowExportRationTemplatesWizard()
    {
        await ShowExportWizard<ListRationTemplate>(BestmixConfigurationComposedType.ExportRationTemplates,
            BestmixDomainType.RationTemplate.Name, BestmixToken.UiLabel_ExportRationTemplates,
            BestmixImage.ExportRationTemplate);
    }

    private async Task ShowExportReportDefinitionWizard()
    {
        await ShowExportWizard<ListReportDefinition>(BestmixConfigurationComposedType.ExportReportDefinitions,
            BestmixDomainType.ReportDefinition.Name, BestmixToken.UiLabel_ExportReportDefinitions,
            BestmixImage.ExportReportDefinitions);
    }

    private async Task<FrontendTaskResult> ExportReportDefinitions()
    {
        return await Export(BestmixToken.UiLabel_ExportReportDefinitions,
            BestmixToken.UiLabel_ReportDefinitionsAreSuccessfullyExported,
            BestmixToken.UiLabel_ReportDefinitionsAreNotSuccessfullyExported,
            BestmixToken.UiLabel_ReportDefinitionsAreSuccessfullyExportedWithComments,
            "ExportReportDefinitions");
    }

    private async Task ShowExportEquationWizard()
    {
        await ShowExportWizard<ListEquation>(BestmixConfigurationComposedType.ExportEquations,
            BestmixDomainType.Equation.Name, BestmixToken.UiLabel_ExportEquations, BestmixImage.ExportEquations);
    }

    private async Task<FrontendTaskResult> ExportEquations()
    {
        return await Export(BestmixToken.UiLabel_ExportEquations,
            BestmixToken.UiLabel_EquationsAreSuccessfullyExported,
            BestmixToken.UiLabel_EquationsAreNotSuccessfullyExported,
            BestmixToken.UiLabel_EquationsAreSuccessfullyExportedWithComments,
            "ExportEquations");
    }

    private async Task ShowExportCoefficientSetWizard()
    {
        await ShowExportWizard<ListCoefficientSet>(BestmixConfigurationComposedType.ExportCoefficientSets,
            BestmixDomainType.CoefficientSet.Name, BestmixToken.UiLabel_ExportCoefficientSets,
            BestmixImage.ExportCoefficientSets);
    }

    private async Task<FrontendTaskResult> ExportCoefficientSets()
    {
        return await Export(BestmixToken.UiLabel_ExportCoefficientSets,
            BestmixToken.UiLabel_CoefficientSetsAreSuccessfullyExported,
            BestmixToken.UiLabel_CoefficientSetsAreNotSuccessfullyExported,
            BestmixToken.UiLabel_CoefficientSetsAreSuccessfullyExportedWithComments,
            "ExportCoefficientSets");
    }

    private async Task ShowExportCompendiumRulesWizard()
    {
        await ShowExportWizard<ListCompendiumRule>(BestmixConfigurationComposedType.ExportCompendiumRules,
            BestmixDomainType.CompendiumRule.Name, BestmixToken.UiLabel_ExportCompendiumRules,
            BestmixImage.ExportCompendiumRules);
    }

    private async Task<FrontendTaskResult> ExportCompendiumRules()
    {
        return await Export(BestmixToken.UiLabel_ExportCompendiumRules,
            BestmixToken.UiLabel_CompendiumRulesAreSuccessfullyExported,
            BestmixToken.UiLabel_CompendiumRulesAreNotSuccessfullyExported,
            BestmixToken.UiLabel_CompendiumRulesAreSuccessfullyExportedWithComments,
            "ExportCompendiumRules");
    }

    private async Task ShowExportIngredientPriceList()
    {
        // Only ingredients the user may read are offered, so the extra selection page cannot list
        // ingredients outside the user's read permission.
        var ingredientVisibleForUser = (await ApiClient.GetListObjects<ListIngredient>()).Where(x => x.HasReadPermission).ToList();
        // This extra page is passed to ShowExportWizard in addition to its own pages and uses
        // ConfigurationObjectIndex.Index2 with folder navigation that allows multiple selections.
        var wizardPages = new List<IWizardPageViewModel>
        {
            new SelectWithListControlViewModel<ListIngredient>(
                _sharedState,
                ConfigurationObjectIndex.Index2, EntityPermission.Read, multiSelectFolderNavigation: true, entities: ingredientVisibleForUser
                )
        };

        await ShowExportWizard<ListIngredientPricelist>(BestmixConfigurationComposedType.ExportIngredientPrices,
            BestmixDomainType.IngredientPricelist.Name, BestmixToken.UiLabel_ExportIngredientPrices,
            BestmixImage.ExportIngredientPriceLists, extraWizardPages: wizardPages);
    }

    private Task<bool> ShowExportProductionOrdersWizard()
    {
        // Production orders use a separate helper built from the owner view model and the
        // pre-start action, and this method returns that helper's bool result unchanged.
        return new ImportExportProductionOrdersHelper(_ownerViewModel, _actionBeforeWizardStart).ShowExportWizard();
    }

    private Task ShowExportTranslationWizard()
    {
        return ShowTranslationExportWizard(BestmixConfigurationComposedType.ExportTranslations,
            BestmixDomainType.DataLanguage.Name, BestmixToken.UiLabel_ExportTranslations,
            BestmixImage.ExportTranslations);
    }

    /// <summary>
    /// Builds six pages in order: configuration choice, settings, data language selection, item
    /// translation, field translation and a dynamic list. It then shows them and returns the
    /// wizard's bool result.
    /// </summary>
    private async Task<bool> ShowTranslationExportWizard(NorrorelEnum configurationComposedType, string? domainTypeName, NorrorelTranslateToken exportToken, NorrorelImage exportImage, SelectedEntitiesForConfiguration? selectedEntitiesForConfiguration = null)
    {
        var configurations = await ConfigurationHelper.GetConfigurations(configurationComposedType);
        // Every data language id is loaded through the current application's API client, so the
        // default configuration is created with all languages selected; the optional
        // selectedEntitiesForConfiguration argument goes only to the first page.
        var dataLanguageIds = (await Norrorel.Framework.NorrorelEnums.NorrorelApplication.CurrentApplication.ApiClient.GetListObjects<ListDataLanguage>()).Select(i => i.Id).ToList();

        // Overwrites the _defaultConfiguration field on each call, so the value from the most
        // recent wizard opening is the one kept.
        _defaultConfiguration =
            await ConfigurationHelper.GetDefaultConfiguration(configurationComposedType,
                new SelectedEntitiesForConfiguration(dataLanguageIds));

        var wizardPages = new List<IWizardPageViewModel>
        {
            new SelectConfigurationViewModel(
                sharedState: _sharedState,
                defaultConfiguration: _defaultConfiguration,
                configurations: configurations, selectedEntitiesForConfiguration: selectedEntitiesForConfiguration,
                userSettingKeys: UserSettingKey.CreateSelectConfigurationUserSettingKeysForImportExport(isImport: false, typeName: domainTypeName),
                tabManager: _providedTabManager),
            new SettingsViewModel(
                sharedState: _sharedState,
                headerToken: BestmixToken.UILabel_SetTheExportSettings),
            new SelectWithListControlViewModel<ListDataLanguage>(
                _sharedState,
                ConfigurationObjectIndex.Main,
                EntityPermission.Update,
                false,
                null,
                null,
                mandatory: false),
            new SelectItemTranslationViewModel(_sharedState),
            new SelectFieldsTranslationViewModel(_sharedState),
            new SelectWithDynamicListControlViewModel(_sharedState)
        };

        // The user setting key is created for an export (isImport false) and the domain type name,
        // matching the keys given to the configuration page.
        return await ShowWizard(wizardPages, exportToken,
           UserSettingKey.GetOrCreateKeyForImportExportWizard(false, domainTypeName), exportImage);
    }

    /// <summary>
    /// The work runs synchronously, and the result is wrapped in a completed task to match the
    /// asynchronous signature of the other export methods.
    /// </summary>
    private Task<FrontendTaskResult> ExportTranslations()
    {
        // The start time is taken before writing, so the log header shows when the export began in
        // local time.
        var now = NorrorelDateTime.UtcNow.ToLocalTime();
        List<string> exportFiles;

        var exportTranslationSettings = new ExportTranslationSettings(_sharedState);

        // The busy indicator is disposed when the using block ends, so it is cleared even if the
        // export throws.
        using (new BusyIndicator(_ownerViewModel))
        {
            exportFiles = TranslationFileSystemHelper.ExportTranslations(exportTranslationSettings);
        }

        // The log header gets four parameters: the start time, the session user's full name, the
        // target folder and the number of files written.
        NorrorelTranslateToken exportNumberTranslation = BestmixToken.UiLabel_ExportLogHeader.WithParams(
            now.ToString(), ClientContext.Session.UserFullname, exportTranslationSettings.ExportFolder, exportFiles.Count.ToString());
        // The file count is compared with the number of selected fields; for example, three fields
        // but only two written files makes this true.
        bool hasErrors = exportFiles.Count < exportTranslationSettings.Fields.Count();

        return Task.FromResult(CreateResult(
            BestmixToken.UiLabel_ExportTranslations,
            BestmixToken.UiLabel_ExportTranslationsSuccess,
            BestmixToken.UiLabel_ExportTranslationsNoSuccess,
            BestmixToken.UiLabel_ExportTranslationsNotFullySuccess,
            "ExportTranslations",
            now,
            exportNumberTranslation,
            logLines: exportFiles.ToList(),
            success: hasErrors));
    }

    #region Product

    /// <summary>
    /// Returns a tuple of error token, route display value and checked path, or three nulls when
    /// the route passes. Sub type "Products" checks only the product path and "Labels" checks only
    /// the label path. Any other sub type checks both.
    /// </summary>
    public (NorrorelTranslateToken?, string?, string?) ValidateCommunicationRoute(ListCommunicationRoute communicationRoute)
    {
        switch (communicationRoute.DomainSubTypeName)
        {
            case "Products":
                return VerifyFilePath(communicationRoute, communicationRoute.ExportFilePath);
            case "Labels":
                return VerifyFilePath(communicationRoute, communicationRoute.ExportLabelFilePath);
            default:
                // The product path is checked first. The label path is checked only when that
                // check passes, so at most one failure, the first one found, is reported.
                var (exportFileToken, productFilePath, labelFilePath) = VerifyFilePath(communicationRoute, communicationRoute.ExportFilePath);
                if (exportFileToken is null)
                {
                    var (exportLabelToken, productLabelPath, labelLabelPath) = VerifyFilePath(communicationRoute, communicationRoute.ExportLabelFilePath);
                    exportFileToken = exportLabelToken;
                    productFilePath = productLabelPath;
                    labelFilePath = labelLabelPath;
                }
                return (exportFileToken, productFilePath, labelFilePath);
        }
    }

    /// <summary>
    /// The tuple's second item is the route's display value and its third is the path that was
    /// checked; callers rely on this order when building log text.
    /// </summary>
    private static (NorrorelTranslateToken?, string?, string?) VerifyFilePath(ListCommunicationRoute communicationRoute, string exportFilePath)
    {
        // Routes with a Bestmix Connect file or label layout skip every directory check. This
        // applies whichever path is being verified.
        if (
            BestmixImportExportFileLayoutType.HasBestmixConnectFileLayout(communicationRoute.FileLayoutName) ||
            communicationRoute.LabelLayoutName == BestmixFileLayoutType.BestmixConnect.Name)
        {
            return (null, null, null);
        }

        // Path.GetDirectoryName gives null for a null path or a root path, and an empty string for
        // a bare file name such as "out.csv". Both cases are reported as a missing path.
        var dir = Path.GetDirectoryName(exportFilePath);
        if (dir.IsNullOrEmpty())
        {
            return (BestmixToken.UILabel_ExportPathDoesNotExists, communicationRoute.DisplayValue, exportFilePath);
        }
        // The placeholder is replaced only after the emptiness check and only in the directory
        // part. For example, "C:\Users\%WindowsUser%\out\p.csv" becomes the out folder under the
        // current user's name; the match is case-sensitive.
        dir = dir.Replace("%WindowsUser%", Environment.UserName);
        
        if (!Directory.Exists(dir))
        {
            return (BestmixToken.UILabel_ExportPathDoesNotExists, communicationRoute.DisplayValue, exportFilePath);
        }

        // Existence is tested before write access, so a missing folder is reported as not existing
        // rather than as not accessible.
        if (!FileHelper.HasWritePermissionOnDir(dir))
        {
            return (BestmixToken.UILabel_ExportPathNoAccess, communicationRoute.DisplayValue, exportFilePath);
        }

        return (null, null, null);
    }

    /// <summary>
    /// Splits routes into those that pass ValidateCommunicationRoute and one log entry for each
    /// route that fails, keeping the input order. Empty input returns two empty lists without
    /// showing a wait cursor.
    /// </summary>
    public (List<ListCommunicationRoute> allowedCommunicationRoutes, List<ImportExportLog> log) GetAllowedCommunicationRoutesAndLog(IList<ListCommunicationRoute> communicationRoutes)
    {
        List<ListCommunicationRoute> allowedCommunicationRoutes = new List<ListCommunicationRoute>();
        List<ImportExportLog> log = new List<ImportExportLog>();
        if (!communicationRoutes.Any())
        {
            return (allowedCommunicationRoutes, log);
        }

        using (_ownerViewModel.WaitCursor.CreateWaitCursor(false))
        {
            foreach (var communicationRoute in communicationRoutes)
            {
                var (token, productFilePath, labelFilePath) = ValidateCommunicationRoute(communicationRoute);
                if (token is not null)
                {
                    // Each entry is keyed by the route code. Its text joins the display value, the
                    // checked path and the translated message, for example "Route A: C:\out\p.csv"
                    // followed by the message.
                    log.Add(new ImportExportLog
                    {
                        DomainTypeName = BestmixDomainType.CommunicationRoute.Name,
                        DomainKey = communicationRoute.Code,
                        OverrideToken = (NorrorelTranslateToken)new TokenWithParameters($"{productFilePath}: {labelFilePath} {token.TokenTranslatedValue}")
                    });
                    continue;
                }

                allowedCommunicationRoutes.Add(communicationRoute);
            }
        }

        return (allowedCommunicationRoutes, log);
    }

    /// <summary>
    /// Returns at once without any API call or message when either list is empty. Otherwise it
    /// shows one combined result for products and labels on the given view model.
    /// </summary>
    public async Task SendProductsAndLabels(
        List<int> productCommunicationIds,
        IList<ListCommunicationRoute> communicationRoutes,
        INorrorelViewModel viewModel,
        List<Product>? initializedProducts = null,
        List<ImportExportLog>? log = null)
    {
        if (!productCommunicationIds.Any() || !communicationRoutes.Any())
        {
            return;
        }

        // A caller-supplied log, such as the one from GetAllowedCommunicationRoutesAndLog, is
        // extended, so route validation entries and send entries appear in the same result.
        log ??= new List<ImportExportLog>();
        var startTime = NorrorelDateTime.UtcNow.ToLocalTime();
        string exportFiles = "";
        // Filled by both the product and the label step; being a set, an id added by both steps is
        // marked only once.
        var productCommunicationIdsToBeMarkedAsSent = new HashSet<int>();

        // One call fetches the communications limited to both the requested communication ids and
        // the ids of the given routes.
        var getProductCommunicationResult = await ApiClient.ExecuteTypedFunction<GetProductCommunicationsForSendingArg, GetProductCommunicationsForSendingResult>(
            ApiFunction.GetProductCommunicationsForSending,
            new ProductCommunication(),
            new GetProductCommunicationsForSendingArg(
                productCommunicationIds,
                communicationRoutes.Select(x => x.Id).ToList()
        ));

        var productCommunications = getProductCommunicationResult.ProductCommunications;
        // Products are sent before labels, and this step also returns the sent-on values per
        // product that are later used when marking communications as sent.
        var (sendProductsSuccess, sentOnByProductId) = await SendProducts(productCommunications, communicationRoutes, log, exportFiles, productCommunicationIdsToBeMarkedAsSent, initializedProducts); 
        bool sendLabelsSuccess = await SendLabels(productCommunications, log, exportFiles, productCommunicationIdsToBeMarkedAsSent);

        // Marking happens only after both sends, so ids collected by the label step are included
        // as well.
        await SetProductCommunicationsAsSent(productCommunications, productCommunicationIdsToBeMarkedAsSent, sentOnByProductId); 

        // The result counts as successful only when both the product and the label step succeed.
        bool success = sendProductsSuccess && sendLabelsSuccess;

        var result = CreateResult(
            BestmixToken.UILabel_SendProducts,
            BestmixToken.UiLabel_ProductsAreSuccessfullySent,
            BestmixToken.UiLabel_ProductsAreNotSuccessfullySent,
            BestmixToken.UiLabel_ProductsAreSuccesfullySentWithComments,
            nameof(SendProducts),
            startTime,
            log,
            headerToken: BestmixToken.UiLabel_ExportLogHeader,
            importExportFilePath: exportFiles,
            success: success
        );

        ShowMessage(viewModel, result);
    }

    #endregion
}
