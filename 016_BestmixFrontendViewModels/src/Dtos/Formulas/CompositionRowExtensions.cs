/*
 * Extension methods that give each composition row a key that stays stable across cloning and
 * nesting, then use those keys to prune declaration settings. For a material with a negative id,
 * its CloneFromId is used in place of the id. GetParent climbs from a row through the collection
 * by ParentFormulaTypedId and builds a chain of HierarchicalCompositionItem links up to the
 * top-level formula. GetKey combines the type name, the original id and that chain's
 * HierarchicalId into a domain key. CleanupDeclarationComposition computes these keys for every
 * row and drops declaration values, then settings, that no longer match.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.Frontend.ViewModels.Dtos.Formulas;

public static class CompositionRowExtensions
{
	public static int GetOriginalMaterialId(this CompositionRow row)
	{
		// A negative id on a RecipeBase yields its CloneFromId; a negative id on any other
		// material type is returned as is, so -5 stays -5.
		if (row.Material.Id < 0 && row.Material is RecipeBase recipe)
			return recipe.CloneFromId;

		return row.Material.Id;
	}

	public static NorrorelTypedId GetMaterialTypedIdForHierarchy(this CompositionRow row)
	{
		if (row.Material.Id < 0)
		{
			// Negative id: a Recipe maps to its CloneFromId; a Product maps to its ProductMaster
			// when the constraint marks an active product, else to its CloneFromId; any other type
			// throws NotSupportedException.
			return row.Material switch
			{
				Recipe sr => NorrorelTypedId.Create(domainType: BestmixDomainType.Recipe, id: sr.CloneFromId),
				Product p => row.MaterialConstraint.IsActiveProduct ? NorrorelTypedId.Create(domainType: BestmixDomainType.ProductMaster, id: p.ProductMasterId) : NorrorelTypedId.Create(domainType: BestmixDomainType.Product, id: p.CloneFromId),
				_ => throw new NotSupportedException("Case for the hierarchical material typed id is not defined!")
			};
		}

		// Non-negative ids: an active-product constraint still redirects a Product to its
		// ProductMaster; everything else keeps the row's own typed id.
		if (row.Material is Product product && row.MaterialConstraint.IsActiveProduct)
			return NorrorelTypedId.Create(domainType: BestmixDomainType.ProductMaster, id: product.ProductMasterId);

		return row.MaterialTypedId;
	}

	public static HierarchicalCompositionItem? GetParent(this CompositionRow row, CompositionRowCollection composition)
	{
		// A row directly under the top-level formula has no intermediate parent and gets null, as
		// does a row whose parent id matches no row's MaterialTypedId.
		if (row.ParentFormulaTypedId != row.TopLevelFormula.GetTypedId())
		{
			var parent = composition.FirstOrDefault(x => x.MaterialTypedId == row.ParentFormulaTypedId);
			if (parent is not null)
			{
				// The returned item is the direct parent; the recursive call fills its Parent
				// links toward the top.
				var hierarchicalItem = new HierarchicalCompositionItem(parent.GetMaterialTypedIdForHierarchy());
				parent.GetParentRecursive(composition, hierarchicalItem);

				return hierarchicalItem;
			}
		}

		return null;
	}

	/// <summary>
	/// Same lookup as GetParent, but attaches each ancestor found as Parent of the previous item,
	/// stopping at the top-level formula or when no matching row exists.
	/// </summary>
	private static void GetParentRecursive(this CompositionRow row, CompositionRowCollection composition, HierarchicalCompositionItem hierarchicalItem)
	{
		if (row.ParentFormulaTypedId != row.TopLevelFormula.GetTypedId())
		{
			var parent = composition.FirstOrDefault(x => x.MaterialTypedId == row.ParentFormulaTypedId);
			if (parent is not null)
			{
				hierarchicalItem.Parent = new HierarchicalCompositionItem(parent.GetMaterialTypedIdForHierarchy());
				parent.GetParentRecursive(composition, hierarchicalItem.Parent);
			}
		}
	}
	/// <summary>
	/// The parent's HierarchicalId is passed only when a parent exists, so a row directly under the
	/// top-level formula is keyed by type name and original id alone.
	/// </summary>
	public static string GetKey(this CompositionRow row, HierarchicalCompositionItem? parent)
	{
		if (parent is not null)
			return OverwritableObject.CreateDomainKey($"{row.MaterialTypeName}:{row.GetOriginalMaterialId()}", parent.HierarchicalId);
		return OverwritableObject.CreateDomainKey($"{row.MaterialTypeName}:{row.GetOriginalMaterialId()}");
	}

	public static void CleanupDeclarationComposition(this CompositionRowCollection composition, RecipeBase entity)
	{
		// Keys of all current rows; GetParent rescans the collection for every row and every
		// level.
		var compositionSet = composition.Select(x => x.GetKey(x.GetParent(composition))).ToHashSet();

		foreach (var declarationSetting in entity.RecipeDeclarationSettings)
		{
			// Values are materialized with ToList before removal so the query does not enumerate
			// the collection being changed.
			var toRemove = declarationSetting.RecipeDeclarationCompositionValues.Where(x => !compositionSet.Contains(x.DomainKey)).ToList();

			declarationSetting.RecipeDeclarationCompositionValues.RemoveRange(toRemove);
		}

		// Runs after the pruning loop so settings emptied by it are removed too.
		var emptyDeclarationValues = entity.RecipeDeclarationSettings.Where(x => { return !x.RecipeDeclarationCompositionValues.Any(); }).ToList();
		entity.RecipeDeclarationSettings.RemoveRange(emptyDeclarationValues);
	}
}
