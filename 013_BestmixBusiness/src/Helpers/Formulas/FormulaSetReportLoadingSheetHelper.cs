/*
 * Builds the loading-sheet report rows for a formula. For every printed composition row and each
 * step of the from/till/step range, it scales the row's amount, rounds it with rounding factor,
 * threshold and capacity, and adds it to that step's running total. The floater row in
 * batch-weight mode, or the largest row otherwise, is sorted last and gets the step target minus
 * the others instead. The composition mode and the use of the recipe feeding rate decide the
 * target, the factor of 100 and the unit conversion. A fresh list is put on the report data first,
 * and no rows are added when the range is invalid.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Exceptions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Report;

namespace Bestmix.Business.Helpers.Formulas;

public class FormulaSetReportLoadingSheetHelper
{
	private readonly IBestmixSharedBusinessServices _businessServices;

	public FormulaSetReportLoadingSheetHelper(IBestmixSharedBusinessServices businessServices)
	{
		_businessServices = businessServices;
	}

	public async Task<List<ReportLoadingSheetRow>> SetReportLoadingSheet(Formula formula, MaterialProductionPropertiesCollection customerProductionParameters, Dictionary<int, ProductionProperties> siteRoundingFactors)
	{
		formula.ReportData.ReportLoadingSheet = new List<ReportLoadingSheetRow>();
		bool compositionByBatchWeight = formula.LoadingSheetCompositionByName == BestmixLoadingSheetCompositionBy.BatchWeight.Name;
		bool compositionByNumberOfAnimals = formula.LoadingSheetCompositionByName == BestmixLoadingSheetCompositionBy.NumberOfAnimals.Name;
		Recipe recipe = formula as Recipe;
		bool useFeedingRate;
		// The feeding rate is used only for a Recipe with the flag set and a feeding rate value
		// present.
		if (recipe != null && recipe.LoadingSheetUseFeedingRate)
		{
			useFeedingRate = recipe.FeedingRateValue.HasValue;
		}
		else
		{
			useFeedingRate = false;
		}
		double? from = formula.LoadingSheetReportFrom;
		double? till = formula.LoadingSheetReportTill;
		double? step = formula.LoadingSheetReportStep;
		// Visual values such as VisualFeedingRate must be calculated before they are read below.
		await new FormulaCalculateLoadingSheetVisualValuesHelper(_businessServices).CalculateLoadingSheetVisualValues(formula);
		if (FormulaLoadingSheetHelper.ValidFromTillStep(from, till, step))
		{
			int numberOfSteps = FormulaLoadingSheetHelper.GetNumberOfSteps(from.Value, till.Value, step.Value);
			step = FormulaLoadingSheetHelper.NormalizeStep(from, till, step);
			List<LoadingSheetCompositionRow> composition = formula.LoadingSheetComposition.Where((LoadingSheetCompositionRow x) => x.Print).ToList();
			LoadingSheetCompositionRow materialWithBiggestAmount = null;
			if (compositionByBatchWeight && formula.LoadingSheetFloaterTypedId != null)
			{
				// OrderBy on a bool puts false first, so the floater row goes last, and the stable
				// sort keeps the other rows in their order.
				composition = composition.OrderBy((LoadingSheetCompositionRow x) => x.MaterialTypedId == formula.LoadingSheetFloaterTypedId && x.IsConcentrate == formula.FloaterIsConcentrate && formula.LoadingSheetCompositionByName == BestmixLoadingSheetCompositionBy.BatchWeight.Name).ToList();
			}
			else
			{
				// Ascending by amount, so the largest row is last and becomes
				// materialWithBiggestAmount.
				composition = composition.OrderBy((LoadingSheetCompositionRow x) => ((compositionByNumberOfAnimals && useFeedingRate) ? x.VisualFeedingRate : null) ?? x.WeightAbsolute).ToList();
				materialWithBiggestAmount = composition.LastOrDefault();
			}
			double[] totalPerStep = new double[numberOfSteps];
			// By number of animals the divisor is 1, so amounts stay per animal; by batch weight
			// they become shares of the summed weights.
			double? total = (compositionByNumberOfAnimals ? ((double?)1.0) : composition.Sum((LoadingSheetCompositionRow x) => x.WeightAbsolute));
			UnitConverterComposition unitConverterComposition = await UnitConverterFactory.BuildUnitCompositionConverter(_businessServices);
			RoundingFactorConverter roundingFactorConverter = new RoundingFactorConverter(unitConverterComposition);
			FormulaCalculateProductionPropertiesHelper formulaCalculateProductionPropertiesHelper = new FormulaCalculateProductionPropertiesHelper(_businessServices, formula, formula);
			// The factor is 100 only when ApplyFactor100ToComposition is set and the sheet is by
			// number of animals.
			int factor100 = ((formula.ApplyFactor100ToComposition && compositionByNumberOfAnimals) ? 100 : 1);
			// fcrValue scales the per-step target that the correction row completes: the recipe's
			// visual feeding rate in feeding-rate-per-animal mode, otherwise factor100.
			double fcrValue = ((!(compositionByNumberOfAnimals && useFeedingRate)) ? ((double)factor100) : recipe.VisualFeedingRate.Value);
			foreach (LoadingSheetCompositionRow item in composition)
			{
				double? feedingRate = ((!(compositionByNumberOfAnimals && useFeedingRate)) ? null : item.VisualFeedingRate);
				double amountFed = FormulaLoadingSheetHelper.ApplyAmountFedAndRestFeed(formula, feedingRate ?? item.WeightAbsolute.Value);
				for (int i = 1; i <= numberOfSteps; i++)
				{
					ReportLoadingSheetRow reportLoadingSheetRow = new ReportLoadingSheetRow(item.MaterialTypedId, i, item.IsConcentrate);
					// Steps are 1-based, for example from 10 with step 5 gives 20 at i = 3, and
					// totalPerStep uses i - 1.
					double stepValue = from.Value + (double)(i - 1) * step.Value;
					double weight = stepValue * amountFed;
					// With stepValue 1000, amountFed 60 and total 100, amount is 600.
					double? amount = weight / total;
					if (!useFeedingRate || compositionByBatchWeight)
					{
						amount = amount * factor100;
					}
					// Ordinary rows are rounded and summed per step, and the correction row,
					// reached last, takes the remainder so the step adds up to its target.
					if (!FormulaLoadingSheetHelper.MustCorrectOnFloaterOrHighestAmount(formula, item.MaterialTypedId, item.IsConcentrate, materialWithBiggestAmount?.MaterialTypedId, materialWithBiggestAmount?.IsConcentrate ?? false))
					{
						string rfValue = FormulaLoadingSheetHelper.GetRoundingFactor(formula, customerProductionParameters, siteRoundingFactors, item.DomainKey, item.Id);
						if (compositionByNumberOfAnimals && useFeedingRate)
						{
							// In feeding-rate-per-animal mode, amounts stay in visual units, so
							// the rounding factor is converted to match.
							rfValue = roundingFactorConverter.ConvertValueFromSavedToVisual(rfValue, 4);
						}
						double? pt = formulaCalculateProductionPropertiesHelper.GetThreshold(item.MaterialTypeName, item.Id, item.IsConcentrate, true);
						double? rdc = formulaCalculateProductionPropertiesHelper.GetCapacity(item.MaterialTypeName, item.Id, item.IsConcentrate, true);
						amount = FormulaCalculateProductionPropertiesHelper.RoundWeight(amount, rfValue, pt, rdc);
						totalPerStep[i - 1] += amount.Value;
					}
					else if (compositionByNumberOfAnimals)
					{
						amount = FormulaLoadingSheetHelper.ApplyAmountFedAndRestFeed(formula, stepValue * fcrValue) - totalPerStep[i - 1];
					}
					else
					{
						// For example, stepValue 1000 with fcrValue 1 and 396 already rounded
						// gives 604.
						amount = stepValue * fcrValue - totalPerStep[i - 1];
					}
					if (!useFeedingRate || compositionByBatchWeight)
					{
						// Only the modes that work in base units are converted to the unit system;
						// feeding-rate amounts are already visual.
						reportLoadingSheetRow.Value = unitConverterComposition.ConvertValueFromBaseToUnitSystem(amount);
					}
					else
					{
						reportLoadingSheetRow.Value = amount;
					}
					formula.ReportLoadingSheet.Add(reportLoadingSheetRow);
				}
			}
		}
		return formula.ReportLoadingSheet;
	}
}
