/*
 * Turns production orders into export items and writes them out grouped by target file path. Each
 * order is paired with a shared state: either its own state, looked up by order id, or one project
 * state used for every order. BeforeExport caches unit systems and sites and stores the
 * composition unit id, the unit system id and a composition converter in fields. Map reads those
 * fields, so before BeforeExport runs it passes nulls. Export runs the base export over the stored
 * orders, then adds one combined entry for each file path.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.BatchProcessing.LotAnalysis;
using Bestmix.Business.Helpers.Procision.ProductionOrders;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.ImportExport.Business.Mappers.Export;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Procision;
using Bestmix.ImportExport.Domain.DomainInterfaces;
using Bestmix.ImportExport.Domain.DomainObjects;
using Bestmix.ImportExport.Domain.Dtos;
using Bestmix.ImportExport.Domain.ImportExportData;
using Bestmix.ImportExport.Domain.ImportExportDtos;

namespace Bestmix.ImportExport.Business.Exporters
{
    public sealed class ProductionOrderExporter : ExporterBase<ProductionOrder, ImportExportProductionOrder>
    {
        /// <summary>
        /// Resolves the shared state for a production order id; set once by whichever constructor
        /// ran and used by Map.
        /// </summary>
        private readonly Func<int, IProcisionSharedState> _getSharedStateByProductionOrderId;

        private readonly List<ProductionOrder> _productionOrdersToExport;

        /// <summary>
        /// Set in BeforeExport from the working data set and passed on to the mapper for every
        /// order.
        /// </summary>
        private int? _compositionUnitId;
        private int? _unitSystemId;
        private UnitConverterComposition _unitCompositionConverter;

        public ProductionOrderExporter(List<ProductionOrderSharedState> sharedStates)
        {
            // Keys each order's own state by its order id, so Map can find the state that belongs
            // to the order being mapped.
            var sharedStateDict = sharedStates.ToConcurrentDictionary(x => x.ProductionOrder.Id, x => (IProcisionSharedState) x);
            _getSharedStateByProductionOrderId = x => sharedStateDict[x];
            _productionOrdersToExport = sharedStates.Select(x => x.ProductionOrder).ToList();
        }

        public ProductionOrderExporter(ProductionOrderProjectSharedState sharedState, List<ProductionOrder> productionOrdersToExport)
        {
            // In a project export every order shares one state, so the lookup ignores the id.
            _getSharedStateByProductionOrderId = _ => sharedState;
            _productionOrdersToExport = productionOrdersToExport;
        }

        public override async Task BeforeExport(Configuration configuration)
        {
            // Both list caches load concurrently and finish before the working data set is read.
            await Task.WhenAll(
                BusinessServices.ListObjectCache.CacheListObjects<ListUnitSystem>(),
                BusinessServices.ListObjectCache.CacheListObjects<ListSite>()
            );

            var wds = new WorkingDataSet(BusinessServices.Context);
            _compositionUnitId = wds.UnitSystem.CompositionUnitId;

            _unitSystemId = wds.UnitSystemId;
            _unitCompositionConverter = await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices, _unitSystemId);
        }

        public override async Task<TResult> Map<T, TResult>(T domainObject, Configuration configuration)
        {
            if (domainObject is not ProductionOrder productionOrder)
                throw new ArgumentException($"Expected type {nameof(ProductionOrder)}, but was {domainObject.GetType()}", nameof(domainObject));

            var sharedState = _getSharedStateByProductionOrderId(productionOrder.Id);

            // The product is taken from the shared state when it is there; otherwise it is loaded
            // through the domain object cache.
            if (!sharedState.ProductsById.TryGetValue(productionOrder.ProductId, out var linkedProduct))
            {
                linkedProduct = await BusinessServices.DomainObjectCache.Cache<Bestmix.Domain.DomainObjects.Formulas.Product>(productionOrder.ProductId);
            }

            var parameterValueHelper = await ParameterValueHelperFactory.Create(BusinessServices);

            var unitConverter = await UnitConverterFactory.BuildUnitConverter(BusinessServices);
            var unitCompositionConverter = await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices);
            var compositionHelper = new ProductionOrderCompositionHelper(unitConverter, unitCompositionConverter);

            List<int> nutrientIds = null;
            // Nutrient ids are looked up only when a selection table is set for the export;
            // otherwise null goes to the mapper. When it is set, the analysis display values are
            // calculated on the order before mapping.
            if (configuration.Settings.ExportNutrientSelectionTableId.HasValue)
            {
                var nst = await BusinessServices.DomainObjectCache.Cache<NutrientSelectionTable>(configuration.Settings.ExportNutrientSelectionTableId.Value);
                nutrientIds = nst.NutrientSelectionValues.GetNutrientSequenceForAnimalType(productionOrder.Product.AnimalTypeId);

                var calculator = await AnalysisCalculatorFactory.BuildAnalysisCalculator(productionOrder, BusinessServices);
                calculator.CalculateAnalysisDisplayValues();
            }

            // The lot analysis table is loaded only when it is configured and the order is a main
            // level optimization. The calculator is built only when the table exists, so both are
            // null or both are set.
            NutrientSelectionTable nstLotAnalysis = configuration.Settings.NstLotAnalysisId.HasValue 
                && productionOrder.DomainSubTypeName == BestmixProductionOrderSubType.MainLevelOptimization.Name
                ? await BusinessServices.DomainObjectCache.Cache<NutrientSelectionTable>(configuration.Settings.NstLotAnalysisId.Value)
                : null;
            var lotAnalysisCalculator = nstLotAnalysis != null ? new LotAnalysisCalculator(BusinessServices) : null;

            var calculatePricesHelper = new ProductionOrderCalculatePricesHelper(BusinessServices);
            // Visual prices are taken from the shared state and the order, keyed by lot id, and
            // handed to the mapper.
            var visualPricesByLotIds = await calculatePricesHelper.GetVisualPricesByLotIds(sharedState, productionOrder);

            var result = await ExportProductionOrderMapper.Map(
                productionOrder,
                ExportHelper,
                configuration,
                x => IsCodeInfoValidAndLog(x),
                _compositionUnitId,
                sharedState,
                nutrientIds,
                parameterValueHelper,
                BusinessServices.Context.CurrentDataLanguageId,
                _unitSystemId,
                nstLotAnalysis,
                lotAnalysisCalculator,
                visualPricesByLotIds,
                _unitCompositionConverter
            );

            // With as, the caller gets null when TResult does not match the type the mapper
            // returned.
            return result as TResult;
        }

        public override async Task<ExportResult> Export(Configuration configuration)
        {
            var exportData = await GetMainExportResult(configuration, _productionOrdersToExport);

            var result = new ExportResult
            {
                Log = exportData.Log,
                ExportData = exportData.ExportData,
                Success = exportData.Success
            };

            // ToLookup builds all groups before the loop, so adding to ExportData inside the loop
            // does not change what is being iterated. With three items, two for path A and one for
            // B, two combined entries are added. The per-order entries stay in the list, and only
            // ImportExportProductionOrder items go into each combined entry.
            var exportLookUp = exportData.ExportData.ToLookup(x => x.FilePath, x => x.ImportExport);
            foreach (var exportItem in exportLookUp)
            {
                result.ExportData.Add(new ImportExportWithFilePath
                {
                    FilePath = exportItem.Key,
                    ImportExport = new ImportExportProductionOrders
                    {
                        ProductionOrders = exportItem.OfType<ImportExportProductionOrder>().ToList()
                    }
                });
            }

            return result;
        }

        public override async Task<string> CreateLogDomainKey<T>(T domainObject, Configuration configuration)
        {
            // The log key is built from the code and customer code of the order's list entry,
            // found by its id.
            var domainKeyInfo = await ExportHelper.GetCodeInfo<ListProductionOrder>(domainObject.Id, configuration.Settings);
            return ExportHelper.CreateLogDomainKey(domainKeyInfo.Code, domainKeyInfo.CustomerCode);
        }

        public override string ApplyPlaceholders<T, TResult>(string path, TResult importExport, T domainObject)
        {
            // A null path returns null before the type check, so no exception is thrown for it.
            if (path == null)
                return null;

            if (importExport is not ImportExportProductionOrder item)
                throw new ArgumentException($"Expected type {nameof(ImportExportProductionOrder)}, but was {importExport.GetType()}", nameof(importExport));

            // Base placeholders are replaced first, then the order-specific ones. When the domain
            // object is not a ProductionOrder or has no description, null is passed for
            // %Description%.
            path = base.ApplyPlaceholders(path, item, domainObject);

            path = FileHelper.ApplyPlaceholder(path, "%Code%", item.ProductionOrderCode);
            path = FileHelper.ApplyPlaceholder(path, "%Description%", (domainObject as ProductionOrder)?.Description?.Text);
            path = FileHelper.ApplyPlaceholder(path, "%SiteCode%", item.SiteCode);
            path = FileHelper.ApplyPlaceholder(path, "%ProductCode%", item.ProductCode);
            path = FileHelper.ApplyPlaceholder(path, "%ProductSiteCode%", item.ProductSiteCode);
            path = FileHelper.ApplyPlaceholder(path, "%ProductCustomerCode%", item.ProductCustomerCode);

            return path;
        }
    }
}
