/*
 * Builds the rows of a production order's analysis table, one for each nutrient and constraint
 * type. Nutrients come from the given list plus those in the product analysis, ordered by id.
 * Missing analysis values and constraints are filled with default objects. Each row then gets the
 * previous order's value and the product's value, both looked up by nutrient id.
 */
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Dtos.Calvaria.Rows;

namespace Bestmix.Business.Helpers.Procision.ProductionOrders;

public static class ProductionOrderAnalysisHelper
{
	/// <summary>
	/// Build the analysis table for a production order
	/// </summary>
	public static ProductionOrderAnalysisRowCollection BuildAnalysis(AnalysisValueCollection productionOrderAnalysis,
		AnalysisValueCollection productAnalysis,
		AnalysisValueCollection previousProductionOrderAnalysis,
		IEnumerable<ListNutrient> nutrients,
		NutrientConstraintCollection productionOrderNutrientConstraints,
		bool isApprovedProductionOrder,
		List<BestmixProductionOrderNutrientValueType> nutrientConstraintTypes,
		int? unitSystemId)
	{
		// Union adds the nutrients that appear only in the product analysis, so these also get
		// rows.
		var allNutrients = nutrients.Union(productAnalysis.Select(x => x.Nutrient)).OrderBy(x => x.Id);
		// ToDictionary throws if a nutrient id occurs twice in the previous analysis.
		var previousProductionOrderAnalysisByNutrientId =
			previousProductionOrderAnalysis.ToDictionary(x => x.NutrientId);
		// The product analysis must also hold each nutrient id at most once, or ToDictionary
		// throws.
		var productAnalysisByNutrientId = productAnalysis.ToDictionary(x => x.NutrientId);
		// Every nutrient is crossed with every constraint type, so 3 nutrients and 2 types give 6
		// rows; the two left joins keep a row when no value or constraint matches.
		var analyses = (from nutrient in allNutrients
						  join analysisValue in productionOrderAnalysis
							  on nutrient.Id equals analysisValue.NutrientId
							  into leftJoined1
						  from analysisValue in leftJoined1.DefaultIfEmpty()
						  from nutrientConstraintType in nutrientConstraintTypes
						  join nutrientConstraint in productionOrderNutrientConstraints
							  on new { nutrientId = nutrient.Id, nutrientConstraintType = nutrientConstraintType.Name } equals new { nutrientId = nutrientConstraint.NutrientId, nutrientConstraintType = nutrientConstraint.ConstraintTypeName }
							  into leftJoined2
						  from nutrientConstraint in leftJoined2.DefaultIfEmpty()
						  select new
						  {
							  // A default analysis value gets the given unit system and is marked
							  // Original; a default constraint has Use and SubOptimal set to true.
							  analysisValue = analysisValue ?? new()
							  {
								  NutrientId = nutrient.Id,
								  UnitSystemId = unitSystemId,
								  Calculated = AnalysisValue.eCalculated.Original,
							  },
							  nutrientConstraint = nutrientConstraint ?? new()
							  {
								  NutrientId = nutrient.Id,
								  ConstraintTypeName = nutrientConstraintType.Name,
								  Use = true,
								  SubOptimal = true,
							  },
						  }).Select(x => new ProductionOrderAnalysisRow(x.analysisValue.NutrientId,
				x.nutrientConstraint.ConstraintType,
				previousProductionOrderAnalysisByNutrientId.GetValueForKey(x.analysisValue.NutrientId),
				productAnalysisByNutrientId.GetValueForKey(x.analysisValue.NutrientId),
				isApprovedProductionOrder)
			  .SetAnalysisValue(x.analysisValue)
			  .SetNutrientConstraint(x.nutrientConstraint));
		return new(analyses);
	}
}
