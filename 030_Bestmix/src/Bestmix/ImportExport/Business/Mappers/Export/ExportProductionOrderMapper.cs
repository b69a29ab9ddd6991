/*
 * Builds an export object for a production order from the order itself, shared lookup state and
 * the export configuration. It fills header fields, descriptions, resolved codes, selected
 * parameter values, lot composition with optional lot analysis, and selected nutrient analysis.
 * For all-levels-optimization orders it also adds the nested include orders found in the material
 * tree, with their composition. Failed code lookups, sub-mappers that return null and lots missing
 * from shared state stop the whole mapping and return null. Composition percentages are then
 * adjusted so they add up to 100 at the configured number of decimals.
 */
using System.Collections.Concurrent;
using System.Text;
using System.Threading.Tasks;
using Norrorel.Framework.Blobs.Common;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.BatchProcessing.LotAnalysis;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Procision;
using Bestmix.ImportExport.Business.Helpers;
using Bestmix.ImportExport.Domain.DomainInterfaces;
using Bestmix.ImportExport.Domain.DomainObjects;
using Bestmix.ImportExport.Domain.Dtos;
using Newtonsoft.Json;

namespace Bestmix.ImportExport.Business.Mappers.Export;

public static class ExportProductionOrderMapper
{
    /// <summary>
    /// Runs the steps in a fixed order: header, descriptions, codes, parameters, lot composition
    /// and analysis, nutrient analysis, includes, and last the percentage normalization. The first
    /// step that reports failure returns null, and whatever was filled in before it is dropped with
    /// the object.
    /// </summary>
    public static async Task<ImportExportProductionOrder> Map(ProductionOrder productionOrder,
        ExportHelper exportHelper,
        Configuration configuration,
        Func<CodeInfo, bool> isValidAndLog,
        int? compositionUnitId,
        IProcisionSharedState sharedState,
        List<int> nutrientIds,
        ParameterValueHelper parameterValueHelper,
        int languageId,
        int? unitSystemId,
        NutrientSelectionTable nstLotAnalysis,
        LotAnalysisCalculator lotAnalysisCalculator,
        Dictionary<int, double?> visualPricesByLotIds,
        UnitConverterComposition unitConverterComposition)
    {
        // Collections start empty so the later steps can add to them. Composition, includes and
        // the various codes are set further down.
        var exportPO = new ImportExportProductionOrder
        {
            PONumber = productionOrder.PONumber.ToString(),
            InternalReference = productionOrder.InternalReference,
            OptimizationType = productionOrder.OptimizationTypeName,
            ReferenceNutrientCode = productionOrder.ReferenceNutrient?.Code,
            ReferenceNutrientValue = productionOrder.VisualReferenceNutrientValue,
            ReferenceNutrientUnitCode = productionOrder.ReferenceNutrient?.UnitDescriptionOrNoDescription,
            Sequence = productionOrder.Sequence,
            Memo = productionOrder.Memo,
            ProductionDate = productionOrder.ProductionDate,
            DomainSubTypeName = productionOrder.DomainSubTypeName,
            ApprovedBy = productionOrder.ApprovedBy,
            ApprovedOn = productionOrder.ApprovedOn,
            Description = [],
            DescriptionExtended = [],
            ProductDescription = [],
            ProductVersion = productionOrder.ProductVersion,
            ProductionOrderAnalysis = [],
            ParameterValues = [],
            LotAnalysis = [],
            NumberOfBatches = productionOrder.NrOfBatches,
            IngoingQuantity = productionOrder.VisualIngoingQuantity,
            NetQuantity = productionOrder.VisualQuantity
        };

        // A null description collection is treated as empty. The mapping tasks for all entries are
        // started before the single await.
        await Task.WhenAll(
            (productionOrder.Description ?? []).Select(x =>
                ExportHelper.MapDescription(exportPO.Description, configuration, exportHelper, isValidAndLog, x)));
        await Task.WhenAll(
            (productionOrder.ExtendedDescription ?? []).Select(x => ExportHelper.MapDescription(exportPO.DescriptionExtended,
                configuration,
                exportHelper,
                isValidAndLog,
                x)));

        // The four setters receive the product code, customer code, site code and one more value
        // that is discarded. A false result aborts the mapping.
        if (!await exportHelper.SetFormulaCodes<ListProductMaster>(code => exportPO.ProductCode = code,
                customerCode => exportPO.ProductCustomerCode = customerCode,
                siteCode => exportPO.ProductSiteCode = siteCode,
                _ => { },
                productionOrder.ProductMasterId,
                isValidAndLog,
                configuration.Settings)) return null;

        exportPO.ProductVersion = productionOrder.ProductVersion;
        // Batch weight is stored in the base unit and converted to the configured unit system for
        // export.
        exportPO.ProductBatchWeight = unitConverterComposition.ConvertValueFromBaseToUnitSystem(productionOrder.Product.BatchWeight);

        // Product descriptions are mapped one after another, each awaited before the next starts.
        var product = sharedState.ProductsById[productionOrder.ProductId];
        foreach (var text in product.Description ?? [])
            await ExportHelper.MapDescription(exportPO.ProductDescription, configuration, exportHelper, isValidAndLog, text);

        // Each SetCode call turns an id into a code through its setter. Any false result makes the
        // whole order unexportable.
        if (!await exportHelper.SetCode<ListIngredientPricelist>(code => exportPO.IngredientPriceListCode = code,
                productionOrder.IngredientPricelistId,
                isValidAndLog,
                configuration.Settings)) return null;
        if (!await exportHelper.SetCode<ListProductionLine>(code => exportPO.ProductionLineCode = code,
                productionOrder.ProductionLineId,
                isValidAndLog,
                configuration.Settings)) return null;
        if (!await exportHelper.SetCode<ListProductionOrderTemplate>(code => exportPO.TemplateCode = code,
                productionOrder.TemplateId,
                isValidAndLog,
                configuration.Settings)) return null;
        if (!await exportHelper.SetCode<ListProductionOrder>(code => exportPO.ProductionOrderCode = code,
                productionOrder.Id,
                isValidAndLog,
                configuration.Settings)) return null;
        if (!await exportHelper.SetCode<ListFolder>(code => exportPO.FolderCode = code,
                productionOrder.FolderId,
                isValidAndLog,
                configuration.Settings)) return null;

        // The quantity unit comes from the compositionUnitId argument, not from the order.
        if (!await exportHelper.SetCode<ListUnit>(code => exportPO.QuantityUnitCode = code,
                compositionUnitId,
                isValidAndLog,
                configuration.Settings)) return null;
        if (!await exportHelper.SetCode<ListSite>(code => exportPO.SiteCode = code,
                productionOrder.SiteId,
                isValidAndLog,
                configuration.Settings)) return null;

        // Only parameters whose ids are in the configured selection are exported.
        var visibleParameters = productionOrder.ParameterValues.Where(x => configuration.Selections.ObjectCollection2.EntityIds.Contains(x.ParameterId));
        foreach (var parameter in visibleParameters)
        {
            // Visual values are calculated on the parameter before it is passed to the mapper.
            parameterValueHelper.CalculateAndSetVisualValues(parameter);
            var exportParameter = await ExportParameterValueMapper.Map(parameter, configuration,
                exportHelper, isValidAndLog, languageId, parameterValueHelper);
            // Null means the mapping failed and aborts the order. A parameter without a value is
            // skipped but does not abort.
            if (exportParameter == null) return null;
            if (exportParameter.HasValue) exportPO.ParameterValues.Add(exportParameter);
        }

        // Only nutrient selection values whose animal-type list contains null are used. With no
        // selection table this stays null, and lot analysis is skipped entirely.
        List<NutrientSelectionValue> selectedNutrients = nstLotAnalysis?.NutrientSelectionValues.Where(x => x.AnimalTypeIds.Contains(null)).ToList();
        var lotCompositionAndAnalysis = await GetLotCompositionAndAnalysis(productionOrder, sharedState,
            exportHelper, configuration, isValidAndLog, languageId, selectedNutrients, lotAnalysisCalculator, visualPricesByLotIds, unitConverterComposition);
        // The nullable tuple is null only when a lot or its mapping failed.
        if (lotCompositionAndAnalysis == null) return null;

        (exportPO.ProductionOrderComposition, exportPO.LotAnalysis) = lotCompositionAndAnalysis.Value;

        // A null nutrientIds list means no nutrient analysis is exported. Otherwise an analysis is
        // kept only when its nutrient is selected and it has at least one display value.
        if (nutrientIds is not null)
        {
            foreach (var analysis in productionOrder.Analysis.Where(x => nutrientIds.Contains(x.NutrientId) &&
                                                                        (x.DisplayValueOnProduct.Value != null ||
                                                                         x.DisplaySupplyValueOnProductValue != null)))
            {
                var exportAnalysis = await ExportAnalysisValueMapper.Map(analysis, configuration, exportHelper, isValidAndLog);
                if (exportAnalysis == null) return null;
                exportPO.ProductionOrderAnalysis.Add(exportAnalysis);
            }
        }

        // Only all-levels-optimization orders carry includes and include composition.
        if (productionOrder.DomainSubTypeName ==
            BestmixProductionOrderSubType.AllLevelsOptimization.Name)
        {
            // The material tree is looked up by the id of this main order.
            var materialTree = sharedState.ProductionOrdersRelatedData.MaterialTreeByMainProductionOrderId[productionOrder.Id];
            exportPO.Includes = await GetIncludes(materialTree, sharedState, exportHelper, configuration, isValidAndLog, compositionUnitId, languageId, visualPricesByLotIds, unitConverterComposition);
            if (exportPO.Includes == null) return null;

            // Null here means an include entry was not a production order or was missing from the
            // lookup.
            exportPO.ProductionOrderIncludeComposition = MapIncludeComposition(productionOrder.ProductionOrderIncludeComposition, sharedState.ProductionOrdersById, unitConverterComposition, configuration);
            if (exportPO.ProductionOrderIncludeComposition == null) return null;
        }

        // Normalization runs last because it reads both the lot composition and the include
        // composition.
        NormalizeCompositionPercentages(productionOrder, configuration, exportPO);

        return exportPO;
    }

    /// <summary>
    /// Takes lot entries that have an allocated quantity, plus include entries with a quantity
    /// whose material is among the order's non-lot composition. It adds up their percentages, with
    /// null counted as 0, and puts the gap to 100 on the entry with the largest quantity. Example
    /// with 2 decimals: 33.33 + 33.33 + 33.33 = 99.99, so diff is 0.01. If the largest entry has
    /// 500 and 33.33%, it becomes 500 × 1.0001 = 500.05 and 33.34%.
    /// </summary>
    private static void NormalizeCompositionPercentages(ProductionOrder productionOrder, Configuration configuration, IHasImportExportProductionOrderComposition exportPO)
    {
        const double target = 100d;

        var productionOrderComposition = exportPO.ProductionOrderComposition?.Where(x => x.AllocatedQuantity.HasValue)
                                                                             .ToList() ?? [];
        var materialComposition = productionOrder.ProductionOrderComposition.Where(x => !x.IsLot)
                                                                            .Select(x => x.MaterialTypedId)
                                                                            .ToHashSet();
        var productionOrderIncludeComposition = exportPO.ProductionOrderIncludeComposition?.Where(x => materialComposition.Contains(x.MaterialTypedId) && x.AllocatedQuantity.HasValue)
                                                                                          .ToList() ?? [];

        // With nothing to adjust the method returns without changes.
        if (productionOrderComposition.Count is 0 && productionOrderIncludeComposition.Count is 0)
            return;

        var percentageSum = productionOrderComposition.Sum(x => x.Percentage ?? 0) +
                            productionOrderIncludeComposition.Sum(x => x.Percentage ?? 0);

        var diff = target - percentageSum; //signed difference to make 100
        var ratioDiff = diff / target; //signed diff ratio of the sum of all percentages

        // A gap that rounds to zero at export precision is left alone. With NumberOfDecimals null
        // the raw diff is used, so any nonzero floating-point gap triggers a correction.
        var rounded = RoundValue(diff, configuration.Settings.NumberOfDecimals);
        if (rounded == 0)
            return;

        // MaxBy returns null on an empty list of these objects, which the choice below relies on.
        var maxLot = productionOrderComposition.MaxBy(x => x.AllocatedQuantity);
        var maxMaterial = productionOrderIncludeComposition.MaxBy(x => x.AllocatedQuantity);
        // A lot wins ties. The include entry is corrected only when no lot qualifies or its
        // quantity is strictly larger; both lists cannot be empty here.
        bool add = maxLot != null &&
                   (maxMaterial == null || maxLot.AllocatedQuantity >= maxMaterial.AllocatedQuantity);

        if (add)
        {
            CorrectLotCompositionValue(configuration, maxLot, ratioDiff, diff);
        }
        else
        {
            CorrectMaterialCompositionValue(configuration, maxMaterial, ratioDiff, diff);
        }
    }

    /// <summary>
    /// Scales the quantity by (1 + diff/100) and shifts the percentage by diff, rounding both. A
    /// null percentage stays null.
    /// </summary>
    private static void CorrectLotCompositionValue(Configuration configuration, ImportExportProductionOrderCompositionValue maxLot, double ratioDelta, double percentageDelta)
    {
        maxLot.AllocatedQuantity = RoundValue((ratioDelta + 1d) * maxLot.AllocatedQuantity, configuration.Settings.NumberOfDecimals);
        maxLot.Percentage = RoundValue(maxLot.Percentage + percentageDelta, configuration.Settings.NumberOfDecimals);
    }

    /// <summary>
    /// Same correction as for lots, applied to an include composition entry.
    /// </summary>
    private static void CorrectMaterialCompositionValue(Configuration configuration, ImportExportProductionOrderIncludeCompositionValue maxMaterial, double ratioDelta, double percentageDelta)
    {
        maxMaterial.AllocatedQuantity = RoundValue((ratioDelta + 1d) * maxMaterial.AllocatedQuantity, configuration.Settings.NumberOfDecimals);
        maxMaterial.Percentage = RoundValue(maxMaterial.Percentage + percentageDelta, configuration.Settings.NumberOfDecimals);
    }

    /// <summary>
    /// Maps each lot composition entry, then, if nutrients were given, maps analyses for the lots
    /// it used. Null is returned as soon as a lot is missing from shared state or a mapper fails,
    /// and callers pass that null on.
    /// </summary>
    private static async Task<(List<ImportExportProductionOrderCompositionValue> Composition, List<ImportExportLotAnalysis> Analysis)?> GetLotCompositionAndAnalysis(ProductionOrder productionOrder,
        IProcisionSharedState sharedState,
        ExportHelper exportHelper,
        Configuration configuration,
        Func<CodeInfo, bool> isValidAndLog,
        int languageId,
        List<NutrientSelectionValue> selectedNutrients,
        LotAnalysisCalculator lotAnalysisCalculator,
        Dictionary<int, double?> visualPricesByLotIds,
        UnitConverterComposition unitConverterComposition)
    {
        var lots = new List<Lot>();
        var lotComposition = new List<ImportExportProductionOrderCompositionValue>();
        foreach (var compositionValue in productionOrder.ProductionOrderLotComposition)
        {
            var allocatedQuantity = compositionValue.VisualAmountAbsoluteFE;
            // Entries with no quantity or a magnitude of at most 1e-6 are treated as absent.
            // Negative quantities larger than that are kept.
            if (!allocatedQuantity.HasValue || Math.Abs(allocatedQuantity.Value) <= 1e-6)
                continue;

            if (!sharedState.LotsById.TryGetValue(compositionValue.Id, out var lot)) return null;

            double? materialPrice = null;
            // A fallback price is read only for lots without their own price. The Dictionary
            // indexer throws if that lot id is absent.
            if (!lot.Price.HasValue)
                materialPrice = visualPricesByLotIds[lot.Id];

            var exportCompositionValue = await ExportProductionOrderCompositionValueMapper.Map(lot, configuration, exportHelper, isValidAndLog,
                compositionValue.Sequence, languageId, allocatedQuantity, productionOrder.VisualIngoingQuantity, materialPrice, unitConverterComposition);
            if (exportCompositionValue == null) return null;
            lotComposition.Add(exportCompositionValue);

            // Lots are collected only when an analysis will be produced.
            if (selectedNutrients != null)
                lots.Add(lot);
        }

        var lotAnalyses = new List<ImportExportLotAnalysis>();
        if (selectedNutrients != null)
        {
            // The calculator is initialized once with every collected lot before any lot analysis
            // is mapped. When nutrients are null it is never touched, so GetIncludes can pass null
            // for it.
            await lotAnalysisCalculator.InitializeLotsAnalysis(lots);
            foreach (var lot in lots)
            {
                var exportLotAnalysis = await ExportLotAnalysisMapper.Map(lot, configuration, exportHelper, isValidAndLog, selectedNutrients);
                if (exportLotAnalysis == null) return null;
                lotAnalyses.Add(exportLotAnalysis);
            }
        }

        // The analysis list is empty, not null, when no nutrients were selected.
        return (lotComposition, lotAnalyses);
    }

    /// <summary>
    /// Walks the tree nodes, excluding the root, and builds one include for each node that refers
    /// to a production order. Each include gets its own codes, lot composition, include composition
    /// and percentage normalization. Lot analysis is never exported for includes.
    /// </summary>
    private static async Task<List<ImportExportProductionOrderInclude>> GetIncludes(MaterialTree materialTree,
        IProcisionSharedState sharedState,
        ExportHelper exportHelper,
        Configuration configuration,
        Func<CodeInfo, bool> isValidAndLog,
        int? compositionUnitId,
        int languageId,
        Dictionary<int, double?> visualPricesByLotIds,
        UnitConverterComposition unitConverterComposition)
    {
        var includes = new List<ImportExportProductionOrderInclude>();
        var parentNodesById = new Dictionary<int, NorrorelTreeNode>();
        foreach (var node in materialTree.TreeNodesWithoutRoot)
        {
            // Every node is recorded, including nodes that are not orders, so GetLevel can climb
            // through them. This assumes a parent is enumerated before its children; otherwise
            // GetLevel's lookup throws.
            parentNodesById[node.NodeId] = node;
            var materialTypedId = materialTree.GetTypedIdForNodeId(node.NodeId, false);
            if (materialTypedId.DomainTypeName != BestmixDomainType.ProductionOrder.Name)
                continue;

            var include = sharedState.ProductionOrdersById[materialTypedId.Id];
            var level = GetLevel(node, parentNodesById);
            var exportInclude = new ImportExportProductionOrderInclude
            {
                ApprovedOn = include.ApprovedOn,
                ApprovedBy = include.ApprovedBy,
                CreatedOn = include.CreatedOn,
                CreatedBy = include.CreatedBy,
                PONumber = include.PONumber.ToString(),
                Level = level,
                BasalQuantity = include.VisualBasalQuantity,
                ProductDescription = []
            };

            // Unlike the main order, the include keeps only the product code and site code from
            // this lookup.
            if (!await exportHelper.SetFormulaCodes<ListProductMaster>(code => exportInclude.ProductCode = code,
                    _ => { },
                    siteCode => exportInclude.ProductSiteCode = siteCode,
                    _ => { },
                    include.ProductMasterId,
                    isValidAndLog,
                    configuration.Settings)) return null;

            exportInclude.ProductVersion = include.ProductVersion;
            exportInclude.ProductBatchWeight = unitConverterComposition.ConvertValueFromBaseToUnitSystem(include.Product.BatchWeight);

            var includeProduct = sharedState.ProductsById[include.ProductId];
            foreach (var text in includeProduct.Description ?? [])
                await ExportHelper.MapDescription(exportInclude.ProductDescription, configuration, exportHelper, isValidAndLog, text);

            if (!await exportHelper.SetCode<ListUnit>(code => exportInclude.QuantityUnitCode = code,
                    compositionUnitId,
                    isValidAndLog,
                    configuration.Settings)) return null;
            if (!await exportHelper.SetCode<ListSite>(code => exportInclude.SiteCode = code,
                    include.SiteId,
                    isValidAndLog,
                    configuration.Settings)) return null;

            // Passing null nutrients and a null calculator yields composition only. The empty
            // analysis part is ignored.
            var lotCompositionAndAnalysis = await GetLotCompositionAndAnalysis(include, sharedState, exportHelper, configuration,
                isValidAndLog, languageId, null, null, visualPricesByLotIds, unitConverterComposition);
            if (lotCompositionAndAnalysis == null) return null;
            exportInclude.ProductionOrderComposition = lotCompositionAndAnalysis.Value.Composition;

            exportInclude.ProductionOrderIncludeComposition = MapIncludeComposition(include.ProductionOrderIncludeComposition, sharedState.ProductionOrdersById, unitConverterComposition, configuration);
            if (exportInclude.ProductionOrderIncludeComposition == null) return null;

            // Each include is normalized on its own, against its own composition.
            NormalizeCompositionPercentages(include, configuration, exportInclude);
            includes.Add(exportInclude);
        }

        return includes;
    }

    /// <summary>
    /// Builds a dash-separated path of one-based sibling positions, climbing parents until a node
    /// whose ParentNodeId is 0, then prefixes "1-". Example: a node at position 2 whose parent is
    /// at position 0 and has ParentNodeId 0 gives "3", then "1-3", then "1-1-3".
    /// </summary>
    private static string GetLevel(NorrorelTreeNode node, Dictionary<int, NorrorelTreeNode> parentNodesById)
    {
        var level = new StringBuilder((node.SiblingPosition + 1).ToString());
        while (node.ParentNodeId != 0)
        {
            node = parentNodesById[node.ParentNodeId];
            level.Insert(0, $"{node.SiblingPosition + 1}-");
        }

        level.Insert(0, "1-");
        return level.ToString();
    }

    /// <summary>
    /// Each entry must be a production order found in the lookup; otherwise the whole result is
    /// null. An empty composition gives an empty list, which passes the callers' null checks.
    /// MaterialTypedId is kept so normalization can match entries to the order's non-lot
    /// composition.
    /// </summary>
    private static List<ImportExportProductionOrderIncludeCompositionValue> MapIncludeComposition(CompositionValueCollection includeComposition,
        ConcurrentDictionary<int, ProductionOrder> productionOrdersById,
        UnitConverterComposition unitConverterComposition,
        Configuration configuration)
    {
        var result = new List<ImportExportProductionOrderIncludeCompositionValue>(includeComposition.Count);
        foreach (var compositionValue in includeComposition)
        {
            if (compositionValue.MaterialTypedId.DomainTypeName != BestmixDomainType.ProductionOrder.Name) return null;
            if (!productionOrdersById.TryGetValue(compositionValue.Id, out var includeOrder)) return null;

            result.Add(new ImportExportProductionOrderIncludeCompositionValue
            {
                ProductCode = includeOrder.ProductCode,
                ProductSiteCode = includeOrder.Product.Site.Code,
                ProductVersion = includeOrder.ProductVersion,
                ProductBatchWeight = unitConverterComposition.ConvertValueFromBaseToUnitSystem(includeOrder.Product.BatchWeight),
                AllocatedQuantity = RoundValue(compositionValue.VisualAmountAbsoluteFE, configuration.Settings.NumberOfDecimals),
                Percentage = RoundValue(compositionValue.VisualAmountPercentageFE, configuration.Settings.NumberOfDecimals),
                MaterialTypedId = compositionValue.MaterialTypedId
            });
        }

        return result;
    }

    /// <summary>
    /// Returns the value unchanged when no decimal count is set, and null for a null value. The
    /// decimal count is clamped to 0..15, so -3 becomes 0 and 20 becomes 15. Midpoints round away
    /// from zero, so 0.125 at 2 decimals gives 0.13.
    /// </summary>
    public static double? RoundValue(double? value, int? numberOfDecimals)
    {
        if (numberOfDecimals == null) return value;
        return value?.Round(Math.Min(Math.Max(numberOfDecimals.Value, 0), 15), MidpointRounding.AwayFromZero);
    }
}
