/*
 * Builds report data sources on the client and attaches them to report definitions collected in a
 * NorrorelCompositeReport. The static AddReportDefinition and AddReportDefinitionV2 entry points
 * build an instance from a view model and intersect the excluded data-source categories of all
 * given definitions. They then hand off to private instance methods, which choose a domain type
 * and entity from the configuration and the shared wizard state. Those methods call
 * GetReportDataSource or GetReportDataSourceV2, which fetch report data through a shared business
 * helper or an API function. The results are wrapped in named entries together with a working data
 * set, the entity itself and table-parameter graph data, and the first version also requests the
 * list objects that report properties need.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.Reporting;
using Norrorel.Framework.Security;
using Norrorel.Framework.Tracking;
using Bestmix.Business.Helpers.Reports;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.Dtos.Report.ProductionOrder;
using Bestmix.Domain.FunctionArguments.Report;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Wizard.CreateProducts;
using Bestmix.Frontend.ViewModels.Wizard.CreateProducts.Legacy;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Bestmix.Frontend.ViewModels.Wizard.ListReports;
using Bestmix.Frontend.ViewModels.Wizard.LivestockFeeding;
using Bestmix.Frontend.ViewModels.Wizard.MaterialEvaluation;
using Bestmix.Frontend.ViewModels.Wizard.ParametricsPages.Formulas.Evaluation;
using Bestmix.Frontend.ViewModels.Wizard.Report;
using ReportPreviewViewModel = Bestmix.Frontend.ViewModels.Wizard.Report.ReportPreviewViewModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
// ReSharper disable InconsistentNaming

using System.Threading.Tasks;
using Norrorel.Framework.Helpers;
using System.Reflection;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;

namespace Bestmix.Frontend.ViewModels.Helpers
{
    /// <summary>
    /// Every field is readonly and set once in the constructor, so one instance can serve several
    /// fetches without carrying state from one call to the next.
    /// </summary>
    public class FrontEndReportHelper
    {
        /// <summary>
        /// Bestmix-specific wrapper created around the framework services passed in; the entity
        /// report helper and the production-order helper are both built from it.
        /// </summary>
        private readonly BestmixSharedBusinessServices _businessServices;
        private readonly INorrorelClientContext _clientContext;
        private readonly INorrorelApiClient _apiClient;

        private readonly ICanExecuteApiFunction _canExecuteApiFunction;
        private readonly GetReportDataFromEntitySharedHelper _getReportDataFromEntitySharedHelper;
        /// <summary>
        /// Read from the session once in the constructor, so every fetch made through this instance
        /// reports for the user who was logged in when it was created.
        /// </summary>
        private readonly int _loggedInUserId;
        /// <summary>
        /// The view model acts as the API-function executor, while its ApiClient is used for
        /// list-object requests.
        /// </summary>
        public FrontEndReportHelper(ViewModelBase viewModel)
            : this(viewModel.SharedBusinessServices, viewModel, viewModel.ClientContext, viewModel.ApiClient)
        {
        }

        /// <summary>
        /// Here the API client does both jobs: it executes the report API functions and serves list
        /// objects.
        /// </summary>
        public FrontEndReportHelper(
            Norrorel.Framework.SharedFunctions.ISharedBusinessServices sharedBusinessServices,
            INorrorelApiClient norrorelApiClient,
            INorrorelClientContext clientContext)
            : this(sharedBusinessServices, norrorelApiClient, clientContext, norrorelApiClient)
        {
        }

        private FrontEndReportHelper(
            Norrorel.Framework.SharedFunctions.ISharedBusinessServices sharedBusinessServices,
            ICanExecuteApiFunction canExecuteApiFunction,
            INorrorelClientContext clientContext,
            INorrorelApiClient apiClient
                )
        {
            _businessServices = new BestmixSharedBusinessServices(sharedBusinessServices);
            _clientContext = clientContext;
            _apiClient = apiClient;

            _canExecuteApiFunction = canExecuteApiFunction;
            // Built from the wrapped services, so it shares the same business service instance
            // used for production-order reports.
            _getReportDataFromEntitySharedHelper = new GetReportDataFromEntitySharedHelper(_businessServices);

            _loggedInUserId = clientContext.Session.LoggedInUserId;
        }

        public static Task AddReportDefinition(ViewModelBase viewModel
            , NorrorelCompositeReport reports
            , Configuration configuration
            , IEnumerable<int> reportDefinitionIds
            , Dictionary<int, ReportDefinition> reportDefinitions
            , List<int?> entityIds
            , ISharedConfiguration sharedState
            , bool multipleItemReports = false
            , IReportSideLoadedData sideLoadedData = null
            , IDomainObject reportEntity = null
            , FormulaGetReportDataResult formulaReportData = null
            , User user = null)
        {
            // Only a report preview view model carries a working copy id; for any other view model
            // this is null and the fetch runs without one.
            var reportWorkingCopyId = (viewModel as ReportPreviewViewModel)?.ReportWorkingCopyId;
            // All requested definitions are fed from the same data sources, so only the categories
            // that every definition excludes may be left out.
            var excludedDataSourceCategories = IntersectExcludedDataSourceCategories(reportDefinitions.Values.Select(x => x.ExcludedDataSourceCategories));
            // A new helper is built per call, so the user id is read from the current session each
            // time.
            return new FrontEndReportHelper(viewModel).AddReportDefinition(reports, configuration, reportDefinitionIds, reportDefinitions, entityIds, sharedState, multipleItemReports, sideLoadedData, reportEntity, reportWorkingCopyId, excludedDataSourceCategories, formulaReportData, user);
        }

        public static Task AddReportDefinitionV2(ViewModelBase viewModel
            , NorrorelCompositeReport reports
            , Configuration configuration
            , IEnumerable<int> reportDefinitionIds
            , Dictionary<int, ReportDefinition> reportDefinitions
            , List<int?> entityIds
            , ISharedConfiguration sharedState
            , bool multipleItemReports = false
            , IReportSideLoadedData sideLoadedData = null
            , IDomainObject reportEntity = null
            , FormulaGetReportDataResult formulaReportData = null
            , User user = null)
        {
            // Same preparation as AddReportDefinition; only the instance method called afterwards
            // differs.
            var reportWorkingCopyId = (viewModel as ReportPreviewViewModel)?.ReportWorkingCopyId;
            var excludedDataSourceCategories = IntersectExcludedDataSourceCategories(reportDefinitions.Values.Select(x => x.ExcludedDataSourceCategories));
            return new FrontEndReportHelper(viewModel).AddReportDefinitionV2(reports, configuration, reportDefinitionIds, reportDefinitions, entityIds, sharedState, multipleItemReports, sideLoadedData, reportEntity, reportWorkingCopyId, excludedDataSourceCategories, formulaReportData, user);
        }

        /// <summary>
        /// Returns the categories present in every input set. For example, {A, B} and {B, C} give
        /// {B}, and a single set is copied as is. A null or empty sequence gives an empty set,
        /// which means nothing is excluded. Each element must be non-null, because both the HashSet
        /// constructor and IntersectWith reject null. The sequence is enumerated several times, so
        /// a lazy query is re-run on each pass.
        /// </summary>
        public static HashSet<string> IntersectExcludedDataSourceCategories(IEnumerable<HashSet<string>> excludedDataSource)
        {
            if (excludedDataSource == null || !excludedDataSource.Any())
            {
                return new HashSet<string>();
            }
            // Copies the first set so that IntersectWith never changes a set owned by a report
            // definition.
            var intersection = new HashSet<string>(excludedDataSource.First());
            foreach (var hashSet in excludedDataSource.Skip(1))
            {
                intersection.IntersectWith(hashSet);
            }
            return intersection;
        }

        /// <summary>
        /// Builds a one-report composite for material evaluation. Data comes from the main formula
        /// of the shared state, fetched as a Ration for the given formula id. The overview flag
        /// follows the configuration type.
        /// </summary>
        public async Task<NorrorelCompositeReport> AddReportDefinitionForMaterialEvaluation(ViewModelBase viewModel
            , Configuration configuration
            , ReportDefinition reportDefinition
            , int mainFormulaId
            , ISharedMaterialEvaluation sharedMaterialEvaluation)
        {
            var reports = new NorrorelCompositeReport();
            var dataSource = await GetReportDataSource(sharedMaterialEvaluation.MainFormula, BestmixDomainType.Ration.Name, new List<int?>(){ mainFormulaId }, configuration.ConfigurationTypeName == BestmixConfigurationType.OverviewReport.Name, _loggedInUserId, configuration.Settings, new List<int>() {reportDefinition.Id}, (viewModel as ReportPreviewViewModel)?.ReportWorkingCopyId,reportDefinition?.ExcludedDataSourceCategories);
            // The definition is changed in place, so it keeps this DataSource after the call.
            reportDefinition.DataSource = dataSource;
            reports.Add(reportDefinition);
            return reports;
        }

        /// <summary>
        /// Returns null without fetching when the domain type or the report language is missing.
        /// Otherwise data comes through one of three routes chosen by domain type: recipes, rations
        /// and products go through the shared entity helper, production orders through their own
        /// helper, and any other type through an API function whose JSON reply is deserialized. The
        /// items become named entries of one data source, followed by a working data set, the
        /// entity itself when it matches, and table-parameter graph data.
        /// </summary>
        public async Task<NorrorelReportDataSource> GetReportDataSource(
            IDomainObject entity,
            string domainTypeName,
            List<int?> entityIds,
            bool isOverviewReport,
            int userId,
            ConfigurationSettings settings,
            IEnumerable<int> reportDefinitionIds,
            int? reportWorkingCopyId, HashSet<string> excludedDataSourceCategories,
            IReportSideLoadedData sideLoadedData = null,
            bool forceGetReportDataFromEntity = false,
            string subDomainTypeName = null,
            FormulaGetReportDataResult formulaReportData = null,
            User user = null,
            IProcisionSharedState procisionSharedState = null,
            ProductionOrderProject productionOrderProject = null,
            List<int> usedLibraryIds = null
            )
        {
            using (new StopWatchTimer("REPORTING: GetReportData", NorrorelTrackCategory.Reporting))
            {
                // The language check also guarantees that the ReportLanguageId.Value read further
                // down is non-null.
                if (domainTypeName is null || settings.ReportLanguageId is null)
                {
                    return null;
                }
                List<ReportDataDto> reportDataList;
                if (domainTypeName == BestmixDomainType.Recipe.Name || 
                    domainTypeName == BestmixDomainType.Ration.Name || 
                    domainTypeName == BestmixDomainType.Product.Name)
                {
                    // Livestock feeding reports need the argument subtype that carries their
                    // side-loaded data; the 'as' cast yields null when side-loaded data of another
                    // kind is passed.
                    GetReportDataArg arg = subDomainTypeName == BestmixReportDefinitionType.RationLivestockFeedingReport.Name
                        ? new GetLivestockFeedingReportDataArg(domainTypeName, entityIds, isOverviewReport,
                            userId, settings, reportDefinitionIds, reportWorkingCopyId, excludedDataSourceCategories,
                            subDomainTypeName) { SideLoadedData = sideLoadedData as ReportLivestockFeedingSideLoadedData } 
                        : new GetReportDataArg(domainTypeName, entityIds, isOverviewReport,
                            userId, settings, reportDefinitionIds, reportWorkingCopyId, excludedDataSourceCategories,
                            subDomainTypeName);
                    reportDataList = await _getReportDataFromEntitySharedHelper.GetReportDataFromEntity(
                        entity, arg, formulaReportData, user, usedLibraryIds);
                }
                else if (domainTypeName == BestmixDomainType.ProductionOrder.Name)
                {
                    // A fresh helper per call; the shared state and project reach it through the
                    // argument and the call, not through fields.
                    var sharedHelper = new GetReportProductionOrderDataHelper(_businessServices);

                    var arg = new GetProductionOrderReportDataArg(domainTypeName, entityIds, isOverviewReport, userId,
                        settings, reportDefinitionIds, reportWorkingCopyId, excludedDataSourceCategories)
                    {
                        SideLoadedData = sideLoadedData as ProductionOrderReportSideLoadedData,
                        Project = productionOrderProject
                    };

                    reportDataList = await sharedHelper.GetProductionOrderReportData(arg, entity as ProductionOrder, procisionSharedState);
                }
                else
                {
                    // GetReportDataOutsideEntity is chosen when the entity is null or unsaved (Id
                    // 0), unless forceGetReportDataFromEntity is set. For example, a new entity
                    // with Id 0 and no force flag goes outside the entity, while the same entity
                    // with the flag set goes through GetReportDataFromEntity.
                    var reportData = await _canExecuteApiFunction.ExecuteFunction(
                        !forceGetReportDataFromEntity && (entity is null || entity.Id == 0)
                            ? ApiFunction.GetReportDataOutsideEntity
                            : ApiFunction.GetReportDataFromEntity, entity, new GetReportDataArg(
                            domainTypeName,
                            entityIds,
                            isOverviewReport,
                            userId,
                            settings,
                            reportDefinitionIds, reportWorkingCopyId, excludedDataSourceCategories));
                    // The reply is a JSON list of items that each name their data type. The CLR
                    // type is resolved from that name and the overview flag, and the item's own
                    // JSON is deserialized into that type.
                    reportDataList = reportData.Result.Json.FromJson<List<ReportDataArg>>().Select(x =>
                    {
                        var reportDataType = ReportDataTypeProvider.GetType(x.TypeName, isOverviewReport);
                        return
                            new ReportDataDto(x.Name, reportDataType, x.Json.FromJson(reportDataType));
                    })
                        .ToList();
                }

                // ReportLanguageId is non-null here because of the early return above.
                var source = new NorrorelReportDataSource(domainTypeName,
                    NorrorelApplication.CurrentApplication.GetListObjectCache(),
                    _clientContext.ApplicationSettings,
                    _clientContext.Permissions)
                {
                    LanguageId = settings.ReportLanguageId.Value
                };

                reportDataList.ForEach(x =>
                {
                    var reportData = x.Data;
                    // Initialize sets back-links on formulas and rations before the item becomes
                    // an entry, so the added object already carries them.
                    Initialize(reportData);

                    source.Add(x.Name, x.Type, reportData);
                });

                // Every data source gets its own working data set under a fixed entry name.
                var set = new WorkingDataSet(_clientContext);
                source.Add("Working dataset", set);

                // The entity is added under the domain type name only when all of these hold: the
                // report is single-item, the entity's runtime type name equals domainTypeName, its
                // Id equals the first entity id, and the user may read it. entityIds.First()
                // throws on an empty list but is only reached once the earlier tests pass.
                if (!isOverviewReport && !(entity is null) && entity.GetType().Name == domainTypeName && entity.Id == entityIds.First() && _clientContext.Permissions.HasDataPermission(entity, EntityPermission.Read))

                {
                    Initialize(entity);
                    source.Add(domainTypeName, entity?.GetType(), entity);
                }

                // List objects used by report properties are requested before the source is
                // returned to the caller.
                await EnsureListObjectsAreCached(source);

                // Skipped only when the excluded set contains the Parameters category; a null set
                // counts as nothing excluded.
                if (excludedDataSourceCategories?.Contains(BestmixReportDataSourceCategory.Parameters.Name) != true)
                {
                    // Walks a copied list of the first data set's entries, so adding to the source
                    // inside the loop does not disturb the iteration.
                    foreach (var kvp in source[0].ToList())
                    {
                        if (kvp.Value is IHasParameterValues hasParameterValues)
                        {
                            // Only table parameters are passed on, which the Ensure check in
                            // CreateTableParameterDataSource relies on.
                            var tableParameters = hasParameterValues.ParameterValues.Where(x => x.IsTableParameter);
                            var tableParameterDataSource = CreateTableParameterDataSource(tableParameters);
                            source.Add("Table parameters", tableParameterDataSource); // Table parameter data for graph report property datasources.
                        }
                    }
                }

                return source;
            }
        }

        /// <summary>
        /// Returns one data source per report data container from the shared entity helper. Only
        /// Recipe, Ration and Product fetch anything; for any other domain type the result is an
        /// empty list. Unlike GetReportDataSource, this method never adds the entity itself, never
        /// requests list objects and never calls an API function.
        /// </summary>
        public async Task<List<NorrorelReportDataSource>> GetReportDataSourceV2(
            IDomainObject entity,
            string domainTypeName,
            List<int?> entityIds,
            bool isOverviewReport,
            int userId,
            ConfigurationSettings settings,
            IEnumerable<int> reportDefinitionIds,
            int? reportWorkingCopyId, HashSet<string> excludedDataSourceCategories,
            IReportSideLoadedData sideLoadedData = null,
            bool forceGetReportDataFromEntity = false,
            string subDomainTypeName = null,
            FormulaGetReportDataResult formulaReportData = null,
            User user = null,
            IProcisionSharedState procisionSharedState = null,
            ProductionOrderProject productionOrderProject = null,
            List<int> usedLibraryIds = null
            )
        {
            using (new StopWatchTimer("REPORTING: GetReportDataV2", NorrorelTrackCategory.Reporting))
            {
                if (domainTypeName is null || settings.ReportLanguageId is null)
                {
                    return null;
                }
                // Starts empty, so unsupported domain types yield an empty list rather than null.
                List<ReportDataContainer> reportDataListV2 = new();
                if (domainTypeName == BestmixDomainType.Recipe.Name ||
                    domainTypeName == BestmixDomainType.Ration.Name ||
                    domainTypeName == BestmixDomainType.Product.Name)
                {
                    GetReportDataArg arg = subDomainTypeName == BestmixReportDefinitionType.RationLivestockFeedingReport.Name
                        ? new GetLivestockFeedingReportDataArg(domainTypeName, entityIds, isOverviewReport,
                            userId, settings, reportDefinitionIds, reportWorkingCopyId, excludedDataSourceCategories,
                            subDomainTypeName)
                        { SideLoadedData = sideLoadedData as ReportLivestockFeedingSideLoadedData }
                        : new GetReportDataArg(domainTypeName, entityIds, isOverviewReport,
                            userId, settings, reportDefinitionIds, reportWorkingCopyId, excludedDataSourceCategories,
                            subDomainTypeName);


                    reportDataListV2 = await _getReportDataFromEntitySharedHelper.GetReportDataFromEntityV2(
                        entity, arg, formulaReportData, user, usedLibraryIds);
                }

                List<NorrorelReportDataSource> norrorelReportDataSources = new();
                // Each container becomes a separate source with its own working data set and
                // table-parameter entries, in container order.
                reportDataListV2.ForEach(rdc =>
                {
                    var source = new NorrorelReportDataSource(domainTypeName,
                        NorrorelApplication.CurrentApplication.GetListObjectCache(),
                        _clientContext.ApplicationSettings,
                        _clientContext.Permissions)
                    {
                        LanguageId = settings.ReportLanguageId.Value
                    };

                    rdc.ReportDataList.ForEach(rdd =>
                    {
                        var reportData = rdd.Data;
                        Initialize(reportData);

                        source.Add(rdd.Name, rdd.Type, reportData);
                    });

                    var set = new WorkingDataSet(_clientContext);
                    source.Add("Working dataset", set);

                    // Same exclusion rule as in GetReportDataSource, applied separately to each
                    // source.
                    if (excludedDataSourceCategories?.Contains(BestmixReportDataSourceCategory.Parameters.Name) != true)
                    {
                        foreach (var kvp in source[0].ToList())
                        {
                            if (kvp.Value is IHasParameterValues hasParameterValues)
                            {
                                var tableParameters = hasParameterValues.ParameterValues.Where(x => x.IsTableParameter);
                                var tableParameterDataSource = CreateTableParameterDataSource(tableParameters);
                                source.Add("Table parameters", tableParameterDataSource); // Table parameter data for graph report property datasources.
                            }
                        }
                    }

                    norrorelReportDataSources.Add(source);
                });
                return norrorelReportDataSources;
            }
        }

        /// <summary>
        /// Turns table parameters into graph data. A parameter qualifies when it has printable
        /// columns, an index parameter and a table visual value; each one adds a
        /// ReportGraphTableParam under its code, with one point per printable cell of every row.
        /// For example, a table with index column Day and printable column Weight, with rows 1 and
        /// 2, gives two points whose IndexValue is the Day cell and whose Value is the rounded
        /// Weight. The matching reference cell supplies ReferenceValue.
        /// </summary>
        private static NorrorelReportDataSource CreateTableParameterDataSource(IEnumerable<ParameterValue> tableParameters)
        {
            var source = new NorrorelReportDataSource();

            foreach (var tableParameter in tableParameters)
            {
                // The callers shown pass only parameters already filtered by IsTableParameter; any
                // other parameter fails this check.
                Ensure.That(tableParameter.IsTableParameter,
                    "ReportCreatePrintExportHelper.CreateTableParameterDataSource can only operate on table parameters !");

                var printableColumnParameterIds = tableParameter.Parameter.TableData.ParametersThatArePrintableOnAGraph.Select(x => x.Id).ToHashSet();
                var indexParameterId = tableParameter.Parameter.TableData.GetIndexParameterId();

                // A parameter with no printable columns, no index column or no table value is
                // skipped and adds no entry.
                if ((printableColumnParameterIds.IsNullOrEmpty() || indexParameterId is null) ||
                    !(tableParameter.VisualValue is TableParameterValue tableParameterValue)) continue;

                // When the reference value is missing or is not a table, the lookup stays null and
                // every ReferenceValue stays null. ToDictionary requires the reference row indexes
                // to be unique.
                var tableParameterValueReference = tableParameter.ReferenceVisualValue as TableParameterValue;
                var tableReferenceRowsByIndex = tableParameterValueReference?.TableParameterRowCollection
                    .ToDictionary(x => x.Index);

                var reportDataForParameter = new ReportGraphTableParam
                {
                    Code = tableParameter.ParameterCode,
                    Description = tableParameter.ParameterDescription
                };

                // Rows are processed in ascending Index, so the points come out in index order.
                foreach (var tableRow in tableParameterValue.TableParameterRowCollection
                             .OrderBy(x => x.Index))
                {
                    var rowIndex = tableRow.Index;
                    // Single requires exactly one index cell per row and throws otherwise; the
                    // index cell's value is kept as text.
                    var rowIndexValue = tableRow.ParameterValues.Single(x => x.ParameterId == indexParameterId)?.Value
                        ?.ToString();
                    // Reference cells are matched first by the same row Index and then by
                    // parameter id.
                    var tableReferenceCellValuesByParameterId =
                        tableReferenceRowsByIndex?.GetValueForKey(rowIndex)?.ParameterValues
                            ?.ToDictionary(x => x.ParameterId);

                    foreach (var tableValueCell in tableRow.ParameterValues)
                    {
                        // Only columns marked as printable on a graph become points; the index
                        // column is included only if it is itself printable.
                        if (!printableColumnParameterIds.Contains(tableValueCell.ParameterId)) continue;

                        // Values are converted to double and rounded by the Round extension; a
                        // null cell value leaves Value null.
                        var dataPoint = new ReportGraphTableParamData

                        {
                            Index = rowIndex,
                            IndexValue = rowIndexValue,
                            ParameterCode = tableValueCell.ParameterCode,
                            ParameterDescription = tableValueCell.ParameterDescription,
                            Value = tableValueCell.Value?.ToDouble().Round()
                                , ParameterUnit = tableValueCell.UnitDescription,
                            ReferenceValue = tableReferenceCellValuesByParameterId
                                ?.GetValueForKey(tableValueCell.ParameterId)
                                ?.Value?.ToDouble().Round()
                        };

                        reportDataForParameter.TableData.Add(dataPoint);
                    }
                }

                // A parameter whose rows held no printable cells adds nothing to the source.
                if (reportDataForParameter.TableData.Count > 0)
                {
                    source.Add(reportDataForParameter.Code, reportDataForParameter);
                }
            }
            return source;
        }
        
        /// <summary>
        /// Fetches data for product configurations and recipe item reports with
        /// GetReportDataSourceV2, and otherwise calls GetReportDataSource once per entity id. It
        /// then pairs every data source with every requested definition.
        /// </summary>
        private async Task AddReportDefinitionV2(NorrorelCompositeReport reports
            , Configuration configuration
            , IEnumerable<int> reportDefinitionIds
            , Dictionary<int, ReportDefinition> reportDefinitions
            , List<int?> entityIds
            , ISharedConfiguration sharedState
            , bool multipleItemReports = false
            , IReportSideLoadedData sideLoadedData = null
            , IDomainObject reportEntity = null
            , int? reportWorkingCopyId = null
            , HashSet<string> excludedDataSourceCategories = null
            , FormulaGetReportDataResult formulaReportData = null
            , User user = null)
        {
            var forceGetReportDataFromEntity = false;
            var dataSources = new List<NorrorelReportDataSource>();

            var referenceHelper = new ReportDefinitionReferenceHelper();

            // Each definition's layout XML is scanned for referenced entities, and the result is
            // stored on the layout, which changes the passed definitions.
            foreach (var reportDefinition in reportDefinitions.Values)
            {
                reportDefinition.Layout.UsedEntities = referenceHelper.GetUsedEntities(reportDefinition.Layout.Xml);
            }

            // Library ids referenced by any layout are collected without duplicates and handed to
            // the V2 fetch; the per-entity route passes null instead.
            List<int> usedLibraryIds = (reportDefinitions.Values.SelectMany(x => x.Layout.UsedEntities)
                    .Where(x => x.DomainTypeName == BestmixDomainType.Library.Name)
                    .Select(x => x.Id)).Distinct().ToList();

            // Product configurations fetch with the third domain type and all entity ids in one
            // call.
            if (sharedState is ISharedProductsConfiguration)
            {
                dataSources = await GetReportDataSourceV2(reportEntity, configuration.DomainType3Name,
                                    entityIds, configuration.ConfigurationTypeName == BestmixConfigurationType.OverviewReport.Name,
                                    _loggedInUserId, configuration.Settings, reportDefinitionIds, reportWorkingCopyId, excludedDataSourceCategories, sideLoadedData, forceGetReportDataFromEntity,
                                    null, formulaReportData, user, null, null, usedLibraryIds);

            }
            else if (configuration.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ItemReportRecipes.Name)
            {
                // Recipe item reports use the second domain type, also in a single V2 call.
                dataSources = await GetReportDataSourceV2(reportEntity, configuration.DomainType2Name,
                                    entityIds, configuration.ConfigurationTypeName == BestmixConfigurationType.OverviewReport.Name,
                                    _loggedInUserId, configuration.Settings, reportDefinitionIds, reportWorkingCopyId, excludedDataSourceCategories, sideLoadedData, forceGetReportDataFromEntity,
                                    null, formulaReportData, user, null, null, usedLibraryIds);
            }
            else
            {
                // Each id gets its own single-id fetch; a null returned early by
                // GetReportDataSource is still added as an entry.
                foreach (var id in entityIds)
                {
                    var reportDataSource = await GetReportDataSource(reportEntity, GetDomainTypeNameForReportDataSource(configuration), new List<int?>(1) { id },
                        configuration.ConfigurationTypeName == BestmixConfigurationType.OverviewReport.Name,
                        _loggedInUserId, configuration.Settings, reportDefinitionIds, reportWorkingCopyId,
                        excludedDataSourceCategories, sideLoadedData, forceGetReportDataFromEntity, null,
                        formulaReportData, user, null, null, null);
                    dataSources.Add(reportDataSource);

                }
            }


            // The fallback covers GetReportDataSourceV2 returning null when the domain type or
            // language is missing.
            foreach (var dataSource in dataSources ?? new List<NorrorelReportDataSource>())
            {
                // Reports are added source by source. For example, 2 sources and ids {1, 2, 3}
                // give 6 reports, ordered source 1 with ids 1 to 3, then source 2 with ids 1 to 3.
                foreach (var id in reportDefinitionIds)
                {
                    var reportDefinition = reportDefinitions.GetValueForKey(id);

                    // Without cloning, the assignment below sets DataSource on the same dictionary
                    // instance on every pass.
                    if (multipleItemReports)
                    {
                        reportDefinition =
                            NorrorelCloner.Clone(reportDefinition); // Must use a cloned ReportDefinition for each iteration over selectedEntities otherwise the Layout will get wrecked.
                    }

                    reportDefinition.DataSource = dataSource;
                    reports.Add(reportDefinition);
                }
            }
        }

        /// <summary>
        /// Chooses one data source from the type of the shared wizard state and assigns it to every
        /// requested definition. The switch takes the first matching case, so case order decides
        /// the branch when a state implements several of these interfaces.
        /// </summary>
        private async Task AddReportDefinition(NorrorelCompositeReport reports
            , Configuration configuration
            , IEnumerable<int> reportDefinitionIds
            , Dictionary<int, ReportDefinition> reportDefinitions
            , List<int?> entityIds
            , ISharedConfiguration sharedState
            , bool multipleItemReports = false
            , IReportSideLoadedData sideLoadedData = null
            , IDomainObject reportEntity = null
            , int? reportWorkingCopyId = null
            , HashSet<string> excludedDataSourceCategories = null
            , FormulaGetReportDataResult formulaReportData = null
            , User user = null)
        {
            var forceGetReportDataFromEntity = false;
            NorrorelReportDataSource dataSource = null;

            switch (sharedState)
            {
                case ISharedEvaluationParametrics sharedParametricsEvaluation:
                    var parametrics = sharedParametricsEvaluation.Parametrics;
                    // Parametrics are always read from the entity, even when unsaved, and the
                    // parametrics object is passed as that entity.
                    forceGetReportDataFromEntity = true;
                    dataSource = await GetReportDataSource(parametrics, configuration.DomainType2Name,
                        entityIds, configuration.ConfigurationTypeName == BestmixConfigurationType.OverviewReport.Name,
                        _loggedInUserId, configuration.Settings, reportDefinitionIds, reportWorkingCopyId,
                        excludedDataSourceCategories, sideLoadedData, forceGetReportDataFromEntity, null,
                        null, null, null, null, null);
                    break;
                case ISharedCreateLegacyProducts sharedLegacyProducts:
                    // Sub-products borrow the parent's formula cache for the fetch, and the link
                    // is set back to null right after it. This branch always fetches as
                    // single-item and without a working copy id.
                    sharedLegacyProducts.Entity.IncludedSubProducts.ForEach(x => x.FormulaRelatedData.FormulaCache = sharedLegacyProducts.Entity.FormulaRelatedData.FormulaCache);
                    dataSource = await GetReportDataSource(sharedLegacyProducts.Entity, configuration.DomainType3Name,
                        entityIds, false,
                        _loggedInUserId, configuration.Settings, reportDefinitionIds, null,
                        excludedDataSourceCategories);
                    sharedLegacyProducts.Entity.IncludedSubProducts.ForEach(x => x.FormulaRelatedData.FormulaCache = null);
                    break;
                case ISharedCreateProducts sharedProducts:
                    sharedProducts.Entity.IncludedSubProducts.ForEach(x =>
                    {
                        // A sub-product lacking FormulaRelatedData gets a new one before the
                        // parent's cache is attached.
                        x.FormulaRelatedData ??= new();
                        x.FormulaRelatedData.FormulaCache = sharedProducts.Entity.FormulaRelatedData.FormulaCache;
                    });
                    dataSource = await GetReportDataSource(sharedProducts.Entity, configuration.DomainType3Name,
                        entityIds, false,
                        _loggedInUserId, configuration.Settings, reportDefinitionIds, null,
                        excludedDataSourceCategories);
                    sharedProducts.Entity.IncludedSubProducts.ForEach(x => x.FormulaRelatedData.FormulaCache = null);
                    break;
                case ISharedLivestockFeeding:
                    // Livestock feeding always fetches as a Ration with the livestock-feeding
                    // subtype, which selects the argument type carrying side-loaded data in
                    // GetReportDataSource.
                    dataSource = await GetReportDataSource(reportEntity, BestmixDomainType.Ration.Name, entityIds,
                        false,
                        _loggedInUserId, configuration.Settings, reportDefinitionIds, reportWorkingCopyId,
                        excludedDataSourceCategories, sideLoadedData, false,
                        BestmixReportDefinitionType.RationLivestockFeedingReport.Name);
                    break;
                case ISharedProcisionItemReportsConfiguration procisionSharedState:
                    {
                        // Procision reports take the production-order route, passing the shared
                        // state and project on to the production-order helper.
                        dataSource = await GetReportDataSource(reportEntity, BestmixDomainType.ProductionOrder.Name, entityIds,
                            configuration.ConfigurationTypeName == BestmixConfigurationType.OverviewReport.Name,
                            _loggedInUserId, configuration.Settings, reportDefinitionIds, reportWorkingCopyId,
                            excludedDataSourceCategories, sideLoadedData, false,
                            null, formulaReportData, user, procisionSharedState.SharedState, procisionSharedState.Project);
                    }
                    break;
                case ISharedProductsConfiguration:
                    // Product configurations use the third domain type with the caller's entity
                    // and formula data.
                    dataSource = await GetReportDataSource(reportEntity, configuration.DomainType3Name, entityIds,
                        configuration.ConfigurationTypeName == BestmixConfigurationType.OverviewReport.Name,
                        _loggedInUserId, configuration.Settings, reportDefinitionIds, reportWorkingCopyId,
                        excludedDataSourceCategories, sideLoadedData, forceGetReportDataFromEntity,
                        null, formulaReportData, user);
                    break;
                default:
                    // The default uses the third domain type for product item reports and the
                    // second otherwise.
                    dataSource = await GetReportDataSource(reportEntity, GetDomainTypeNameForReportDataSource(configuration), entityIds, configuration.ConfigurationTypeName == BestmixConfigurationType.OverviewReport.Name,
                        _loggedInUserId, configuration.Settings, reportDefinitionIds, reportWorkingCopyId,
                        excludedDataSourceCategories, sideLoadedData, forceGetReportDataFromEntity, null,
                        formulaReportData, user);
                    break;
            }

            // Every definition gets the single data source chosen above; cloning applies exactly
            // as in AddReportDefinitionV2.
            foreach (var id in reportDefinitionIds)
            {
                var reportDefinition = reportDefinitions.GetValueForKey(id);
                if (multipleItemReports)
                {
                    reportDefinition =
                        NorrorelCloner.Clone(reportDefinition); // Must use a cloned ReportDefinition for each iteration over selectedEntities otherwise the Layout will get wrecked.
                }
                reportDefinition.DataSource = dataSource;
                reports.Add(reportDefinition);
            }
        }

        /// <summary>
        /// Takes the types of the first data set's non-null values and follows their report
        /// properties down the type tree. It keeps the distinct list-object types and requests each
        /// one through the API client concurrently. The method completes once every request has
        /// completed.
        /// </summary>
        private async Task EnsureListObjectsAreCached(NorrorelReportDataSource source)
        {
            await Task.WhenAll((((IDictionary<string, object>)source[0]).Values.Where(x => x != null)
                .Select(x => x.GetType()).SelectMany(GetDescendantReportPropertyTypes))
                .Where(reportPropertyType => typeof(IListObject).IsAssignableFrom(reportPropertyType)).Distinct().ToList().Select(neededListObjectType => _apiClient.GetListObjects(neededListObjectType)));
        }

        /// <summary>
        /// Returns the report property types at every depth below the given type, direct children
        /// first, then their descendants. Recursion has no visited set, so it ends only when the
        /// report property types form no cycle. A type reached twice appears twice, and the
        /// caller's Distinct removes the repeats.
        /// </summary>
        private static List<Type> GetDescendantReportPropertyTypes(Type sourceObjectType)
        {
            var childReportPropertyTypes = GetChildReportPropertyTypes(sourceObjectType);
            var descendants = childReportPropertyTypes.SelectMany(GetDescendantReportPropertyTypes).ToList();
            return childReportPropertyTypes.Concat(descendants).ToList();
        }

        /// <summary>
        /// Only public properties marked with ReportPropertyAttribute count. The declared property
        /// type is used, not the runtime type of the property's value.
        /// </summary>
        private static List<Type> GetChildReportPropertyTypes(Type sourceObjectType)
        {
            return sourceObjectType.GetProperties()
                .Where(property => Attribute.IsDefined(property, typeof(ReportPropertyAttribute))).Select(property => property.PropertyType).ToList();
        }

        /// <summary>
        /// Sets back-links on report data before it is added. Loading sheet components get their
        /// top-level formula, and feeding sheet components get the ration's GetSubFormula delegate.
        /// Other objects pass through unchanged.
        /// </summary>
        private static void Initialize(object v)
        {
            if (v is Formula formula && formula.LoadingSheetComposition != null)
            {
                formula.LoadingSheetComposition.ForEach(c => { c.TopLevelFormula = formula; });
            }

            if (v is Ration ration)
            {
                if (ration.ReportData?.ReportFeedingSheetComposition != null)
                {
                    ration.ReportData?.ReportFeedingSheetComposition.ForEach(x => { x.GetSubFormula = ration.GetSubFormula; });
                }
            }
        }

        /// <summary>
        /// Product item reports read the third domain type, and every other composed type falls
        /// back to the second.
        /// </summary>
        private static string GetDomainTypeNameForReportDataSource(Configuration configuration)
        {
            return configuration.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ItemReportProducts.Name 
                ? configuration.DomainType3Name
                : configuration.DomainType2Name; //Default for items.
        }
    }
}
