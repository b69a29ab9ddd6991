/*
 * Loads lots, production orders, stock lists, forecast lists and coefficient sets from an import
 * file into wizard grids, then sends the rows that remain to Import. Each loader reads the file
 * through GetEntitiesFromFile and stops with an error result and a null list when reading fails or
 * the list is null or empty. Otherwise it registers every item in _sharedState.ImportExportsWithId
 * under a non-positive id and asks GetImportEntities for the grid rows. The matching Import method
 * runs afterwards: it overwrites the list on _sharedState.ImportExportFile with the filtered
 * entities and calls Import, so the loader must have filled the shared state first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers.FrontendTask;
using Bestmix.Frontend.ViewModels.Wizard;
using Bestmix.Frontend.ViewModels.Wizard.ImportExport;
using Bestmix.ImportExport.Domain.DomainObjects;
using Bestmix.ImportExport.Domain.ImportExportData;
using Bestmix.ImportExport.Domain.ImportExportDtos;
using Bestmix.Domain.ListObjects.Procision;

namespace Bestmix.Frontend.ViewModels.Helpers;

public partial class ImportExportWizardHelper
{
    /// <summary>
    /// On success, every lot is registered and its three dates are turned into universal time in
    /// place. The rows from GetImportEntities then come back with a success result.
    /// </summary>
    private async Task<(FrontendTaskResult Result, List<ListLot> Entities)> GetLotsFromFile()
    {
        var entities = await GetEntitiesFromFile<ImportExportLots>(BestmixToken.UiLabel_ImportLots);
        var result = entities.Item1;
        var importExportEntities = entities.Item2;
        // The read result is checked before the entities, so Lots is only read after a successful
        // read.
        if (result.IsError) { return (result, null); }
        if (importExportEntities.Lots.IsNullOrEmpty())
        {
            // Null and empty lot lists both end here. The error wraps the invalid-structure token
            // with the lot-specific detail and carries the import label as its title.
            return (FrontendTaskResult.Error(BestmixToken.UILabel_ImportFileInvalidStructure.WithParams(BestmixToken.UILabel_ImportFileEmptyOrInvalidLots), BestmixToken.UiLabel_ImportLots), null);
        }
        else
        {
            foreach (var item in importExportEntities.Lots)
            {
                // The id is the item's position in Lots negated, so three lots get 0, -1 and -2,
                // all at or below zero.
                _sharedState.ImportExportsWithId.Add(new ImportExportWithId() { Id = (0 - importExportEntities.Lots.IndexOf(item)), ImportExport = item });
                // The dates are changed on the same item object that was just registered, and
                // before GetImportEntities runs further down.
                item.IntakeDate = ToUniversalTime(item.IntakeDate);
                item.AvailableDate = ToUniversalTime(item.AvailableDate);
                item.ShelflifeDate = ToUniversalTime(item.ShelflifeDate);
            }

            // Runs only after the loop has registered and converted every lot.
            var importEntities = await GetImportEntities<ListLot>();

            return (FrontendTaskResult.Success(), importEntities);
        }
    }

    /// <summary>
    /// Must run after GetLotsFromFile. The file's Lots list is replaced by the ImportExportLot
    /// items among GetFilteredImportEntities' result. Import then gets the title, three outcome
    /// message tokens and the operation key.
    /// </summary>
    private async Task<FrontendTaskResult> ImportLots()
    {
        (_sharedState.ImportExportFile as ImportExportLots).Lots = GetFilteredImportEntities().OfType<ImportExportLot>().ToList();
        return await Import<ListLot>(BestmixToken.UiLabel_ImportLots, BestmixToken.UiLabel_LotsAreSuccessfullyImported, BestmixToken.UiLabel_LotsAreNotSuccessfullyImported, BestmixToken.UiLabel_LotsAreSuccessfullyImportedWithComments, "ImportLot");
    }

    private Task ShowImportProductionOrderWizard()
    {
        // The grid starts from an overview context without audit fields and is then narrowed to
        // the fields listed in POFieldWhitelist, a step the other wizards here leave out.
        var gridContext = CommonGridContexts.CreateOverviewContextWithoutAuditFields<ListProductionOrder>();
        gridContext.WhitelistGridContextFields(POFieldWhitelist);

        // The loader delegate runs GetProductionOrdersFromFile through ExecuteWithErrorHandling
        // with the wizard model, so its failures go through that shared handling.
        return ShowImportWizard<ListProductionOrder>(BestmixConfigurationComposedType.ImportProductionOrders, BestmixDomainType.ProductionOrder.Name, BestmixToken.UiLabel_ImportProductionOrders, BestmixImage.ImportProductionOrder, gridContext, model => { return ExecuteWithErrorHandling(GetProductionOrdersFromFile, model); });
    }
    /// <summary>
    /// Same flow as the lot loader but without date conversion; after the rows come back, the loop
    /// below sets ProductionDateLocal.
    /// </summary>
    private async Task<(FrontendTaskResult, List<ListProductionOrder>)> GetProductionOrdersFromFile()
    {
        var entities = await GetEntitiesFromFile<ImportExportProductionOrders>(BestmixToken.UiLabel_ImportProductionOrders);
        var result = entities.Item1;
        var importExportEntities = entities.Item2;
        if (result.IsError) { return (result, null); }
        if (importExportEntities.ProductionOrders.IsNullOrEmpty())
        {
            return (FrontendTaskResult.Error(BestmixToken.UILabel_ImportFileInvalidStructure.WithParams(BestmixToken.UILabel_ImportFileEmptyOrInvalidProductionOrders), BestmixToken.UiLabel_ImportProductionOrders), null);
        }
        else
        {
            foreach (var item in importExportEntities.ProductionOrders)
            {
                // Ids follow the lot scheme: the first order gets 0, the second -1, the third -2.
                _sharedState.ImportExportsWithId.Add(new ImportExportWithId() { Id = (0 - importExportEntities.ProductionOrders.IndexOf(item)), ImportExport = item });
            }

            // The rows are built only after every order has been registered above.
            var importEntities = await GetImportEntities<ListProductionOrder>();

            // Only entities whose Id is 0 or below get ProductionDateLocal filled from ProductionDate.
            // Entities with any other Id keep the value they already have.
            foreach (var participant in importEntities.Where(x => x.Id <= 0))
            {
                participant.ProductionDateLocal = participant.ProductionDate;
            }

            return (FrontendTaskResult.Success(), importEntities);
        }
    }

    /// <summary>
    /// Writes the filtered production orders back to the file object before Import is called with
    /// the production order tokens and the operation key.
    /// </summary>
    private async Task<FrontendTaskResult> ImportProductionOrders()
        {
            (_sharedState.ImportExportFile as ImportExportProductionOrders).ProductionOrders = GetFilteredImportEntities().OfType<ImportExportProductionOrder>().ToList();
            return await Import<ListProductionOrder>(BestmixToken.UiLabel_ImportProductionOrders, BestmixToken.UiLabel_ProductionOrdersAreSuccessfullyImported, BestmixToken.UiLabel_ProductionOrdersAreNotSuccessfullyImported, BestmixToken.UiLabel_ProductionOrdersSuccessfullyImportedWithComments, "ImportProductionOrder");
        }

    private async Task ShowImportStockListWizard()
    {
        // Stock lists use the overview context unchanged, with no field whitelist.
        var gridContext = CommonGridContexts.CreateOverviewContextWithoutAuditFields<ListStocklist>();

        // Same wizard setup as for production orders, but with the stock list configuration,
        // domain name, title, image and loader.
        await ShowImportWizard<ListStocklist>(BestmixConfigurationComposedType.ImportStockLists, BestmixDomainType.Stocklist.Name, BestmixToken.UiLabel_ImportStockLists, BestmixImage.ImportStockList, gridContext, model => { return ExecuteWithErrorHandling(GetStockListsFromFile, model); });
    }
    /// <summary>
    /// Returns the error with null rows when reading fails or StockLists is null or empty.
    /// Otherwise it registers each stock list and returns the rows GetImportEntities builds.
    /// </summary>
    private async Task<(FrontendTaskResult, List<ListStocklist>)> GetStockListsFromFile()
    {
        var entities = await GetEntitiesFromFile<ImportExportStockLists>(BestmixToken.UiLabel_ImportStockLists);
        var result = entities.Item1;
        var importExportEntities = entities.Item2;
        if (result.IsError) { return (result, null); }
        if (importExportEntities.StockLists.IsNullOrEmpty())
        {
            return (FrontendTaskResult.Error(BestmixToken.UILabel_ImportFileInvalidStructure.WithParams(BestmixToken.UILabel_ImportFileEmptyOrInvalidStockLists), BestmixToken.UiLabel_ImportStockLists), null);
        }
        else
        {
            foreach (var item in importExportEntities.StockLists)
            {
                // The id is the negated position, for example the fourth stock list in the file
                // gets -3.
                _sharedState.ImportExportsWithId.Add(new ImportExportWithId() { Id = (0 - importExportEntities.StockLists.IndexOf(item)), ImportExport = item });
            }

            var importEntities = await GetImportEntities<ListStocklist>();

            return (FrontendTaskResult.Success(), importEntities);
        }
    }

    /// <summary>
    /// Replaces StockLists with the filtered items; anything in the filter result that is not an
    /// ImportExportStockList is dropped by OfType.
    /// </summary>
    private async Task<FrontendTaskResult> ImportStockLists()
    {
        (_sharedState.ImportExportFile as ImportExportStockLists).StockLists = GetFilteredImportEntities().OfType<ImportExportStockList>().ToList();
        return await Import<ListStocklist>(BestmixToken.UiLabel_ImportStockLists, BestmixToken.UiLabel_StockListsAreSuccessfullyImported, BestmixToken.UiLabel_StockListsAreNotSuccessfullyImported, BestmixToken.UiLabel_StockListsAreSuccessfullyImportedWithComments, "ImportStockList");
    }

    private async Task ShowImportForecastListWizard()
    {
        // Forecast lists also use the plain overview context without a whitelist.
        var gridContext = CommonGridContexts.CreateOverviewContextWithoutAuditFields<ListForecastList>();

        // The loader handed to the wizard is GetForecastListsFromFile, wrapped in
        // ExecuteWithErrorHandling with the model.
        await ShowImportWizard<ListForecastList>(BestmixConfigurationComposedType.ImportForecastLists, BestmixDomainType.ForecastList.Name, BestmixToken.UiLabel_ImportForecastLists, BestmixImage.ImportForecastList, gridContext, model => { return ExecuteWithErrorHandling(GetForecastListsFromFile, model); });
    }
    /// <summary>
    /// Follows the stock list loader step for step; forecast lists get no per-item conversion
    /// before GetImportEntities runs.
    /// </summary>
    private async Task<(FrontendTaskResult, List<ListForecastList>)> GetForecastListsFromFile()
    {
        var entities = await GetEntitiesFromFile<ImportExportForecastLists>(BestmixToken.UiLabel_ImportForecastLists);
        var result = entities.Item1;
        var importExportEntities = entities.Item2;
        if (result.IsError) { return (result, null); }
        if (importExportEntities.ForecastLists.IsNullOrEmpty())
        {
            return (FrontendTaskResult.Error(BestmixToken.UILabel_ImportFileInvalidStructure.WithParams(BestmixToken.UILabel_ImportFileEmptyOrInvalidForecastLists), BestmixToken.UiLabel_ImportForecastLists), null);
        }
        else
        {
            foreach (var item in importExportEntities.ForecastLists)
            {
                // The first forecast list gets 0, and each later one gets one less than the one
                // before.
                _sharedState.ImportExportsWithId.Add(new ImportExportWithId() { Id = (0 - importExportEntities.ForecastLists.IndexOf(item)), ImportExport = item });
            }

            var importEntities = await GetImportEntities<ListForecastList>();

            return (FrontendTaskResult.Success(), importEntities);
        }
    }

    /// <summary>
    /// Must run after GetForecastListsFromFile, since it overwrites ForecastLists on the shared
    /// file object that the loader read.
    /// </summary>
    private async Task<FrontendTaskResult> ImportForecastLists()
    {
        (_sharedState.ImportExportFile as ImportExportForecastLists).ForecastLists = GetFilteredImportEntities().OfType<ImportExportForecastList>().ToList();
        // The operation key passed here is "ImportForecast", with the forecast list title and
        // outcome tokens.
        return await Import<ListForecastList>(BestmixToken.UiLabel_ImportForecastLists, BestmixToken.UiLabel_ForecastListsAreSuccessfullyImported, BestmixToken.UiLabel_ForecastListsAreNotSuccessfullyImported, BestmixToken.UiLabel_ForecastListsAreSuccessfullyImportedWithComments, "ImportForecast");
    }

    private async Task ShowImportCoefficientSetWizard()
    {
        // Coefficient sets use the overview context without audit fields and no whitelist.
        var gridContext = CommonGridContexts.CreateOverviewContextWithoutAuditFields <ListCoefficientSet>();

        await ShowImportWizard<ListCoefficientSet>(BestmixConfigurationComposedType.ImportCoefficientSets, BestmixDomainType.CoefficientSet.Name, BestmixToken.UiLabel_ImportCoefficientSets, BestmixImage.ImportCoefficientSets, gridContext, model => { return ExecuteWithErrorHandling(GetCoefficientSetsFromFile, model); });
    }
    /// <summary>
    /// Same pattern again: error and null rows on a failed read or an empty list, otherwise
    /// registration and the rows from GetImportEntities.
    /// </summary>
    private async Task<(FrontendTaskResult, List<ListCoefficientSet>)> GetCoefficientSetsFromFile()
    {
        var entities = await GetEntitiesFromFile<ImportExportCoefficientSets>(BestmixToken.UiLabel_ImportCoefficientSets);
        var result = entities.Item1;
        var importExportEntities = entities.Item2;
        if (result.IsError) { return (result, null); }
        if (importExportEntities.CoefficientSets.IsNullOrEmpty())
        {
            return (FrontendTaskResult.Error(BestmixToken.UILabel_ImportFileInvalidStructure.WithParams(BestmixToken.UILabel_ImportFileEmptyOrInvalidCoefficientSets), BestmixToken.UiLabel_ImportCoefficientSets), null);
        }
        else
        {
            foreach (var item in importExportEntities.CoefficientSets)
            {
                // Ids run 0, -1, -2 and so on, following the order of CoefficientSets.
                _sharedState.ImportExportsWithId.Add(new ImportExportWithId() { Id = (0 - importExportEntities.CoefficientSets.IndexOf(item)), ImportExport = item });
            }

            var importEntities = await GetImportEntities<ListCoefficientSet>();

            return (FrontendTaskResult.Success(), importEntities);
        }
    }

    /// <summary>
    /// Overwrites CoefficientSets with the filtered ImportExportCoefficientSet items, then calls
    /// Import with the coefficient set tokens and the "ImportCoefficientSet" key.
    /// </summary>
    private async Task<FrontendTaskResult> ImportCoefficientSets()
    {
        (_sharedState.ImportExportFile as ImportExportCoefficientSets).CoefficientSets = GetFilteredImportEntities().OfType<ImportExportCoefficientSet>().ToList();
        return await Import<ListCoefficientSet>(BestmixToken.UiLabel_ImportCoefficientSets, BestmixToken.UiLabel_CoefficientSetsAreSuccessfullyImported, BestmixToken.UiLabel_CoefficientSetsAreNotSuccessfullyImported, BestmixToken.UiLabel_CoefficientSetsAreSuccessfullyImportedWithComments, "ImportCoefficientSet");
    }
}
