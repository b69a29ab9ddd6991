/*
 * Builds a report collection of per-nutrient ration analysis rows from an analysis, its nutrient
 * constraints and optional remarks. The main constructor asks DomainReportHelper which nutrient
 * ids to show, given the id filter and the three show flags. For each id it fetches the analysis
 * value, skips nutrients the user may not read, and copies values, supplies, reference and
 * previous-solution figures for each value type into a new row. Constraints are matched through a
 * lookup keyed by nutrient and constraint type, remarks by nutrient and value type name, and all
 * rows are added in one call at the end.
 */
using Norrorel.Framework.Reporting;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Helpers;
using Norrorel.Framework.Extensions;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.Dtos.Report
{
    public class ReportRationAnalysis : ReportValueCollection<ReportRationAnalysisValue>
    {
        public ReportRationAnalysis()
        {

        }

        public ReportRationAnalysis(IEnumerable<ReportRationAnalysisValue> blobvalues)
        {

        }

        /// <summary>
        /// Rows come out in the order GetNutrientIds returns ids, minus unreadable nutrients; if it
        /// returns no ids, the collection stays empty. analysisRemark may be left null and is
        /// passed as is to every GetAnalysisRemark call.
        /// </summary>
        public ReportRationAnalysis(int unitSystemId, AnalysisValueCollection analysis, NutrientConstraintCollection nutrientConstraints, List<int> filteredNutrientIds, string analysisBaseName,
            bool showNutrientWithValues, bool showNutrientWithConstraints, bool showNutrientWithReferenceValues, AnalysisRemarkValueCollection analysisRemark = null)
        {
            // The filter list and the three show flags go to the helper untouched; the only
            // selection this constructor adds is the read-permission check below.
            var nutrientIds = DomainReportHelper.GetNutrientIds(analysis, nutrientConstraints, filteredNutrientIds, showNutrientWithValues,
                showNutrientWithConstraints, showNutrientWithReferenceValues);

            // Dictionary<nutrientId-valueType, nutrientConstraint>
            var nutrientConstraintLookup = nutrientConstraints.ToDictionary(x => new { x.NutrientId, Type = x.ConstraintType });

            // The anonymous-type keys built above compare by property values, so each new {
            // NutrientId, Type } in the loop finds the matching constraint only while both sides
            // keep the same property names, order and types. ToDictionary throws if two
            // constraints share a nutrient and constraint type.
            var analysisData = new List<ReportRationAnalysisValue>();

            foreach (var nutrientId in nutrientIds)
            {
                // The row takes its UnitSystemId from this returned value, not from the
                // unitSystemId argument.
                var analysisValue = DomainReportHelper.GetAnalysisValue(unitSystemId, analysis, nutrientId);

                // Skipped nutrients get no row at all, so no value, constraint or remark for them
                // reaches the report, and the row count can be lower than the number of ids.
                if (!analysisValue.Nutrient.HasReadPermission)
                {
                    continue;
                }

                // Each of five value types (absolute, on product, on dry matter, on reference
                // nutrient, in concentrate) is copied for value, supply, reference and
                // previous-solution figures, and a constraint is looked up for each. For example,
                // nutrient 12 gets the constraint stored under key (12, OnDM) as
                // NutrientConstraintOnDryMatter. Remarks are found by the value type's Name string
                // and cover a sixth type, OnVolume, which has no value or constraint field in the
                // row.
                var rationAnalysisValue = new ReportRationAnalysisValue
                {
                    NutrientId = nutrientId,
                    UnitSystemId = analysisValue.UnitSystemId,

                    // Values
                    DisplayValueAbsolute = analysisValue.DisplayValueAbsolute,
                    DisplayValueOnProduct = analysisValue.DisplayValueOnProduct,
                    DisplayValueOnDryMatter = analysisValue.DisplayValueOnDryMatter,
                    DisplayValueOnReferenceNutrient = analysisValue.DisplayValueOnReferenceNutrient,
                    DisplayValueInConcentrate = analysisValue.DisplayValueInConcentrate,

                    // Supplies
                    DisplaySupplyValueAbsolute = analysisValue.DisplaySupplyValueAbsolute,
                    DisplaySupplyValueOnProduct = analysisValue.DisplaySupplyValueOnProduct,
                    DisplaySupplyValueOnDryMatter = analysisValue.DisplaySupplyValueOnDryMatter,
                    DisplaySupplyValueOnReferenceNutrient = analysisValue.DisplaySupplyValueOnReferenceNutrient,
                    DisplaySupplyValueInConcentrate = analysisValue.DisplaySupplyValueInConcentrate,

                    // Reference values
                    ReferenceDisplayValueAbsolute = analysisValue.ReferenceDisplayValueAbsolute,
                    ReferenceDisplayValueOnProduct = analysisValue.ReferenceDisplayValueOnProduct,
                    ReferenceDisplayValueOnDryMatter = analysisValue.ReferenceDisplayValueOnDryMatter,
                    ReferenceDisplayValueOnReferenceNutrient = analysisValue.ReferenceDisplayValueOnReferenceNutrient,
                    ReferenceDisplayValueInConcentrate = analysisValue.ReferenceDisplayValueInConcentrate,

                    // Reference supplies
                    ReferenceDisplaySupplyValueAbsolute = analysisValue.ReferenceDisplaySupplyValueAbsolute,
                    ReferenceDisplaySupplyValueOnProduct = analysisValue.ReferenceDisplaySupplyValueOnProduct,
                    ReferenceDisplaySupplyValueOnDryMatter = analysisValue.ReferenceDisplaySupplyValueOnDryMatter,
                    ReferenceDisplaySupplyValueOnReferenceNutrient = analysisValue.ReferenceDisplaySupplyValueOnReferenceNutrient,
                    ReferenceDisplaySupplyValueInConcentrate = analysisValue.ReferenceDisplaySupplyValueInConcentrate,

                    // Previous solution values
                    PreviousSolutionDisplayValueAbsolute = analysisValue.PreviousSolutionDisplayValueAbsolute,
                    PreviousSolutionDisplayValueOnProduct = analysisValue.PreviousSolutionDisplayValueOnProduct,
                    PreviousSolutionDisplayValueOnDryMatter = analysisValue.PreviousSolutionDisplayValueOnDryMatter,
                    PreviousSolutionDisplayValueOnReferenceNutrient = analysisValue.PreviousSolutionDisplayValueOnReferenceNutrient,
                    PreviousSolutionDisplayValueInConcentrate = analysisValue.PreviousSolutionDisplayValueInConcentrate,

                    // Previous solution supplies
                    PreviousSolutionDisplaySupplyValueAbsolute = analysisValue.PreviousSolutionDisplaySupplyValueAbsolute,
                    PreviousSolutionDisplaySupplyValueOnProduct = analysisValue.PreviousSolutionDisplaySupplyValueOnProduct,
                    PreviousSolutionDisplaySupplyValueOnDryMatter = analysisValue.PreviousSolutionDisplaySupplyValueOnDryMatter,
                    PreviousSolutionDisplaySupplyValueOnReferenceNutrient = analysisValue.PreviousSolutionDisplaySupplyValueOnReferenceNutrient,
                    PreviousSolutionDisplaySupplyValueInConcentrate = analysisValue.PreviousSolutionDisplaySupplyValueInConcentrate,


                    // Constraints
                    NutrientConstraintAbsolute = nutrientConstraintLookup.GetValueForKey(new
                    {
                        NutrientId = nutrientId,
                        Type = BestmixFormulaNutrientValueType.Absolute
                    }),

                    NutrientConstraintOnProduct = nutrientConstraintLookup.GetValueForKey(new
                    {
                        NutrientId = nutrientId,
                        Type = BestmixFormulaNutrientValueType.OnProduct
                    }),

                    NutrientConstraintOnDryMatter = nutrientConstraintLookup.GetValueForKey(new
                    {
                        NutrientId = nutrientId,
                        Type = BestmixFormulaNutrientValueType.OnDM
                    }),

                    NutrientConstraintOnReferenceNutrient = nutrientConstraintLookup.GetValueForKey(new
                    {
                        NutrientId = nutrientId,
                        Type = BestmixFormulaNutrientValueType.OnRef
                    }),

                    NutrientConstraintInConcentrate = nutrientConstraintLookup.GetValueForKey(new
                    {
                        NutrientId = nutrientId,
                        Type = BestmixFormulaNutrientValueType.InConcentrate
                    }),

                    AnalysisBaseName = analysisBaseName,

                    // Remarks
                    RemarkAbsolute = DomainReportHelper.GetAnalysisRemark(analysisRemark, nutrientId, BestmixFormulaNutrientValueType.Absolute.Name),
                    RemarkInConcentrate = DomainReportHelper.GetAnalysisRemark(analysisRemark, nutrientId, BestmixFormulaNutrientValueType.InConcentrate.Name),
                    RemarkOnDM = DomainReportHelper.GetAnalysisRemark(analysisRemark, nutrientId, BestmixFormulaNutrientValueType.OnDM.Name),
                    RemarkOnProduct = DomainReportHelper.GetAnalysisRemark(analysisRemark, nutrientId, BestmixFormulaNutrientValueType.OnProduct.Name),
                    RemarkOnRefNutrient = DomainReportHelper.GetAnalysisRemark(analysisRemark, nutrientId, BestmixFormulaNutrientValueType.OnRef.Name),
                    RemarkOnVolume = DomainReportHelper.GetAnalysisRemark(analysisRemark, nutrientId, BestmixFormulaNutrientValueType.OnVolume.Name),
                };

                analysisData.Add(rationAnalysisValue);
            }

            // All rows go in with one AddRange after the loop, keeping nutrient-id order.
            AddRange(analysisData);
        }

    }

    
}
