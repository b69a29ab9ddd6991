/*
 * Brings the multiblend recipe's nutrient setup in line with the formulas of the current
 * dimension. Execute runs only on the client, with a RecipeMultiblendSharedState passed through.
 * It syncs that state, then reads the main formulas of the current dimension. It records which
 * nutrient sequences carry constraints, then adds every nutrient and value-type pair the entity
 * does not have yet.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Helpers;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;
using Norrorel.Framework.Extensions;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction(nameof(RecipeMultiblendRefreshNutrients))]
public class RecipeMultiblendRefreshNutrients : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
	public override async Task<FunctionResponse> Execute(FunctionArgument args)
	{
		// The shared state travels only as an in-process pass-through object, so a server-side
		// call would receive no state to work on.
		Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
		Ensure.NotNull(args.PassThroughObject, $"SharedFunction RecipeMultiblendRefreshNutrients requires RecipeMultiblendSharedState");

		var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject!;
		
		// Always sync before execute shared functions
		await sharedState.SyncDataForOptimization();

		int currentDimension = sharedState.CurrentDimensionId;
			
		var formulas = sharedState.Dimensions.GetMainFormulasWithoutSyncData(Entity, currentDimension);

		DetermineNutrientSequenceFromConstraints(formulas);

		FillMissingNutrients(formulas, sharedState.NutrientsById);
		
		return FunctionResponse.Ok();
	}

	private void DetermineNutrientSequenceFromConstraints(List<FormulaData> formulas)
	{
		// A set keeps each sequence id once, even when several formulas constrain the same
		// nutrient.
		var seqIds =  new HashSet<int>(); 
		foreach (var formula in formulas)
		{
			seqIds.AddRange(formula.NutrientConstraints
				.Where(x => x.HasConstraintWithoutApplyUse)
				.Select(x => x.SequenceId));
		}

		Entity.NutrientSequenceFromConstraints = seqIds.ToList();
	}
	
	private void FillMissingNutrients(List<FormulaData> formulas, Dictionary<int, Nutrient> nutrientsById)
	{
		var unitSystemId = WorkingDataSet.UnitSystemId!.Value;
		var nutrients = new HashSet<string>(Entity.Nutrients.Select(x => x.DomainKey));
		// One non-percentual formula is enough to select all non-concentrate value types; if every
		// formula is percentual, only the non-absolute types are used.
		var formulaValueTypes =  formulas.Any(x => !x.IsPercentual) ? FormulaNutrientConstraintHelper.GetAllNonConcentrate(false) : FormulaNutrientConstraintHelper.GetNonAbsolute(false);
		// Joining on the constant key 1 pairs every nutrient with every value type, so 3 nutrients
		// and 2 value types give 6 pairs.
		var nutrientWithValueTypes = nutrientsById.Values.Join(formulaValueTypes, _ => 1, _ => 1, (nutrient, formulaNutrientValueType) => (nutrient, formulaNutrientValueType));
		// New entries are compared by DomainKey against the keys already on the entity, so
		// existing nutrients are never added twice.
		Entity.Nutrients.AddRange(nutrientWithValueTypes.Select(x => new FormulaProjectNutrient(x.nutrient.Id, x.formulaNutrientValueType.Name) { UnitSystemId = unitSystemId }).Where(x => !nutrients.Contains(x.DomainKey)));
	}
}
