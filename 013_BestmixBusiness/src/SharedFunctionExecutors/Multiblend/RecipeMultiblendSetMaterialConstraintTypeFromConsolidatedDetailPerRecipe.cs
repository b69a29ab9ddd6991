using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework;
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
using Newtonsoft.Json;


namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
	/// <summary>
	/// When called with isMainLevel == true:
	/// first create vessel constraint finterpretation with the same constraint type -> vessel <> merger
	/// expands to all recipeIds that have sensitivity to this MainRecipe -> vessel <> merger
	/// per dimension, for each included recipe with this material as a consolidated detail in it, ie other merger's:
	/// if child is fixed, do nothing
	/// else create/set consolidated detail constraint interpretation for this material with factorized constraint at this level. On result, take factorized constraint minumuim/maximum, and lower/upper limits into consolidated detail.
	/// change constraint type for these recipes
	/// gather min/max for effective intraconstraint changes, and for effective constraintype changes, to be picked up as changes to the PassThroughObject
	/// no need to gather effective concentrate wide constraint chanegs, as interconstraint changes take those lower/upper limits into the undiluted amounts in each constraint overridden
	/// the effective constraints in the non-main formulas are calculated by the optimizer, which knows of the diluted concentrate constraint and takes it lower/upper limits for the concentrate amounts into account
	/// 
	/// when called with isMainLevel == false:
	/// all constraints like isMainLevel == true
	/// for main formula for which this is in the vessel tree and to which it has sensitivity to, interrecipe and concentrate constraints are all in the same main formula
	/// if the child is fixed, do nothing
	/// else create/set interrecipe constraint interpretation for this material in the main formula normal/concentrate intra and interrecipe constraint type, with constraint limited by the lowest cosnsolidated detail constraint.
	/// </summary>
	[ExecutesSharedFunction("RecipeMultiblendSetMaterialConstraintTypeFromConsolidatedDetailPerRecipe", false)]
	public class RecipeMultiblendSetMaterialConstraintTypeFromConsolidatedDetailPerRecipe : BestmixSharedFunctionExecutor<RecipeMultiblend>
	{
		public override async Task<FunctionResponse> Execute(FunctionArgument args)
		{
			// The shared state passed in PassThroughObject is not serialized, so this executor
			// must run in the client context where that object exists.
			Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
			Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendSetMaterialConstraintTypeFromConsolidatedDetailPerRecipe requires RecipeMultiblendSharedState");
			var rmvs = (RecipeMultiblendSharedState) args.PassThroughObject;

			var a = args.Json.FromJson<FormulaDataSetMaterialConstraintTypeFromConsolidatedDetailPerRecipeArg>();
			Ensure.That(a != null, "SharedFunction RecipeMultiblendSetMaterialConstraintTypeFromConsolidatedDetailPerRecipe requires FormulaDataSetMaterialConstraintTypeFromConsolidatedDetailPerRecipeArg");

			// Product materials are rejected because a new constraint type would change what the
			// stored values mean.
			Ensure.That(a.FormulaMaterialArg.MaterialParentFormulaTypedId.DomainTypeName != BestmixDomainType.Product.Name, "A product can not be changed. Changing the ConstraintType would change meaning of values.");

			var isMainLevel = a.IsMainLevel;
			var typedId = a.FormulaMaterialArg.MaterialParentFormulaTypedId;
			var materialRef = a.FormulaMaterialArg.MaterialTypedId;
			var isConcentrate = a.FormulaMaterialArg.IsConcentrate;
			var constraintTypeName = a.ConstraintTypeName;
			var constraintType = BestmixFormulaMaterialConstraintType.GetByName(constraintTypeName);
			var previousConstraintType = BestmixFormulaMaterialConstraintType.GetByName(a.PreviousConstraintTypeName);

			var material100Converter = new FormulaDataVisualValuesHelper(BusinessServices);
			var unitConverterComposition = await material100Converter.GetUnitConverterComposition();
			var unitConverterNutrient = await material100Converter.GetUnitConverterNutrient();

			var helper = new FormulaDataHelper(BusinessServices);
			var factorized = new FormulaDataCalculateCompositionAmountsHelper(BusinessServices, material100Converter);

			var workingDataSet = new WorkingDataSet(Context);
			var result = new List<FormulaDataSetMaterialConstraintTypeResult>();

			// Dimension data must be synced before it is read, because the factor and node lookups
			// below depend on it.
			await rmvs.SyncDataForOptimization();

			var currentDimensionId = rmvs.CurrentDimensionId;
			var dimensionData = await rmvs.Dimensions.GetDimensionData(currentDimensionId);

			var formula = dimensionData.Formulas.GetValueForKey(typedId);
			// AmountRefRecipe needs a valid reference nutrient and value at every level;
			// AbsoluteRef and AmountRef are checked below only on the main level.
			if (formula.HasInvalidReferenceNutrientAndValue && constraintTypeName == BestmixFormulaMaterialConstraintType.AmountRefRecipe.Name)
			{
				throw new InvalidOperationException($"Not allowed to set constraint '{constraintTypeName}' if there is no valid reference nutrient & value");
			}
			if (isMainLevel && formula.HasInvalidReferenceNutrientAndValue)
			{
				if (constraintTypeName == BestmixFormulaMaterialConstraintType.AbsoluteRef.Name || constraintTypeName == BestmixFormulaMaterialConstraintType.AmountRef.Name)
				{
					throw new InvalidOperationException($"Not allowed to set constraint '{constraintTypeName}' if there is no valid reference nutrient & value");
				}
			}

			// Ensures a material constraint exists on the parent formula before its type and
			// bounds are changed.
			EnsureConstraint(materialRef, isConcentrate, constraintTypeName,
				formula, out var consolidatedMaterialConstraint, out var mainMaterialConstraint, out var nonMainMaterialConstraint);
			consolidatedMaterialConstraint.ConstraintTypeName = constraintTypeName;

			// On a non-main level, every main recipe that includes this recipe is affected; on the
			// main level, only the recipe itself is.
			var mainRecipeTypedIds = !isMainLevel ? dimensionData.DimensionFormulaRelatedData.MainRecipeIdsForIncludedRecipeId.GetValueForKey(typedId.Id)
					.Select(mainRecipeId => NorrorelTypedId.Create(BestmixDomainType.Recipe.Name, mainRecipeId))
					.ToList()
				: new List<NorrorelTypedId> { typedId };
			// The factor converts between visual and stored bounds for the new constraint type and
			// depends on every affected main recipe.
			var factor = factorized.MaterialConstraintFactorFromConsolidatedDetailPerRecipe(isMainLevel, constraintType, Entity, formula,
				mainRecipeTypedIds, dimensionData, unitConverterComposition, unitConverterNutrient, workingDataSet);
			// A null result from ApplyFactor100 falls back to 1, so the visual bounds are copied
			// unscaled; a zero factor leaves the stored bounds untouched rather than dividing by
			// zero.
			factor = material100Converter.ApplyFactor100(formula, factor, constraintType.IsAbsOrDmConstraint()) ?? 1;
			if (factor != 0)
			{
				// Stored bounds are the visual bounds divided by the factor, e.g. visual maximum 5
				// with factor 2 stores 2.5; dividing keeps a zero bound zero and a non-zero bound
				// non-zero.
				consolidatedMaterialConstraint.Minimum = consolidatedMaterialConstraint.VisualMinimum / factor; // maintain zero/not-zero
				consolidatedMaterialConstraint.Maximum = consolidatedMaterialConstraint.VisualMaximum / factor;
				consolidatedMaterialConstraint.LowerLimit = consolidatedMaterialConstraint.VisualLowerLimit / factor;
				consolidatedMaterialConstraint.UpperLimit = consolidatedMaterialConstraint.VisualUpperLimit / factor;
				consolidatedMaterialConstraint.RootMinimum = consolidatedMaterialConstraint.VisualRootMinimum / factor;
				consolidatedMaterialConstraint.RootMaximum = consolidatedMaterialConstraint.VisualRootMaximum / factor;
			}

			var composition = (CompositionValue) formula.Composition.Find(materialRef, isConcentrate);

			foreach (var mainRecipeTypedId in mainRecipeTypedIds)
			{
				var materialTree = dimensionData.DimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(mainRecipeTypedId);
				var nodeIds = materialTree.GetNodeIdsForMaterialInParent(materialRef, typedId);
				// While a main formula's values phase is dirty, no visual amounts are reported,
				// because the cached amounts would be stale.
				var visualAmounts = dimensionData.Formulas.GetValueForKey(mainRecipeTypedId).InitializationPhase.IsDirty(FormulaInitializationPhase.Values) ? new List<NodeIdWithVisualAmountsMainNodeData>() :
					nodeIds.Select(nodeId => new NodeIdWithVisualAmountsMainNodeData(nodeId,
						dimensionData.DimensionFormulaRelatedData.VisualAmountsMainByMainFormulaTypedId.GetValueForKey(mainRecipeTypedId).GetValueForKey(nodeId))).ToList();

				// Sensitivity is cleared on every formula that is a parent of a node holding this
				// material, because the constraint change makes those results outdated; Distinct
				// clears each one once.
				var clearSensitivityFor = nodeIds.SelectMany(materialTree.GetMaterialTypedIdsForParents).Distinct()
					.Select(formulaTypedId => dimensionData.Formulas.GetValueForKey(formulaTypedId));
				foreach (var materialFormula in clearSensitivityFor)
				{
					helper.ClearSensitivity(materialFormula);
				}
				// One result is reported per main recipe, each carrying the same composition and
				// constraints.
				result.Add(new FormulaDataSetMaterialConstraintTypeResult(mainRecipeTypedId, composition, nonMainMaterialConstraint, mainMaterialConstraint, visualAmounts));
			}

			if (Entity.IsMultiDimension)
			{
				// PassThroughObject must have been synced completely correct
				var currentAndFutureDimensions = new RecipeMultiblendDimensionHelper(Entity).GetSetOfCurrentAndFutureDimensionIds(rmvs.FirstDimensionId);
				// Copying to other dimensions requires all current and future dimensions to share
				// the same use flags; otherwise the call fails without copying.
				if (!RecipeMultiblendDataHelper.ValidateAllDimensionsHaveSameUseFlags(BusinessServices, currentAndFutureDimensions))
				{
					// perhaps a dimension was changed for another recipe, but not given the proper parent dimensions 
					return FunctionResponse.Fail(new TokenWithParameters(BestmixToken.ErrMsg_MultiblendOptimizeDimensionsHaveDifferentUseFlags));
				}
				var dimension = BusinessServices.ListObjectCache.Get<ListDimension>(currentDimensionId);

				var useDimensionCompositionConstraints = dimension.UseDimensionCompositionConstraints;

				// When a dimension has its own composition constraints, the setting stays local to
				// that dimension and is not copied.
				if (!useDimensionCompositionConstraints)
				{
					var otherDimensions = rmvs.GlobalFormulaRelatedData.DimensionIdsForOptimizableRecipeId.GetValueForKey(typedId.Id);
					// More than one dimension id means the recipe is optimizable in other
					// dimensions that must receive the same setting.
					if (otherDimensions != null && otherDimensions.Count > 1) // our main recipe (typedId) is an optimizable recipe
					{
						foreach (var otherDimensionId in otherDimensions.Where(id => id != currentDimensionId))
						{
							var otherDimensionData = await rmvs.Dimensions.GetDimensionData(otherDimensionId);
							if (otherDimensionData.Formulas.TryGetValue(typedId, out var otherFormula))
							{
								// A main formula in another dimension takes the consolidated
								// bounds; a non-main formula takes the bounds and type of the
								// non-main constraint.
								if (otherFormula.IsMainFormula) // not same dimension, main is  enough, this recipe or some other more deeper expanded might be being changed
								{
									// The reference nutrient rule is checked again here, because
									// another dimension's formula may lack a valid reference when
									// this one has it.
									if (otherFormula.HasInvalidReferenceNutrientAndValue)
									{
										if (constraintTypeName == BestmixFormulaMaterialConstraintType.AbsoluteRef.Name || constraintTypeName == BestmixFormulaMaterialConstraintType.AmountRef.Name)
										{
											throw new InvalidOperationException($"Not allowed to set constraint '{constraintTypeName}' if there is no valid reference nutrient & value");
										}
									}
									EnsureConstraint(materialRef, isConcentrate, constraintTypeName, otherFormula, 
										out var otherConsolidatedMaterialConstraint, out var otherMainMaterialConstraint, out var otherNonMainMaterialConstraint);
									if (otherConsolidatedMaterialConstraint != null)
									{
										// Base bounds are copied as they are, without recomputing
										// the factor for the other dimension.
										otherConsolidatedMaterialConstraint.TakeOverBaseBoundsFromConstraint(consolidatedMaterialConstraint);
										otherConsolidatedMaterialConstraint.ConstraintTypeName = constraintTypeName;
									}
								}
								else
								{
									if (otherFormula.HasInvalidReferenceNutrientAndValue && constraintTypeName == BestmixFormulaMaterialConstraintType.AmountRefRecipe.Name)
									{
										throw new InvalidOperationException($"Not allowed to set constraint '{constraintTypeName}' if there is no valid reference nutrient & value");
									}
									// For non-main formulas only an existing constraint is
									// updated; none is created here.
									var otherMaterialConstraint = otherFormula.MaterialConstraints.Find(materialRef, isConcentrate);
									if (otherMaterialConstraint != null)
									{
										otherMaterialConstraint.TakeOverBaseBoundsFromConstraint(nonMainMaterialConstraint);
										otherMaterialConstraint.ConstraintTypeName = nonMainMaterialConstraint.ConstraintTypeName;
									}
								}
							}
						}
					}
				}
			}

			return FunctionResponse.Ok(result);
		}

		private static void EnsureConstraint(NorrorelTypedId materialTypedId, bool isConcentrate,
			string constraintTypeName, FormulaData parentFormula,
			out IHasMaterialConstraint constraint, out MainMaterialConstraint mainMaterialConstraint, out MaterialConstraint materialConstraint)
		{
			// Only the material constraint is ever filled; mainMaterialConstraint always stays
			// null here.
			mainMaterialConstraint = null;
			// create always, if nothing else, for editor display
			materialConstraint = parentFormula.MaterialConstraints.Find(materialTypedId, isConcentrate);
			if (materialConstraint == null)
			{
				// A new constraint starts as AmountRecipe with Use set; its type is overwritten
				// afterwards by the caller.
				materialConstraint = new MaterialConstraint(materialTypedId, isConcentrate)
				{
					ConstraintTypeName = BestmixFormulaMaterialConstraintType.AmountRecipe.Name,
					Use = true
				};
				parentFormula.MaterialConstraints.Add(materialConstraint);
			}

			// Enzymes limit the type: a non-phytase enzyme allows only AmountRecipe and a phytase
			// allows only Amount. The constraint may already have been added to the formula before
			// this check throws.
			if (materialConstraint.IsEnzyme)
			{
				if (!materialConstraint.IsPhytase && constraintTypeName != BestmixFormulaMaterialConstraintType.AmountRecipe.Name)
				{
					throw new InvalidOperationException($"Not allowed to set constraint type different from {BestmixFormulaMaterialConstraintType.AmountRecipe.Name} when material is a non-phytase enzyme");
				}
				if (materialConstraint.IsPhytase && constraintTypeName != BestmixFormulaMaterialConstraintType.Amount.Name)
				{
					throw new InvalidOperationException($"Not allowed to set constraint type different from {BestmixFormulaMaterialConstraintType.Amount.Name} when material is a phytase enzyme");
				}
			}
			constraint = materialConstraint;
		}
	}
}
