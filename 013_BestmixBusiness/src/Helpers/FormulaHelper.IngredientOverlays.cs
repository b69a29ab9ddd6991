/*
 * Formula-level helpers for material and ingredient data. They refresh related data through an API
 * call with a trimmed payload, and check that material constraints belong to the formula's
 * customer or the shared owner. They also fill customer-specific ingredient overlay descriptions,
 * pick a default constraint type name, find a concentrate sub-recipe, and push the main formula's
 * ingredient overlays down into its sub-formulas. The overlay push walks material constraints
 * recursively, using sets of typed ids so each sub-formula is handled once even when several paths
 * reach it. The material checks first load the list object cache per material type before reading
 * each constraint's Material.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.IngredientOverlays;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.SharedFunctions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers
{
	public sealed partial class FormulaHelper
	{
		private async Task<List<FormulaRelatedData>> FormulaRefreshFormulaRelatedData(
			Formula formula, bool applyProductionProperties, bool processIncludes)
		{
			// Each formula's related data is stashed and replaced by a copy holding only
			// ProductData, so the request sends no other related data. The originals are put back
			// once the call ends.
			List<Tuple<Formula, FormulaRelatedData>> formulaRelatedDatas = new List<Tuple<Formula, FormulaRelatedData>>();
			List<Formula> formulas = new List<Formula> { formula };
			// Included sub-formulas are trimmed and sent only when processIncludes is true;
			// otherwise only the main formula's related data is reduced.
			if (processIncludes)
				formulas.AddRange(formula.IncludedSubFormulas);

			foreach (Formula f in formulas)
			{
				formulaRelatedDatas.Add(new Tuple<Formula, FormulaRelatedData>(f, f.FormulaRelatedData));
				FormulaRelatedProductData productData = f.FormulaRelatedData.ProductData;
				f.FormulaRelatedData = new FormulaRelatedData { ProductData = productData };
			}

			// This small hack prevents the IngredientsCache from being sent after calling this function.
			formula.IngredientsCache = null;


			List<FormulaRelatedData> result;
			// The finally block puts the stashed related data back even when the API call throws,
			// so callers never keep the ProductData-only copies.
			try
			{
				result = await _businessServices.ExecuteTypedFunction<FormulaRefreshFormulaRelatedDataArg, List<FormulaRelatedData>>(
					ApiFunction.FormulaRefreshFormulaRelatedData, formula,
					new FormulaRefreshFormulaRelatedDataArg(formula, applyProductionProperties, processIncludes));
			}
			finally
			{
				foreach (Tuple<Formula, FormulaRelatedData> tuple in formulaRelatedDatas)
				{
					tuple.Item1.FormulaRelatedData = tuple.Item2;
				}
			}

			return result;
		}

		/// <summary>
		/// Batch variant that caches material owners for every formula's constraints, one call per
		/// material type, then checks each formula. The per-formula overload caches again for its
		/// own constraints. If a formula appears twice in the list, its first result is kept.
		/// </summary>
		public async Task<Dictionary<Formula, bool>> CheckValidMaterials(List<Formula> formulas)
		{
			Dictionary<Formula, bool> result = new Dictionary<Formula, bool>();

			//use api to get 'owner' of each entity
			var groupIds = formulas.SelectMany(x => x.MaterialConstraints).Where(x => x.Id > 0).GroupBy(x => x.MaterialTypeName);
			foreach (var group in groupIds)
			{
				await _businessServices.ListObjectCache.CacheListObjects(
					NorrorelDomainType.GetByName(group.Key).ListObjectType,
					group.Select(x => x.Id));
			}

			foreach (Formula formula in formulas)
			{
				bool value = await CheckValidMaterials(formula, formula.IncludedSubFormulas, formula.MaterialConstraints);
				if (!result.ContainsKey(formula))
				{
					result.Add(formula, value);
				}
			}
			return result;
		}

		/// <summary>
		/// Check if Production orders can use these materials
		/// </summary>
		public async Task<bool> CheckValidMaterials(Formula formula, IEnumerable<Formula> includedFormulas, IEnumerable<MaterialConstraint> materialConstraints)
		{
			//check if the owner of an Material equals that of the formula or master
			HashSet<int> possibleCustomers = new HashSet<int> { formula.CustomerId };
			// A formula with its own customer also accepts materials owned by -1. A formula whose
			// customer is -1 gets a set holding only -1.
			if (formula.CustomerId != -1)
				possibleCustomers.Add(-1);

			//use api to get 'owner' of each entity
			var groupIds = materialConstraints.Where(x => x.Id > 0).GroupBy(x => x.MaterialTypeName);
			foreach (var group in groupIds)
			{
				await _businessServices.ListObjectCache.CacheListObjects(
					NorrorelDomainType.GetByName(group.Key).ListObjectType,
					group.Select(x => x.Id));
			}

			// Recipe constraints with negative ids are linked to the included formula with the
			// same typed id. Single throws if no included formula, or more than one, matches.
			materialConstraints.Where(x => x.IsRecipeBase && x.Id < 0).ForEach(x =>
			{
				x.Formula = includedFormulas.Single(y => y.GetTypedId() == x.MaterialTypedId);
			});
			foreach (MaterialConstraint c in materialConstraints)
			{
				if (c.Material is IHasCustomer hasCustomer)
				{
					// Owner 0 always passes, and materials that do not implement IHasCustomer are
					// not checked. Example: formula customer 7 gives the allowed set {7, -1}. A
					// material owned by 12 returns false at once, while one owned by 0 or -1
					// passes.
					if (hasCustomer.CustomerId != 0 && !possibleCustomers.Contains(hasCustomer.CustomerId))
					{
						return false;
					}
				}
			}

			return true;
		}

		public async Task SetIngedientOverlayDescriptionsForCustomer(Formula formula)
		{
			await SetIngedientOverlayDescriptionsForCustomer(new List<Formula> { formula });
		}
		public async Task SetIngedientOverlayDescriptionsForCustomer(List<Formula> formulas)
		{
			OverlaysHelper overlayHelper = new OverlaysHelper(_businessServices);

			foreach (Formula formula in formulas)
			{
				List<CompositionValue> ingredientComposition =
					formula.Composition.Where(x => x.IsIngredient).ToList();
				List<MaterialConstraint> ingredientConstraints =
					formula.MaterialConstraints.Where(x => x.IsIngredient).ToList();

				// Formulas with no ingredient composition rows and no ingredient constraints are
				// skipped, so no description lookup is made for them.
				if (ingredientComposition.Any() || ingredientConstraints.Any())
				{
					// For customer -1 nothing is fetched, and null descriptions are passed to both
					// setter calls.
					Dictionary<int, string> ingredientOverlayDescriptions = null;
					if (formula.CustomerId != -1)
					{
						ingredientOverlayDescriptions =
							await overlayHelper.GetIngredientOverlayDescriptionsForCustomer(formula.CustomerId);
					}

					overlayHelper.SetIngredientOverlayDescriptionsForCustomer(formula.CustomerId, ingredientComposition, ingredientOverlayDescriptions);
					overlayHelper.SetIngredientOverlayDescriptionsForCustomer(formula.CustomerId, ingredientConstraints, ingredientOverlayDescriptions);
				}
			}
		}

		/// <summary>
		/// Returns a constraint type name. It fills in a default when none is given, and replaces a
		/// given name that depends on a reference the entity or settings lack.
		/// </summary>
		public string CheckDefaultConstraintTypeName(string defaultConstraintTypeName, Formula entity,
			bool isConcentrate, Formula selfOrSubRecipe)
		{
			// With no absolute composition and no name given, the result is Amount when the
			// formula is a concentrate or selfOrSubRecipe is the same instance as entity, and
			// AmountRecipe otherwise.
			if (!entity.HasAbsoluteComposition && defaultConstraintTypeName == null)
				defaultConstraintTypeName = (isConcentrate || ReferenceEquals(selfOrSubRecipe, entity) ? BestmixFormulaMaterialConstraintType.Amount : BestmixFormulaMaterialConstraintType.AmountRecipe).Name;
			else if (defaultConstraintTypeName == null)
				defaultConstraintTypeName = isConcentrate ? BestmixFormulaMaterialConstraintType.AmountConcentrate.Name : BestmixFormulaMaterialConstraintType.Absolute.Name;
			else
			{
				// Ref types need a reference nutrient. Without one the name falls back to
				// AmountConcentrate, or to Amount for percentual recipes, or to Absolute.
				// AmountExternalSum falls back the same way when no ReferenceExternalConstraintId
				// is configured. Any other given name is returned unchanged.
				if ((defaultConstraintTypeName == BestmixFormulaMaterialConstraintType.AbsoluteRef.Name ||
					defaultConstraintTypeName == BestmixFormulaMaterialConstraintType.AmountRef.Name) &&
					!entity.ReferenceNutrientId.HasValue)
					defaultConstraintTypeName = isConcentrate ? BestmixFormulaMaterialConstraintType.AmountConcentrate.Name :
						(entity.DomainSubTypeName == BestmixRecipeSubType.PercentualRecipe.Name ? BestmixFormulaMaterialConstraintType.Amount.Name : BestmixFormulaMaterialConstraintType.Absolute.Name);
				else if (entity.HasAbsoluteComposition && defaultConstraintTypeName == BestmixFormulaMaterialConstraintType.AmountExternalSum.Name && !_businessServices.ApplicationSettings.ReferenceExternalConstraintId.HasValue)
					defaultConstraintTypeName = isConcentrate ? BestmixFormulaMaterialConstraintType.AmountConcentrate.Name : BestmixFormulaMaterialConstraintType.Absolute.Name;
				else if (entity.IsPercentual && defaultConstraintTypeName == BestmixFormulaMaterialConstraintType.AmountExternalSum.Name && !_businessServices.ApplicationSettings.ReferenceExternalConstraintId.HasValue)
					defaultConstraintTypeName = BestmixFormulaMaterialConstraintType.Amount.Name;
			}

			return defaultConstraintTypeName;
		}




		public static bool TryGetConcentrateDummySubRecipeTypedId(Formula mainFormula, out NorrorelTypedId dummySubRecipeTypedId)
		{
			// Takes the first included sub-formula flagged as a concentrate. The typed id is None
			// when there is none.
			RecipeBase concentrate = mainFormula.IncludedSubFormulas.FirstOrDefault(x => x.IsConcentrate);
			dummySubRecipeTypedId = concentrate?.GetTypedId() ?? NorrorelTypedId.None;
			return concentrate != null;
		}
		public static bool TryGetConcentrateDummySubRecipeId(Formula mainFormula, out int dummySubRecipeId)
		{
			NorrorelTypedId dummySubRecipeTypedId;
			bool result = TryGetConcentrateDummySubRecipeTypedId(mainFormula, out dummySubRecipeTypedId);
			// On failure the id is int.MinValue rather than a real id.
			dummySubRecipeId = result ? dummySubRecipeTypedId.Id : int.MinValue;
			return result;
		}

		public void SetIngredientOverlays(Formula mainFormula)
		{
			SetIngredientOverlays(mainFormula, mainFormula, new HashSet<NorrorelTypedId>());
		}

		/// <summary>
		/// The shared formulas set records each sub-formula typed id already handled, so shared or
		/// cyclic references are processed once.
		/// </summary>
		private void SetIngredientOverlays(Formula mainFormula, Formula formula, HashSet<NorrorelTypedId> formulas)
		{
			foreach (MaterialConstraint materialConstraint in formula.MaterialConstraints)
			{
				if (materialConstraint.IsRecipeBase)
				{
					if (formulas.Add(materialConstraint.MaterialTypedId))
					{
						RecipeBase subFormula = mainFormula.GetSubFormula(materialConstraint.MaterialTypedId);
						// A sub-formula is marked changed only when its overlays actually differ
						// afterwards and its composition state is not Fixed.
						if (SetIngredientOverlays(mainFormula, subFormula) && subFormula.CompositionStateIncName != BestmixFormulaCompositionState.Fixed.Name)
						{
							mainFormula.SetChangedSubFormula(subFormula.GetTypedId(), false);
						}
						// Recursion continues into the sub-formula's own constraints with the same
						// visited set.
						SetIngredientOverlays(mainFormula, subFormula, formulas);
					}
				}
			}
		}

		private bool SetIngredientOverlays(Formula mainFormula, Formula formula)
		{
			// The used-ingredient walk gets its own fresh visited set, independent of the one in
			// the outer traversal.
			var usedIngredientIds = new HashSet<int>();
			UsedIngredients(mainFormula, formula, usedIngredientIds, new HashSet<NorrorelTypedId>());
			// Change detection compares the serialized overlays before and after, so any
			// difference in the JSON counts as a change.
			string json = JsonExtensions.ToJson(formula.IngredientOverlays);
			formula.IngredientOverlays.OverwriteFrom(mainFormula.IngredientOverlays, false);
			// After copying the main formula's overlays, entries for ingredients not used anywhere
			// beneath this formula are removed.
			formula.IngredientOverlays
			.RemoveRange(formula.IngredientOverlays
				.Where(x => !usedIngredientIds.Contains(x.IngredientId))
				.ToList());
			return JsonExtensions.ToJson(formula.IngredientOverlays) != json;
		}

		/// <summary>
		/// Collects the ids of ingredient constraints reachable from formula. Every non-ingredient
		/// constraint is treated as a sub-formula and descended into once.
		/// </summary>
		private void UsedIngredients(Formula mainFormula, Formula formula, HashSet<int> ingredientIds, HashSet<NorrorelTypedId> formulas)
		{
			foreach (MaterialConstraint materialConstraint in formula.MaterialConstraints)
			{
				if (materialConstraint.IsIngredient)
				{
					// The constraint Id is the value later matched against an overlay's
					// IngredientId.
					ingredientIds.Add(materialConstraint.Id);
				}
				else
				{
					if (formulas.Add(materialConstraint.MaterialTypedId))
					{
						RecipeBase subFormula = mainFormula.GetSubFormula(materialConstraint.MaterialTypedId);
						UsedIngredients(mainFormula, subFormula, ingredientIds, formulas);
					}
				}
			}
		}
	}
}
