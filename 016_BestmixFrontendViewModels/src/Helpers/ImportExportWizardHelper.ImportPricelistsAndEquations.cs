/*
 * Provides the import wizards for contracts, ingredient pricelists, report definitions, equations,
 * samples and lots, each following one pattern. A Show...Wizard method builds a grid context and
 * opens ShowImportWizard, passing a loader wrapped in ExecuteWithErrorHandling. The loader reads
 * the file through GetEntitiesFromFile, rejects a missing or empty entity list, registers every
 * item in _sharedState.ImportExportsWithId under a non-positive id, and returns the list objects
 * from GetImportEntities. The matching Import... method then writes the filtered selection back
 * into _sharedState.ImportExportFile and calls Import. That method casts the file to its own
 * import type, so the file must have been loaded as that type first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Procision;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers.FrontendTask;
using Bestmix.Frontend.ViewModels.Wizard.ImportExport;
using Bestmix.ImportExport.Domain.DomainObjects;
using Bestmix.ImportExport.Domain.ImportExportData;
using Bestmix.ImportExport.Domain.ImportExportDtos;
using Jaldatia.Shared.Environment;
using DevExpress.Xpf.Core;

namespace Bestmix.Frontend.ViewModels.Helpers;

public partial class ImportExportWizardHelper
{
    /// <summary>
    /// Overwrites the file's Contracts with the filtered entities, keeping only those of type
    /// ImportExportContract because OfType drops the rest. The "as" cast yields null for a file of
    /// another type, so the assignment would then throw a NullReferenceException.
    /// </summary>
    private async Task<FrontendTaskResult> ImportContracts()
    {
        (_sharedState.ImportExportFile as ImportExportContracts).Contracts = GetFilteredImportEntities().OfType<ImportExportContract>().ToList();
        // The arguments are, in order: the title token, the success, failure and
        // success-with-comments message tokens, and a string name. Each Import... method in this
        // class passes the same sequence.
        return await Import<ListContract>(
            BestmixToken.UiLabel_ImportContracts,
            BestmixToken.UiLabel_ContractsAreSuccessfullyImported,
            BestmixToken.UiLabel_ContractsAreNotSuccessfullyImported,
            BestmixToken.UiLabel_ContractsSuccessfullyImportedWithComments,
            "ImportContracts");
    }

    private async Task ShowImportIngredientPricelistsWizard()
    {
        // The selection grid gets an extra Customer column that shows the customer's
        // DescriptionOrNoDescription value.
        var importOverrideContext = CommonGridContexts.CreateSelectionGridOverrideContext<ListIngredientPricelist>();
        importOverrideContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer.DescriptionOrNoDescription);

        // The loader is not called here; the wizard receives it as a lambda that runs it through
        // ExecuteWithErrorHandling with the wizard's model.
        await ShowImportWizard<ListIngredientPricelist>(
            BestmixConfigurationComposedType.ImportIngredientPrices,
            BestmixDomainType.IngredientPricelist.Name,
            BestmixToken.UiLabel_ImportIngredientPrices,
            BestmixImage.ImportIngredientPriceLists,
            importOverrideContext,
            model => ExecuteWithErrorHandling(GetIngredientPricelistsFromFile, model));
    }

    /// <summary>
    /// Returns a null list together with any error result, so callers must check the task result
    /// before using the list.
    /// </summary>
    private async Task<(FrontendTaskResult taskResult, List<ListIngredientPricelist> list)> GetIngredientPricelistsFromFile()
    {
        // Stops early if reading or parsing the file fails, passing that error result on
        // unchanged.
        var (taskResult, importExport) = await GetEntitiesFromFile<ImportExportIngredientPrices>(BestmixToken.UiLabel_ImportIngredientPrices);
        if (taskResult.IsError)
        {
            return (taskResult, null);
        }

        // A null list and an empty list both count as an invalid file structure, and the error
        // then names the missing pricelists.
        if ((importExport.IngredientPricelists).IsNullOrEmpty())
        {
            var result = FrontendTaskResult.Error(BestmixToken.UiLabel_ImportIngredientPrices, BestmixToken.UILabel_ImportFileInvalidStructure.WithParams(BestmixToken.UILabel_ImportFileEmptyOrInvalidPricelists));
            return (result, null);
        }

        // Each pricelist gets an id equal to its index negated, so three items get the ids 0, -1
        // and -2.
        foreach (var item in importExport.IngredientPricelists)
        {
            _sharedState.ImportExportsWithId.Add(new ImportExportWithId
            {
                Id = 0 - importExport.IngredientPricelists.IndexOf(item),
                ImportExport = item
            });
        }

        // Runs only after the registration loop, once every item from the file has been added to
        // the shared list.
        var list = await GetImportEntities<ListIngredientPricelist>();
        return (FrontendTaskResult.Success(), list);
    }

    private async Task<FrontendTaskResult> ImportIngredientPricelists()
    {
        ((ImportExportIngredientPrices)_sharedState.ImportExportFile).IngredientPricelists = GetFilteredImportEntities().OfType<ImportExportIngredientPricelist>().ToList();
        return await Import<ListIngredientPricelist>(
            BestmixToken.UiLabel_ImportIngredientPrices,
            BestmixToken.UiLabel_IngredientPricesAreSuccessfullyImported,
            BestmixToken.UiLabel_IngredientPricesAreNotSuccessfullyImported,
            BestmixToken.UiLabel_IngredientPricesAreSuccessfullyImportedWithComments,
            "ImportIngredientPrices");
    }

    private async Task ShowImportReportDefinitionWizard()
    {
        // Report definitions are shown in an overview grid without audit fields, unlike the
        // selection grid used for pricelists and samples.
        var importOverrideContext = CommonGridContexts.CreateOverviewContextWithoutAuditFields<ListReportDefinition>();

        await ShowImportWizard<ListReportDefinition>(
            BestmixConfigurationComposedType.ImportReportDefinitions,
            BestmixDomainType.ReportDefinition.Name,
            BestmixToken.UiLabel_ImportReportDefinitions,
            BestmixImage.ImportReportDefinitions,
            importOverrideContext,
            model => ExecuteWithErrorHandling(GetReportDefinitionsFromFile, model));
    }

    /// <summary>
    /// Follows the same steps as GetIngredientPricelistsFromFile: read the file, reject an empty
    /// list, register negative ids, then build the list objects.
    /// </summary>
    private async Task<(FrontendTaskResult taskResult, List<ListReportDefinition> list)> GetReportDefinitionsFromFile()
    {
        var (taskResult, importExport) = await GetEntitiesFromFile<ImportExportReportDefinitions>(BestmixToken.UiLabel_ImportReportDefinitions);
        if (taskResult.IsError)
        {
            return (taskResult, null);
        }

        // A null or empty ReportDefinitions list gives an error whose message names report
        // definitions.
        if ((importExport.ReportDefinitions).IsNullOrEmpty())
        {
            var result = FrontendTaskResult.Error(BestmixToken.UILabel_ImportFileInvalidStructure.WithParams(BestmixToken.UILabel_ImportFileEmptyOrInvalidReportDefinitions), BestmixToken.UiLabel_ImportReportDefinitions);
            return (result, null);
        }

        // Ids run 0, -1, -2 and so on, in file order.
        foreach (var item in importExport.ReportDefinitions)
        {
            _sharedState.ImportExportsWithId.Add(new ImportExportWithId
            {
                Id = 0 - importExport.ReportDefinitions.IndexOf(item),
                ImportExport = item
            });
        }

        var list = await GetImportEntities<ListReportDefinition>();
        return (FrontendTaskResult.Success(), list);
    }

    /// <summary>
    /// Replaces ReportDefinitions with the filtered selection. As with contracts, a file of another
    /// type makes the "as" cast null and the assignment throw.
    /// </summary>
    private async Task<FrontendTaskResult> ImportReportDefinitions()
    {
        (_sharedState.ImportExportFile as ImportExportReportDefinitions).ReportDefinitions = GetFilteredImportEntities().OfType<ImportExportReportDefinition>().ToList();
        return await Import<ListReportDefinition>(
            BestmixToken.UiLabel_ImportReportDefinitions,
            BestmixToken.UiLabel_ReportDefinitionsAreSuccessfullyImported,
            BestmixToken.UiLabel_ReportDefinitionsAreNotSuccessfullyImported,
            BestmixToken.UiLabel_ReportDefinitionsAreSuccessfullyImportedWithComments,
            "ImportReportDefinition");
    }

    private async Task ShowImportEquationWizard()
    {
        var importOverrideContext = CommonGridContexts.CreateOverviewContextWithoutAuditFields<ListEquation>();

        await ShowImportWizard<ListEquation>(
            BestmixConfigurationComposedType.ImportEquations,
            BestmixDomainType.Equation.Name,
            BestmixToken.UiLabel_ImportEquations,
            BestmixImage.ImportEquations,
            importOverrideContext,
            model => ExecuteWithErrorHandling(GetEquationsFromFile, model));
    }

    /// <summary>
    /// Unlike the other loaders, this one passes an explicit, reduced copy of the entries to
    /// GetImportEntities.
    /// </summary>
    private async Task<(FrontendTaskResult taskResult, List<ListEquation> list)> GetEquationsFromFile()
    {
        var (taskResult, importExport) = await GetEntitiesFromFile<ImportExportEquations>(BestmixToken.UiLabel_ImportEquations);
        if (taskResult.IsError)
        {
            return (taskResult, null);
        }

        if ((importExport.Equations).IsNullOrEmpty())
        {
            // A null or empty Equations list gives an error whose message names equations.
            var result = FrontendTaskResult.Error(BestmixToken.UILabel_ImportFileInvalidStructure.WithParams(BestmixToken.UILabel_ImportFileEmptyOrInvalidEquations), BestmixToken.UiLabel_ImportEquations);
            return (result, null);
        }

        // Registers the full equation objects in shared state under ids 0, -1, -2 and so on.
        foreach (var item in importExport.Equations)
        {
            _sharedState.ImportExportsWithId.Add(new ImportExportWithId
            {
                Id = 0 - importExport.Equations.IndexOf(item),
                ImportExport = item
            });
        }

        // Builds a second list that keeps each entry's id but copies only five fields: code,
        // description, subtype name, unit system code and data language code. The full objects
        // registered above stay unchanged in shared state.
        var importExportWithIds = new List<ImportExportWithId>();
        // Walks the whole shared list, not just the entries added by this call. The cast below
        // therefore throws InvalidCastException if any entry there is not an ImportExportEquation.
        foreach (var item in _sharedState.ImportExportsWithId)
        {
            var entity = (ImportExportEquation)item.ImportExport;
            importExportWithIds.Add(new ImportExportWithId
            {
                Id = item.Id,
                ImportExport = new ImportExportEquation
                {
                    EquationCode = entity.EquationCode,
                    Description = entity.Description,
                    DomainSubTypeName = entity.DomainSubTypeName,
                    UnitSystemCode = entity.UnitSystemCode,
                    DataLanguageCode = entity.DataLanguageCode
                }
            });
        }

        // The grid is built from the reduced copies, so only the five copied fields reach it.
        var list = await GetImportEntities<ListEquation>(importExportWithIds);
        return (FrontendTaskResult.Success(), list);
    }

    /// <summary>
    /// Replaces Equations with the filtered selection before Import runs, using the same "as" cast
    /// pattern as contracts.
    /// </summary>
    private async Task<FrontendTaskResult> ImportEquations()
    {
        (_sharedState.ImportExportFile as ImportExportEquations).Equations = GetFilteredImportEntities().OfType<ImportExportEquation>().ToList();
        return await Import<ListEquation>(
            BestmixToken.UiLabel_ImportEquations,
            BestmixToken.UiLabel_EquationsAreSuccessfullyImported,
            BestmixToken.UiLabel_EquationsAreNotSuccessfullyImported,
            BestmixToken.UiLabel_EquationsAreSuccessfullyImportedWithComments,
            "ImportEquation");
    }

    /// <summary>
    /// Public, unlike the other Show...Wizard methods in this class, so code outside the class can
    /// open the sample import.
    /// </summary>
    public async Task ShowImportSamplesWizard()
    {
        var importOverrideContext = CommonGridContexts.CreateSelectionGridOverrideContext<ListSample>();

        await ShowImportWizard<ListSample>(
            BestmixConfigurationComposedType.ImportSamples,
            BestmixDomainType.Sample.Name,
            BestmixToken.UiLabel_ImportSamples,
            BestmixImage.ImportSample,
            importOverrideContext,
            model => ExecuteWithErrorHandling(GetSamplesFromFile, model));
    }

    /// <summary>
    /// Same steps as the pricelist loader, but for the Samples list of an ImportExportSamples file.
    /// </summary>
    private async Task<(FrontendTaskResult taskResult, List<ListSample> list)> GetSamplesFromFile()
    {
        var (taskResult, importExport) = await GetEntitiesFromFile<ImportExportSamples>(BestmixToken.UiLabel_ImportSamples);
        if (taskResult.IsError)
        {
            return (taskResult, null);
        }

        if ((importExport.Samples).IsNullOrEmpty())
        {
            // A null or empty Samples list gives an error whose message names samples.
            var result = FrontendTaskResult.Error(BestmixToken.UILabel_ImportFileInvalidStructure.WithParams(BestmixToken.UILabel_ImportFileEmptyOrInvalidSamples), BestmixToken.UiLabel_ImportSamples);
            return (result, null);
        }

        // Sample ids run 0, -1, -2 and so on, in file order.
        foreach (var item in importExport.Samples)
        {
            _sharedState.ImportExportsWithId.Add(new ImportExportWithId
            {
                Id = 0 - importExport.Samples.IndexOf(item),
                ImportExport = item
            });
        }

        var list = await GetImportEntities<ListSample>();
        return (FrontendTaskResult.Success(), list);
    }

    /// <summary>
    /// The direct cast throws InvalidCastException if the loaded file is not ImportExportSamples.
    /// </summary>
    private async Task<FrontendTaskResult> ImportSamples()
    {
        ((ImportExportSamples)_sharedState.ImportExportFile).Samples = GetFilteredImportEntities().OfType<ImportExportSample>().ToList();
        return await Import<ListSample>(
            BestmixToken.UiLabel_ImportSamples,
            BestmixToken.UiLabel_SamplesAreSuccessfullyImported,
            BestmixToken.UiLabel_SamplesAreNotSuccessfullyImported,
            BestmixToken.UiLabel_SamplesAreSuccessfullyImportedWithComments,
            "ImportSamples");
    }

    /// <summary>
    /// Not async: it returns ShowImportWizard's task directly, so the caller awaits the wizard
    /// itself.
    /// </summary>
    private Task ShowImportLotWizard()
    {
        var importOverrideContext = CommonGridContexts.CreateOverviewContextWithoutAuditFields<ListLot>();
        // Limits the lot grid to the fields listed in LotFieldWhitelist.
        importOverrideContext.WhitelistGridContextFields(LotFieldWhitelist);

        return ShowImportWizard<ListLot>(
            BestmixConfigurationComposedType.ImportLots,
            BestmixDomainType.Lot.Name,
            BestmixToken.UiLabel_ImportLots,
            BestmixImage.ImportLot,
            importOverrideContext,
            model => ExecuteWithErrorHandling(GetLotsFromFile, model));
    }
}
