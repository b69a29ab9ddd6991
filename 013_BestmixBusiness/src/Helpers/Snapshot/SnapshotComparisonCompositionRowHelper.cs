using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Security;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.HasSnapshots;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjectFunctionPermissions;

namespace Bestmix.Business.Helpers.Snapshot;

/// <summary>
/// Builds one comparison row per hierarchical material key. Each row has one value per snapshot of
/// the main formula.
/// </summary>
public class SnapshotComparisonCompositionRowHelper
{
	private readonly IPermissionSet _permissions;

	public SnapshotComparisonCompositionRowHelper(IPermissionSet permissionSet)
	{
		_permissions = permissionSet;
	}

	/// <summary>
	/// Rows come first from the current formula in its order. Keys found only in snapshots follow,
	/// because Union removes duplicates by HierarchicalKey.
	/// </summary>
	public void AddCompositionRows(Formula mainFormula, Formula formula, SnapshotCompositionRowCollection compositionRows)
	{
		// Get the ordering from the current formula so only new items are added to the collection.
		var materialTypedIdWithIsConcentrates = GetOrderedMaterialTypedIdWithIsConcentratesFromFormula(formula);
		var (dicFormulas, materialTypedIdWithIsConcentratesFromSnapshots) = GetMaterialTypedIdWithIsConcentratesFromSnapshots(mainFormula);
		foreach (var materialTypedIdWithIsConcentrateHierarchical in materialTypedIdWithIsConcentrates.Union(materialTypedIdWithIsConcentratesFromSnapshots))
		{
			var materialTypedId = materialTypedIdWithIsConcentrateHierarchical.MaterialTypedId;
			var isConcentrate = materialTypedIdWithIsConcentrateHierarchical.IsConcentrate;
			var hierarchicalKey = materialTypedIdWithIsConcentrateHierarchical.HierarchicalKey;
			var parentHierarchicalKey = materialTypedIdWithIsConcentrateHierarchical.ParentHierarchicalKey;
			var snapshotCompositionRow = new SnapshotCompositionRow(materialTypedId.DomainTypeName, materialTypedIdWithIsConcentrateHierarchical.MaterialId, isConcentrate, materialTypedIdWithIsConcentrateHierarchical.IsEnzyme, materialTypedIdWithIsConcentrateHierarchical.IsActiveProduct)
			{
				HierarchicalKey = hierarchicalKey,
				ParentHierarchicalKey = parentHierarchicalKey,
				NrOfDecimals = 4
			};
			foreach (var snapshot in mainFormula.Snapshots)
			{
				var formulaEntity = (Formula)snapshot.Entity;
				// Finds the formula, or the nested sub-formula, that holds the parent key within
				// this snapshot. If it is missing, the value for that snapshot is null.
				var constraintFormula = dicFormulas.GetValueForKey((formulaEntity, parentHierarchicalKey));
				// The concentrate flag is only used for the lookup when the owning formula is
				// formulated as a concentrate and is either the snapshot itself or a concentrate
				// sub-formula. Otherwise the lookup uses false.
				var complexCompositionValue = constraintFormula?.Composition.Find(materialTypedId, constraintFormula.FormulateAsConcentrate && (ReferenceEquals(constraintFormula, formulaEntity) || constraintFormula.IsConcentrate) ? isConcentrate : false);
				snapshotCompositionRow.CompositionValues.Add(new(snapshot.CreatedOn, complexCompositionValue, snapshotCompositionRow.NrOfDecimals));
				// The last snapshot in the loop decides the overlay description.
				snapshotCompositionRow.IngredientOverlayDescription = complexCompositionValue?.IngredientOverlayDescription;
			}

			compositionRows.Add(snapshotCompositionRow);
		}
	}

	private List<MaterialTypedIdWithIsConcentrateHierarchical> GetOrderedMaterialTypedIdWithIsConcentratesFromFormula(Formula mainFormula)
	{
		var orderedmaterialTypedIdWithIsConcentrates = new List<MaterialTypedIdWithIsConcentrateHierarchical>();
		GetOrderedMaterialTypedIdWithIsConcentratesFromFormulaRecursive(mainFormula, mainFormula, false, orderedmaterialTypedIdWithIsConcentrates, null);
		return orderedmaterialTypedIdWithIsConcentrates;
	}

	// When a product was made and included the same constraintsformula multi time, e.g. Meal D
	// This method the desired UI results in a count that might be off and match.
	private void GetOrderedMaterialTypedIdWithIsConcentratesFromFormulaRecursive(Formula mainFormula, Formula formula, bool isConcentrate, List<MaterialTypedIdWithIsConcentrateHierarchical> orderedmaterialTypedIdWithIsConcentrates, string parentHierarchicalKey)
	{
		// When the main formula is a concentrate, its concentrate sub-formulas are sorted last.
		// Otherwise Sequence sets the order.
		formula.MaterialConstraints.OrderBy(x => {
			var isComponentInMainConcentrate = false;
			if (ReferenceEquals(formula, mainFormula) && mainFormula.FormulateAsConcentrate)
			{
				var constraintFormula = x.IsRecipeBase ? mainFormula.GetSubFormula(x.MaterialTypedId) : null;
				isComponentInMainConcentrate = constraintFormula?.IsConcentrate == true;
			}
			return (isComponentInMainConcentrate, x.Sequence);
		}).ForEach(x =>
		{
			var materialTypedId = x.MaterialTypedId.ToString();
			// Check if we can cast the constraint to a formula and that this can be found back in the materialTypedIdWithIsConcentrates collection.
			var constraintFormula = x.IsRecipeBase ? mainFormula.GetSubFormula(x.MaterialTypedId) : null;
			var materialIsConcentrate = isConcentrate || x.IsConcentrate;
			if (mainFormula.FormulateAsConcentrate && constraintFormula?.IsConcentrate == true)
			{
				//Dont add a row for the components that are concentrate.
				materialTypedId = parentHierarchicalKey;
				materialIsConcentrate = true;
			}
			else
			{
				var materialId = x.MaterialTypedId.Id;
				if (constraintFormula != null)
				{
					// Clone sub-formulas are keyed by CloneFromId, so the clone and its source
					// line up across snapshots.
					var materialTypedIdConstraintFormula = (constraintFormula.CloneFromId != 0 ? constraintFormula.CloneFromId : constraintFormula.Id);
					materialId = materialTypedIdConstraintFormula;
					materialTypedId = NorrorelTypedId.Create(constraintFormula.GetMappedDomainType(), materialTypedIdConstraintFormula).ToString();
				}
				// The key is "parentKey|typedId|isConcentrate". It makes the same material unique
				// under each parent and each concentrate state.
				materialTypedId = $"{(parentHierarchicalKey == null ? "" : parentHierarchicalKey + "|")}{materialTypedId}|{materialIsConcentrate}";
				orderedmaterialTypedIdWithIsConcentrates.Add(new(x.MaterialTypedId, materialId, materialIsConcentrate, x.IsEnzyme, x.IsActiveProduct, materialTypedId, parentHierarchicalKey));
			}
			// Add the nested formulas after its parent.
			if (x.IsRecipeBase && (!constraintFormula.BlockedRecipe || _permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe, false)))
			{
				GetOrderedMaterialTypedIdWithIsConcentratesFromFormulaRecursive(mainFormula, constraintFormula, materialIsConcentrate, orderedmaterialTypedIdWithIsConcentrates, materialTypedId);
			}
		});
	}

	// When a product was made and included the same constraints formula multi time, e.g. Meal D
	// This method gives the right results in a count that might be off and match with the desired ui result.
	private (Dictionary<(Formula, string), Formula> DicFormulas, List<MaterialTypedIdWithIsConcentrateHierarchical> Result) GetMaterialTypedIdWithIsConcentratesFromSnapshots(Formula mainFormula)
	{
		var materialTypedIdWithIsConcentrates = new List<MaterialTypedIdWithIsConcentrateHierarchical>();
		var dicFormulas = new Dictionary<(Formula, string), Formula>();
		mainFormula.Snapshots.ForEach(x =>
		{
			var formula = (Formula)x.Entity;
			GetMaterialTypedIdWithIsConcentratesFromSnapshotsRecursive(dicFormulas, formula, formula, false, materialTypedIdWithIsConcentrates, null);
		});
		return (dicFormulas, materialTypedIdWithIsConcentrates);
	}

	// When a product was made and included the same constraints formula multi time, e.g. Meal D
	// This method gives the right results in a count that might be off and match with the desired ui result.
	private void GetMaterialTypedIdWithIsConcentratesFromSnapshotsRecursive(Dictionary<(Formula, string), Formula> dicFormulas, Formula mainFormula, Formula formula, bool isConcentrate, List<MaterialTypedIdWithIsConcentrateHierarchical> materialTypedIdWithIsConcentrates, string parentHierarchicalKey)
	{
		// The key is (snapshot formula, parent key). A repeated key keeps the first formula, so a
		// concentrate sub-formula that reuses its parent key maps to that parent.
		dicFormulas.TryAdd((mainFormula, parentHierarchicalKey), formula);
		// This is a left join from composition to constraints. Values without a constraint still
		// give a row, with enzyme and active product set to false.
		formula.Composition
			.GroupJoin(formula.MaterialConstraints, compositionValue => compositionValue.DomainKey, materialConstraint => materialConstraint.DomainKey, (compositionValue, leftJoined) => new { compositionValue, leftJoined })
			.SelectMany(a => a.leftJoined.DefaultIfEmpty(), (a, materialConstraint) => new { a.compositionValue, materialConstraint })
			.ForEach(x =>
			{
				var materialTypedId = x.compositionValue.MaterialTypedId.ToString();
				// Check if we can cast the constraintsformula to a constraintsformula and that this can be found back in the materialTypedIdWithIsConcentrates collection.
				var constraintFormula = x.compositionValue.IsRecipeBase ? mainFormula.GetSubFormula(x.compositionValue.MaterialTypedId) : null;
				var materialIsConcentrate = isConcentrate || x.compositionValue.IsConcentrate;
				if (mainFormula.FormulateAsConcentrate && constraintFormula?.IsConcentrate == true)
				{
					//Dont add a row for the components that are concentrate.
					materialTypedId = parentHierarchicalKey;
					materialIsConcentrate = true;
				}
				else
				{
					var materialId = x.compositionValue.MaterialTypedId.Id;
					if (constraintFormula != null)
					{
						var materialTypedIdConstraintFormula = (constraintFormula.CloneFromId != 0 ? constraintFormula.CloneFromId : constraintFormula.Id);
						materialId = materialTypedIdConstraintFormula;
						materialTypedId = NorrorelTypedId.Create(constraintFormula.GetMappedDomainType(), materialTypedIdConstraintFormula).ToString();
					}
					materialTypedId = $"{(parentHierarchicalKey == null ? "" : parentHierarchicalKey + "|")}{materialTypedId}|{materialIsConcentrate}";
					materialTypedIdWithIsConcentrates.Add(new(x.compositionValue.MaterialTypedId, materialId, materialIsConcentrate, x.materialConstraint?.IsEnzyme ?? false, x.materialConstraint?.IsActiveProduct ?? false, materialTypedId, parentHierarchicalKey));
				}
				// Add the nested formulas after its parent.
				if (x.compositionValue.IsRecipeBase && (!constraintFormula.BlockedRecipe || _permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe, false)))
				{
					GetMaterialTypedIdWithIsConcentratesFromSnapshotsRecursive(dicFormulas, mainFormula, constraintFormula, materialIsConcentrate, materialTypedIdWithIsConcentrates, materialTypedId);
				}
			});
	}

	/// <summary>
	/// Equality compares only HierarchicalKey. This is what deduplicates in Union.
	/// </summary>
	private class MaterialTypedIdWithIsConcentrateHierarchical : MaterialTypedIdWithIsConcentrate
	{
		public MaterialTypedIdWithIsConcentrateHierarchical(NorrorelTypedId materialTypedId, int materialId, bool isConcentrate, bool isEnzyme, bool isActiveProduct, string hierarchicalKey, string parentHierarchicalKey) : base(materialTypedId, isConcentrate, isEnzyme, isActiveProduct)
		{
			MaterialId = materialId;
			HierarchicalKey = hierarchicalKey;
			ParentHierarchicalKey = parentHierarchicalKey;
		}
		public string HierarchicalKey { get;}
		public string ParentHierarchicalKey { get;}
		public int MaterialId { get; }
		public override int GetHashCode()
		{
			// A constant hash puts every item in one bucket, so only Equals decides. Union then
			// becomes quadratic.
			return 0;
		}

		public override bool Equals(object obj)
		{
			var materialTypedIdWithIsConcentrate = obj as MaterialTypedIdWithIsConcentrateHierarchical;
			// Throws when obj is not this type, or when either key is null.
			return this.HierarchicalKey.Equals(materialTypedIdWithIsConcentrate.HierarchicalKey);
		}
	}
}
