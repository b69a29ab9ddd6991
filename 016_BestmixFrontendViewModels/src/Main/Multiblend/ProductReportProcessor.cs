/*
 * Produces product reports from configured report definitions. FetchReportDefinitionIdsToProcess
 * must be called first: it starts loading the definitions, and every later step awaits that load.
 * FetchDataSource then fetches report data for a set of products and queues it. ProcessReports or
 * PostPostProcessReports drain that queue, scale each product's composition by its forecast value,
 * and pair each product with a clone of every definition. They then validate the reports and print
 * or export them. Products are remembered across runs, so each product id is reported once per
 * instance.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Helpers;
using Norrorel.Framework.Reporting;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.Helpers;
using Bestmix.Frontend.ViewModels.Dtos.ItemReports;
using Bestmix.Frontend.ViewModels.Helpers;
using Newtonsoft.Json;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend;

public class ProductReportProcessor
{
    private readonly INorrorelApiClient _apiClient;
    private readonly FrontEndReportHelper _frontEndReportHelper;
    private Configuration _reportConfiguration;
    /// <summary>
    /// Set by FetchReportDefinitionIdsToProcess and awaited by every other path, so it stays null
    /// until that call, and awaiting it earlier throws a NullReferenceException.
    /// </summary>
    private Task<List<ReportDefinition>> _reportDefinitionsTask;
    private ForecastList? _forecastList;
    private readonly int _loggedInUserId;
    private readonly string _userFullName;
    private readonly IDialogProvider _dialogProvider;
    private readonly HashSet<int> _productIdsInProgress = [];

    /// <summary>
    /// Filled by FetchDataSource and emptied completely by PrepareReportsForProcessing, so data
    /// fetched by several FetchDataSource calls is handled by the next processing run.
    /// </summary>
    private readonly Queue<Task<NorrorelReportDataSource>> _dataSourceTasks = new();
    /// <summary>
    /// Used as a set (the byte is ignored). Entries are never removed, so a product processed once
    /// is skipped by every later run of this instance.
    /// </summary>
    private readonly ConcurrentDictionary<int, byte> _processedProductIds = new();

    public ProductReportProcessor(
        INorrorelApiClient apiClient,
        INorrorelClientContext clientContext,
        FrontEndReportHelper frontEndReportHelper,
        IDialogProvider dialogProvider)
    {
        _apiClient = apiClient;
        _frontEndReportHelper = frontEndReportHelper;
        _loggedInUserId = clientContext.Session.LoggedInUserId;
        _userFullName = clientContext.Session.UserFullname;
        _dialogProvider = dialogProvider;
    }

    /// <summary>
    /// Fetches the <see cref="ReportDefinition"/> Ids from the database to be processed in the background.
    /// </summary>
    public void FetchReportDefinitionIdsToProcess(Configuration reportConfiguration)
    {
        // Must be assigned before the task starts, because GetReportDefinitionIdsToProcess reads
        // its ReportDefinitionIdsToProcess.
        _reportConfiguration = reportConfiguration;
        // Not awaited here, so the API call runs while the caller continues. Later methods await
        // the stored task instead.
        _reportDefinitionsTask = GetReportDefinitionIdsToProcess();
    }

    public void SaveForecastList(ForecastList forecastList)
    {
        _forecastList = forecastList;
    }

    public async Task FetchDataSource(List<int> productIds)
    {
        // A null result from the data source call queues nothing.
        var dataSources = await GetReportDataSourceV2(productIds.Select(x => (int?)x).ToList());
        foreach (var dataSource in dataSources ?? new List<NorrorelReportDataSource>())
        {
            _dataSourceTasks.Enqueue(Task.FromResult(dataSource));
        }
    }
    
    public async Task ProcessReports(INorrorelViewModel owner)
    {
        await ProcessReports(owner, null);
    }
    
    public async Task ProcessReports(INorrorelViewModel owner, bool? overrulePrint)
    {
        var reportDefinitionsResult = await _reportDefinitionsTask;

        // With no definitions configured, the queue is left untouched, so queued data sources
        // remain for a later run.
        if (!reportDefinitionsResult.Any())
        {
            return;
        }

        var processProductReports = await PrepareReportsForProcessing(owner, reportDefinitionsResult, DateTime.Now);

        foreach (var pr in processProductReports.Values)
        {
            // A non-null overrulePrint replaces each report's own Print flag.
            await ReportCreatePrintExportHelper.ProcessReportAsync(pr.Report, overrulePrint ?? pr.Print, pr.ExportFilePath, pr.ExportFileLayoutTypeName, "", true);
        }
    }

    public async Task<List<ExportReportDto>> PostPostProcessReports(INorrorelViewModel owner, bool? overrulePrint, DateTime placeHolderDateTime)
    {
        var reportDefinitionsResult = await _reportDefinitionsTask;

        if (!reportDefinitionsResult.Any())
        {
            return [];
        }

        var processProductReports = await PrepareReportsForProcessing(owner, reportDefinitionsResult, placeHolderDateTime);
        var reports = new List<ExportReportDto>();

        foreach (var pr in processProductReports)
        {
            var report = pr.Value;
            // The PDF returned here is kept in the result list rather than only printed or
            // exported.
            var pdfToSend = await ReportCreatePrintExportHelper.ProcessReportAsync(report.Report, overrulePrint ?? report.Print, report.ExportFilePath, report.ExportFileLayoutTypeName, null, false);

            reports.Add(new (report.ExportFilePath, report.ExportFileLayoutTypeName, pr.Key, pdfToSend));

            // References to the product and data source are dropped once the PDF exists, while the
            // key still carries the product's identifying codes.
            report.Product = null;
            report.Report.DataSource = null;
        }

        return reports;
    }

    private async Task<Dictionary<ProcessProductReportKey, ProcessReport>> PrepareReportsForProcessing(INorrorelViewModel owner, List<ReportDefinition> reportDefinitions, DateTime placeHolderDateTime)
    {
        var processReports = new Dictionary<ProcessProductReportKey, ProcessReport>();
        while (_dataSourceTasks.TryDequeue(out var dataSourceTask))
        {
            var dataSource = await dataSourceTask;
            // The product is read from the "Product" entry of the first row, which is treated as a
            // string-keyed dictionary.
            var product = ((IDictionary<string, object>)dataSource[0]).GetValueForKey(nameof(Product)) as Product;

            // Rows without a product are skipped. So are products whose id is already in
            // _processedProductIds, whether from this run or an earlier one.
            if (product == null || !_processedProductIds.TryAdd(product.Id, 0))
            {
                continue;
            }

            // Uses the value of the first forecast entry for this product's recipe with type name
            // "Recipe". If there is no forecast list or no match, it falls back to 1. Example: a
            // consumption of 250 with forecast 4 becomes 1000; for a percentual product that is
            // divided by 1000 to give 1, then rounded.
            var forecastValue = _forecastList?.ForecastValues.FirstOrDefault(fv =>
                fv.FormulaId == product.RecipeId && fv.FormulaTypeName == "Recipe")?.Value ?? 1;

            // We need to correct the composition for this forecastValue
            product.Composition?.ForEach(x =>
            {
                x.MaterialConsumption *= forecastValue; // Correct for forcast Value this order

                if (product.IsPercentual)
                {
                    x.MaterialConsumption /= 1000;
                }

                x.MaterialConsumption = x.MaterialConsumption?.Round();
            });

            foreach (var reportDefinition in reportDefinitions)
            {
                // Each product gets its own clone so that setting DataSource does not change the
                // shared definition used for the other products.
                var clonedReportDefinition = reportDefinition.Clone();
                clonedReportDefinition.DataSource = dataSource;

                var processReport = ReportProcessHelper.CreateProcessReport(_reportConfiguration, clonedReportDefinition, product,
                    _userFullName, placeHolderDateTime);
                processReports.Add(new ProcessProductReportKey
                {
                    ProductId = product.Id,
                    ProductCode = product.Code,
                    SiteCode = product.SiteCode,
                    CustomerCode = product.CustomerCode,
                    Version = product.Version,
                }, processReport);
            }
        }

        // All reports are validated together, with the owner and dialog provider, before any of
        // them is processed.
        ReportProcessHelper.ValidateReportsToProcess(processReports.Values, owner, _dialogProvider);

        return processReports;
    }

    private async Task<NorrorelReportDataSource> GetReportDataSource(int productId)
    {
        var reportDefinitionsResult = await _reportDefinitionsTask;
        var reportDefinitions = reportDefinitionsResult;

        // The ids of all loaded definitions are sent with the single product id.
        return await Task.Run(() => _frontEndReportHelper.GetReportDataSource(new Product(), BestmixDomainType.Product.Name,
            [productId], false, _loggedInUserId, _reportConfiguration.Settings, reportDefinitions.Select(x => x.Id), null, null));
    }
    private async Task<List<NorrorelReportDataSource>> GetReportDataSourceV2(List<int?> productIds)
    {
        var reportDefinitionsResult = await _reportDefinitionsTask;
        var reportDefinitions = reportDefinitionsResult;

        var referenceHelper = new ReportDefinitionReferenceHelper();
        foreach (var rd in reportDefinitions)
        {
            // Writes the entities found in each layout's XML back onto the loaded definitions,
            // which changes the shared list held by _reportDefinitionsTask.
            rd.Layout.UsedEntities = referenceHelper.GetUsedEntities(rd.Layout.Xml);
        }

        // Collects the distinct ids of the Library entities referenced by any layout, so the data
        // call can be limited to them.
        var usedLibraryIds = reportDefinitions.SelectMany(x => x.Layout.UsedEntities)
            .Where(x => x.DomainTypeName == BestmixDomainType.Library.Name)
            .Select(x => x.Id)
            .Distinct()
            .ToList();

        var excludedDataSourceCategories = FrontEndReportHelper.IntersectExcludedDataSourceCategories(reportDefinitions.Select(x => x.ExcludedDataSourceCategories));

        // Task.Run moves the synchronous helper call off the calling thread.
        return await Task.Run(() => _frontEndReportHelper.GetReportDataSourceV2(new Product(), BestmixDomainType.Product.Name,
            productIds, false, _loggedInUserId, _reportConfiguration.Settings, reportDefinitions.Select(x => x.Id), null,
            excludedDataSourceCategories: excludedDataSourceCategories, usedLibraryIds: usedLibraryIds));
    }

    /// <summary>
    /// Gets the Ids of the <see cref="ReportDefinition"/>s that should be 
    /// processed in the background.
    /// </summary>
    /// <returns>List of <see cref="ReportDefinition"/> Ids.</returns>
    private async Task<List<ReportDefinition>> GetReportDefinitionIdsToProcess()
    {
        var functionArgument = _reportConfiguration.ReportDefinitionIdsToProcess;

        // An empty id list skips the API call entirely, which makes both processing methods return
        // without doing anything.
        if (!functionArgument.Any())
        {
            return [];
        }

        var reportDefinitions = await _apiClient.ExecuteFunction(NorrorelApiFunction.BatchGetByIds,
            new ReportDefinition(), new FunctionArgument().WithIntList(functionArgument));
        // The function's JSON result is deserialized straight into the definition list that every
        // other method awaits.
        var result = reportDefinitions.Result.Json.FromJson<List<ReportDefinition>>();

        return result;
    }

    /// <summary>
    /// Creates a new processor. Each instance has its own queue and its own set of processed
    /// product ids.
    /// </summary>
    public delegate ProductReportProcessor Factory();
}
