/*
 * Turns a solved ration's composition and nutrient analysis into result rows on a
 * FormulaEquationResultWrapper, converting base values into the chosen unit system.
 * SetFeedingSheetResult adds one row per step value to FormulaFeedingSheetResult, and
 * SetIndividualAnimalFeedingResult adds one row per animal to
 * FormulaIndividualAnimalFeedingResult. Both build one nutrient row per selected nutrient by
 * pairing it with an analysis result on nutrient id and constraint kind, then choose the
 * weight-based or the absolute converter from that result's flags.
 * InitializeFormulaConstraintCollection splits the formula's nutrient constraints into four lists
 * by value type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.RationTemplate;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Equations;
using Bestmix.Domain.Dtos.Formulas;

namespace Bestmix.Business.Equations;

public partial class ExecuteFormulaEquationHelper
{
	/// <summary>
	/// Static, so one semaphore with a single slot is shared by every instance of this class.
	/// </summary>
	private static readonly SemaphoreSlim _globalLock = new SemaphoreSlim(1, 1);

	/// <summary>
	/// Builds one row for a single step, where step is the feeding-sheet parameter value being
	/// varied and basisAmount is the total weight basis, and appends it to the wrapper's
	/// feeding-sheet results.
	/// </summary>
	private void SetFeedingSheetResult(Ration ration, NutrientSelectionFeedingSheetValueCollection nutrientSelectionFeedingSheet, int? unitSystemIdWds, ParameterValueHelper parameterValueHelperWds, UnitConverterComposition unitConverterCompositionWds, UnitConverterNutrient unitSystemNutrientCalculatorWds, FormulaEquationResultWrapper equationResultWrapper, double step, double basisAmount, CompositionValueCollection composition, List<FeedingSheetModelStandard.AnalysisResult> analysis)
	{
		// Only the first three composition entries fill Material1 to Material3, and later entries
		// are dropped; Skip(n).FirstOrDefault() yields null when there are fewer than n+1 entries,
		// so a two-material composition passes a null amount for Material3Value.
		FeedingSheetResultRow feedingSheetResultRow = new FeedingSheetResultRow(ration.FeedingSheetParameterId, unitSystemIdWds)
		{
			StepValue = parameterValueHelperWds.GetVisualValueForValue(ration.FeedingSheetParameter.DataType.Name, step, (IParameter)(object)ration.FeedingSheetParameter) as double?,
			TotalWeightBasis = unitConverterCompositionWds.ConvertValueFromBaseToUnitSystem(basisAmount),
			Material1Value = unitConverterCompositionWds.ConvertValueFromBaseToUnitSystem(composition.Skip(0).FirstOrDefault()?.AmountAbsolute),
			Material2Value = unitConverterCompositionWds.ConvertValueFromBaseToUnitSystem(composition.Skip(1).FirstOrDefault()?.AmountAbsolute),
			Material3Value = unitConverterCompositionWds.ConvertValueFromBaseToUnitSystem(composition.Skip(2).FirstOrDefault()?.AmountAbsolute)
		};
		nutrientSelectionFeedingSheet.ForEach(delegate(NutrientSelectionFeedingSheetValue x)
		{
			double? target = null;
			double? minimum = null;
			double? maximum = null;
			double? value = null;
			bool absolute = false;
			// A nutrient set to MinimumMaximum matches an analysis result with IsTarget false, and
			// any other constraint name matches one with IsTarget true. For example, nutrient 7
			// with a target constraint pairs with the entry (NutrientId 7, IsTarget true). When
			// several entries match, the first one in the list is used.
			FeedingSheetModelStandard.AnalysisResult analysisResult = analysis.FirstOrDefault((FeedingSheetModelStandard.AnalysisResult y) => y.NutrientId == x.NutrientId && y.IsTarget == (x.BestmixFeedingSheetNutrientConstraintName != BestmixFeedingSheetNutrientConstraint.MinimumMaximum.Name));
			// When no analysis result matches, the nutrient row is still added, with all four
			// values null and Absolute false.
			if (analysisResult != null)
			{
				// A result flagged on product, on dry matter or on reference is converted per
				// weight basis, and Absolute is set only when none of the three flags is set, so
				// the Absolute flag always agrees with the converter chosen.
				Func<double?, int, bool, double?> func = (analysisResult.OnProduct || analysisResult.OnDryMatter || analysisResult.OnReference) ? new Func<double?, int, bool, double?>(unitSystemNutrientCalculatorWds.ConvertValueFromBaseToUnitSystemWeightBase) : new Func<double?, int, bool, double?>(unitSystemNutrientCalculatorWds.ConvertValueFromBaseToUnitSystemAbsolute);
				if (!analysisResult.OnProduct && !analysisResult.OnDryMatter && !analysisResult.OnReference)
				{
					absolute = true;
				}
				// Target, minimum, maximum and actual value all go through the same converter,
				// with the same nutrient id and a false third argument.
				target = func(analysisResult.Target, x.NutrientId, arg3: false);
				minimum = func(analysisResult.Minimum, x.NutrientId, arg3: false);
				maximum = func(analysisResult.Maximum, x.NutrientId, arg3: false);
				value = func(analysisResult.Value, x.NutrientId, arg3: false);
			}
			// Each nutrient row takes its unit system from the parent row, so all rows in one step
			// share a unit system.
			feedingSheetResultRow.FeedingSheetResultNutrientRows.Add(new FeedingSheetResultRow.FeedingSheetResultNutrientRow
			{
				NutrientId = x.NutrientId,
				Show = x.Show,
				BestmixFeedingSheetNutrientConstraintName = x.BestmixFeedingSheetNutrientConstraintName,
				Target = target,
				Minimum = minimum,
				Maximum = maximum,
				Value = value,
				Absolute = absolute,
				UnitSystemId = feedingSheetResultRow.UnitSystemId
			});
		});
		// One row is appended on each call, so calling once per step builds the sheet in step
		// order.
		equationResultWrapper.FormulaFeedingSheetResult.Add(feedingSheetResultRow);
	}

	/// <summary>
	/// Same as the feeding-sheet row, but keyed by animal and ration. It lists every composition
	/// material, and each nutrient row also records the on-product, on-dry-matter and on-reference
	/// flags.
	/// </summary>
	private void SetIndividualAnimalFeedingResult(Ration ration, NutrientSelectionFeedingSheetValueCollection nutrientSelectionFeedingSheet, int? unitSystemIdWds, UnitConverterComposition unitConverterCompositionWds, UnitConverterNutrient unitSystemNutrientCalculatorWds, FormulaEquationResultWrapper equationResultWrapper, string animalCode, string animalIdentifier, int liveStockStageId, double basisAmount, CompositionValueCollection composition, List<FeedingSheetModelStandard.AnalysisResult> analysis)
	{
		ration.FeedingSheetParameterMaterials();
		IndividualAnimalFeedingResultRow individualAnimalFeedingResultRow = new IndividualAnimalFeedingResultRow
		{
			AnimalCode = animalCode,
			AnimalIdentifier = animalIdentifier,
			CurrentLivestockStageId = liveStockStageId,
			RationId = ration.Id,
			TotalWeightBasis = unitConverterCompositionWds.ConvertValueFromBaseToUnitSystem(basisAmount)
		};
		// Unlike the feeding-sheet row, this loop keeps all materials together with their
		// sequence, not just the first three.
		foreach (CompositionValue item in composition)
		{
			individualAnimalFeedingResultRow.MaterialRows.Add(new IndividualAnimalFeedingResultRow.IndividualAnimalFeedingResultMaterialRow
			{
				MaterialTypeName = item.MaterialTypeName,
				Id = item.Id,
				VisualAmountAbsolute = unitConverterCompositionWds.ConvertValueFromBaseToUnitSystem(item.AmountAbsolute),
				Sequence = item.Sequence
			});
		}
		nutrientSelectionFeedingSheet.ForEach(delegate(NutrientSelectionFeedingSheetValue x)
		{
			double? target = null;
			double? minimum = null;
			double? maximum = null;
			double? value = null;
			bool absolute = false;
			// The matching rule is the same as in SetFeedingSheetResult: a MinimumMaximum
			// constraint pairs with a non-target analysis entry.
			FeedingSheetModelStandard.AnalysisResult analysisResult = analysis.FirstOrDefault((FeedingSheetModelStandard.AnalysisResult y) => y.NutrientId == x.NutrientId && y.IsTarget == (x.BestmixFeedingSheetNutrientConstraintName != BestmixFeedingSheetNutrientConstraint.MinimumMaximum.Name));
			if (analysisResult != null)
			{
				Func<double?, int, bool, double?> func = (analysisResult.OnProduct || analysisResult.OnDryMatter || analysisResult.OnReference) ? new Func<double?, int, bool, double?>(unitSystemNutrientCalculatorWds.ConvertValueFromBaseToUnitSystemWeightBase) : new Func<double?, int, bool, double?>(unitSystemNutrientCalculatorWds.ConvertValueFromBaseToUnitSystemAbsolute);
				if (!analysisResult.OnProduct && !analysisResult.OnDryMatter && !analysisResult.OnReference)
				{
					absolute = true;
				}
				target = func(analysisResult.Target, x.NutrientId, arg3: false);
				minimum = func(analysisResult.Minimum, x.NutrientId, arg3: false);
				maximum = func(analysisResult.Maximum, x.NutrientId, arg3: false);
				value = func(analysisResult.Value, x.NutrientId, arg3: false);
			}
			// When no analysis result matched, the three basis flags default to false through the
			// null-conditional access.
			individualAnimalFeedingResultRow.NutrientRows.Add(new IndividualAnimalFeedingResultRow.IndividualAnimalFeedingResultNutrientRow
			{
				NutrientId = x.NutrientId,
				Show = x.Show,
				BestmixFeedingSheetNutrientConstraintName = x.BestmixFeedingSheetNutrientConstraintName,
				Target = target,
				Minimum = minimum,
				Maximum = maximum,
				Value = value,
				OnProduct = analysisResult?.OnProduct ?? false,
				OnDryMatter = analysisResult?.OnDryMatter ?? false,
				OnReference = analysisResult?.OnReference ?? false,
				Absolute = absolute,
				UnitSystemId = unitSystemIdWds
			});
		});
		// One row is appended per animal on each call.
		equationResultWrapper.FormulaIndividualAnimalFeedingResult.Add(individualAnimalFeedingResultRow);
	}

	/// <summary>
	/// Needs _formula.NutrientConstraints to be loaded first. The four lists are filtered views of
	/// it by value type, and they replace any lists assigned earlier.
	/// </summary>
	private void InitializeFormulaConstraintCollection()
	{
		_formula.AnalysisConstraintsAbsolute = _formula.NutrientConstraints.GetAllConstraintsForType(BestmixFormulaNutrientValueType.Absolute);
		_formula.AnalysisConstraintsOnProduct = _formula.NutrientConstraints.GetAllConstraintsForType(BestmixFormulaNutrientValueType.OnProduct);
		_formula.AnalysisConstraintsOnDryMatter = _formula.NutrientConstraints.GetAllConstraintsForType(BestmixFormulaNutrientValueType.OnDM);
		_formula.AnalysisConstraintsOnRef = _formula.NutrientConstraints.GetAllConstraintsForType(BestmixFormulaNutrientValueType.OnRef);
	}
}
