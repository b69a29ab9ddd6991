/*
 * Works out, on the client, which formulas were optimized for the current dimension and which
 * recipe ids must be purged afterwards. It first syncs the shared state. It then keeps the project
 * formulas that are usable main formulas and whose forecast passes the minimum-forecast rule. For
 * each kept formula it walks the material tree and collects the included recipe composition ids in
 * tree order, noting which ones are fixed. That ordered hierarchy then builds a purge list in
 * which each formula's recipes come before the formula itself, and everything is returned in one
 * result.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction(nameof(RecipeMultiblendPostProcessingGetRecipeIds))]
public class RecipeMultiblendPostProcessingGetRecipeIds : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
	public override async Task<FunctionResponse> Execute(FunctionArgument args)
	{
		// The shared state only travels in PassThroughObject, which is not serialized, so the
		// executor must run in a client context.
		Ensure.That(BusinessServices.Context is INorrorelClientContext, $"{nameof(RecipeMultiblendSharedState)} needs to remain client side and {nameof(FunctionArgument.PassThroughObject)} is NOT serialized over the wire");
		Ensure.NotNull(args.PassThroughObject, $"SharedFunction {nameof(RecipeMultiblendPostProcessingGetRecipeIds)} requires {nameof(RecipeMultiblendSharedState)}");
		var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
		// The sync is awaited before the current dimension id or any dimension data is read.
		await sharedState.SyncDataForOptimization();
		var dimensionId = sharedState.CurrentDimensionId;
		var dimensionData = await sharedState.Dimensions.GetDimensionData(dimensionId);
		var helper = new RecipeMultiblendDimensionHelper(Entity);
		// Project formulas are looked up by the mapped dimension id, while dimension data uses the
		// unmapped id.
		var mappedDimensionId = helper.GetMappedDimensionId(dimensionId);
		var formulaProjectFormulas = helper.GetProjectFormulas(mappedDimensionId);
		// Only the threshold that matches the configured action gets a nonzero value, so the other
		// comparisons below cannot fire for non-negative forecasts. Example: MinimumForecast 10
		// with action Production gives thresholds 0, 10 and 0; a forecast of 4 gives 4 - 10 <
		// -0.00001, so its type becomes Production and the formula is dropped.
		var minimumForecast = Entity.MinimumForecast ?? 0;
		var minimumForecastIgnore = Entity.MinimumForecastActionName == BestmixMinimumForecastActionType.Ignore.Name ? minimumForecast : 0;
		var minimumForecastProduction = Entity.MinimumForecastActionName == BestmixMinimumForecastActionType.Production.Name ? minimumForecast : 0;
		var minimumForecastSingleblend = Entity.MinimumForecastActionName == BestmixMinimumForecastActionType.Singleblend.Name ? minimumForecast : 0;
		// The left join gives formulas with no forecast value a forecast of 0. The -0.00001
		// tolerance keeps a forecast equal to the threshold with its own optimization type. A zero
		// forecast survives only when the resulting type is Singleblend.
		var optimizedFormulaProjectFormulas = formulaProjectFormulas
			.Where(formulaProjectFormula =>
			{
				return formulaProjectFormula.IsValidMainFormula
					&& formulaProjectFormula.Use
					&& formulaProjectFormula.OptimizationTypeName != BestmixMultiblendOptimizationType.Production.Name;
			})
			.GroupJoin((dimensionData.ForecastList ?? new()).ForecastValues, formulaProjectFormula => formulaProjectFormula.FormulaTypedId, forecastValue => forecastValue.FormulaTypedId, (formulaProjectFormula, leftJoined) => new { formulaProjectFormula, leftJoined })
			.SelectMany(a => a.leftJoined.DefaultIfEmpty(), (a, forecastValue) => new { a.formulaProjectFormula, forecastValue })
			.Select(a => new
			{
				a.formulaProjectFormula,
				forecast = a.forecastValue?.Value ?? 0,
			})
			.Select(a => new
			{
				a.formulaProjectFormula,
				a.forecast,
				actualOptimizationTypeName = a.forecast - minimumForecastIgnore < -0.00001
					? BestmixMinimumForecastActionType.Ignore.Name
					: a.forecast - minimumForecastProduction < -0.00001
						? BestmixMinimumForecastActionType.Production.Name
						: a.forecast - minimumForecastSingleblend < -0.00001
							? BestmixMinimumForecastActionType.Singleblend.Name
							: a.formulaProjectFormula.OptimizationTypeName
			})
			.Where(a => a.actualOptimizationTypeName != BestmixMinimumForecastActionType.Ignore.Name)
			.Where(a => a.actualOptimizationTypeName != BestmixMinimumForecastActionType.Production.Name)
			.Where(a => a.forecast > 0 || a.actualOptimizationTypeName == BestmixMultiblendOptimizationType.Singleblend.Name)
			.Select(a => (a.formulaProjectFormula, a.forecast, a.actualOptimizationTypeName))
			.ToList();

		// Keyed by the formula Id rather than its typed id; each value holds composition ids, and
		// the matching ordered list keeps them in first-seen tree order.
		var includedRecipeHierarchyById = new Dictionary<int, HashSet<int>>();
		var includedRecipeHierarchyById_OrderedRecipeIds = new Dictionary<int, List<int>>();
		var fixedFormulas = new HashSet<int>(); //In the optimization code we use only the Composition.Id to identify each entry so we need to do the same for this too

		foreach (var optimizedFormulaProjectFormulaId in optimizedFormulaProjectFormulas.Select(x => x.formulaProjectFormula.FormulaTypedId))
		{
			var optimizedFormula = dimensionData.Formulas.GetValueForKey(optimizedFormulaProjectFormulaId);
			if (optimizedFormula.HasIncludedRecipes)
			{
				var includedRecipes = new HashSet<int>();
				var includedRecipes_OrderedRecipeIds = new List<int>();
                
				var materialTree = dimensionData.DimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(optimizedFormula.Model.TypedId);
				
				//Cache for node parents of current node
				FormulaData? parentNodeFormula = null;
				// Using int.MinValue as a sentinel forces the parent lookup on the first node.
				int parentNodeId = int.MinValue;
			
				for (var i = 1; i < materialTree.TreeNodes.Count; i++) //start at 1 because we don't want to include the reference to optimized formula
				{
					var node = materialTree.TreeNodes[i];
					var typedId = materialTree.GetTypedIdForNodeId(node.NodeId);
				
					// The cache only helps while nodes that share a parent come one after another;
					// otherwise the parent is looked up again. Parent id 0 means a direct child of
					// the optimized formula.
					if (node.ParentNodeId != parentNodeId)
					{
						//The parent node changed so, set the cache value
						parentNodeFormula = node.ParentNodeId == 0 ? optimizedFormula : FormulaDataMaterialTreeHelper.GetFormulaForNodeId(node.ParentNodeId, materialTree, dimensionData.Formulas);
						parentNodeId = node.ParentNodeId;
					}
				
					if (typedId.IsRecipe())
					{
						// A recipe missing from the parent's composition falls back to a new
						// CompositionValue for its typed id.
						var composition = parentNodeFormula!.Composition.Find(typedId) ?? new CompositionValue(typedId);
						
						// A fixed recipe is recorded even when it is rejected on base or a
						// duplicate.
						if (dimensionData.Formulas.TryGetValue(typedId, out var findFormula) && findFormula.CompositionStateIncName == BestmixFormulaCompositionState.Fixed.Name)
						{
							fixedFormulas.Add(composition.Id);
						}
		
						// Because of short-circuiting, a recipe rejected on base is never added to
						// the set.
						if (!composition.RejectedOnBase && includedRecipes.Add(composition.Id))
						{
							includedRecipes_OrderedRecipeIds.Add(composition.Id);
						}
						else
						{
							//The recipe is rejected on base or already included, so skip its branch
							i = materialTree.GetLastIndexForBranchStartingAt(i);
						}
					}
				}

				// Formulas whose tree yields no recipe get no entry, and the purge loop's
				// TryGetValue allows for that.
				if (includedRecipes.Count > 0)
				{
					includedRecipeHierarchyById[optimizedFormula.Id] = includedRecipes;
					includedRecipeHierarchyById_OrderedRecipeIds[optimizedFormula.Id] = includedRecipes_OrderedRecipeIds;
				}
			}
		}
    
		// Build purge IDs: per optimized formula, first the not yet added recipes from its hierarchy, then the formula itself
		var purgeIds = new List<int>();
		// Deduplicates recipes that several formulas share, while formula ids are added unchecked.
		// Example: formulas A and B both include recipe R, which gives R, A, B.
		var purgeIdsSet = new HashSet<int>();

		foreach (var optimizedFormulaProjectFormulaId in optimizedFormulaProjectFormulas.Select(x => x.formulaProjectFormula.FormulaTypedId))
		{
			var optimizedFormulaData = dimensionData.Formulas.GetValueForKey(optimizedFormulaProjectFormulaId);
			
			// First add recipes from hierarchy
			if (optimizedFormulaData.HasIncludedRecipes && 
				includedRecipeHierarchyById_OrderedRecipeIds.TryGetValue(optimizedFormulaData.Id, out var orderedRecipeIds))
			{
				// Using HashSet.Add as the filter keeps only first-seen ids and keeps their order.
				foreach (var recipeId in orderedRecipeIds.Where(purgeIdsSet.Add))
				{
					purgeIds.Add(recipeId);
				}
			}
			
			// Then add the optimized formula itself
			purgeIds.Add(optimizedFormulaData.Id);
		}

		// The first set holds project-formula ids, not formula typed ids.
		return FunctionResponse.Ok(new RecipeMultiblendPostProcessingGetRecipeIdsResult(
			optimizedFormulaProjectFormulas.Select(x => x.formulaProjectFormula.Id).ToHashSet(),
			purgeIds.ToReadOnlyCollection(),
			includedRecipeHierarchyById,
			fixedFormulas));
	}
}
