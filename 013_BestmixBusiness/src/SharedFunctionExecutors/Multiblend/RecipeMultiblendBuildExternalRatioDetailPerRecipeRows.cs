/*
 * Builds the per-recipe detail rows for one external ratio constraint, chosen by the id in the
 * JSON argument, from the client-side shared state handed over as the pass-through object. After
 * syncing that state, it keeps the main formulas that participate in the current dimension and
 * initialises consumption for those whose batch size is dirty. It adds a row for each main formula
 * with an absolute visual amount for the constraint. For each numerator material found in that
 * formula's material tree, it also adds a row for the formula directly above the material. Rows
 * are keyed by typed id, so each formula appears once in the returned collection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Enums;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction(nameof(RecipeMultiblendBuildExternalRatioDetailPerRecipeRows))]
public class RecipeMultiblendBuildExternalRatioDetailPerRecipeRows : BestmixSharedFunctionExecutor<RecipeMultiblend> {
	public override async Task<FunctionResponse> Execute(FunctionArgument args) {
		Ensure.That(BusinessServices.Context is INorrorelClientContext, $"RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
		Ensure.NotNull(args.PassThroughObject, "SharedFunction " + nameof(RecipeMultiblendBuildExternalRatioDetailPerRecipeRows) + " requires RecipeMultiblendSharedState");
		RecipeMultiblendBuildExternalRatioDetailPerRecipeRowsArg arg = args.Json.FromJson<RecipeMultiblendBuildExternalRatioDetailPerRecipeRowsArg>();
		Ensure.That(arg != null, "SharedFunction " + nameof(RecipeMultiblendBuildExternalRatioDetailPerRecipeRows) + " requires RecipeMultiblendBuildExternalRatioDetailPerRecipeRowsArg");
		int constraintId = arg!.ConstraintId;
		RecipeMultiblendSharedState sharedState = (RecipeMultiblendSharedState)args.PassThroughObject!;
		ExternalConstraint constraint = sharedState.ExternalConstraintsById[constraintId];
		ExtraConstraintValueCollection? numeratorConstraints = constraint.Constraints.NumeratorConstraints;
		Dictionary<NorrorelTypedId, RecipeMultiblendExternalRatioDetailPerRecipeRow> rows = [];
		// The sync runs before any dimension data, formulas or constraint amounts are read below,
		// so they all come from the synced state.
		await sharedState.SyncDataForOptimization();
		CostPerUnitHelper costPerUnitHelper = new(BusinessServices.WorkingDataSet);
		Bestmix.Business.Helpers.UnitConverter.UnitConverterComposition unitConverter = await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices);
		RecipeMultiblendDimensionHelper dimensionHelper = new(Entity);
		FormulaDataHelper formulaDataHelper = new(BusinessServices);
		int dimensionId = sharedState.CurrentDimensionId;
		int? mappedDimensionId = dimensionHelper.GetMappedDimensionId(dimensionId);
		RecipeMultiblendDimensionData dimensionData = await sharedState.Dimensions.GetDimensionData(sharedState.CurrentDimensionId);
		MultiblendForecastHelper forecastHelper = new(Entity, dimensionData.ForecastList);
		RecipeMultiblendDimensionFormulaRelatedData dimensionFormulaRelatedData = dimensionData.DimensionFormulaRelatedData;
		// Project formulas are taken from the mapped dimension, but main formulas are loaded for
		// the current dimension id and limited to these project formula ids.
		IEnumerable<int> projectFormulaIds = dimensionHelper.GetProjectFormulas(mappedDimensionId).Select(projectFormula => projectFormula.Id);
		List<FormulaData> mainFormulas = sharedState.Dimensions.GetMainFormulasByRecipeIdsWithoutSyncData(Entity, dimensionId, projectFormulaIds);
		HashSet<int> recipeIdsThatParticipate = forecastHelper.GetMainRecipeIdsThatParticipate(dimensionId);
		// Main formulas whose recipe does not participate in the forecast for this dimension are
		// dropped before any row is built.
		mainFormulas.RemoveAll(formula => !recipeIdsThatParticipate.Contains(formula.RecipeId));
		// Only formulas whose batch size phase is dirty are re-initialised, so that the
		// consumption values read in the loop match their current batch size.
		List<FormulaData> mainFormulasWithUnsyncedData = mainFormulas.Where(mainFormula => mainFormula.InitializationPhase.IsDirty(FormulaInitializationPhase.BatchSize)).ToList();
		if (mainFormulasWithUnsyncedData.Any())
			await formulaDataHelper.InitializeRecipeModelsConsumption(Entity, dimensionId, mainFormulasWithUnsyncedData, dimensionData.ForecastList, dimensionData.Formulas, sharedState.GlobalFormulaRelatedData, dimensionData.DimensionFormulaRelatedData, sharedState.ExternalConstraintsById, sharedState.INutrientsById);
		// This flag chooses between the two consumption calculations used for sub-formula rows
		// further down.
		bool isOnBatchWeight = new WorkingDataSet(Context).CompositionDisplayTypeName == BestmixCompositionDisplayType.OnBatchWeight.Name;
		foreach (FormulaData mainFormula in mainFormulas) {
			ExternalMaterialConstraint? constraintData = mainFormula.Model.ExternalMaterialConstraints.Find(constraintId);
			// A main formula with no absolute visual amount for this constraint gets no row, and
			// none of its sub-formulas are added through it.
			if (constraintData.VisualAmountAbsolute != null) {
				NorrorelTypedId mainFormulaTypedId = mainFormula.GetTypedId();
				bool isPercentual = mainFormula.IsPercentual;
				ForecastValue? forecastValue = dimensionData.ForecastList?.ForecastValues.Find(BestmixDomainType.Recipe.Name, mainFormula.RecipeId);
				MaterialTree materialTree = dimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(mainFormulaTypedId);
				string? mainFormulaFilter = formulaDataHelper.CreateConstraintTypeFilterToken(true, mainFormula, mainFormula);
				// The cost per unit is written back into the constraint data before
				// SetExternalMaterialConstraint reads it on the next line.
				constraintData.VisualStdCostPerUnit = costPerUnitHelper.CalculateVisualStdCostPerUnit(constraintData.VisualCostUnit, forecastValue?.VisualValue);
				RecipeMultiblendExternalRatioDetailPerRecipeRow row = new RecipeMultiblendExternalRatioDetailPerRecipeRow(mainFormulaTypedId, isPercentual).SetFormula(mainFormula).SetExternalMaterialConstraint(constraintData, mainFormulaFilter);
				// When the forecast list id is -3 the lookup is skipped; a missing forecast list
				// makes the condition true and sets the value to null.
				if (dimensionData.ForecastList?.Id != -3)
					row.VisualForecastValue = dimensionData.ForecastList?.ForecastValues.Find(row.FormulaTypeName, row.FormulaTypedId.Id)?.VisualValue;
				// Keyed by typed id, so a main formula is added once and replaces a row that an
				// earlier main formula added for it as a sub-formula; a sub-formula already
				// present is skipped below rather than added twice.
				rows[mainFormulaTypedId] = row;

				if (recipeIdsThatParticipate.Contains(mainFormula.RecipeId))
					foreach (NorrorelTypedId materialTypedId in numeratorConstraints!.Select(x => x.MaterialTypedId)) {
						// Numerator materials that do not occur in this tree are skipped, and a
						// material found at several nodes is visited once per node.
						if (materialTree.TryGetNodeIdsForTypedId(materialTypedId, out List<int>? nodeIds))
							foreach (int nodeId in nodeIds) {
								// The first parent of the material's node names the formula that
								// consumes that material directly.
								int parentId = materialTree.GetParentNodeIds(nodeId).First();
								NorrorelTypedId typedId = materialTree.GetTypedIdForNodeId(parentId);
								FormulaData? formula = dimensionData.Formulas.GetValueForKey(typedId);
								// A parent is skipped when the dimension has no formula for it or
								// when it already has a row, which includes the main formula
								// itself.
								if (formula is not null && !rows.TryGetValue(typedId, out RecipeMultiblendExternalRatioDetailPerRecipeRow? existingRow)) {
									ExternalMaterialConstraint additionalConstraintData = formula.Model.ExternalMaterialConstraints.Find(constraintId);
									// The sub-formula row gets the filter token of the main
									// formula, not one built for the sub-formula.
									mainFormulaFilter = formulaDataHelper.CreateConstraintTypeFilterToken(true, mainFormula, mainFormula);
									// On batch weight the percentage is divided by batch weight,
									// converted to base and scaled by 100; with a converter that
									// leaves values unchanged, 50 over a batch weight of 1000
									// gives 5.
									double? consumption = !isOnBatchWeight ? additionalConstraintData.VisualAmountPercentage : (unitConverter.ConvertValueFromUnitSystemToBase(additionalConstraintData.VisualAmountPercentage / formula.BatchWeight) * 100);
									// The consumption is adjusted by the formula's evaporation
									// factor and then converted back to the display unit system.
									double? visualValue = unitConverter.ConvertValueFromBaseToUnitSystem(consumption * formula.EvaporationFactor);
									// The cost per unit of a sub-formula row uses the main
									// recipe's forecast value, not a forecast for the sub-formula.
									additionalConstraintData.VisualStdCostPerUnit = costPerUnitHelper.CalculateVisualStdCostPerUnit(additionalConstraintData.VisualCostUnit, forecastValue?.VisualValue);
									existingRow = new RecipeMultiblendExternalRatioDetailPerRecipeRow(typedId, isPercentual).SetFormula(formula).SetExternalMaterialConstraint(visualValue, additionalConstraintData, mainFormulaFilter);
									if (dimensionData.ForecastList?.Id != -3)
										existingRow.VisualForecastValue = dimensionData.ForecastList?.ForecastValues.Find(existingRow.FormulaTypeName, existingRow.FormulaTypedId.Id)?.VisualValue;
									rows.Add(typedId, existingRow);
								}
							}
					}
			}
		}
		return FunctionResponse.Ok(new RecipeMultiblendExternalRatioDetailPerRecipeRowCollection(rows.Values));
	}
}
