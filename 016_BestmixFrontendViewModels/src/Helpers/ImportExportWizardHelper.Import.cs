/*
 * Runs the import side of a wizard. ShowImportWizard builds the wizard pages, and its entity page
 * calls a per-type loader such as GetIngredientsFromFile. That loader reads the file through
 * GetEntitiesFromFile, gives each entity a non-positive temporary id, and asks the backend for the
 * matching list rows, all preselected. Import later picks the type-specific import from the
 * configuration's domain type name. That import narrows the file to the filtered entities and
 * hands off to the generic Import, which saves a preview or queues a full import, waits, reports
 * and refreshes the list cache. All steps share _sharedState, so the file must have been read
 * before importing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Business.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.ImportExport;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Helpers.FrontendTask;
using Bestmix.Frontend.ViewModels.Wizard;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Bestmix.Frontend.ViewModels.Wizard.ImportExport;
using Bestmix.ImportExport.Domain.ImportExportData;
using Bestmix.ImportExport.Domain.ImportExportDtos;
using Bestmix.ImportExport.Domain.DomainObjects;
using Bestmix.ImportExport.Domain.Helpers;
using Bestmix.ImportExport.Domain.DomainInterfaces;
using Bestmix.ImportExport.Business.Helpers;
using Bestmix.Business;
using Newtonsoft.Json;
using Norrorel.Framework.Frontend.Interfaces.Other;

namespace Bestmix.Frontend.ViewModels.Helpers;

public partial class ImportExportWizardHelper
{
    /// <summary>
    /// Compares the configured domain type name against each supported type in turn and awaits the
    /// first match.
    /// </summary>
    public async Task<FrontendTaskResult> Import()
    {
        if (_sharedState.Configuration.DomainTypeName == BestmixDomainType.IngredientPricelist.Name) return await ImportIngredientPricelists();
        if (_sharedState.Configuration.DomainTypeName == BestmixDomainType.ReportDefinition.Name) return await ImportReportDefinitions();
        if (_sharedState.Configuration.DomainTypeName == BestmixDomainType.Equation.Name) return await ImportEquations();
        if (_sharedState.Configuration.DomainTypeName == BestmixDomainType.Sample.Name) return await ImportSamples();
        if (_sharedState.Configuration.DomainTypeName == BestmixDomainType.Lot.Name) return await ImportLots();
        if (_sharedState.Configuration.DomainTypeName == BestmixDomainType.Ingredient.Name) return await ImportIngredients();
        if (_sharedState.Configuration.DomainTypeName == BestmixDomainType.ProductionOrder.Name) return await ImportProductionOrders();
        if (_sharedState.Configuration.DomainTypeName == BestmixDomainType.Stocklist.Name) return await ImportStockLists();
        if (_sharedState.Configuration.DomainTypeName == BestmixDomainType.ForecastList.Name) return await ImportForecastLists();
        if (_sharedState.Configuration.DomainTypeName == BestmixDomainType.CoefficientSet.Name) return await ImportCoefficientSets();
        if (_sharedState.Configuration.DomainTypeName == BestmixDomainType.Recipe.Name) return await ImportRecipes();
        if (_sharedState.Configuration.DomainTypeName == BestmixDomainType.Product.Name) return await ImportProducts();
        if (_sharedState.Configuration.DomainTypeName == BestmixDomainType.RationTemplate.Name) return await ImportRationTemplates();
        if (_sharedState.Configuration.DomainTypeName == BestmixDomainType.CompendiumRule.Name) return await ImportCompendiumRules();
        if (_sharedState.Configuration.DomainTypeName == BestmixDomainType.Contract.Name) return await ImportContracts();

        // Reached only when the name matches none of the listed types, so an unsupported
        // configuration fails loudly instead of importing nothing.
        throw new ArgumentException();
    }

    /// <summary>
    /// Clears before adding so that ids from an earlier file read do not stay selected alongside
    /// the new ones.
    /// </summary>
    private void SelectAllImportSelections(IEnumerable<int> ids)
    {
        _sharedState.Configuration.Selections.ObjectCollection1.EntityIds.Clear();
        _sharedState.Configuration.Selections.ObjectCollection1.EntityIds.AddRange(ids);
    }

    /// <summary>
    /// Shared by the type-specific imports. The tokens pick the dialog texts, and TList is the
    /// list-object type reloaded into the cache once the backend has finished.
    /// </summary>
    private async Task<FrontendTaskResult> Import<TList>(NorrorelTranslateToken titleToken, NorrorelTranslateToken successfullImportToken, NorrorelTranslateToken notSuccessfullImportToken, NorrorelTranslateToken successfullyImportedWithCommentsToken, string logFilePrefix) where TList : class, IListObject, new()
    {
        // Captured before any backend work so the result reports when the import started, in local
        // time.
        var startTime = NorrorelDateTime.UtcNow.ToLocalTime();
        ImportResult importLog;

        // In a preview import the entities already sit in the backend's temporary store, so only
        // those stored ids are sent to be saved against the configuration and its working copy,
        // not the file itself.
        if (_sharedState.IsPreviewImport)
        {
            var saveJob = await _ownerViewModel.QueuedBackendClient.EnqueueFunction(
                BestmixDomainType.Configuration,
                _sharedState.Configuration.Id,
                _sharedState.Configuration.WorkingCopyId,
                ApiFunction.SaveAfterPreview,
                new SaveAfterPreviewArg(_sharedState.TempStoreIds));

            // Whichever task finishes first decides the outcome. If the 30-minute delay wins, this
            // method stops waiting and returns a timed-out error without reading any log.
            var timeoutTask = Task.Delay(TimeSpan.FromMinutes(30));
            if (await Task.WhenAny(saveJob.Task, timeoutTask) == timeoutTask)
                return FrontendTaskResult.Error(BestmixToken.MsgBox_Failed, BestmixToken.UILabel_ImportTimedOut);

            // Only reached once the job task has completed, so this just unpacks its ImportResult.
            importLog = await saveJob.GetResult<ImportResult>();
        }
        else
        {
            // Without a preview the whole file in _sharedState is serialized with the entity
            // settings and sent together with the configuration. The type-specific import has
            // already replaced its entity list with the filtered selection.
            var args = new FunctionArgument()
                .WithString(_sharedState.ImportExportFile.ToJson(ImportExportSettings.EntitySettings))
                .WithJsonObject(_sharedState.Configuration);

            var importJob = await _ownerViewModel.QueuedBackendClient.EnqueueFunction(
                BestmixDomainType.Configuration,
                ApiFunction.ImportQueued,
                args);

            var timeoutTask = Task.Delay(TimeSpan.FromMinutes(30));
            if (await Task.WhenAny(importJob.Task, timeoutTask) == timeoutTask)
                return FrontendTaskResult.Error(BestmixToken.MsgBox_Failed, BestmixToken.UILabel_ImportTimedOut);

            importLog = await importJob.GetResult<ImportResult>();
        }

        // Builds the user-facing result from the backend log and success flag, the start time, the
        // import file path and the log file prefix.
        var result = CreateResult(titleToken, successfullImportToken, notSuccessfullImportToken, successfullyImportedWithCommentsToken, logFilePrefix, startTime, importLog.Log, BestmixToken.UiLabel_ImportLogHeader, _sharedState.Configuration.Settings.ImportFile, importLog.Success);
        // Reloads the full list of TList and adds it to the shared cache, so other views see the
        // imported entities. This runs whether or not the import succeeded.
        var list = await ApiClient.GetListObjects<TList>(null, true);
        await _ownerViewModel.SharedBusinessServices.ListObjectCache.AddToCache(list);
        return result;
    }

    private List<IImportExport> GetFilteredImportEntities()
    {
        return _sharedState.GetFilteredImportEntities();
    }

    private async Task ShowImportWizard<TList>(NorrorelEnum configurationComposedType,
        string domainTypeName,
        NorrorelTranslateToken importToken,
        NorrorelImage importImage,
        NorrorelGridContext<TList> customContext,
        Func<IWizardPageViewModel, Task<List<TList>>> entitiesFunction) where TList : class, IListObject, new()
    {
        var configurations = await ConfigurationHelper.GetConfigurations(configurationComposedType);
        // Kept in a field as well as passed to the first page, so it is available after the wizard
        // pages are built.
        _defaultConfiguration =
            await ConfigurationHelper.GetDefaultConfiguration(configurationComposedType, new SelectedEntitiesForConfiguration(), null, null);

        // Page order is configuration choice, settings, cross-reference tables and then entity
        // selection. The last page fills its grid by invoking entitiesFunction.
        var pages = new List<IWizardPageViewModel>
        {
            new SelectConfigurationViewModel(_sharedState, _defaultConfiguration, configurations, UserSettingKey.CreateSelectConfigurationUserSettingKeysForImportExport(true, domainTypeName), _providedTabManager),
            new SettingsViewModel(_sharedState, BestmixToken.UILabel_SetTheImportSettings),
            new CrossReferenceTableViewModel(_sharedState, BestmixToken.UILabel_SelectTheCrossReferences, isImport: true, useSharedFunctions: false),
            new SelectImportExportEntitiesViewModel<TList>(_sharedState,
                ConfigurationObjectIndex.Main,
                Norrorel.Framework.Enums.EntityPermission.Read,
                isImport: true,
                multiSelectFolderNavigation: true,
                contextOverride: customContext,
                entitiesFunction: entitiesFunction)
        };

        // Import and export are stored under separate user setting keys per domain type, selected
        // here by the true flag.
        await ShowWizard(pages,
            importToken,
            UserSettingKey.GetOrCreateKeyForImportExportWizard(true, domainTypeName),
            importImage);
    }

    /// <summary>
    /// Uses the configuration's language cross-reference mapping for the working data language
    /// when one is set and not empty; otherwise uses the plain language code.
    /// </summary>
    private Task<string> GetDataLanguageCode() =>
        GetDataLanguageCode(new WorkingDataSet(_ownerViewModel.SharedBusinessServices.Context).DataLanguage!,
            _sharedState.Configuration.Settings.DataLanguageCrossReferenceTableId);

    /// <summary>
    /// A null table id skips the lookup. If the table is not found, has no mapping for the language
    /// id, or maps it to null or an empty code, the null-conditional chain falls through to the
    /// language's own Code.
    /// </summary>
    private async Task<string> GetDataLanguageCode(ListDataLanguage dataLanguage, int? languageCrossReferenceTableId)
    {
        if (languageCrossReferenceTableId is int crossReferenceTableId)
        {
            // The lookup is given a settings object that carries only the language table id, and
            // the table is then picked from the result by that id.
            var crossReferenceTables = await new SharedImportExportHelper(_ownerViewModel.SharedBusinessServices)
                .GetCrossReferenceTables(new Bestmix.Domain.Blobs.ConfigurationSettings { DataLanguageCrossReferenceTableId = crossReferenceTableId });
            string? mappedCode = crossReferenceTables.GetValueForKey(crossReferenceTableId)?.RelationMappings
                .FirstOrDefault(x => x.EntityId == dataLanguage.Id)?.RelationCode;
            if (mappedCode.IsNotNullOrEmpty())
                return mappedCode!;
        }

        return dataLanguage.Code;
    }

    /// <summary>
    /// Reads and parses the configured import file as TImportExport. A read or parse failure
    /// becomes an error result carrying the exception message and a default entity value, which
    /// callers must check before use.
    /// </summary>
    private async Task<(FrontendTaskResult frontendTaskResult, TImportExport entities)> GetEntitiesFromFile<TImportExport>(NorrorelTranslateToken importToken)
        where TImportExport : class, IImportExport, new()
    {
        TImportExport? importExport;
        // Resolved before reading because the file reader receives this code together with every
        // available data language code.
        var dataLanguageCode = await GetDataLanguageCode();

        try
        {
            importExport = await ImportExportFileIOHelper.ReadFromFile<TImportExport>(
                _sharedState.Configuration.DomainType,
                _sharedState.Configuration.Settings.ImportFile,
                _sharedState.Configuration.Settings.ImportFileLayout,
                dataLanguageCode,
                _sharedState.Configuration.Settings,
                _ownerViewModel.ClientContext.AvailableDataLanguages.Select(language => language.Code).ToList());
            // Stored only when reading succeeds, so a failed read leaves the earlier file in the
            // shared state.
            _sharedState.ImportExportFile = importExport;
        }
        catch (Exception e)
        {
            return (FrontendTaskResult.Error(
                BestmixToken.UILabel_ImportFileInvalidStructure.WithParams(e.Message),
                importToken), default);
        }

        // Reset on every read so that the loaders, which append to this list, start from an empty
        // set.
        _sharedState.ImportExportsWithId = new List<ImportExportWithId>();

        // A null parse result becomes an empty instance, so the caller's emptiness check reports
        // an invalid file instead of dereferencing null.
        importExport ??= new TImportExport();
        return (FrontendTaskResult.Success(), importExport);
    }

    /// <summary>
    /// Sends the temporary id and entity pairs, by default the shared list, to the backend. It
    /// deserializes the first returned string as the list rows and marks every returned id as
    /// selected.
    /// </summary>
    private async Task<List<TList>> GetImportEntities<TList>(List<ImportExportWithId>? importEntities = null) where TList : class, IListObject, new()
    {
        var resultArray = await ApiClient.ExecuteFunction(ApiFunction.GetImportEntities,
            _sharedState.Configuration,
            new FunctionArgument().WithString((importEntities ?? _sharedState.ImportExportsWithId).ToJson(ImportExportSettings.EntitySettings)));
        var list = resultArray.Result.StringList[0].FromJson<List<TList>>();

        SelectAllImportSelections(list.Select(x => x.Id));

        return list;
    }

    /// <summary>
    /// When the loader reports an error the message is shown on dialogOwner and a fresh T, an empty
    /// list for the loaders here, is returned so the wizard page shows no rows.
    /// </summary>
    public async Task<T> ExecuteWithErrorHandling<T>(Func<Task<(FrontendTaskResult? ftr, T entities)>> execute,
        INorrorelViewModel dialogOwner) where T : new()
    {
        var (ftr, entities) = await execute();

        if (ftr.IsError)
        {
            ShowMessage(dialogOwner, ftr);
            return new T();
        }

        return entities;
    }

    public void ShowMessage(INorrorelViewModel dialogOwner, FrontendTaskResult result)
    {
        // Does nothing when result is null.
        result?.ShowMessage(DialogProvider, dialogOwner);
    }

    /// <summary>
    /// Keeps null as null and converts a value to UTC. A value of unspecified kind is treated as
    /// local time by DateTime.ToUniversalTime.
    /// </summary>
    private static DateTime? ToUniversalTime(DateTime? dateTime)
    {
        if (!dateTime.HasValue) return null;
        return dateTime.Value.ToUniversalTime();
    }

    /// <summary>
    /// Keeps null as null and converts a value to local time.
    /// </summary>
    private static DateTime? ToLocalTime(DateTime? dateTime)
    {
        if (!dateTime.HasValue) return null;
        return dateTime.Value.ToLocalTime();
    }

    /// <summary>
    /// The grid uses the overview layout without audit fields, since entities read from a file have
    /// no audit data yet. Errors from the loader are shown against the wizard page model.
    /// </summary>
    private async Task ShowImportIngredientsWizard()
    {
        NorrorelGridContext<ListIngredient> gc = CommonGridContexts.CreateOverviewContextWithoutAuditFields<ListIngredient>();
        await ShowImportWizard(BestmixConfigurationComposedType.ImportIngredients,
            BestmixDomainType.Ingredient.Name,
            BestmixToken.UiLabel_ImportIngredients,
            BestmixImage.ImportIngredients,
            gc,
            model => ExecuteWithErrorHandling(GetIngredientsFromFile, model));
    }

    /// <summary>
    /// Loads ingredient rows for the wizard page, returning an error when the file is unreadable or
    /// has no ingredients.
    /// </summary>
    private async Task<(FrontendTaskResult frontendTaskResult, List<ListIngredient> entities)> GetIngredientsFromFile()
    {
        var (frontendTaskResult, importExport) = await GetEntitiesFromFile<ImportExportIngredients>(BestmixToken.UiLabel_ImportIngredients);
        if (frontendTaskResult.IsError)
            return (frontendTaskResult, null);

        if (importExport.Ingredients.IsNullOrEmpty())
        {
            return (FrontendTaskResult.Error(BestmixToken.UILabel_ImportFileInvalidStructure.WithParams(BestmixToken.UILabel_ImportFileEmptyOrInvalidIngredients),
                BestmixToken.UiLabel_ImportIngredients), null);
        }

        // Each id is the negated list position, so three ingredients get 0, -1 and -2. These never
        // collide with positive stored ids. IndexOf returns the first equal entry, so an
        // ingredient equal to an earlier one gets that earlier id.
        foreach (var importEntity in importExport.Ingredients)
            _sharedState.ImportExportsWithId.Add(new ImportExportWithId { Id = 0 - importExport.Ingredients.IndexOf(importEntity), ImportExport = importEntity });

        var list = await GetImportEntities<ListIngredient>();
        return (FrontendTaskResult.Success(), list);
    }

    /// <summary>
    /// Narrows the file's ingredients to those left by the wizard filter, sets the alternative
    /// equation and runs the generic import. The as-cast assumes the shared file was read as
    /// ImportExportIngredients.
    /// </summary>
    private async Task<FrontendTaskResult> ImportIngredients()
    {
        (_sharedState.ImportExportFile as ImportExportIngredients).Ingredients = GetFilteredImportEntities().OfType<ImportExportIngredient>().ToList();
        // The stored user setting is JSON and is read as a nullable int, so an absent equation
        // setting is passed on as null.
        _sharedState.Configuration.Settings.AlternativeIngredientEquationId = UserSettingsService.Data
            .GetValueForKey(UserSettingKey.UserSettingsIngredient_EquationId.Name).FromJson<int?>();
        var result = await Import<ListIngredient>(
            BestmixToken.UiLabel_ImportIngredients,
            BestmixToken.UiLabel_IngredientsAreSuccessfullyImported,
            BestmixToken.UiLabel_IngredientsAreNotSuccessfullyImported,
            BestmixToken.UiLabel_IngredientsSuccessfullyImportedWithComments,
            "ImportIngredients");
        // Recomputes the ingredient flags used for site filtering after the cache refresh, so the
        // new ingredients are filtered correctly. The import result is returned unchanged.
        await IngredientSiteAvailabilityHelper.SetIngredientFlagsForFiltering(_ownerViewModel);
        return result;
    }

    /// <summary>
    /// Same wizard setup as for ingredients, using the contract configuration type, image, grid
    /// rows and loader.
    /// </summary>
    private async Task ShowImportContractsWizard()
    {
        NorrorelGridContext<ListContract> gc = CommonGridContexts.CreateOverviewContextWithoutAuditFields<ListContract>();
        await ShowImportWizard(BestmixConfigurationComposedType.ImportContracts,
            BestmixDomainType.Contract.Name,
            BestmixToken.UiLabel_ImportContracts,
            BestmixImage.ImportContract,
            gc,
            model => ExecuteWithErrorHandling(GetContractsFromFile, model));
    }

    /// <summary>
    /// Mirrors the ingredient loader: an error on a bad or contract-less file; otherwise each
    /// contract gets its negated position as id before the backend builds the selectable rows.
    /// </summary>
    private async Task<(FrontendTaskResult frontendTaskResult, List<ListContract> entities)> GetContractsFromFile()
    {
        var (frontendTaskResult, importExport) = await GetEntitiesFromFile<ImportExportContracts>(BestmixToken.UiLabel_ImportContracts);
        if (frontendTaskResult.IsError)
            return (frontendTaskResult, null);

        if (importExport.Contracts.IsNullOrEmpty())
        {
            return (FrontendTaskResult.Error(BestmixToken.UILabel_ImportFileInvalidStructure.WithParams(BestmixToken.UiLabel_ImportFileEmptyOrInvalidContracts),
                BestmixToken.UiLabel_ImportContracts), null);
        }

        foreach (var importEntity in importExport.Contracts)
            _sharedState.ImportExportsWithId.Add(new ImportExportWithId { Id = 0 - importExport.Contracts.IndexOf(importEntity), ImportExport = importEntity });

        var list = await GetImportEntities<ListContract>();
        return (FrontendTaskResult.Success(), list);
    }
}
