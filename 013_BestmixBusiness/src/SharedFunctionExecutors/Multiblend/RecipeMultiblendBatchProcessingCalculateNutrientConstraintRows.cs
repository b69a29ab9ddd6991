/*
 * Builds the batch-processing rows for changing nutrient constraints on each selected main recipe,
 * and returns them as JSON. Execute orders the recipe formulas of the shared state's current
 * dimension by their selection position. For each formula it narrows the requested
 * nutrient/constraint-type pairs to those the formula can hold. It then takes the formula's
 * existing constraints for those pairs and creates fresh ones for pairs it lacks. Next it copies a
 * template nutrient's values onto them by constraint type, computes their visual values and builds
 * the rows.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Nutrients;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
	[ExecutesSharedFunction("RecipeMultiblendBatchProcessingCalculateNutrientConstraintRows")]
	public class RecipeMultiblendBatchProcessingCalculateNutrientConstraintRows : BestmixSharedFunctionExecutor<Configuration>
	{
		public override async Task<FunctionResponse> Execute(FunctionArgument args)
		{
			bool num = BusinessServices.Context is INorrorelClientContext;
			Ensure.That(num, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
			Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendBatchProcessingCalculateNutrientConstraintRows requires RecipeMultiblendSharedState");
			RecipeMultiblendSharedState sharedState = (RecipeMultiblendSharedState)(object)args.PassThroughObject;
			CalculateBatchProcessingChangeNutrientConstrainsRowArg customArgs = args.Json.FromJson<CalculateBatchProcessingChangeNutrientConstrainsRowArg>();
			Ensure.That(customArgs != null, "SharedFunction RecipeMultiblendBatchProcessingCalculateNutrientConstraintRows requires CalculateBatchProcessingChangeNutrientConstrainsRowArg");
			HashSet<int> mainRecipeIds = base.Entity.Selections.ObjectCollection1.EntityIds.ToHashSet();
			int? useConstraintsOfNutrientId = customArgs.UseConstraintsOfNutrientId;
			bool showValuesOnEndProduct = customArgs.ShowValuesOnEndProduct;
			List<BatchProcessingChangeNutrientConstraintsRow> batchProcessingRows = new List<BatchProcessingChangeNutrientConstraintsRow>();
			await sharedState.SyncDataForOptimization();
			RecipeMultiblendDimensionData dimensionData = await sharedState.Dimensions.GetDimensionData(sharedState.CurrentDimensionId);
			// Orders formulas by their position in the selection set's enumeration, as in the
			// composition variant.
			Dictionary<int, int> indexMap = mainRecipeIds.Select((int value, int index) => new
				{
					value,
					index
				}).ToDictionary((x) => x.value, (x) => x.index);
			List<FormulaData> formulaDataList = (from x in dimensionData.Formulas.Values
				where x.IsRecipe && mainRecipeIds.Contains(x.Id)
				orderby indexMap[x.Id]
				select x).ToList();
			ApplicationSettings applicationSettings = new ApplicationSettings(BusinessServices.Context);
			FormulaCalculateVisualNutrientConstraintsHelper formulaCalculateVisualNutrientConstraintsHelper = new FormulaCalculateVisualNutrientConstraintsHelper(BusinessServices);
			foreach (FormulaData formulaData in formulaDataList)
			{
				// Holds every constraint the formula has for the template nutrient, one per
				// constraint type it carries. It is null when no template is requested and empty
				// when the formula has none; in both cases nothing is copied later.
				List<NutrientConstraint> useConstraintOfNutrientValues = (useConstraintsOfNutrientId.HasValue ? formulaData.NutrientConstraints.Where((NutrientConstraint x) => (int?)x.NutrientId == useConstraintsOfNutrientId).ToList() : null);
				// The set is rebuilt from the arguments for each formula, so the filters below for
				// one formula do not carry into the next.
				HashSet<NutrientTypedId> nutrientIdsWithConstraintType = customArgs.NutrientTypedIds.ToHashSet();
				// OnRef pairs are dropped when the formula lacks a reference nutrient or reference
				// value.
				if (!formulaData.ReferenceNutrientId.HasValue || !formulaData.ReferenceNutrientValue.HasValue)
				{
					nutrientIdsWithConstraintType = (from x in nutrientIdsWithConstraintType
						where x.ConstraintTypeName != BestmixFormulaNutrientValueType.OnRef.Name
						select x).ToHashSet();
				}
				// Absolute pairs are dropped for percentual formulas; a percentual formula without
				// a reference therefore keeps neither N's OnRef nor its Absolute pair.
				if (formulaData.IsPercentual)
				{
					nutrientIdsWithConstraintType = (from x in nutrientIdsWithConstraintType
						where x.ConstraintTypeName != BestmixFormulaNutrientValueType.Absolute.Name
						select x).ToHashSet();
				}
				IEnumerable<NutrientConstraint> inRecipeNutrientConstraints = formulaData.NutrientConstraints.Where((NutrientConstraint x) => nutrientIdsWithConstraintType.Contains(x.NutrientTypedId));
				// Requested pairs the formula has no constraint for get new constraints with Use
				// set. These exist only in this list and are not added to
				// formulaData.NutrientConstraints here.
				IEnumerable<NutrientConstraint> outOfRecipeNutrientConstraints = from typedId in nutrientIdsWithConstraintType
					where !inRecipeNutrientConstraints.Any((NutrientConstraint y) => y.NutrientTypedId == typedId)
					select typedId into x
					select new NutrientConstraint
					{
						NutrientId = x.NutrientId,
						ConstraintTypeName = x.ConstraintTypeName,
						Use = true
					};
				List<NutrientConstraint> allNutrientConstraints = inRecipeNutrientConstraints.Union(outOfRecipeNutrientConstraints).ToList();
				// Template values are copied before the visual calculation, so the visual values
				// reflect them.
				UpdateNutrientConstraintsFromUseConstraintsOfNutrient(useConstraintOfNutrientValues, allNutrientConstraints);
				await formulaCalculateVisualNutrientConstraintsHelper.CalculateVisualNutrientConstraintsForBatchProcessing(formulaData, allNutrientConstraints, showValuesOnEndProduct);
				// The template list is passed on along with the constraints, the unit system and
				// the recipe-version setting.
				List<BatchProcessingChangeNutrientConstraintsRow> batchProcessingAddRows = RecipeMultiblendBatchProcessingNutrientConstraintsHelper.CreateBatchProcessingChangeCompositionNutrientConstraintRow(formulaData, base.WorkingDataSet.UnitSystemId, applicationSettings.UseRecipeVersions, allNutrientConstraints, useConstraintOfNutrientValues);
				batchProcessingRows.AddRange(batchProcessingAddRows);
			}
			return FunctionResponse.Ok(new FunctionArgument().WithJsonObject(batchProcessingRows));
		}

		/// <summary>
		/// For each template constraint, every target with the same constraint type name takes its
		/// use flag, min/max, limits and target. The nutrient id is not compared: a template with
		/// OnRef and Absolute entries updates the OnRef and Absolute constraints of all nutrients,
		/// and targets of other types are left unchanged.
		/// </summary>
		private void UpdateNutrientConstraintsFromUseConstraintsOfNutrient(List<NutrientConstraint> useConstraintOfNutrientValues, List<NutrientConstraint> nutrientConstraintsToChange)
		{
			if (useConstraintOfNutrientValues.IsNullOrEmpty())
			{
				return;
			}
			foreach (NutrientConstraint useConstraintOfNutrientValue in useConstraintOfNutrientValues)
			{
				foreach (NutrientConstraint nutrientConstraint in nutrientConstraintsToChange.Where((NutrientConstraint x) => x.ConstraintTypeName == useConstraintOfNutrientValue.ConstraintTypeName))
				{
					nutrientConstraint.Use = useConstraintOfNutrientValue.Use;
					nutrientConstraint.Minimum = useConstraintOfNutrientValue.Minimum;
					nutrientConstraint.Maximum = useConstraintOfNutrientValue.Maximum;
					nutrientConstraint.LowerLimit = useConstraintOfNutrientValue.LowerLimit;
					nutrientConstraint.UpperLimit = useConstraintOfNutrientValue.UpperLimit;
					nutrientConstraint.Target = useConstraintOfNutrientValue.Target;
					if (nutrientConstraint.LimitsCommandId.HasValue)
					{
						nutrientConstraint.IsLimitsFrameworkValueOverwritten = true;
					}
					if (nutrientConstraint.MinMaxCommandId.HasValue)
					{
						nutrientConstraint.IsMinMaxFrameworkValueOverwritten = true;
					}
				}
			}
		}
	}
}
