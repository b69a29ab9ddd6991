/*
 * Assembles AnalysisCalculator instances and the AnalysisCalculatorData they depend on. The
 * overloads chain toward the four-argument BuildAnalysisCalculator. A missing per-base flag is
 * taken from the analysed object's PerBaseForAnalysisUnit, and a missing unit system Id is read
 * from the working data set, which must have one set. Building the data fills the list-object
 * cache for nutrients and units, reads them back, and builds both unit converters for the chosen
 * unit system.
 */
using Norrorel.Framework.Exceptions;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using System.Threading.Tasks;

namespace Bestmix.Business.Calculation
{
	public class AnalysisCalculatorFactory
	{
		public static async Task<AnalysisCalculator> BuildAnalysisCalculator(
				IHasAnalysis hasAnalysis,
				IBestmixSharedBusinessServices businessServices)
		{
			return await BuildAnalysisCalculator(hasAnalysis, businessServices, hasAnalysis.PerBaseForAnalysisUnit);
		}

		public static async Task<AnalysisCalculator> BuildAnalysisCalculator(
				IHasAnalysis hasAnalysis,
				IBestmixSharedBusinessServices businessServices,
				bool perBaseForAnalysisUnit)
		{
			WorkingDataSet workingDataSet = businessServices.WorkingDataSet;
			// A unit system must be set on the working data set; this check runs before .Value is
			// read on the next line.
			Ensure.That(workingDataSet.UnitSystemId.HasValue, "UnitSystem in WorkingDataset not set");
			int unitSystemId = workingDataSet.UnitSystemId.Value;

			return await BuildAnalysisCalculator(hasAnalysis, businessServices, perBaseForAnalysisUnit, unitSystemId);
		}

		public static async Task<AnalysisCalculator> BuildAnalysisCalculator(
				IHasAnalysis hasAnalysis,
				IBestmixSharedBusinessServices businessServices,
				int unitSystemId)
		{
			return await BuildAnalysisCalculator(hasAnalysis, businessServices, hasAnalysis.PerBaseForAnalysisUnit, unitSystemId);
		}

		public static async Task<AnalysisCalculator> BuildAnalysisCalculator(
				IHasAnalysis hasAnalysis,
				IBestmixSharedBusinessServices businessServices,
				bool perBaseForAnalysisUnit,
				int unitSystemId)
		{
			// Each call builds fresh reference data for the given unit system, then passes it with
			// the per-base flag to the calculator.
			AnalysisCalculatorData analysisCalculatorData = await BuildAnalysisCalculatorData(businessServices, unitSystemId);

			return new AnalysisCalculator(hasAnalysis, analysisCalculatorData, perBaseForAnalysisUnit);
		}

		public static async Task<AnalysisCalculatorData> BuildAnalysisCalculatorData(
				IBestmixSharedBusinessServices businessServices)
		{
			WorkingDataSet workingDataSet = businessServices.WorkingDataSet;
			// This is the same precondition as in the calculator overload, checked before the unit
			// system Id is read.
			Ensure.That(workingDataSet.UnitSystemId.HasValue, "UnitSystem in WorkingDataset not set");
			int unitSystemId = workingDataSet.UnitSystemId.Value;

			return await BuildAnalysisCalculatorData(businessServices, unitSystemId);
		}

		internal static async Task<AnalysisCalculatorData> BuildAnalysisCalculatorData(
				IBestmixSharedBusinessServices businessServices,
				int unitSystemId)
		{
			//Nutrients
			await businessServices.ListObjectCache.CacheListObjects<ListNutrient>();
			// The read comes after the awaited caching call, so the cache already holds
			// ListNutrient objects; units follow the same order.
			var nutrients = businessServices.ListObjectCache.Get<ListNutrient>();

			//Units
			await businessServices.ListObjectCache.CacheListObjects<ListUnit>();
			var units = businessServices.ListObjectCache.Get<ListUnit>();

			// Both converters are built from the same unitSystemId, so every conversion in the
			// resulting data uses one unit system.
			UnitConverterNutrient unitSystemNutrientCalculator = await UnitConverterFactory.BuildUnitNutrientConverter(businessServices, unitSystemId);
			ApplicationSettings applicationSettings = businessServices.ApplicationSettings;
			UnitConverter unitConverter = await UnitConverterFactory.BuildUnitConverter(businessServices, unitSystemId);

			// This uses the sequence constructor, which keys nutrients and units by Id and throws
			// on duplicate Ids.
			return new AnalysisCalculatorData(nutrients, units, unitSystemNutrientCalculator, applicationSettings, unitConverter);
		}
	}
}
