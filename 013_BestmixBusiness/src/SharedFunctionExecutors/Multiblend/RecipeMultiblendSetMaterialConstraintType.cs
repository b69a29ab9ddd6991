/*
 * Changes the constraint type of one material in a multiblend formula and carries that change to
 * related formulas and dimensions, working on client-side shared state only. Execute validates the
 * requested type against the reference nutrient state of the parent and main formulas. It then
 * calls EnsureConstraint to find or create the material constraint and to pick the object to edit:
 * the recipe-level MaterialConstraint, or a MainMaterialConstraint on the main formula. Stored
 * bounds are rebuilt from visual bounds, sub-recipe sensitivity is cleared per affected main
 * recipe, and one result is collected per main recipe. For multi-dimension entities, type and base
 * bounds are then copied to the same constraint in other dimensions that use the parent recipe.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Nodes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.Trackers.Multiblend;
using Newtonsoft.Json;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
	[ExecutesSharedFunction(
		"RecipeMultiblendSetMaterialConstraintType",
		false)]
	public class RecipeMultiblendSetMaterialConstraintType
		: BestmixSharedFunctionExecutor<RecipeMultiblend>
	{
		/// <summary>
		/// Set/align material constraint type in all formulas.
		///
		/// 1. Determine the material constraint that is currently set.
		/// 2. Determine the desired material constraint from the function argument (‘ConstraintTypeName’).
		/// 3. Recalculate Minimum, Maximum, LowerLimit and UpperLimit from the visual bounds
		/// </summary>
		public override async Task<FunctionResponse> Execute(FunctionArgument args)
		{
			// The shared state exists only as an in-memory PassThroughObject, so the function
			// refuses to run in any context that is not a client context.
			Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
			Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendSetMaterialConstraintType requires RecipeMultiblendSharedState");
			// A direct cast, so a pass-through object of any other type throws
			// InvalidCastException here.
			var recipeMultiblendSharedState = (RecipeMultiblendSharedState)args.PassThroughObject;

			var formulaDataSetMaterialConstraintTypeArg = args.Json.FromJson<FormulaDataSetMaterialConstraintTypeArg>();
			Ensure.That(formulaDataSetMaterialConstraintTypeArg != null, "SharedFunction RecipeMultiblendSetMaterialConstraintType requires FormulaDataSetMaterialConstraintTypeArg");
			// A parent formula of the Product domain type is refused before anything is read or
			// changed.
			Ensure.That(formulaDataSetMaterialConstraintTypeArg.FormulaMaterialArg.MaterialParentFormulaTypedId.DomainTypeName != BestmixDomainType.Product.Name, "A product can not be changed. Changing the ConstraintType would change meaning of values.");

			var mainFormulaTypedId = formulaDataSetMaterialConstraintTypeArg.FormulaMaterialArg.MainFormulaTypedId;
			var parentFormulaTypedId = formulaDataSetMaterialConstraintTypeArg.FormulaMaterialArg.MaterialParentFormulaTypedId;
			var materialTypedId = formulaDataSetMaterialConstraintTypeArg.FormulaMaterialArg.MaterialTypedId;
			var isConcentrate = formulaDataSetMaterialConstraintTypeArg.FormulaMaterialArg.IsConcentrate;

			var constraintTypeName = formulaDataSetMaterialConstraintTypeArg.ConstraintTypeName;
			var constraintType = BestmixFormulaMaterialConstraintType.GetByName(constraintTypeName);

			var previousConstraintTypeName = formulaDataSetMaterialConstraintTypeArg.PreviousConstraintTypeName;
			// The previous type is used only inside EnsureConstraint, to detect a promotion to or
			// demotion from main-constraint status, which decides the direction in which visual
			// bounds are copied.
			var previousConstraintType = BestmixFormulaMaterialConstraintType.GetByName(previousConstraintTypeName);

			var formulaDataVisualValuesHelper = new FormulaDataVisualValuesHelper(BusinessServices);
			var unitConverterComposition = await formulaDataVisualValuesHelper.GetUnitConverterComposition();
			var unitConverterNutrient = await formulaDataVisualValuesHelper.GetUnitConverterNutrient();
			var formulaDataHelper = new FormulaDataHelper(BusinessServices);
			var formulaDataCalculateCompositionAmountsHelper = new FormulaDataCalculateCompositionAmountsHelper(
				BusinessServices,
				formulaDataVisualValuesHelper);

			var multiblendFormulaDataSetMaterialConstraintTypeResults = new List<FormulaDataSetMaterialConstraintTypeResult>();

			// The sync is awaited before any dimension data is fetched, so the formulas read below
			// are the synchronized ones.
			await recipeMultiblendSharedState.SyncDataForOptimization();
			var currentDimensionId = recipeMultiblendSharedState.CurrentDimensionId;
			var dimensionData = await recipeMultiblendSharedState.Dimensions.GetDimensionData(currentDimensionId);
			var formulaData = dimensionData.Formulas.GetValueForKey(parentFormulaTypedId);

			// AmountRefRecipe depends on the parent formula's reference nutrient, while
			// AbsoluteRef and AmountRef are checked against the main formula below; each violation
			// throws rather than returning a failed response.
			if (formulaData.HasInvalidReferenceNutrientAndValue && (constraintTypeName == BestmixFormulaMaterialConstraintType.AmountRefRecipe.Name))
			{
				throw new InvalidOperationException($"Not allowed to set constraint '{constraintTypeName}' if there is no valid reference nutrient & value");
			}
			
			var mainFormulaData = dimensionData.Formulas.GetValueForKey(mainFormulaTypedId);
			if (mainFormulaData.HasInvalidReferenceNutrientAndValue)
			{
				if (constraintTypeName == BestmixFormulaMaterialConstraintType.AbsoluteRef.Name || constraintTypeName == BestmixFormulaMaterialConstraintType.AmountRef.Name)
				{
					throw new InvalidOperationException($"Not allowed to set constraint '{constraintTypeName}' if there is no valid reference nutrient & value");
				}
			}
			
			// depending on argument this changes mainFormula.MaterialConstraints[matchingConstraint].ConstraintTypeName (i.e. constraint on target of optimization, not only on optimization function argument)
			// below, the constraint is mirrored to all formulas in material tree
			IHasMaterialConstraint constraint;
			MainMaterialConstraint mainMaterialConstraint;
			MaterialConstraint materialConstraint;
			// EnsureConstraint may add a MaterialConstraint to the parent formula and add or
			// remove a MainMaterialConstraint on the main formula; constraint refers to whichever
			// of the two is edited next, and mainMaterialConstraint stays null when the parent is
			// the main formula.
			EnsureConstraint(mainFormulaTypedId, parentFormulaTypedId, materialTypedId, isConcentrate, constraintTypeName, constraintType, previousConstraintType, formulaData, mainFormulaData, out constraint, out mainMaterialConstraint, out materialConstraint);

			// Only the chosen object gets the new type name; when a main constraint is edited, the
			// recipe-level constraint keeps its old type name.
			constraint.ConstraintTypeName = constraintTypeName;
			// The factor links stored and visual values for the new type and is derived from both
			// formulas and the composition and nutrient unit converters.
			var currentFactor = formulaDataCalculateCompositionAmountsHelper.MaterialConstraintFactor(
				mainFormulaData,
				formulaData,
				constraintType,
				unitConverterComposition,
				unitConverterNutrient);
			var applyFactor100 = formulaDataVisualValuesHelper.ApplyFactor100(formulaData, currentFactor, constraintType.IsAbsOrDmConstraint());
			// A null result from ApplyFactor100 falls back to 1, which makes each stored bound
			// equal its visual bound; with a factor of 100, a VisualMaximum of 5 becomes a Maximum
			// of 0.05.
			currentFactor = applyFactor100 ?? 1d;

			// A zero factor skips the rescale, so the stored bounds keep their previous values
			// instead of being divided by zero.
			if (currentFactor != 0)
			{
				// The cast requires the constraint to implement the decoration interface, and it
				// throws otherwise; all six stored bounds follow the same rule of visual value
				// divided by factor.
				constraint.Minimum = ((IHasMaterialConstraintsDecoration)constraint).VisualMinimum / currentFactor;
				constraint.Maximum = ((IHasMaterialConstraintsDecoration)constraint).VisualMaximum / currentFactor;
				constraint.LowerLimit = ((IHasMaterialConstraintsDecoration)constraint).VisualLowerLimit / currentFactor;
				constraint.UpperLimit = ((IHasMaterialConstraintsDecoration)constraint).VisualUpperLimit / currentFactor;
				constraint.RootMinimum = ((IHasMaterialConstraintsDecoration)constraint).VisualRootMinimum / currentFactor;
				constraint.RootMaximum = ((IHasMaterialConstraintsDecoration)constraint).VisualRootMaximum / currentFactor;
			}

			var currentComposition = formulaData.Composition.Find(materialTypedId, isConcentrate);
			List<NorrorelTypedId> mainRecipeTypedIds;
			// A material in an included recipe with no main constraint affects every main recipe
			// that includes that recipe, so those recipe ids are produced as Recipe typed ids;
			// otherwise only the main formula is affected.
			if (parentFormulaTypedId != mainFormulaTypedId && mainMaterialConstraint == null) // e.g. 'RegardReactionConstant' executed
			{
				mainRecipeTypedIds = dimensionData.DimensionFormulaRelatedData.MainRecipeIdsForIncludedRecipeId.GetValueForKey(parentFormulaTypedId.Id)
					.Select(mainRecipeId => NorrorelTypedId.Create(BestmixDomainType.Recipe.Name, mainRecipeId)).ToList();
			}
			else // e.g. 'RegardMaterialAmount'
			{
				mainRecipeTypedIds = new List<NorrorelTypedId> { mainFormulaTypedId };
			}

			foreach(var mainRecipeTypedId in mainRecipeTypedIds)
			{
				// clear cache for all main formulas in material tree
				// e.g.:
				// F1 has one material m1 and A1 and B1 and both have one material m1 (material m1 is NOT in material tree F1 -> A1 -> B1 -> m1)
				// change constraint on m1 in mainFormula F1
				// => cache for F1 has to be cleared AND cache for B1 (and transitive: A1) has to be cleared
				var materialTree = dimensionData.DimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(mainRecipeTypedId);
				// These are the tree nodes where the material sits under the parent formula within
				// this main recipe.
				var visualAmountsNodeIds = materialTree.GetNodeIdsForMaterialInParent(materialTypedId, parentFormulaTypedId);
				// While the main recipe is dirty for the RegardCurrentStatus phase, an empty node
				// list is returned; otherwise each node is paired with its visual amounts main
				// data.
				var visualAmountsNodeData = dimensionData.Formulas.GetValueForKey(mainRecipeTypedId).InitializationPhase.IsDirty(FormulaInitializationPhase.RegardCurrentStatus)
					? new List<NodeIdWithVisualAmountsMainNodeData>()
					: visualAmountsNodeIds.Select(nodeId => new NodeIdWithVisualAmountsMainNodeData(nodeId, dimensionData.DimensionFormulaRelatedData.VisualAmountsMainByMainFormulaTypedId.GetValueForKey(mainRecipeTypedId).GetValueForKey(nodeId))).ToList();

				// Distinct ensures each parent sub-recipe has its sensitivity cleared once, even
				// when the material appears at several nodes of the tree.
				foreach (var subRecipeTypedId in visualAmountsNodeIds.SelectMany(materialTree.GetMaterialTypedIdsForParents).Distinct().Select(dimensionData.Formulas.GetValueForKey))
				{
					formulaDataHelper.ClearSensitivity(subRecipeTypedId);
				}

				// Results differ only in main recipe id and node data; composition and both
				// constraints are the same objects in every result.
				multiblendFormulaDataSetMaterialConstraintTypeResults.Add(new FormulaDataSetMaterialConstraintTypeResult(
					mainRecipeTypedId,
					currentComposition,
					materialConstraint,
					mainMaterialConstraint,
					visualAmountsNodeData));
			}

			// keep all dimensions congruent to current dimension
			if (Entity.IsMultiDimension)
			{
				var dimensionHelper = new RecipeMultiblendDimensionHelper(Entity);
				// Use flags are checked after the current dimension has already been changed, so a
				// failed response here leaves those changes in place.
				var dimensionIdsStartingFromCurrent = dimensionHelper.GetSetOfCurrentAndFutureDimensionIds(recipeMultiblendSharedState.FirstDimensionId);

				if (!RecipeMultiblendDataHelper.ValidateAllDimensionsHaveSameUseFlags(BusinessServices, dimensionIdsStartingFromCurrent))
				{
					return FunctionResponse.Fail(new TokenWithParameters(BestmixToken.ErrMsg_MultiblendOptimizeDimensionsHaveDifferentUseFlags));
				}

				var dimension = BusinessServices.ListObjectCache.Get<ListDimension>(currentDimensionId);
				// Constraints are mirrored to other dimensions only when the current dimension
				// does not use its own composition constraints.
				if (!dimension.UseDimensionCompositionConstraints)
				{
					var globalDimensionIds = recipeMultiblendSharedState.GlobalFormulaRelatedData.DimensionIdsForOptimizableRecipeId.GetValueForKey(parentFormulaTypedId.Id);
					// A null id list makes the comparison false, so mirroring is skipped, just as
					// it is for a recipe found in a single dimension.
					if (globalDimensionIds?.Count > 1) //only do this if current recipe is used in multi dimension
					{
						foreach (var id in globalDimensionIds.Where(id => id != currentDimensionId))
						{
							var otherDimensionData = await recipeMultiblendSharedState.Dimensions.GetDimensionData(id);
							// Another dimension may lack the main formula; in that case only the
							// parent's recipe-level constraint is aligned.
							var hasDimensionFormula = otherDimensionData.Formulas.ContainsKey(mainFormulaTypedId);
							var currentFormulaData = otherDimensionData.Formulas.GetValueForKey(parentFormulaTypedId);
							// The same reference nutrient checks as for the current dimension run
							// for each other dimension, and any failure throws after earlier
							// dimensions were already changed.
							if (currentFormulaData.HasInvalidReferenceNutrientAndValue && (constraintTypeName == BestmixFormulaMaterialConstraintType.AmountRefRecipe.Name))
							{
								throw new InvalidOperationException($"Not allowed to set constraint '{constraintTypeName}' if there is no valid reference nutrient & value");
							}

							if (hasDimensionFormula)
							{
								var otherMainFormulaData = otherDimensionData.Formulas.GetValueForKey(mainFormulaTypedId);
								if (otherMainFormulaData.HasInvalidReferenceNutrientAndValue)
								{
									if (constraintTypeName == BestmixFormulaMaterialConstraintType.AbsoluteRef.Name || constraintTypeName == BestmixFormulaMaterialConstraintType.AmountRef.Name)
									{
										throw new InvalidOperationException($"Not allowed to set constraint '{constraintTypeName}' if there is no valid reference nutrient & value");
									}
								}
								IHasMaterialConstraint otherConstraint;
								MainMaterialConstraint otherMainMaterialConstraint;
								MaterialConstraint otherMaterialConstraint;
								// Running EnsureConstraint on the other dimension's formulas
								// repeats the same promotion or demotion there, so both dimensions
								// end with the same kind of constraint object.
								EnsureConstraint(mainFormulaTypedId, parentFormulaTypedId, materialTypedId, isConcentrate, constraintTypeName, constraintType, previousConstraintType, currentFormulaData, otherMainFormulaData, out otherConstraint, out otherMainMaterialConstraint, out otherMaterialConstraint);
								if (otherConstraint != null)
								{
									// Base bounds are copied from the current dimension's edited
									// constraint, and the new type name is then applied.
									otherConstraint.TakeOverBaseBoundsFromConstraint(constraint);
									otherConstraint.ConstraintTypeName = constraintTypeName;
								}
							}
							else
							{
								// similar to setting the SpecialConstraintType in RecipeMultiblendSetCompositionConstraintProperties.Solubles
								var constraintOfTheSameDimension = currentFormulaData.MaterialConstraints.Find(materialTypedId, isConcentrate);
								if (constraintOfTheSameDimension != null)
								{
									// This copies from the recipe-level constraint and takes its
									// type name, which is not the new type when the current edit
									// went to a main constraint.
									constraintOfTheSameDimension.TakeOverBaseBoundsFromConstraint(materialConstraint);
									constraintOfTheSameDimension.ConstraintTypeName = materialConstraint.ConstraintTypeName;
								}
							}
						}
					}
				}
			}
			// Only the current dimension's main recipes appear in the results; changes to other
			// dimensions are made directly on shared state.
			return FunctionResponse.Ok(multiblendFormulaDataSetMaterialConstraintTypeResults);
		}

		/// <summary>
		/// Resolves the constraint to edit for one material and keeps recipe-level and main
		/// constraints consistent with the new type, moving visual bounds between them on promotion
		/// or demotion.
		/// </summary>
		private static void EnsureConstraint(NorrorelTypedId mainFormulaTypedId, NorrorelTypedId parentFormulaTypedId, NorrorelTypedId materialTypedId, bool isConcentrate, string constraintTypeName, BestmixFormulaMaterialConstraintType constraintType, BestmixFormulaMaterialConstraintType previousConstraintType, FormulaData parentFormula, FormulaData mainFormula, out IHasMaterialConstraint constraint, out MainMaterialConstraint mainMaterialConstraint, out MaterialConstraint materialConstraint)
		{
			mainMaterialConstraint = null;

			materialConstraint = parentFormula.MaterialConstraints.Find(materialTypedId, isConcentrate);
			if (materialConstraint == null)
			{
				// A missing constraint is created as AmountRecipe with Use set and added to the
				// parent formula before any type checks, so it stays added even if a check below
				// throws.
				materialConstraint = new MaterialConstraint(materialTypedId, isConcentrate)
				{
					ConstraintTypeName = BestmixFormulaMaterialConstraintType.AmountRecipe.Name,
					Use = true
				};
				parentFormula.MaterialConstraints.Add(materialConstraint);
			}

			// see Bestmix.Business.BusinessServices.ExecuteRecipeMultiblendData.ConvertConstraints
			// enzymes go in composition of RecipeMultiblend without MainMaterialConstraint, but they have to respect the enzyme computations, they are not real materials
			if (materialConstraint.IsEnzyme)
			{
				// Enzymes are restricted to a single type each: non-phytase enzymes allow only
				// AmountRecipe, and phytase allows only Amount.
				if (!materialConstraint.IsPhytase && constraintTypeName != BestmixFormulaMaterialConstraintType.AmountRecipe.Name)
				{
					throw new InvalidOperationException("Not allowed to set constraint type different from AmountRecipe when material is a non-phytase enzyme");
				}
				if (materialConstraint.IsPhytase && constraintTypeName != BestmixFormulaMaterialConstraintType.Amount.Name)
				{
					throw new InvalidOperationException("Not allowed to set constraint type different from Amount when material is a phytase enzyme");
				}
			}

			if (parentFormulaTypedId == mainFormulaTypedId)
			{
				// When the material belongs directly to the main formula, no main constraint is
				// involved and the recipe constraint is edited directly.
				constraint = materialConstraint;
			}
			else
			{
				// creation of new main constraint allows material in nested formula to have FormulaSpecificConstraintType
				var newMainMaterialConstraint = new MainMaterialConstraint(materialConstraint.MaterialTypeName, materialConstraint.Id, materialConstraint.IsConcentrate, parentFormula.Model.TypedId.DomainTypeName,
					parentFormula.Id);

				var mainConstraintDomainKey = newMainMaterialConstraint.DomainKey;
				mainMaterialConstraint = mainFormula.MainMaterialConstraints.GetByDomainKey(mainConstraintDomainKey);

				var setMainConstraint = constraintType.IsMainConstraint();
				var wasMainConstraint = previousConstraintType.IsMainConstraint();
				// when promoted to main: take over visual bounds from recipe constraint to main constraint
				if (setMainConstraint)
				{
					if (mainMaterialConstraint == null)
					{
						mainMaterialConstraint = newMainMaterialConstraint;
						mainFormula.MainMaterialConstraints.Add(mainMaterialConstraint);
					}

					// Visual bounds move from the recipe constraint only on a non-main to main
					// transition; a constraint that was already main keeps its own bounds.
					if (!wasMainConstraint)
					{
						mainMaterialConstraint.TakeOverVisualBoundsFromConstraint(materialConstraint);
					}
					constraint = mainMaterialConstraint;
				}
				// when demoted from main: take over visual bounds from main constraint to recipe constraint
				else
				{
					// Any existing main constraint is removed on every non-main target type, but
					// bounds are copied back only when the previous type was main.
					if (mainMaterialConstraint != null)
					{
						if (wasMainConstraint)
						{
							materialConstraint.TakeOverVisualBoundsFromConstraint(mainMaterialConstraint);
						}
						mainFormula.MainMaterialConstraints.Remove(mainMaterialConstraint);
					}

					constraint = materialConstraint;
				}
			}
		}
	}
}
