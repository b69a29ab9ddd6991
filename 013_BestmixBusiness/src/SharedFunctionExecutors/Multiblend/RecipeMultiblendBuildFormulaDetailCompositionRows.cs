/*
 * Builds the display rows of one recipe's composition tree for the multiblend formula detail view,
 * and runs only on the client with a shared state passed in through the argument. Execute checks
 * the context and arguments, syncs the shared state, and resolves the main formula, its
 * previous-solution values and, when production comparison applies, a linked product with its
 * visual amounts. It then builds a diff material tree from the main formula and the linked product
 * and walks its nodes in order. Whenever a node's parent changes, it swaps in that parent's
 * formula, constraints, availability map and batch weight. Each node becomes a sub recipe row or
 * an ingredient row, filled through a chain of setters, and any other domain type throws. The
 * private helpers work out batch weights and the linked product's composition values.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Nodes;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Swing.Constraints;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

/// <summary>
/// Supposed to be executed client-side 
/// Loads properties from caches(client-side) 
/// in order to create each row of the composition tree
/// according to account and main formula type . 
/// </summary>
[ExecutesSharedFunction("RecipeMultiblendBuildFormulaDetailCompositionRows", false)]
public sealed class RecipeMultiblendBuildFormulaDetailCompositionRows
	: BestmixSharedFunctionExecutor<RecipeMultiblend>
{
	#region Constructors

	#endregion


	#region Public Methods

	/// <summary>
	/// Returns an Ok response that carries the row collection, or fails through Ensure when the
	/// context, the shared state, the recipe id or the formula's initialization phase is not as
	/// required.
	/// </summary>
	public override async Task<FunctionResponse> Execute(FunctionArgument args)
	{
		Ensure.That(
			BusinessServices.Context is INorrorelClientContext,
			"RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");

		Ensure.NotNull(args.PassThroughObject, $"SharedFunction {nameof(RecipeMultiblendBuildFormulaDetailCompositionRows)} requires RecipeMultiblendSharedState");
		// A pass-through object of any other type makes this cast throw.
		var recipeMultiblendSharedState = (RecipeMultiblendSharedState)args.PassThroughObject;

		// A missing, zero or negative id fails here, so the Value read on the next line is always
		// positive.
		Ensure.That(args.Int is > 0,
			$"SharedFunction {nameof(RecipeMultiblendBuildFormulaDetailCompositionRows)} requires recipe id to build rows");

		var recipeId = args.Int.Value;
		// The dimension and formula lookups below read the shared state, so it must be synced
		// before them.
		await recipeMultiblendSharedState.SyncDataForOptimization();

		#region NONE Dependent traversal

		var currentDimensionId = recipeMultiblendSharedState.CurrentDimensionId;

		var dimensionData = await recipeMultiblendSharedState.Dimensions.GetDimensionData(currentDimensionId);

		var mainFormula = await recipeMultiblendSharedState.Dimensions.GetMainFormulaByRecipeId(Entity, currentDimensionId, recipeId);

		// Rows can only be built once the main formula is no longer dirty at the
		// CompleteWithMinMax phase.
		Ensure.That(!mainFormula.InitializationPhase.IsDirty(FormulaInitializationPhase.CompleteWithMinMax),
			$"SharedFunction {nameof(RecipeMultiblendBuildFormulaDetailCompositionRows)} requires initialized formula to build rows");

		// -- Get PreviousSolutionFormulaCompositionValues -------------

		var previousSolutionFormulaCompositionValues =
			!Entity.CompareWithPreviousSolution
				? null
				: recipeMultiblendSharedState.PreviousSolutionData.PreviousSolutionFormulaComposition
					.FormulaCompositionValuesByFormulaTypedIdBySiteIdByDimensionId
					.GetValueForKey(currentDimensionId)?
					.GetValueForKey(mainFormula.SiteId)?
					.GetValueForKey(mainFormula.GetTypedId());

		// -- Get visual composition values from production recipe ------------

		// Force initialize model params for specific optimized dimensions to ensure all working properties are synced
		FormulaData? linkedProduct = null;
		// Stays null unless a linked product is used; it then holds that product's visual amounts
		// keyed by node id, which are later read by the diff tree's target node ids.
		Dictionary<int, VisualAmountsMainNodeData>? productVisualAmountsMainByNodeId = null;

		var checkCompareWithProduction = RecipeMultiblendDataHelper.CheckCompareWithProduction(
			BusinessServices.Context.Permissions,
			Entity);

		// False only when the project status is Loaded and no loaded results are in use; in that
		// case production comparison is skipped even if it is allowed.
		var usesProductData =
			recipeMultiblendSharedState.ProjectOptimizationStatus != BestmixFormulaOptimizationStatus.Loaded
			|| recipeMultiblendSharedState.UsesLoadedResults;

		var linkedProductUsed = false;
		if (checkCompareWithProduction
		    && usesProductData)
		{
			// A main formula that is itself a product is compared with itself. Otherwise the
			// active product linked to the recipe in this dimension is looked up.
			if (mainFormula.IsProduct)
			{
				linkedProduct = mainFormula;
				linkedProductUsed = true;
			}
			else if (recipeMultiblendSharedState.Dimensions.TryGetLinkedActiveProductWithoutSyncData(recipeId, currentDimensionId, out linkedProduct))
			{
				linkedProductUsed = true;
			}

			if (linkedProductUsed)
			{
				// Consumption is initialized only while the product is still dirty at the
				// ConsumptionFixedIncrement phase. The visual amounts lookup below depends on this
				// initialization having run.
				if (linkedProduct!.InitializationPhase.IsDirty(FormulaInitializationPhase.ConsumptionFixedIncrement))
				{
					var helper = new FormulaDataHelper(BusinessServices, null);
					await helper.InitializeRecipeModelsConsumption(
						Entity,
						currentDimensionId,
						[linkedProduct],
						dimensionData.ForecastList,
						dimensionData.Formulas,
						recipeMultiblendSharedState.GlobalFormulaRelatedData,
						dimensionData.DimensionFormulaRelatedData,
						recipeMultiblendSharedState.ExternalConstraintsById,
						recipeMultiblendSharedState.INutrientsById);
				}

				productVisualAmountsMainByNodeId = dimensionData.DimensionFormulaRelatedData.VisualAmountsMainByMainFormulaTypedId[
					linkedProduct.Model.TypedId];
			}
		}

		#endregion
		#region Dependent MaterialTree traversal

		// -- Tree traversal preparation -------------
		var rows = new RecipeMultiblendFormulaDetailCompositionRowCollection();

		// Usage is Market when the matching formula entry for the mapped dimension is optimized as
		// Singleblend or Production, and Consumption in every other case, including when no entry
		// is found.
		var applyMaterialAvailability = ApplicationSettings.RecipeApplyMaterialAvailability;
		var dimensionHelper = new RecipeMultiblendDimensionHelper(Entity);
		var mappedDimensionId = dimensionHelper.GetMappedDimensionId(currentDimensionId);
		var parentMainFormula = Entity.Formulas.FirstOrDefault(x => x.DimensionId == mappedDimensionId && x.FormulaTypedId == mainFormula.GetTypedId());
		var usage = parentMainFormula?.OptimizationTypeName == BestmixMultiblendOptimizationType.Singleblend.Name ||
		            parentMainFormula?.OptimizationTypeName == BestmixMultiblendOptimizationType.Production.Name
			? MultiblendAvailabilities.Market
			: MultiblendAvailabilities.Consumption;
		// When the cache holds no availability for the chosen usage, the Consumption availability
		// is used instead. Both lookups use the true flag of the key.
		var availabilityByMaterialTypedIdBySiteIdByDimensionId =
			recipeMultiblendSharedState.GlobalFormulaRelatedData.MultiblendMaterialsCache.AvailabilityByMaterialTypedIdBySiteIdByDimensionIdByUsage.GetValueForKey((usage, true))
			?? recipeMultiblendSharedState.GlobalFormulaRelatedData.MultiblendMaterialsCache.AvailabilityByMaterialTypedIdBySiteIdByDimensionIdByUsage.GetValueForKey((MultiblendAvailabilities.Consumption, true));
		// GetOrAddValueForKey stores an empty per-site map for this dimension in the shared cache
		// when none exists, so later lookups find an empty map rather than a missing key.
		var formulaDataAvailabilityBySiteId =
			availabilityByMaterialTypedIdBySiteIdByDimensionId?.GetOrAddValueForKey(currentDimensionId, static () => new Dictionary<int, Dictionary<NorrorelTypedId, BestmixMaterialAvailability>>());
		var availabilityByMaterialTypedIdBySiteIdByDimensionIdForLinkedProduct =
			recipeMultiblendSharedState.GlobalFormulaRelatedData.MultiblendMaterialsCache.AvailabilityByMaterialTypedIdBySiteIdByDimensionIdByUsage.GetValueForKey((
				MultiblendAvailabilities.ConsumptionIncludes,
				true));
		// Nodes under a sub formula read availability from the ConsumptionIncludes cache instead
		// of the usage-based map.
		var formulaDataAvailabilityBySiteIdForLinkedProduct =
			availabilityByMaterialTypedIdBySiteIdByDimensionIdForLinkedProduct?.GetOrAddValueForKey(currentDimensionId, static () => new Dictionary<int, Dictionary<NorrorelTypedId, BestmixMaterialAvailability>>());

		// The recipe's forecast; it is null when the dimension has no forecast list. Its visual
		// value feeds the cost per unit and every row.
		var forecast = dimensionData.ForecastList?.ForecastValues.Find(
			BestmixDomainType.Recipe.Name,
			recipeId);

		var costPerUnitHelper = new CostPerUnitHelper(BusinessServices.WorkingDataSet);
		var unitUnitConverter = await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices);
		// stdUnit is 0.010 in the user's unit system, converted to the base unit.
		var stdUnit = unitUnitConverter.ConvertValueFromUnitSystemToBase(0.010);

		var formulaDataVisualAmountsMainDict = dimensionData.DimensionFormulaRelatedData.VisualAmountsMainByMainFormulaTypedId
			.GetValueForKey(mainFormula.Model.TypedId);
		var actualFormulas = dimensionData.Formulas;

		// Groups the main formula's material constraints by formula, then by material. Only nodes
		// whose parent is a sub recipe read this map. A duplicate material within one formula
		// would make ToDictionary throw.
		var materialConstraintByConstraintTypedIdByFormulaTypedId =
			mainFormula.MainMaterialConstraints.Any()
				? mainFormula.MainMaterialConstraints
					.GroupBy(x => x.FormulaTypedId)
					.ToDictionary(x => x.Key, x => x.ToDictionary(a => a.MaterialTypedId))
				: [];

		// One shared empty map serves main-formula rows and any parent that is not a recipe or has
		// no master constraints.
		var emptyConstraintByConstraintTypedId = new Dictionary<NorrorelTypedId, MainMaterialConstraint>();
		// Start with main formula constraint
		var constraintByConstraintTypedId = emptyConstraintByConstraintTypedId;
		// The starting state matches the ParentNodeId 0 branch of the loop. Top-level nodes never
		// trigger a switch, because parentNodeId also starts at 0, so they rely on this initial
		// state.
		var parentFormula = mainFormula;
		var visualBatchWeight = GetVisualBatchWeight(parentFormula, unitUnitConverter);
		// Track parent node id to detect formula switches in the loop
		var parentNodeId = 0;

		var visualSwingConstraintsSum = (double?)null;
		// ToDictionary throws if two swing constraints share a material typed id.
		var swingConstraintsMaterialConstraintFiltered = mainFormula.SwingConstraints?.MaterialConstraints?.ToDictionary(x => x.MaterialTypedId);
		// The swing sum stays null unless the main formula has swing material constraints. It is
		// then set to the composition display factor, taken from the main formula when the batch
		// weight comes from the recipe and from the entity otherwise.
		if (swingConstraintsMaterialConstraintFiltered?.Any() == true)
		{
			var workingDataSet = new Bestmix.Domain.Helpers.WorkingDataSet(Context);
			var compositionDisplayTypeName = workingDataSet.CompositionDisplayTypeNameOverride ?? workingDataSet.CompositionDisplayTypeName!;

			var factor = Entity.BatchWeightSourceName == BestmixBatchWeightSource.Recipe.Name
				? FormulaDataVisualValuesHelper.ApplyCompositionDisplayFactor(mainFormula)
				: FormulaDataVisualValuesHelper.ApplyCompositionDisplayFactor(Entity, compositionDisplayTypeName);
			visualSwingConstraintsSum = factor;
		}
		var isRowInMainFormula = true;
		var isPercentual = mainFormula.IsPercentual;
		var constraintTypeFilterToken = new FormulaDataHelper(BusinessServices, null).CreateConstraintTypeFilterToken(
			isRowInMainFormula,
			mainFormula,
			parentFormula);
		#region MaterialTree Diff

		// linkedProduct is null when no product is used. sourceTargetMapping gives, for each tree
		// node id, the matching node in the main formula (source) and in the product (target), and
		// flags nodes that exist only in the target.
		var materialTreeProSolution =
			new CompareFormulaDataHelper(BusinessServices).CreateDiffMaterialTree(mainFormula, linkedProduct,
				dimensionData, out var sourceTargetMapping);

		#endregion

		var previousSourceNodeId = mainFormula.SiteId;
		// Top-level rows start with the usage-based availability of the main formula's site.
		var formulaDataAvailability = formulaDataAvailabilityBySiteId?.GetValueForKey(previousSourceNodeId);
		var productionPropertiesHelper = new FormulaDataProductionPropertiesHelper(recipeMultiblendSharedState.GlobalFormulaRelatedData);

		var multiblendFormulaCache = recipeMultiblendSharedState.GlobalFormulaRelatedData.MultiblendFormulaCache;
		// -- Tree traversal -------------

		foreach (var node in materialTreeProSolution.TreeNodesWithoutRoot)
		{
			var typedIdProSolution = materialTreeProSolution.GetTypedIdForNodeId(node.NodeId);
			// Every node of the diff tree is expected to have an entry in the mapping.
			var sourceTargetIds = sourceTargetMapping[node.NodeId];
			var mapSourceNodeId = sourceTargetIds.SourceNodeId;
			var mapTargetNodeId = sourceTargetIds.TargetNodeId;
			var isTargetOnly = sourceTargetIds.IsTargetOnly;

			#region  NONE Dependent  Switch processing
			/* Allow:
             * - switching formulas according to node parenting to reflect sub recipe usage (amount re-calculation is NONE Dependent)
             * - visual values (amount re-calculation is NONE Dependent)
            */
			if (node.ParentNodeId != parentNodeId)
			{
				// A parent id of 0 means the node sits directly in the main formula, so all
				// per-parent state goes back to the main formula.
				if (node.ParentNodeId == 0)
				{
					parentFormula = mainFormula;
					isRowInMainFormula = true;
					constraintByConstraintTypedId = emptyConstraintByConstraintTypedId;
					previousSourceNodeId = parentFormula.SiteId;

					formulaDataAvailability = formulaDataAvailabilityBySiteId?.GetValueForKey(previousSourceNodeId);

				}
				else
				{
					// The parent node is a sub recipe or product. Its formula is looked up among
					// the dimension's formulas, and master constraints apply only when that
					// formula is a recipe.
					parentFormula = FormulaDataMaterialTreeHelper.GetFormulaForNodeId(node.ParentNodeId, materialTreeProSolution, actualFormulas);
					isRowInMainFormula = false;

					constraintByConstraintTypedId = parentFormula.IsRecipe
					                                && materialConstraintByConstraintTypedIdByFormulaTypedId
						                                .TryGetValue(parentFormula.Model.TypedId, out var filteredConstraintByConstraintTypedId)
						? filteredConstraintByConstraintTypedId
						: emptyConstraintByConstraintTypedId;

					previousSourceNodeId = parentFormula.SiteId;
					formulaDataAvailability = formulaDataAvailabilityBySiteIdForLinkedProduct?.GetValueForKey(previousSourceNodeId);
				}

				// The filter token, batch weight and tracked parent id are refreshed on every
				// switch, so rows never mix values from two parents.
				constraintTypeFilterToken = new FormulaDataHelper(BusinessServices, null).CreateConstraintTypeFilterToken(
					isRowInMainFormula,
					mainFormula,
					parentFormula);
				visualBatchWeight = GetVisualBatchWeight(parentFormula, unitUnitConverter);
				parentNodeId = node.ParentNodeId;
			}

			// A material the parent formula does not hold, such as a target-only node, gets an
			// empty CompositionValue so a row can still be built.
			var compositionValue =
				parentFormula.Composition.Find(typedIdProSolution, false)
				?? new CompositionValue(typedIdProSolution);
			var materialConstraint =
				parentFormula.MaterialConstraints.Find(compositionValue.MaterialTypedId);
			if (materialConstraint is not null)
			{
				// This writes the computed std cost per unit back onto the parent formula's
				// constraint object, which changes shared formula data.
				materialConstraint.VisualStdCostPerUnit = costPerUnitHelper.CalculateVisualStdCostPerUnit(materialConstraint.VisualCostUnit, forecast?.VisualValue);
			}

			// This is null for main-formula rows, because their map is the empty one.
			var materialConstraintMaster = constraintByConstraintTypedId.GetValueForKey(typedIdProSolution);
			var swingConstraintMaterialConstraint =
				swingConstraintsMaterialConstraintFiltered?.GetValueForKey(typedIdProSolution);

			// Main-formula values are keyed by source node id, and linked product values further
			// down by target node id.
			var visualAmountsWithProduct = formulaDataVisualAmountsMainDict.GetValueForKey(mapSourceNodeId);
			var previousSolutionComposition = previousSolutionFormulaCompositionValues?.CompositionValuesByNodeId.GetValueForKey(mapSourceNodeId);

			var visualProductProConsumption = (double?)null;
			var compositionValueWithProduct = (CompositionValue?)null;
			if (linkedProductUsed)
			{
				compositionValueWithProduct = ProcessLinkedProductCompositionValue(productVisualAmountsMainByNodeId!, mapTargetNodeId);
				visualProductProConsumption = dimensionData
					.CompareWithProduction
					.VisualProductConsumptionByRecipeIdByProductNodeId
					.GetValueForKey(mapTargetNodeId)?
					.GetValueForKey(recipeId);

			}
			#endregion

			#region Dependent SubRecipe Composition Value Row
			// Sub recipes and products both produce a master row, and the loop moves on without
			// reaching the ingredient branch.
			if (typedIdProSolution.IsRecipeBase())
			{
				var isFixedInc = false;
				var isManualInc = false;
				IMaterial domainObject;
				var subRecipeIsMasterRecipe = false;
				var subRecipeIsUnavailable = false;
				int siteId;
				// A product takes its site from the current parent. Its master flag comes from the
				// node's typed id read with the true argument, which can differ from
				// typedIdProSolution.
				if (typedIdProSolution.IsProduct())
				{
					var listProduct =
						BusinessServices.ListObjectCache.Get<ListProduct>(typedIdProSolution.Id);
					siteId = previousSourceNodeId;
					domainObject = listProduct;
					subRecipeIsMasterRecipe = materialTreeProSolution.GetTypedIdForNodeId(node.NodeId, true).IsProductMaster();
				}
				else if (typedIdProSolution.IsRecipe())
				{
					var listRecipe = BusinessServices.ListObjectCache.Get<ListRecipe>(typedIdProSolution.Id);
					siteId = listRecipe.SiteId;
					isFixedInc = listRecipe.IsFixedInc;
					isManualInc = listRecipe.IsManualInc;
					domainObject = listRecipe;
					// A sub recipe is marked unavailable when the setting is on and the main
					// formula has a customer while the sub recipe does not; the availability
					// lookup is then skipped.
					subRecipeIsUnavailable = ApplicationSettings.GeneralSubRecipesUnavailableInCustomerRecipes &&
					                         mainFormula.HasCustomer && !listRecipe.HasCustomer;
				}
				else
				{
					throw new NotImplementedException($"BestmixDomainType {typedIdProSolution.DomainTypeName}");
				}

				// Sub recipe rows always check the ConsumptionIncludes map for their own site,
				// whatever their parent is.
				var available = subRecipeIsUnavailable ? false :
					GetAvailability(productionPropertiesHelper, siteId, formulaDataAvailabilityBySiteIdForLinkedProduct?.GetValueForKey(siteId), typedIdProSolution);

				// The sub formula is looked up in the dimension's formulas; when it is absent,
				// both inputs are null.
				var (visualBatchWeightMain, visualRoundedWeightOfSubFormulaMain) = GetOwnRoundedWeightInputs(actualFormulas.GetValueForKey(typedIdProSolution));

				var compositionRowMaster = new RecipeMultiblendFormulaDetailCompositionRow(
					domainObject,
					node,
					mapSourceNodeId,
					null,
					parentFormula.Model.TypedId,
					forecast?.VisualValue,
					isPercentual,
					stdUnit,
					subRecipeIsMasterRecipe,
					mainFormula.IsProduct,
					parentFormula.IsProduct,
					mainFormula.IsFixed,
					parentFormula.IsFixed,
					mainFormula.EvaporationFactor,
					applyMaterialAvailability,
					isFixedInc,
					isManualInc,
					isTargetOnly);

				// The setters run in a fixed chain, the same on both row kinds: composition and
				// constraints first, then rounded weight, linked product values, swing constraint
				// and previous-solution values.
				compositionRowMaster
					.SetCompositionValueWithConstraint(
						compositionValue,
						visualAmountsWithProduct,
						isRowInMainFormula,
						materialConstraint, // Actual from parent formula
						materialConstraintMaster, // Master or null
						constraintTypeFilterToken,
						available)
					.SetVisualRoundedWeightInSubRecipe(
						visualBatchWeight,
						visualBatchWeightMain.HasValue
							? unitUnitConverter.ConvertValueFromBaseToUnitSystem(visualBatchWeightMain.Value)
							: null,
						visualRoundedWeightOfSubFormulaMain
					)
					.SetLinkedProductCompositionValue(
						compositionValueWithProduct,
						visualProductProConsumption)
					.SetMaterialSwingConstraint(
						swingConstraintMaterialConstraint,
						visualSwingConstraintsSum,
						isRowInMainFormula)
					.SetPreviousSolutionValues(previousSolutionComposition);

				rows.Add(compositionRowMaster);
				continue;
			}
			#endregion

			#region Dependent Ingredient Composition Value Row
			// Ingredient availability uses the parent-dependent map and the site of the current
			// parent formula.
			if (typedIdProSolution.IsIngredient())
			{
				var ingredientIsAvailable = GetAvailability(productionPropertiesHelper, previousSourceNodeId, formulaDataAvailability, typedIdProSolution);
				var ingredient =
					BusinessServices.ListObjectCache.Get<ListIngredient>(typedIdProSolution.Id);

				// The overlay description depends on the parent formula's customer, not on the
				// main formula's customer.
				var customerOverlayForParentFormula =
					GetIngredientCustomerOverlayForParentFormula(ingredient.Id, parentFormula, recipeMultiblendSharedState.GlobalFormulaRelatedData.MultiblendFormulaCache.CustomerOverlayByCustomerId);

				var mainCompositionIsLockedIn =
					mainFormula.IsCompositionFixed;
				var compositionIsLockedIn = parentFormula.IsCompositionFixed;
				var compositionRow = new RecipeMultiblendFormulaDetailCompositionRow(
						ingredient,
						node,
						mapSourceNodeId,
						customerOverlayForParentFormula,
						parentFormula.Model.TypedId,
						forecast?.VisualValue,
						isPercentual,
						stdUnit,
						false,
						mainFormula.IsProduct,
						parentFormula.IsProduct,
						mainCompositionIsLockedIn,
						compositionIsLockedIn,
						mainFormula.EvaporationFactor,
						applyMaterialAvailability,
						false,
						false,
						isTargetOnly)
						.SetCompositionValueWithConstraint(
							compositionValue,
							visualAmountsWithProduct,
							isRowInMainFormula,
							materialConstraint, // Actual from parent formula
							materialConstraintMaster, // Master or null
							constraintTypeFilterToken,
							ingredientIsAvailable)
						.SetVisualRoundedWeightInSubRecipe(visualBatchWeight, null, null)
						.SetLinkedProductCompositionValue(
							compositionValueWithProduct,
							visualProductProConsumption)
						.SetMaterialSwingConstraint(
							swingConstraintMaterialConstraint,
							visualSwingConstraintsSum,
							isRowInMainFormula)
						.SetPreviousSolutionValues(previousSolutionComposition)
					;

				// Returns the customer id when that customer has an overlay with analysis for the
				// ingredient, and the site of the last parent in hierarchy order whose site
				// overlay has analysis. A customer id of -1 skips the customer step. A customer
				// overlay whose site value is 0 disables the site search. For example, if parents
				// A and B both have analysis, B is returned.
				static (int? FormulaProductVisualValuesSiteId, int? IngredientAnalysisCustomerId) ResolveIngredientOverlayIds(
					int ingredientId,
					int customerId,
					int siteId,
					FormulaCache formulaCache)
				{
					int? formulaProductVisualValuesSiteId = null;
					int? ingredientAnalysisCustomerId = null;
					var visualResolutionListsAvailable = true;
					var ingredientPropertiesSiteId = siteId;
					if (customerId != -1)
					{
						if (formulaCache.CustomerOverlayByCustomerId.TryGetValue(customerId, out var customerOverlays)
						    && customerOverlays.TryGetValue(ingredientId, out var customerOverlay)
						    && customerOverlay.Analysis.Any())
						{
							ingredientAnalysisCustomerId = customerId;
							var overlayVisualSiteId = formulaCache.SiteIdForOverlayValuesByCustomerId
								.GetValueForKey(customerId);
							if (overlayVisualSiteId != 0)
							{
								ingredientPropertiesSiteId = overlayVisualSiteId;
							}
							else
							{
								visualResolutionListsAvailable = false;
							}
						}
					}
					// A site id of -1 also skips the search, leaving the site id null.
					if (visualResolutionListsAvailable
					    && ingredientPropertiesSiteId != -1)
					{
						foreach (var parentId in formulaCache.SiteHierarchyHelper.GetParentsWithoutBase(ingredientPropertiesSiteId, true, true))
						{
							if (formulaCache.SiteOverlayBySiteId.TryGetValue(parentId, out var overlays)
							    && overlays.TryGetValue(ingredientId, out var overlay)
							    && overlay.Analysis.Any())
							{
								formulaProductVisualValuesSiteId = parentId;
							}
						}
					}
					return (formulaProductVisualValuesSiteId, ingredientAnalysisCustomerId);
				}

				// Returns null unless the parent's customer id is positive and that customer has
				// an overlay for the ingredient.
				static string? GetIngredientCustomerOverlayForParentFormula(int ingredientId, Bestmix.Domain.Dtos.Multiblend.FormulaData parentFormula, Dictionary<int, Dictionary<int, IngredientCustomerOverlay>> customerOverlayByCustomerId)
				{
					string? overlayDescription = null;
					if (parentFormula.CustomerId > 0 && customerOverlayByCustomerId.TryGetValue(parentFormula.CustomerId, out var customerOverlayByIngredientId))
					{
						overlayDescription = customerOverlayByIngredientId.GetValueForKey(ingredientId)?.OverlayDescription;
					}

					return overlayDescription;
				}

				// Both ids are resolved from the main formula's customer and site, not from the
				// parent formula's. The tuple is computed once per property.
				compositionRow.IngredientAnalysisSiteId = ResolveIngredientOverlayIds(ingredient.Id, mainFormula.CustomerId, mainFormula.SiteId, multiblendFormulaCache).FormulaProductVisualValuesSiteId;
				compositionRow.IngredientAnalysisCustomerId = ResolveIngredientOverlayIds(ingredient.Id, mainFormula.CustomerId, mainFormula.SiteId, multiblendFormulaCache).IngredientAnalysisCustomerId;


				rows.Add(compositionRow);
				continue;
			}
			#endregion

			// Only sub recipes, products and ingredients are supported; any other domain type ends
			// the build with an exception.
			throw new NotImplementedException($"BestmixDomainType {typedIdProSolution.DomainTypeName}");
		}
		#endregion

		// Rows are added in the same order as the tree nodes.
		return FunctionResponse.Ok(rows);

		// A cached availability decides the result, and only Available counts as true. Without a
		// cached entry, the production properties helper is asked for the material at the given
		// site.
		bool GetAvailability(FormulaDataProductionPropertiesHelper formulaDataProductionPropertiesHelper, int siteId, Dictionary<NorrorelTypedId, BestmixMaterialAvailability>? availabilityByMaterialTypedId, NorrorelTypedId materialTypedId)
		{
			if (availabilityByMaterialTypedId?.TryGetValue(materialTypedId, out var availability) == true)
			{
				return availability == BestmixMaterialAvailability.Available;
			}

			return formulaDataProductionPropertiesHelper.IsAvailable(materialTypedId.DomainTypeName, materialTypedId.Id, siteId);
		}
	}

	#endregion

	#region Private Methods
	// -- Helper Methods ----------------------------------------

	private double? GetVisualBatchWeight(FormulaData parentFormula, UnitConverterComposition unitConverterComposition)
	{
		// Returns null when the formula has no batch weight; otherwise the weight is converted
		// from base units to the user's unit system.
		var batchWeight = GetBatchWeight(parentFormula);
		return batchWeight.HasValue
			? unitConverterComposition.ConvertValueFromBaseToUnitSystem(batchWeight.Value)
			: null;
	}

	private static double? GetBatchWeight(FormulaData? formula)
	{
		return formula?.Model.BatchWeight;
	}

	/// <summary>
	/// Raw inputs for <see cref="CompositionValue.VisualRoundedWeight"/> on a sub recipe row:
	/// the own formula batch weight when set, else the sum of the rounded weights
	/// of the own composition without sub recipes.
	/// </summary>
	private static (double? BatchWeightForSubFormula, double? OwnFixedRoundedWeightSum) GetOwnRoundedWeightInputs(FormulaData? subFormula)
	{
		if (subFormula is null)
		{
			return (null, null);
		}

		var visualBatchWeight = GetBatchWeight(subFormula);
		if (visualBatchWeight is not null)
		{
			return (visualBatchWeight, null);
		}

		// Sub recipe entries are excluded, so only the formula's own materials add to the sum.
		var composition = subFormula.Composition?
			.Where(c => !c.MaterialTypedId.IsRecipeBase())
			.ToList();
		if (composition is null || composition.Count == 0)
		{
			return (null, null);
		}

		// Example: rounded weights 2.5, null and 1.5 give (null, 4.0). If every rounded weight is
		// null, the result is (null, 0.0), not (null, null).
		var ownFixedRoundedWeightSumFormula = 0.0;
		foreach (var compositionValue in composition)
		{
			if (compositionValue.VisualRoundedWeight is not null)
			{
				ownFixedRoundedWeightSumFormula += compositionValue.VisualRoundedWeight.Value;
			}
		}

		return (null, ownFixedRoundedWeightSumFormula);
	}

	private static CompositionValue ProcessLinkedProductCompositionValue(
		Dictionary<int, VisualAmountsMainNodeData> productVisualAmountsMainByNodeId,
		int nodeId)
	{
		var visualAmountsWithProduct = productVisualAmountsMainByNodeId.GetValueForKey(nodeId);
		// Only the two FE amounts are taken from the product's visual amounts. The new value
		// carries no material typed id or other fields.
		var compositionValue = new CompositionValue
		{
			VisualAmountAbsoluteFE = visualAmountsWithProduct.VisualAmountAbsoluteMain,
			VisualAmountPercentageFE = visualAmountsWithProduct.VisualAmountPercentageMain
		};
		return compositionValue;
	}
	#endregion
}
