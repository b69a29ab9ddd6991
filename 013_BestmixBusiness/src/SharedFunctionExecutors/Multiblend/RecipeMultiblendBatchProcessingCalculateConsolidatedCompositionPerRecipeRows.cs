/*
 * Builds the batch-processing rows for changing the consolidated material composition of each
 * selected main recipe, and returns them as JSON. Execute loads the shared state's current
 * dimension data and orders the selected recipe formulas by their selection position. For each
 * formula it first adds a constraint for every ingredient that lacks one. It then copies the
 * template ingredient's constraint onto the requested materials, scales their visual values, and
 * asks the helper for that formula's rows. The two fields are set in Execute and read by the
 * private methods, so those methods only work after Execute has assigned them.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
	[ExecutesSharedFunction("RecipeMultiblendBatchProcessingCalculateConsolidatedCompositionPerRecipeRows")]
	public class RecipeMultiblendBatchProcessingCalculateConsolidatedCompositionPerRecipeRows : BestmixSharedFunctionExecutor<Configuration>
	{
		/// <summary>
		/// Created and initialized anew on each Execute; UpdateVisualValuesOfComposition and the
		/// row building rely on it being set first.
		/// </summary>
		private RecipeMultiblendBatchProcessingChangeCompositionHelper _batchProcessingHelper;

		/// <summary>
		/// Holds the current dimension's data, loaded before the loop;
		/// AddMissingConsolidatedMaterialConstraints reads the material tree from it.
		/// </summary>
		private RecipeMultiblendDimensionData _dimensionData;

		public override async Task<FunctionResponse> Execute(FunctionArgument args)
		{
			bool num = BusinessServices.Context is INorrorelClientContext;
			Ensure.That(num, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
			Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendBatchProcessingCalculateConsolidatedCompositionPerRecipeRows requires RecipeMultiblendSharedState");
			RecipeMultiblendSharedState sharedState = (RecipeMultiblendSharedState)(object)args.PassThroughObject;
			CalculateBatchProcessingChangeConsolidatedCompositionPerRecipeRowArg customArgs = args.Json.FromJson<CalculateBatchProcessingChangeConsolidatedCompositionPerRecipeRowArg>();
			Ensure.That(customArgs != null, "SharedFunction RecipeMultiblendBatchProcessingCalculateConsolidatedCompositionPerRecipeRows requires CalculateBatchProcessingChangeConsolidatedCompositionPerRecipeRowArg");
			HashSet<int> mainRecipeIds = base.Entity.Selections.ObjectCollection1.EntityIds.ToHashSet();
			List<NorrorelTypedId> materialTypedIds = customArgs.MaterialTypedIds;
			int? useConstraintsOfIngredientId = customArgs.UseConstraintsOfIngredientId;
			List<Bestmix.Domain.Dtos.BatchProcessing.BatchProcessingChangeConsolidatedCompositionPerRecipeRow> batchProcessingRows = new List<Bestmix.Domain.Dtos.BatchProcessing.BatchProcessingChangeConsolidatedCompositionPerRecipeRow>();
			// Syncing is awaited before the dimension data is read, so the formulas below come
			// from the synced state.
			await sharedState.SyncDataForOptimization();
			_dimensionData = await sharedState.Dimensions.GetDimensionData(sharedState.CurrentDimensionId);
			// Maps each selected id to its position in the set's enumeration order: ids enumerated
			// as 42, 7 give {42: 0, 7: 1}, so the formulas below follow that order rather than the
			// dictionary's.
			Dictionary<int, int> indexMap = mainRecipeIds.Select((int value, int index) => new
				{
					value,
					index
				}).ToDictionary((x) => x.value, (x) => x.index);
			// Only recipe formulas among the selection are processed, so a selected id with no
			// matching recipe formula yields no rows.
			List<FormulaData> formulaDataList = (from x in _dimensionData.Formulas.Values
				where x.IsRecipe && mainRecipeIds.Contains(x.Id)
				orderby indexMap[x.Id]
				select x).ToList();
			_ = new ApplicationSettings(BusinessServices.Context);
			_batchProcessingHelper = new RecipeMultiblendBatchProcessingChangeCompositionHelper(BusinessServices);
			// Initialize is awaited once, before the helper is used for any formula.
			await _batchProcessingHelper.Initialize();
			foreach (FormulaData formulaData in formulaDataList)
			{
				// Missing ingredient constraints are added first, so that the template lookup and
				// the material filter can also find ingredients that had no constraint yet.
				AddMissingConsolidatedMaterialConstraints(formulaData);
				// The template is null when no UseConstraintsOfIngredientId is given or the
				// formula has no constraint for it; the selected constraints then keep their own
				// values.
				ConsolidatedMaterialConstraint useConstraintsOfIngredient = (useConstraintsOfIngredientId.HasValue ? formulaData.ConsolidatedMaterialConstraints.Find(useConstraintsOfIngredientId.Value, false) : null);
				List<ConsolidatedMaterialConstraint> materialsTypedIdsPossibleToChange = formulaData.ConsolidatedMaterialConstraints.Where((ConsolidatedMaterialConstraint x) => materialTypedIds.Contains(x.MaterialTypedId)).ToList();
				// Copying comes before the visual update, so the visual values are scaled from the
				// copied raw values.
				UpdateMaterialConstraintsFromUseConstraintsOfIngredient(useConstraintsOfIngredient, materialsTypedIdsPossibleToChange);
				await UpdateVisualValuesOfComposition(formulaData, materialsTypedIdsPossibleToChange);
				// Rows for this formula are appended after those of earlier formulas, keeping the
				// selection order.
				List<Bestmix.Domain.Dtos.BatchProcessing.BatchProcessingChangeConsolidatedCompositionPerRecipeRow> batchProcessingAddRows = _batchProcessingHelper.CreateBatchProcessingChangeConsolidatedCompositionRow(formulaData, materialsTypedIdsPossibleToChange, customArgs.TranslatedEnumKey, false, useConstraintsOfIngredient?.MaterialTypedId);
				batchProcessingRows.AddRange(batchProcessingAddRows);
			}
			return FunctionResponse.Ok(new FunctionArgument().WithJsonObject(batchProcessingRows));
		}

		/// <summary>
		/// Gives each ingredient in the formula's material tree a consolidated constraint if it has
		/// none. Non-ingredient materials are skipped and duplicate ids count once. A new
		/// constraint uses AmountMain for a percentual formula and Absolute otherwise. New
		/// constraints are collected and appended after the loop.
		/// </summary>
		private void AddMissingConsolidatedMaterialConstraints(FormulaData formulaData)
		{
			List<ConsolidatedMaterialConstraint> newConstraints = new List<ConsolidatedMaterialConstraint>();
			foreach (NorrorelTypedId item in (from materialTypedId in _dimensionData.DimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(formulaData.Model.TypedId).GetMaterialTypedIds()
				where materialTypedId.IsIngredient()
				select materialTypedId into x
				select x).Distinct().ToHashSet())
			{
				ConsolidatedMaterialConstraint consolidatedMaterialConstraint = formulaData.ConsolidatedMaterialConstraints.Find(item.Id, false);
				if (consolidatedMaterialConstraint == null)
				{
					consolidatedMaterialConstraint = new ConsolidatedMaterialConstraint(BestmixDomainType.Ingredient.Name, item.Id, false)
					{
						ConstraintTypeName = (formulaData.IsPercentual ? BestmixFormulaConsolidatedMaterialConstraintType.AmountMain.Name : BestmixFormulaConsolidatedMaterialConstraintType.Absolute.Name)
					};
					newConstraints.Add(consolidatedMaterialConstraint);
				}
			}
			formulaData.ConsolidatedMaterialConstraints.AddRange(newConstraints);
		}

		/// <summary>
		/// Each visual value is the raw value times the factor the helper returns for this formula
		/// and constraint type; with a factor of 100, a Minimum of 0.25 becomes a VisualMinimum of
		/// 25.
		/// </summary>
		private async Task UpdateVisualValuesOfComposition(FormulaData formulaData, IEnumerable<ConsolidatedMaterialConstraint> consolidatedMaterialConstraints)
		{
			foreach (ConsolidatedMaterialConstraint constraint in consolidatedMaterialConstraints)
			{
				double num = await _batchProcessingHelper.ConsolidatedMaterialConstraintFactorApplied100(formulaData, constraint.ConstraintType);
				constraint.VisualMinimum = constraint.Minimum * num;
				constraint.VisualMaximum = constraint.Maximum * num;
				constraint.VisualLowerLimit = constraint.LowerLimit * num;
				constraint.VisualUpperLimit = constraint.UpperLimit * num;
			}
		}

		/// <summary>
		/// Copies the template's constraint type, use flag, min/max and limits onto every target. A
		/// target that has a limits or min/max command id gets the matching overwritten flag set;
		/// targets without one keep their flags as they were.
		/// </summary>
		private void UpdateMaterialConstraintsFromUseConstraintsOfIngredient(ConsolidatedMaterialConstraint useConstraintsOfIngredient, List<ConsolidatedMaterialConstraint> consolidatedMaterialConstraints)
		{
			if (useConstraintsOfIngredient == null)
			{
				return;
			}
			foreach (ConsolidatedMaterialConstraint materialConstraint in consolidatedMaterialConstraints)
			{
				materialConstraint.ConstraintTypeName = useConstraintsOfIngredient.ConstraintTypeName;
				materialConstraint.Use = useConstraintsOfIngredient.Use;
				materialConstraint.Minimum = useConstraintsOfIngredient.Minimum;
				materialConstraint.Maximum = useConstraintsOfIngredient.Maximum;
				materialConstraint.LowerLimit = useConstraintsOfIngredient.LowerLimit;
				materialConstraint.UpperLimit = useConstraintsOfIngredient.UpperLimit;
				if (materialConstraint.LimitsCommandId.HasValue)
				{
					materialConstraint.IsLimitsFrameworkValueOverwritten = true;
				}
				if (materialConstraint.MinMaxCommandId.HasValue)
				{
					materialConstraint.IsMinMaxFrameworkValueOverwritten = true;
				}
			}
		}
	}
}
