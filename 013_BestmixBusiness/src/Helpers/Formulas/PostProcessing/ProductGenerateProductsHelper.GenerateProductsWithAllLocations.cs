/*
 * Post-processes a generated product by optionally copying recipe data from its product master,
 * then pruning entries that may be removed. Pruning runs in two phases. Async checks first decide
 * which material constraints, main material constraints, material infos, composition values and
 * internal constraints may go, and these are gathered into lists. The actual removals happen
 * together at the end. Sensitivity materials and label-related rows are instead removed as they
 * are found, and the floater reference is rewritten just before the batched removals.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.Blobs.Swing;
using Bestmix.Domain.Blobs.Swing.Constraints;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Optimization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers.Formulas.PostProcessing;

public partial class ProductGenerateProductsHelper
{
	/// <summary>
	/// Mutates the product in place. When isRecipePostprocessing is true, master values overwrite
	/// product values only where the master has content. addRecipeLinks merges link values from
	/// _mainFormula.
	/// </summary>
	public async Task generateProductsWithAllLocations(Product product, bool isRecipePostprocessing, ProductMaster productMaster, bool addRecipeLinks)
	{
		if (isRecipePostprocessing)
		{
			product.Description = productMaster.Description;
			product.ExtendedDescription = productMaster.ExtendedDescription;
			// An AnimalTypeId of 0 counts as unset, so the product keeps its own animal type.
			if (productMaster.AnimalTypeId != 0)
			{
				product.AnimalTypeId = productMaster.AnimalTypeId;
			}
			double? batchWeight = productMaster.BatchWeight;
			if (batchWeight.HasValue)
			{
				product.BatchWeight = productMaster.BatchWeight;
			}
			/* For liquid recipes we copy the MeasureValues 1:1; for non-liquid recipes we additionally
			 * drop any liquid measures. */
			MeasuresCollection measureValues2 = productMaster.MeasureValues.Any() ? productMaster.MeasureValues : product.MeasureValues;
			// If the master has no measure values, the product's own measures are reused. For a
			// non-liquid product, liquid measures are filtered out of whichever set was chosen.
			MeasuresCollection measureValues;
			if (product.LiquidRecipe)
			{
				measureValues = measureValues2;
			}
			else
			{
				/* Non-liquids: keep only the non-liquid measure values */
				measureValues = new MeasuresCollection(measureValues2.Where((MeasureValue x) => !x.IsLiquid));
			}
			product.MeasureValues = measureValues;
			product.TemplateId = productMaster.TemplateId;
			// Both equation ids are cleared rather than taken from the master.
			product.RequirementsEquationId = null;
			product.OptimizationEquationId = null;
			// The nullable batchWeight variable is reused for Scrap, so Scrap is overwritten only
			// when the master has a value.
			batchWeight = productMaster.Scrap;
			if (batchWeight.HasValue)
			{
				product.Scrap = productMaster.Scrap;
			}
			// A null or empty master memo leaves the product memo unchanged.
			if (!string.IsNullOrEmpty(productMaster.Memo))
			{
				product.Memo = productMaster.Memo;
			}
			/* Add the parameterValues */
			productMaster.ParameterValues.Where((ParameterValue x) => x.HasContent).ToList()
				.ForEach(delegate(ParameterValue origValue)
				{
					/* Original ParameterValue, the CopyInto will add a new if not excisting */
					origValue.CopyInto(product.ParameterValues.Cache(origValue.DomainKey));
				});
			/* Add the parameterSelections */
			(await ((ISharedBusinessServices)_services).DomainObjectCache.Cache<ProductMasterTemplate>(productMaster.TemplateId, true)).ParameterSelections.OrderBy((ParameterSelectionValue x) => x.Sequence).ForEach(delegate(ParameterSelectionValue origValue)
			{
				// Selections come from the template cached for the master's TemplateId and are
				// copied in ascending Sequence order.
				origValue.CopyInto(product.ParameterSelections.Cache(origValue.DomainKey));
			});
			// When the master carries any guaranteed bound, existing guaranteed minimums and
			// maximums on the product are cleared first. Product constraints the master does not
			// overwrite therefore lose their old guarantees.
			if (productMaster.NutrientConstraints.Any((NutrientConstraint x) => x.HasGuaranteedConstraint))
			{
				using IEnumerator<NutrientConstraint> enumerator = product.NutrientConstraints.Where((NutrientConstraint x) => x.HasGuaranteedConstraint).GetEnumerator();
				while (enumerator.MoveNext())
				{
					NutrientConstraint item = enumerator.Current;
					item.MinimumGuaranteed = null;
					item.MaximumGuaranteed = null;
				}
			}
			/* Add the NutrientConstraints */
			productMaster.NutrientConstraints.ForEach(delegate(NutrientConstraint origValue)
			{
				/* Original NutrientConstraint, the CopyInto will add a new if not excisting */
				origValue.CopyInto(product.NutrientConstraints.Cache(origValue.DomainKey));
			});
			// Library values are merged last, after all other master data has been copied into the
			// product.
			LibraryValueHelper.MergeLibraryValues(product, productMaster);
		}
		// Links already on the product are never replaced; only links with a DomainKey the product
		// lacks are added.
		if (addRecipeLinks && _mainFormula?.LinkValues != null)
		{
			foreach (LinkValue linkValue in _mainFormula.LinkValues)
			{
				if (product.LinkValues.GetByDomainKey(linkValue.DomainKey) == null)
				{
					product.LinkValues.Add(linkValue);
				}
			}
		}
		/* First we will look and the already filed materials so we are able to check the limits */
		List<MaterialConstraint> materialConstraintsToRemove = new List<MaterialConstraint>();
		// These lists defer removal to the end of the method. The filtered Where sequences below
		// run lazily over the live collections, so those collections are not changed while they
		// are being walked.
		List<MainMaterialConstraint> mainMaterialConstraintsToRemove = new List<MainMaterialConstraint>();
		List<MaterialInfo> materialInfosToRemove = new List<MaterialInfo>();
		List<CompositionValue> compositionValuesToRemove = new List<CompositionValue>();
		List<InternalMaterialConstraint> internalMaterialConstraintsToRemove = new List<InternalMaterialConstraint>();
		// Ids are captured before the composition is pruned; the floater check further down uses
		// them.
		HashSet<int> rejectedFormulaIds = (from x in product.Composition
			where x.CanRemove
			select x.Id).ToHashSet();
		// Here the filtered sequence is copied with ToList, so matching sensitivity materials can
		// be removed right away inside the loop.
		await EnumerableExtensions.ForEach(product.SensitivityData.SensitivityMaterials.Where((SensitivityMaterial x) => x.CanRemove && !x.IsProductMaster).ToList(), async delegate(SensitivityMaterial sensitivityMaterial)
		{
			if (await ((ISharedBusinessServices)_services).SensitivityMaterialService.CanRemove(sensitivityMaterial))
			{
				// Each removal is logged with the material code, id and material type name before
				// it happens.
				_logService.Info(Bestmix.Business.Resources.Resources.SensitivityMaterial_DeleteMessageInfo, sensitivityMaterial.OriginalMaterialCode, sensitivityMaterial.OriginalMaterialId, ((NorrorelEnum)sensitivityMaterial.OriginalMaterialId.GetMaterialType()).Name);
				product.SensitivityData.SensitivityMaterials.Remove(sensitivityMaterial);
			}
		});
		/* MaterialConstraints */
		await product.MaterialConstraints.Where(MaterialConstraint.CanRemoveFunc).ForEach(async delegate(MaterialConstraint materialConstraint)
		{
			// CanRemoveFunc is only a pre-filter. An item is collected only if the business logic
			// also allows its removal.
			if (await ((ISharedBusinessServices)_services).FormulaConstraintBusinessLogic.CanRemove(materialConstraint))
			{
				_logService.Info(Bestmix.Business.Resources.Resources.MaterialContraint_DeleteMessageInfo, materialConstraint.MaterialCode, materialConstraint.MaterialId, ((NorrorelEnum)materialConstraint.MaterialType).Name);
				materialConstraintsToRemove.Add(materialConstraint);
			}
		});
		/* MainMaterialConstraints */
		await product.MainMaterialConstraints.Where(MainMaterialConstraint.CanRemoveFunc).ForEach(async delegate(MainMaterialConstraint mainMaterialConstraint)
		{
			if (await ((ISharedBusinessServices)_services).FormulaConstraintBusinessLogic.CanRemove(mainMaterialConstraint))
			{
				_logService.Info(Bestmix.Business.Resources.Resources.MainMaterialContraint_DeleteMessageInfo, mainMaterialConstraint.MainMaterialCode);
				mainMaterialConstraintsToRemove.Add(mainMaterialConstraint);
			}
		});
		/* MainMaterialConstraints */
		await product.MainMaterialConstraints.Where(MainMaterialConstraint.CanRemoveFunc).ForEach(async delegate(MainMaterialConstraint mainMaterialConstraint)
		{
			if (await ((ISharedBusinessServices)_services).FormulaConstraintBusinessLogic.CanRemove(mainMaterialConstraint))
			{
				_logService.Info(Bestmix.Business.Resources.Resources.MainMaterialContraint_DeleteMessageInfo, mainMaterialConstraint.MainMaterialCode);
				mainMaterialConstraintsToRemove.Add(mainMaterialConstraint);
			}
		});
		/* MaterialInfos */
		await product.MaterialInfos.Where(MaterialInfo.CanRemoveFunc).ForEach(async delegate(MaterialInfo materialInfo)
		{
			if (await ((ISharedBusinessServices)_services).FormulaMaterialInfoService.CanRemove(materialInfo))
			{
				_logService.Info(Bestmix.Business.Resources.Resources.MaterialInfo_DeleteMessageInfo, materialInfo.MaterialCode, materialInfo.MaterialId, ((NorrorelEnum)materialInfo.MaterialType).Name);
				materialInfosToRemove.Add(materialInfo);
			}
		});
		/* Composition */
		await product.Composition.Where(CompositionValue.CanRemoveFunc).ForEach(async delegate(CompositionValue compositionValue)
		{
			if (await ((ISharedBusinessServices)_services).CompositionBusinessLogic.CanRemove(compositionValue))
			{
				_logService.Info(Bestmix.Business.Resources.Resources.Composition_DeleteMessageInfo, compositionValue.MaterialCode, compositionValue.MaterialId, compositionValue.MaterialType);
				compositionValuesToRemove.Add(compositionValue);
			}
		});
		/* InternalMaterialConstraints */
		await product.InternalMaterialConstraints.Where((InternalMaterialConstraint x) => x.ExtraConstraintTypeName == BestmixInternalMaterialConstraintType.MainComb.Name || x.ExtraConstraintTypeName == BestmixInternalMaterialConstraintType.MainSum.Name || x.ExtraConstraintTypeName == BestmixInternalMaterialConstraintType.MainRatio.Name).ForEach(async delegate(InternalMaterialConstraint internalMaterialConstraint)
		{
			// Only internal constraints of the MainComb, MainSum or MainRatio types are considered
			// for removal.
			if (await ((ISharedBusinessServices)_services).FormulaConstraintBusinessLogic.CanRemove(internalMaterialConstraint))
			{
				_logService.Info(Bestmix.Business.Resources.Resources.InternalMaterialConstraint_DeleteMessageInfo, internalMaterialConstraint.ExtraConstraintCode);
				internalMaterialConstraintsToRemove.Add(internalMaterialConstraint);
			}
		});
		/* ListIngredientsSettings */
		await (product.ListIngredientsSettings).ForEach(async delegate(ListIngredientsSettingValue listIngredientsSetting)
		{
			/* Only existing listIngredients for labelSlices */
			if (!await ((ISharedBusinessServices)_services).DomainObjectCache.Exists<LabelSlice>(listIngredientsSetting.LabelSliceId))
			{
				// Settings whose LabelSlice no longer exists are skipped and left unchanged.
				return;
			}
			// Rows are gathered here and removed after the loop, because the loop walks these same
			// Rows. Only rows marked IsPresent are checked.
			List<LabelingListOfIngredientDetailRow> itemsToRemove = new List<LabelingListOfIngredientDetailRow>();
			/* We can only change some with the excact name as the given labelmasters */
			(from x in listIngredientsSetting.ExceptionalMaterialItems.Rows
				where x.IsPresent
				select x).ForEach(delegate(LabelingListOfIngredientDetailRow detailRow)
			{
				// A null lab result list counts as empty. In that case every present row finds no
				// match and is removed.
				List<LabResult> list = (product.LabResults.List ?? new List<LabResult>());
				List<LabResult> list2 = list;
				// Matching tries exact code first, then exact description, then a case-insensitive
				// code compare under the current culture. For example, a row code "ab12" misses a
				// lab result "AB12" on the first step but matches on the case-insensitive step.
				LabResult labResult = list2.FirstOrDefault((LabResult x2) => x2.BestmixCode == detailRow.OriginalMaxMaterial.MaterialCode);
				LabResult labResult2 = labResult ?? list2.FirstOrDefault((LabResult x2) => x2.BestmixDescription == detailRow.OriginalMaxMaterial.MaterialDescription);
				if (labResult2 == null)
				{
					LabResult labResult3 = list.FirstOrDefault((LabResult x2) => string.Equals(x2.BestmixCode, detailRow.OriginalMaxMaterial.MaterialCode, StringComparison.CurrentCultureIgnoreCase));
					labResult2 = labResult3 ?? list.FirstOrDefault((LabResult x2) => x2.BestmixDescription == detailRow.OriginalMaxMaterial.MaterialDescription);
				}
				// A row is dropped only when no lab result matched by any of the lookups.
				if (labResult2 == null)
				{
					itemsToRemove.Add(detailRow);
				}
			});
			listIngredientsSetting.ExceptionalMaterialItems.Rows.RemoveRange(itemsToRemove);
		});
		/* RecipeDeclarationSettings */
		await (product.RecipeDeclarationSettings).ForEach(async delegate(RecipeDeclarationValue recipeDeclarationSetting)
		{
			/* Only existing recipeDeclarations for labelSlices */
			if (!await ((ISharedBusinessServices)_services).DomainObjectCache.Exists<LabelSlice>(recipeDeclarationSetting.LabelSliceId))
			{
				return;
			}
			// Looping over a ToList copy lets Remove run on Items directly without changing the
			// sequence being enumerated.
			recipeDeclarationSetting.LabResultSettings.Items.ToList().ForEach(delegate(LabelingListOfIngredientDetailRow detailRow)
			{
				// Uses the same lookup order as the list-of-ingredients rows. An unmatched row is
				// removed at once instead of being batched.
				List<LabResult> list = (product.LabResults.List ?? new List<LabResult>());
				List<LabResult> list2 = list;
				LabResult labResult = list2.FirstOrDefault((LabResult x2) => x2.BestmixCode == detailRow.OriginalMaxMaterial.MaterialCode);
				LabResult labResult2 = labResult ?? list2.FirstOrDefault((LabResult x2) => x2.BestmixDescription == detailRow.OriginalMaxMaterial.MaterialDescription);
				if (labResult2 == null)
				{
					LabResult labResult3 = list.FirstOrDefault((LabResult x2) => string.Equals(x2.BestmixCode, detailRow.OriginalMaxMaterial.MaterialCode, StringComparison.CurrentCultureIgnoreCase));
					labResult2 = labResult3 ?? list.FirstOrDefault((LabResult x2) => x2.BestmixDescription == detailRow.OriginalMaxMaterial.MaterialDescription);
				}
				if (labResult2 == null)
				{
					recipeDeclarationSetting.LabResultSettings.Items.Remove(detailRow);
				}
			});
		});
		/* Remove rejected floater from product (with main-component optmization) */
		if (product.FloaterId.HasValue && (DomainTypeHelper.IsRecipe(product.FloaterTypeName) || (!isRecipePostprocessing && DomainTypeHelper.IsProduct(product.FloaterTypeName) && rejectedFormulaIds.Contains(product.FloaterId.Value))))
		{
			// Reached when the floater is a recipe, or when, outside recipe post-processing, it is
			// a product whose id is among the removable composition ids. The id is replaced by the
			// cached product's id only if one is found, but the type name is set to Product in
			// both cases.
			int? num = (await _productCache.GetValueForKey(product.FloaterId.Value))?.Id;
			if (num.HasValue)
			{
				product.FloaterId = num;
			}
			product.FloaterTypeName = BestmixDomainType.Product.Name;
		}
		// Batched removals run only after every async check above has finished.
		product.MaterialConstraints.RemoveRange(materialConstraintsToRemove);
		// Swing material constraints are pruned by MaterialId to match the removed material
		// constraints. This is skipped when the swing data or its list is null.
		product.SwingConstraints?.MaterialConstraints?.RemoveAll((SwingMaterialConstraint x) => materialConstraintsToRemove.Select((MaterialConstraint y) => y.MaterialId).Contains(x.MaterialId));
		product.MainMaterialConstraints.RemoveRange(mainMaterialConstraintsToRemove);
		product.MaterialInfos.RemoveRange(materialInfosToRemove);
		product.Composition.RemoveRange(compositionValuesToRemove);
		product.InternalMaterialConstraints.RemoveRange(internalMaterialConstraintsToRemove);
	}
}
