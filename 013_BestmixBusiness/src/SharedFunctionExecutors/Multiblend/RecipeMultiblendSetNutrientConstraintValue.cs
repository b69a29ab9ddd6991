/*
 * Applies one edit to a nutrient constraint of a non-product main formula in a multiblend. Execute
 * syncs the shared state, then reads the current dimension's main formula. For a Use edit it keeps
 * the flag. For any other field it converts the entered display value into an internal value with
 * an analysis calculator built from that formula. UpdateNutrientConstraint writes the edit into
 * the matching constraint, adding a new constraint when none exists and a value was entered. For a
 * multi-dimension entity, the use flags are validated next. If the current dimension does not keep
 * its own analysis constraints, the already-converted value is copied to the same formula in every
 * other related dimension.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Swing.Deviations;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.TranslateTokens;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction(nameof(RecipeMultiblendSetNutrientConstraintValue))]
public class RecipeMultiblendSetNutrientConstraintValue : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
	public override async Task<FunctionResponse> Execute(FunctionArgument args)
	{
		Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
		Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendSetNutrientConstraintValue requires RecipeMultiblendSharedState");
		var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
		var formulaSetNutrientValueArg = args.Json.FromJson<FormulaDataSetNutrientValueArg>();
		Ensure.That(formulaSetNutrientValueArg is not null, "SharedFunction RecipeMultiblendSetNutrientConstraintValue requires FormulaDataSetNutrientValueArg");
		// Only formulas whose domain type is not Product may be edited, so product constraints are
		// never touched here.
		Ensure.That(formulaSetNutrientValueArg.MainFormulaTypedId.DomainTypeName != BestmixDomainType.Product.Name, "A product can not be changed");
		var mainFormulaTypedId = formulaSetNutrientValueArg.MainFormulaTypedId;
		var nutrientId = formulaSetNutrientValueArg.NutrientId;
		var fieldName = formulaSetNutrientValueArg.FieldName;
		var constraintTypeName = formulaSetNutrientValueArg.ConstraintTypeName;
		double? displayValue = null;

		// Runs before any dimension data is fetched, so the formula edited below is read after the
		// sync.
		await sharedState.SyncDataForOptimization();

		var currentDimensionId = sharedState.CurrentDimensionId;
		var currentDimensionData = await sharedState.Dimensions.GetDimensionData(currentDimensionId);
		var mainFormula = currentDimensionData.Formulas.GetValueForKey(mainFormulaTypedId);
		// Only one of use and value matters for a call. A Use edit leaves value null, and any
		// other field leaves use false.
		bool use = false;
		double? value = null;

		if (fieldName == nameof(NutrientConstraint.Use))
		{
			use = (bool)formulaSetNutrientValueArg.NewValue;
		}
		else
		{
			displayValue = formulaSetNutrientValueArg.NewValue is not null ? Convert.ToDouble(formulaSetNutrientValueArg.NewValue) : (double?)null;
			// The calculator is built from the current dimension's formula only. The converted
			// value is reused unchanged for every other dimension in the loop below.
			var analysisCalculator = await AnalysisCalculatorFactory.BuildAnalysisCalculator(mainFormula, BusinessServices);
			value = analysisCalculator.ConvertDisplayValueToValue(displayValue, nutrientId, constraintTypeName);
		}

		// Apply to current dimension
		UpdateNutrientConstraint(mainFormula, nutrientId, fieldName, constraintTypeName, use, value, displayValue);

		if (this.Entity.IsMultiDimension)
		{
			// Then check that all config parameters and active dimensions have same use flags
			var dimensionIdsHelper = new RecipeMultiblendDimensionHelper(Entity);
			var allDimensionsAfterCurrentDimensionIds = dimensionIdsHelper.GetSetOfCurrentAndFutureDimensionIds(sharedState.FirstDimensionId);
			if (!RecipeMultiblendDataHelper.ValidateAllDimensionsHaveSameUseFlags(BusinessServices, allDimensionsAfterCurrentDimensionIds))
				return FunctionResponse.Fail(new TokenWithParameters(BestmixToken.ErrMsg_MultiblendOptimizeDimensionsHaveDifferentUseFlags));

			var listDimension = BusinessServices.ListObjectCache.Get<ListDimension>(currentDimensionId);
			// Propagation depends on the dimension's analysis-constraint flag. The two swing
			// executors check the composition-constraint flag instead.
			if (!listDimension.UseDimensionAnalysisConstraints)
			{
				var allRelatedDimensionIds = sharedState.GlobalFormulaRelatedData.DimensionIdsForOptimizableRecipeId.GetValueForKey(mainFormulaTypedId.Id);
				// Loop over all others
				if (allRelatedDimensionIds != null && allRelatedDimensionIds.Count > 1)
				{
					foreach (var dimensionId in allRelatedDimensionIds.Where(id => id != currentDimensionId))
					{
						var dimensionData = await sharedState.Dimensions.GetDimensionData(dimensionId);
						var mainDimensionFormula = dimensionData.Formulas.GetValueForKey(mainFormulaTypedId);
						// Related dimensions that do not contain this formula are skipped
						// silently.
						if (mainDimensionFormula != null)
						{
							UpdateNutrientConstraint(mainDimensionFormula, nutrientId, fieldName, constraintTypeName, use, value, displayValue);
						}
					}
				}
			}
		}

		return FunctionResponse.Ok();
	}

	/// <summary>
	/// Finds the constraint by the pair of nutrient id and constraint type, and writes the value
	/// for the named field.
	/// </summary>
	private static void UpdateNutrientConstraint(FormulaData mainFormula, int nutrientId, string fieldName, string constraintTypeName, bool use, double? value, double? displayValue)
	{
		var nutrientConstraints = mainFormula.NutrientConstraints;
		var nutrientConstraint = nutrientConstraints.FirstOrDefault(x => x.NutrientId == nutrientId && x.ConstraintTypeName == constraintTypeName);
		// A constraint is created only when a display value is present. Clearing a bound that does
		// not exist, or setting Use when no constraint exists, changes nothing, because
		// displayValue is null on the Use path. A new constraint starts with Use set to true.
		if (nutrientConstraint is null && displayValue.HasValue)
		{
			nutrientConstraint = new NutrientConstraint()
			{
				NutrientId = nutrientId,
				ConstraintTypeName = constraintTypeName,
				Use = true
			};

			nutrientConstraints.Add(nutrientConstraint);
		}

		if (nutrientConstraint is not null)
		{
			switch (fieldName)
			{
				// Each bound stores the entered display value in its Visual field and the
				// converted value in its plain field. Its FromEquation counterpart is reset to
				// default.
				case nameof(NutrientConstraint.VisualMinimum):
					nutrientConstraint.VisualMinimum = displayValue;
					nutrientConstraint.Minimum = value;
					nutrientConstraint.MinimumFromEquation = default;
					break;
				case nameof(NutrientConstraint.VisualMaximum):
					nutrientConstraint.VisualMaximum = displayValue;
					nutrientConstraint.Maximum = value;
					nutrientConstraint.MaximumFromEquation = default;
					break;
				case nameof(NutrientConstraint.VisualTarget):
					nutrientConstraint.VisualTarget = displayValue;
					nutrientConstraint.Target = value;
					nutrientConstraint.TargetFromEquation = default;
					break;
				case nameof(NutrientConstraint.VisualLowerLimit):
					nutrientConstraint.VisualLowerLimit = displayValue;
					nutrientConstraint.LowerLimit = value;
					nutrientConstraint.LowerLimitFromEquation = default;
					break;
				case nameof(NutrientConstraint.VisualUpperLimit):
					nutrientConstraint.VisualUpperLimit = displayValue;
					nutrientConstraint.UpperLimit = value;
					nutrientConstraint.UpperLimitFromEquation = default;
					break;
				// The root bounds have no FromEquation field to reset, so only the two values are
				// written.
				case nameof(NutrientConstraint.VisualRootMinimum):
					nutrientConstraint.VisualRootMinimum = displayValue;
					nutrientConstraint.RootMinimum = value;
					break;
				case nameof(NutrientConstraint.VisualRootMaximum):
					nutrientConstraint.VisualRootMaximum = displayValue;
					nutrientConstraint.RootMaximum = value;
					break;
				case nameof(NutrientConstraint.Use):
					nutrientConstraint.Use = use;
					break;
				default:
					// An unknown field name throws. If a new constraint was added just above, it
					// stays in the list.
					throw new NotImplementedException("Field name " + fieldName + " in RecipeMultiblendSetNutrientConstraintValue");
			}
		}
	}
}
