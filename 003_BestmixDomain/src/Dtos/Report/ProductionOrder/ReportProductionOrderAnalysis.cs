/*
 * Builds one report entry per selected nutrient of a production order. Each entry combines the
 * formula's display values, its constraints of each type and the order's product and previous
 * values. The constructor first picks the nutrient ids through DomainReportHelper. It then indexes
 * constraints and analysis rows into dictionaries so each nutrient's lookups are direct, and
 * finally adds all entries in one batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Reporting;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.Dtos.Calvaria.Rows;

namespace Bestmix.Domain.Dtos.Report.ProductionOrder
{
    public class ReportProductionOrderAnalysis : ReportValueCollection<ReportProductionOrderAnalysisValue>
    {
    /// <summary>
    /// Creates an empty collection; the populated one comes from the other constructor.
    /// </summary>
    public ReportProductionOrderAnalysis()
    {
    }

    /// <summary>
    /// The three show flags and filteredNutrientIds only influence which nutrients
    /// DomainReportHelper returns; everything after works on that id list.
    /// </summary>
    public ReportProductionOrderAnalysis(int unitSystemId, ProductionOrderAnalysisRowCollection analysisRows, AnalysisValueCollection analysis, NutrientConstraintCollection nutrientConstraints, 
        List<int> filteredNutrientIds, String analysisBaseName,
        bool showNutrientWithValues, bool showNutrientWithConstraints, bool showNutrientWithReferenceValues)
        {
            var nutrientIds = DomainReportHelper.GetNutrientIds(analysis, nutrientConstraints, filteredNutrientIds, showNutrientWithValues,
                showNutrientWithConstraints, showNutrientWithReferenceValues);
        
            // Anonymous types compare by value, so the new anonymous keys built below match these
            // entries; a repeated NutrientId and ConstraintType pair would make ToDictionary
            // throw.
            var constraintsDict = nutrientConstraints.ToDictionary(x => new {x.NutrientId, x.ConstraintType});
         
            var valueCollection = new List<ReportProductionOrderAnalysisValue>();

            // Groups rows by nutrient so each nutrient's rows can be indexed separately.
            var lookupRows = analysisRows.ToLookup(r => r.NutrientId);

            // Produces nutrientId to (DomainKey to row); two rows of one nutrient sharing a
            // DomainKey would make the inner ToDictionary throw.
            var dicts = lookupRows.ToDictionary(r => r.Key,
                r => r.ToList().ToDictionary(a => a.DomainKey));

            foreach (var nutrientId in nutrientIds)
            {
                // Supplies the on-product, on-dry-matter and supply display values in the
                // requested unit system.
                var analysisValue = DomainReportHelper.GetAnalysisValue(unitSystemId, analysis, nutrientId);

                var productionRows = dicts.GetValueForKey(nutrientId);

                // Row lookups build a temporary ProductionOrderAnalysisRow with only NutrientId
                // and NutrientValueTypeName set and take its DomainKey, the same property the
                // inner dictionaries were keyed on. The null-conditional operators leave the
                // product and previous values null when productionRows or the found row is null.
                var valueItem = new ReportProductionOrderAnalysisValue()
                {
                    NutrientId = nutrientId,
                    UnitSystemId = analysisValue.UnitSystemId,
                    DisplayValueOnProduct = analysisValue.DisplayValueOnProduct,
                    DisplayValueOnDryMatter = analysisValue.DisplayValueOnDryMatter,
                    DisplaySupplyValueOnProduct = analysisValue.DisplaySupplyValueOnProduct,
                    DisplaySupplyValueOnDryMatter = analysisValue.DisplaySupplyValueOnDryMatter,
                    NutrientConstraintOnProduct = constraintsDict.GetValueForKey(new
                    {
                        NutrientId = nutrientId, ConstraintType = BestmixFormulaNutrientValueType.OnProduct
                    }),
                    NutrientConstraintOnDryMatter = constraintsDict.GetValueForKey(new
                    {
                        NutrientId = nutrientId,
                        ConstraintType = BestmixFormulaNutrientValueType.OnDM
                    }),
                    NutrientConstraintOnReferenceNutrient = constraintsDict.GetValueForKey(new
                    {
                        NutrientId = nutrientId,
                        ConstraintType = BestmixFormulaNutrientValueType.OnRef
                    }),
                    NutrientConstraintOnVolume = constraintsDict.GetValueForKey(new
                    {
                        NutrientId = nutrientId,
                        ConstraintType = BestmixFormulaNutrientValueType.OnVolume
                    }),
                    ReportProductValueOnProductUnformatted = productionRows?.GetValueForKey(new ProductionOrderAnalysisRow()
                    {
                        NutrientId = nutrientId,
                        NutrientValueTypeName = BestmixFormulaNutrientValueType.OnProduct.Name,
                    }.DomainKey)?.ProductDisplayValueOnType,
                    ReportProductValueOnDryMatterUnformatted = productionRows?.GetValueForKey(new ProductionOrderAnalysisRow()
                    {
                        NutrientId = nutrientId,
                        NutrientValueTypeName = BestmixFormulaNutrientValueType.OnDM.Name,
                    }.DomainKey)?.ProductDisplayValueOnType,

                    ReportPreviousPOValueOnProductUnformatted = productionRows?.GetValueForKey(new ProductionOrderAnalysisRow()
                    {
                        NutrientId = nutrientId,
                        NutrientValueTypeName = BestmixFormulaNutrientValueType.OnProduct.Name,
                    }.DomainKey)?.PreviousDisplayValueOnType,
                    ReportPreviousPOValueOnDryMatterUnformatted = productionRows?.GetValueForKey(new ProductionOrderAnalysisRow()
                    {
                        NutrientId = nutrientId,
                        NutrientValueTypeName = BestmixFormulaNutrientValueType.OnDM.Name,
                    }.DomainKey)?.PreviousDisplayValueOnType,
                    AnalysisBaseName = analysisBaseName
                };

                // Entries follow the order of nutrientIds, so the report lists nutrients in the
                // order the helper returned them.
                valueCollection.Add(valueItem);
            }

            // Adds the finished entries to this collection in a single call.
            AddRange(valueCollection);
        }
    }
}
