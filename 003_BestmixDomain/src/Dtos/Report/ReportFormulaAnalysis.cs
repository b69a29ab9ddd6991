/*
 * Builds a report's formula analysis table, one row per nutrient that the caller may read. The
 * main constructor takes its nutrient ids from DomainReportHelper.GetNutrientIds. For each id it
 * copies the display, supply, reference and previous-solution values from the analysis for the
 * unit system. It then adds the product analysis value, the constraints per value type, remarks
 * and an optional calculated min/max constraint. Rows are collected in a local list and appended
 * to the base collection in one AddRange call at the end.
 */
using System.Collections.Generic;
using System.Linq;
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Reporting;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Helpers;

namespace Bestmix.Domain.Dtos.Report
{
    /// <summary>
    /// Collection of formula-analysis report rows; filled either from ready-made values or by the
    /// analysis-building constructor below.
    /// </summary>
    public class ReportFormulaAnalysis : ReportValueCollection<ReportFormulaAnalysisValue>
    {
        /// <summary>
        /// Creates an empty collection, for callers that add rows themselves.
        /// </summary>
        public ReportFormulaAnalysis()
        {
        }

        /// <summary>
        /// Wraps rows that already exist, such as values read back from a stored blob, without
        /// recomputing anything.
        /// </summary>
        public ReportFormulaAnalysis(IEnumerable<ReportFormulaAnalysisValue> blobvalues) : base(blobvalues)
        {
        }
        
        /// <summary>
        /// Builds the rows from analysis data. nutrientConstraints is dereferenced without a null
        /// check and must not be null. productAnalysis, calculatedMinMaxNutrientConstraints,
        /// analysisRemark and costPerUnitHelper may be null. inclusionRate is copied onto every row
        /// unchanged. visualForecast is used only when costPerUnitHelper is given.
        /// </summary>
        public ReportFormulaAnalysis(
            int unitSystemId,
            AnalysisValueCollection analysis,
            List<ProductAnalysisValue> productAnalysis,
            NutrientConstraintCollection nutrientConstraints,
            List<int> filteredNutrientIds,
            string analysisBaseName,
            bool showNutrientWithValues,
            bool showNutrientWithConstraints,
            bool showNutrientWithReferenceValues,
            CalculatedMinMaxNutrientConstraintCollection calculatedMinMaxNutrientConstraints = null,
            double? inclusionRate = null,
            AnalysisRemarkValueCollection analysisRemark = null,
            double? visualForecast = null,
            CostPerUnitHelper costPerUnitHelper = null)
        {
            // The three show flags and filteredNutrientIds are passed on to the helper, which
            // decides which nutrients appear and in what order; the rows keep that order.
            var nutrientIds = DomainReportHelper.GetNutrientIds(analysis, nutrientConstraints, filteredNutrientIds, showNutrientWithValues, showNutrientWithConstraints, showNutrientWithReferenceValues);
            
            // Keys each constraint by nutrient and constraint type, so one nutrient can carry
            // several constraints. ToDictionary throws if two constraints share both values. The
            // lookups below build new anonymous objects with the same property names, order and
            // types, so they are the same anonymous type and compare equal by value.
            var nutrientConstraintDictionary = nutrientConstraints.ToDictionary(x => new
            {
                x.NutrientId,
                x.ConstraintType
            });
            
            var newValues = new List<ReportFormulaAnalysisValue>();

            // A null productAnalysis becomes an empty dictionary, so the lookup below needs no
            // null check. Two entries with the same NutrientId would make ToDictionary throw.
            var productAnalysisDictionary = productAnalysis!=null ? productAnalysis.ToDictionary(x=>x.NutrientId) : new Dictionary<int, ProductAnalysisValue>();

            foreach (var nutrientId in nutrientIds)
            {
                // Fetches this nutrient's analysis value converted for unitSystemId; the row takes
                // its UnitSystemId from this value rather than from the parameter.
                var analysisvalue = DomainReportHelper.GetAnalysisValue(unitSystemId, analysis, nutrientId);

                // Nutrients without read permission are dropped silently. For example, ids [5, 7]
                // with no permission on 7 give a single row, for 5.
                if (analysisvalue.Nutrient.HasReadPermission)
                {
                    // A nutrient with no product analysis entry gets whatever GetValueForKey
                    // yields for a missing key.
                    var productAnalysisValue = productAnalysisDictionary.GetValueForKey(nutrientId);

                    // The row copies each value family (plain, supply, reference, reference supply
                    // and previous solution) for each basis. The on-volume constraint is looked up
                    // inline because nothing later in the loop uses it.
                    var newReportValue = new ReportFormulaAnalysisValue
                    {
                        NutrientId = nutrientId,
                        UnitSystemId = analysisvalue.UnitSystemId,
                        InclusionRate = inclusionRate,
                        ProductAnalysisValue = productAnalysisValue,
                        DisplayValueAbsolute = analysisvalue.DisplayValueAbsolute,
                        DisplayValueOnProduct = analysisvalue.DisplayValueOnProduct,
                        DisplayValueIngoingOnProduct = analysisvalue.DisplayValueIngoingOnProduct,
                        DisplayValueOnDryMatter = analysisvalue.DisplayValueOnDryMatter,
                        DisplayValueOnReferenceNutrient = analysisvalue.DisplayValueOnReferenceNutrient,
                        DisplayValueOnVolume = analysisvalue.DisplayValueOnVolume,

                        DisplaySupplyValueAbsolute = analysisvalue.DisplaySupplyValueAbsolute,
                        DisplaySupplyValueOnProduct = analysisvalue.DisplaySupplyValueOnProduct,
                        DisplaySupplyValueOnDryMatter = analysisvalue.DisplaySupplyValueOnDryMatter,
                        DisplaySupplyValueOnReferenceNutrient = analysisvalue.DisplaySupplyValueOnReferenceNutrient,
                        DisplaySupplyValueOnVolume = analysisvalue.DisplaySupplyValueOnVolume,

                        ReferenceDisplayValueAbsolute = analysisvalue.ReferenceDisplayValueAbsolute,
                        ReferenceDisplayValueOnProduct = analysisvalue.ReferenceDisplayValueOnProduct,
                        ReferenceDisplayValueOnDryMatter = analysisvalue.ReferenceDisplayValueOnDryMatter,
                        ReferenceDisplayValueOnReferenceNutrient = analysisvalue.ReferenceDisplayValueOnReferenceNutrient,
                        ReferenceDisplayValueOnVolume = analysisvalue.ReferenceDisplayValueOnVolume,

                        ReferenceDisplaySupplyValueAbsolute = analysisvalue.ReferenceDisplaySupplyValueAbsolute,
                        ReferenceDisplaySupplyValueOnProduct = analysisvalue.ReferenceDisplaySupplyValueOnProduct,
                        ReferenceDisplaySupplyValueOnDryMatter = analysisvalue.ReferenceDisplaySupplyValueOnDryMatter,
                        ReferenceDisplaySupplyValueOnReferenceNutrient = analysisvalue.ReferenceDisplaySupplyValueOnReferenceNutrient,
                        ReferenceDisplaySupplyValueOnVolume = analysisvalue.ReferenceDisplaySupplyValueOnVolume,

                        PreviousSolutionDisplayValueAbsolute = analysisvalue.PreviousSolutionDisplayValueAbsolute,
                        PreviousSolutionDisplayValueOnProduct = analysisvalue.PreviousSolutionDisplayValueOnProduct,
                        PreviousSolutionDisplayValueOnDryMatter = analysisvalue.PreviousSolutionDisplayValueOnDryMatter,
                        PreviousSolutionDisplayValueOnReferenceNutrient = analysisvalue.PreviousSolutionDisplayValueOnReferenceNutrient,
                        PreviousSolutionDisplayValueOnVolume = analysisvalue.PreviousSolutionDisplayValueOnVolume,

                        PreviousSolutionDisplaySupplyValueAbsolute = analysisvalue.PreviousSolutionDisplaySupplyValueAbsolute,
                        PreviousSolutionDisplaySupplyValueOnProduct = analysisvalue.PreviousSolutionDisplaySupplyValueOnProduct,
                        PreviousSolutionDisplaySupplyValueOnDryMatter = analysisvalue.PreviousSolutionDisplaySupplyValueOnDryMatter,
                        PreviousSolutionDisplaySupplyValueOnReferenceNutrient = analysisvalue.PreviousSolutionDisplaySupplyValueOnReferenceNutrient,
                        PreviousSolutionDisplaySupplyValueOnVolume = analysisvalue.PreviousSolutionDisplaySupplyValueOnVolume,

                        NutrientConstraintOnVolume = nutrientConstraintDictionary.GetValueForKey(new
                        {
                            NutrientId = nutrientId,
                            ConstraintType = BestmixFormulaNutrientValueType.OnVolume
                        }),

                        AnalysisBaseName = analysisBaseName,

                        RemarkAbsolute = DomainReportHelper.GetAnalysisRemark(analysisRemark, nutrientId, BestmixFormulaNutrientValueType.Absolute.Name),
                        RemarkOnDM = DomainReportHelper.GetAnalysisRemark(analysisRemark, nutrientId, BestmixFormulaNutrientValueType.OnDM.Name),
                        RemarkOnProduct = DomainReportHelper.GetAnalysisRemark(analysisRemark, nutrientId, BestmixFormulaNutrientValueType.OnProduct.Name),
                        RemarkOnRefNutrient = DomainReportHelper.GetAnalysisRemark(analysisRemark, nutrientId, BestmixFormulaNutrientValueType.OnRef.Name),
                        RemarkOnVolume = DomainReportHelper.GetAnalysisRemark(analysisRemark, nutrientId, BestmixFormulaNutrientValueType.OnVolume.Name)
                    };

                    // The other four constraints are kept in locals because the cost step below
                    // updates them after they are attached to the row.
                    var nutrientConstraintAbsolute = nutrientConstraintDictionary.GetValueForKey(
                        new
                        {
                            NutrientId = nutrientId,
                            ConstraintType = BestmixFormulaNutrientValueType.Absolute
                        });
                    newReportValue.NutrientConstraintAbsolute = nutrientConstraintAbsolute;

                    var nutrientConstraintOnProduct = nutrientConstraintDictionary.GetValueForKey(
                        new
                        {
                            NutrientId = nutrientId,
                            ConstraintType = BestmixFormulaNutrientValueType.OnProduct
                        });
                    newReportValue.NutrientConstraintOnProduct = nutrientConstraintOnProduct;

                    var nutrientConstraintOnDryMatter = nutrientConstraintDictionary.GetValueForKey(
                        new
                        {
                            NutrientId = nutrientId,
                            ConstraintType = BestmixFormulaNutrientValueType.OnDM
                        });
                    newReportValue.NutrientConstraintOnDryMatter = nutrientConstraintOnDryMatter;

                    var nutrientConstraintOnReferenceNutrient = nutrientConstraintDictionary.GetValueForKey(
                        new
                        {
                            NutrientId = nutrientId,
                            ConstraintType = BestmixFormulaNutrientValueType.OnRef
                        });
                    newReportValue.NutrientConstraintOnReferenceNutrient = nutrientConstraintOnReferenceNutrient;

                    // Without a cost helper, VisualStdCostPerUnit on these constraints is left as
                    // it was.
                    if (costPerUnitHelper != null)
                    {
                        // Each constraint type is checked separately because a nutrient may have
                        // constraints for some bases and not others. The value is written on the
                        // object already assigned to the row, so the row sees the update.
                        if (nutrientConstraintAbsolute != null)
                        {
                            nutrientConstraintAbsolute.VisualStdCostPerUnit = costPerUnitHelper.CalculateVisualStdCostPerUnit(nutrientConstraintAbsolute.VisualCostUnit, visualForecast);
                        }

                        if (nutrientConstraintOnProduct != null)
                        {
                            nutrientConstraintOnProduct.VisualStdCostPerUnit = costPerUnitHelper.CalculateVisualStdCostPerUnit(nutrientConstraintOnProduct.VisualCostUnit, visualForecast);
                        }

                        if (nutrientConstraintOnDryMatter != null)
                        {
                            nutrientConstraintOnDryMatter.VisualStdCostPerUnit = costPerUnitHelper.CalculateVisualStdCostPerUnit(nutrientConstraintOnDryMatter.VisualCostUnit, visualForecast);
                        }

                        if (nutrientConstraintOnReferenceNutrient != null)
                        {
                            nutrientConstraintOnReferenceNutrient.VisualStdCostPerUnit = costPerUnitHelper.CalculateVisualStdCostPerUnit(nutrientConstraintOnReferenceNutrient.VisualCostUnit, visualForecast);
                        }
                    }
                    
                    // FirstOrDefault takes the first match by nutrient id. If nothing matches, or
                    // no collection is passed, the property keeps its default.
                    if (calculatedMinMaxNutrientConstraints != null)
                    {
                        newReportValue.CalculatedMinMaxNutrientConstraintOnProduct = calculatedMinMaxNutrientConstraints.FirstOrDefault(x => x.NutrientId == nutrientId);
                    }

                    newValues.Add(newReportValue);
                }
            }

            // Rows are added only once the whole list is built, so the collection holds just the
            // rows that passed the permission check.
            this.AddRange(newValues);
        }
    }
}
