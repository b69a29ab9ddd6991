/*
 * Adds default scrap-value entries for materials that a formula, or any sub-recipe included
 * beneath it, uses but has no scrap value for yet. The formula tree is walked with an explicit
 * stack, and each recipe-based node is handled on its own. Materials are gathered from composition
 * rows and material constraints, and an entry is appended only for a material id not already
 * listed, so existing entries are never changed.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Business.Helpers.Formulas;

public static class FormulaScrapHelper
{
	public static void FillMissingScrapMaterials(IEnumerable<Formula> formulas)
	{
		if (formulas != null)
		{
			formulas.ForEach(FillMissingScrapMaterials);
		}
	}

	public static void FillMissingScrapMaterials(Formula formula)
	{
		if (formula == null)
		{
			return;
		}
		// An explicit stack replaces recursion, so deep nesting cannot overflow the call stack;
		// children are visited in reverse push order.
		Stack<Formula> stack = new Stack<Formula>();
		stack.Push(formula);
		while (stack.Count > 0)
		{
			Formula current = stack.Pop();
			// Only recipe-based nodes get scrap values, but every node's sub-recipes are still
			// pushed.
			if (current is RecipeBase recipeBase)
			{
				FillMissingScrapMaterialsForSingle(recipeBase);
			}
			if (current.IncludedSubRecipes == null)
			{
				continue;
			}
			foreach (Recipe includedSubRecipe in current.IncludedSubRecipes)
			{
				stack.Push(includedSubRecipe);
			}
		}
	}

	private static void FillMissingScrapMaterialsForSingle(RecipeBase formula)
	{
		// With neither source present there is nothing to add, and MaterialScrapValues is left as
		// it is, even when null.
		if (formula.Composition == null && formula.MaterialConstraints == null)
		{
			return;
		}
		formula.MaterialScrapValues ??= new MaterialScrapValueCollection();
		HashSet<NorrorelTypedId> existingMaterials = new HashSet<NorrorelTypedId>();
		foreach (MaterialScrapValue materialScrapValue in formula.MaterialScrapValues)
		{
			existingMaterials.Add(materialScrapValue.MaterialTypedId);
		}
		// The tuple includes the clone source, so one material can appear twice with different
		// CloneFromId values; the id-only check below keeps just one of them.
		HashSet<(NorrorelTypedId, int?)> materials = new HashSet<(NorrorelTypedId, int?)>();
		if (formula.Composition != null)
		{
			// Empty slots (rows whose material was removed for lack of permission) hold no material.
			foreach (CompositionValue item in formula.Composition.Where(x => x.IsMaterial))
			{
				materials.Add((NorrorelTypedId.Create(item.MaterialType, item.Id), item.CloneFromId));
			}
		}
		if (formula.MaterialConstraints != null)
		{
			foreach (MaterialConstraint materialConstraint in formula.MaterialConstraints)
			{
				materials.Add((NorrorelTypedId.Create(materialConstraint.MaterialType, materialConstraint.Id), materialConstraint.CloneFromId));
			}
		}
		foreach (var material in materials)
		{
			NorrorelTypedId materialTypedId = material.Item1;
			int? cloneFromId = material.Item2;
			// Add returns false for an id already present, which skips existing entries and
			// duplicates.
			if (existingMaterials.Add(materialTypedId))
			{
				formula.MaterialScrapValues.Add(new MaterialScrapValue(materialTypedId, cloneFromId)
				{
					BlockMaterialFallback = formula is Product
				});
			}
		}
	}
}
