/*
 * Turns a formula and its nested sub-recipes into the flat list of composition grid rows, each
 * paired with its parent row. BuildCompositionRows walks a formula's active material constraints,
 * then composition values that no constraint claims, then leftover product composition values. It
 * calls SetCompositionRow for each of these and recurses into sub-recipes that pass the permission
 * checks. All calls share the composition list and a row counter passed by ref, so a sub-recipe's
 * rows come right after its own row and point back to it by index. SetCompositionRow derives price
 * editability, balance, constraint type, print option, remark, own-material and evaporation
 * settings before appending the row. UpdateBalance reapplies the balance rule to existing rows,
 * and the remaining methods check material read permission, delegate standard cost calculation and
 * build the material search flyouts.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using Norrorel.Framework.Frontend.Interfaces;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos;
using Bestmix.Frontend.ViewModels.Enums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjects;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public partial class FormulaCompositionControlViewModel<TFormula> : ViewModelBase, IFormulaCompositionControlViewModel, IHasEntity, IHandle<RecipeSwingHelper.SwingConstraintsChanged>, IHandle<RecipeSwingHelper.SwingUseConstraintsChanged>, INorrorelGridPasteContentHandler
    where TFormula : Formula
{
    /// <summary>
    /// Recursive walk over one formula level. Formula is the formula open in the view model,
    /// formula is the level being walked, and mainFormula is passed down unchanged. parentRowIndex
    /// is the list index of the row the new rows hang under, or null for none. currentRowIndex is
    /// shared across the whole recursion: for example, if it is 4 when a recipe constraint is
    /// reached, that recipe gets index 5 and its sub-rows get indices 6, 7, … with parent 5.
    /// </summary>
    private void BuildCompositionRows(Formula mainFormula, Formula formula, List<CompositionRowAndParent> composition, int? parentRowIndex, ref int currentRowIndex, bool isConcentrateTopLevel,
        bool isProductMaterial)
    {
        // Product composition values are loaded only for recipes or when formulating as a
        // concentrate under the listed conditions. In every other case the lookup stays empty, so
        // the final product-only loop adds nothing.
        var productCompositionDic = default(Dictionary<NorrorelTypedId, ProductCompositionValue>);

        //Get product Composition values
        if (Formula is Recipe || FormulateAsConcentrate && IsTmrView && isConcentrateTopLevel || FormulateAsConcentrate && _isConcentrate)
        {
            if (formula.FormulaRelatedData?.ProductData?.ProductComposition != null)
            {
                // ToDictionary throws if two product composition values share a MaterialTypedId,
                // so each material may appear only once here.
                productCompositionDic = formula.FormulaRelatedData.ProductData.ProductComposition.ToDictionary(x => x.MaterialTypedId);
            }
        }

        if (productCompositionDic == null)
        {
            // An empty lookup is used instead of null, so the local function and the final loop
            // need no null checks.
            productCompositionDic = new();
        }

        // Takes the material's product composition value out of the lookup, so the product-only
        // loop at the end only finds materials that got no row of their own. Recipes and products
        // are looked up like ingredients.
        ProductCompositionValue GetProductCompositionValue(NorrorelTypedId materialTypedId, bool isRecipe, bool isProduct)
        {
            // Removing the entry hands each product value to at most one row. A material with no
            // entry yields the default value, which the row then carries as its
            // ProductCompositionValue.
            productCompositionDic.Remove(materialTypedId, out var productCompositionValue);
            return productCompositionValue;
        }

        // Only active ingredient, recipe or product constraints are shown, in Sequence order, so
        // row order follows the constraint sequence.
        foreach (var materialConstraint in formula.MaterialConstraints.Where(x => x.IsActiveIngredientRecipeOrProduct).OrderBy(x => x.Sequence))
        {
            var compositionValue = formula.Composition.GetByDomainKey(materialConstraint.DomainKey);

            if (compositionValue == null)
            {
                // Not100Percent is set for recipe bases. The amount base follows whether the open
                // Formula is percentual, not the level being walked.
                compositionValue = new CompositionValue(materialConstraint.MaterialTypeName, materialConstraint.Id, materialConstraint.IsConcentrate)
                {
                    Not100Percent = materialConstraint.IsRecipeBase,
                    AmountBaseName = (Formula.IsPercentual ? BestmixAmountBase.Percentage : BestmixAmountBase.Absolute).Name
                };
            }

            // Kept for the product lookup below; the remark and scrap lookups build their keys
            // directly from the constraint.
            var materialTypedId = materialConstraint.MaterialTypedId;


            // The isRecipe and isProduct arguments do not change the lookup; the material id alone
            // selects the value.
            var productCompositionValue = GetProductCompositionValue(materialTypedId, materialConstraint.IsRecipe, materialConstraint.IsProduct);

            var compositionRemarkValue = formula.CompositionRemark.Find(materialConstraint.MaterialTypedId, materialConstraint.IsConcentrate);
            // MaterialScrapValues may be null, in which case the row gets no scrap value.
            var materialScrapValue = formula.MaterialScrapValues?.Find(NorrorelTypedId.Create(materialConstraint.MaterialType, materialConstraint.Id));

            // The only row left out is a concentrate recipe base directly on the open Formula. Its
            // sub-recipe is still expanded below, with its rows attached to the caller's parent so
            // that they sit at the same level as the open formula's own rows.
            if (formula != Formula || !materialConstraint.IsRecipeBase || !materialConstraint.IsConcentrate)
            {
                // The counter is incremented before the call, so each row receives the next free
                // index even when SetCompositionRow does not append it.
                SetCompositionRow(
                    mainFormula,
                    formula,
                    composition,
                    ++currentRowIndex,
                    parentRowIndex,
                    materialConstraint,
                    compositionValue,
                    productCompositionValue,
                    isConcentrateTopLevel,
                    isProductMaterial,
                    false,
                    compositionRemarkValue,
                    materialScrapValue
                );
            }

            // Ingredients and other non-recipe materials have no children, so the walk stops here
            // for them.
            if (!materialConstraint.IsRecipeBase)
            {
                continue;
            }

            // Sub-recipes are always resolved through the open Formula, which holds the loaded
            // sub-formulas for every nesting level.
            var subRecipe = Formula.GetSubFormula(materialConstraint.MaterialTypedId);

            // Without read permission, a non-concentrate sub-recipe is stripped to an object
            // without permissions and its contents are not listed. Its own row, added above,
            // stays.
            if (!subRecipe.IsConcentrate && !Permissions.HasDataPermission(subRecipe, EntityPermission.Read))
            {
                subRecipe.ConvertToObjectWithoutPermissions();

                continue;
            }

            // Blocked recipes are not expanded unless the user holds the function permission to
            // ignore blocked recipes.
            if (subRecipe.BlockedRecipe && !Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe))
            {
                continue;
            }

            // The parent index is the row just added, except for a top-level concentrate, which
            // has no row of its own. The concentrate flag is inherited by every deeper level, and
            // the product flag becomes true once any ancestor is a Product.
            BuildCompositionRows(
                mainFormula,
                subRecipe,
                composition,
                formula == Formula && materialConstraint.IsConcentrate ? parentRowIndex : currentRowIndex,
                ref currentRowIndex,
                materialConstraint.IsConcentrate || isConcentrateTopLevel,
                isProductMaterial || subRecipe is Product
            );
        }

        // Composition values are walked after the constraints; values already handled by the
        // constraint loop are skipped. As in the constraint loop, the use permission is checked
        // before expanding a sub-recipe here.
        foreach (var productValue in formula.Composition.Where(x => x.IsActiveIngredientRecipeOrProduct))
        {
            // This skips composition values that a qualifying constraint already resolves to, so
            // no material gets two rows. The check rescans all constraints for every value.
            if (formula.MaterialConstraints.Any(x => x.IsActiveIngredientRecipeOrProduct && formula.Composition.GetByDomainKey(x.DomainKey) == productValue))
            {
                continue;
            }

            if (formula != Formula || !productValue.IsRecipeBase || !productValue.IsConcentrate)
            {
                // A constraint is synthesized from the composition value because SetCompositionRow
                // needs one to fill the row's id, type and flags.
                var materialConstraint = new MaterialConstraint(productValue.MaterialTypeName, productValue.Id, productValue.IsConcentrate);

                //Hämta värde från dictionary
                var productCompositionValue = GetProductCompositionValue(productValue.MaterialTypedId, productValue.IsRecipe, productValue.IsProduct);
                var compositionRemarkValue = formula.CompositionRemark.Find(materialConstraint.MaterialTypedId, materialConstraint.IsConcentrate);
                // The scrap key is built from the value's material type and id.
                var materialScrapValue = formula.MaterialScrapValues?.Find(NorrorelTypedId.Create(productValue.MaterialType, productValue.Id));

                // The stored value is used as is; unlike the constraint loop, no placeholder is
                // ever needed here.
                var compositionValue = productValue;

                SetCompositionRow(
                    mainFormula,
                    formula,
                    composition,
                    ++currentRowIndex,
                    parentRowIndex,
                    materialConstraint,
                    compositionValue,
                    productCompositionValue,
                    isConcentrateTopLevel,
                    isProductMaterial,
                    false,
                    compositionRemarkValue,
                    materialScrapValue
                );
            }

            // Expansion below mirrors the constraint loop, with the same read permission check,
            // blocked-recipe check and parent index rule.
            if (!productValue.IsRecipeBase)
            {
                continue;
            }

            var subRecipe = Formula.GetSubFormula(productValue.MaterialTypedId);

            if (!subRecipe.IsConcentrate && !Permissions.HasDataPermission(subRecipe, EntityPermission.Read))
            {
                subRecipe.ConvertToObjectWithoutPermissions();

                continue;
            }

            if (subRecipe.BlockedRecipe && !Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe))
            {
                continue;
            }

            BuildCompositionRows(
                mainFormula,
                subRecipe,
                composition,
                formula == Formula && productValue.IsConcentrate ? parentRowIndex : currentRowIndex,
                ref currentRowIndex,
                productValue.IsConcentrate || isConcentrateTopLevel,
                isProductMaterial || subRecipe is Product
            );
        }

        //Loopa igenom ProductComposition och kolla efter värden som saknar rad
        foreach (var productCompositionValue in productCompositionDic.Values.Where(x => x.VisualAmountPercentage > 0))
        {
            //Skapa upp en materialConstraint + CompositionValue så att nedanstående metod kan fungera
            var materialConstraint = new MaterialConstraint(productCompositionValue.MaterialTypeName, productCompositionValue.MaterialId, false)
            {
                Use = true, AvailableForSite = productCompositionValue.AvailableForSite
            };

            // The row shows the product's price data only. All amount fields and the amount base
            // are null, because the material has no amount in this formula.
            var compositionValue = new CompositionValue(materialConstraint.MaterialTypeName, materialConstraint.Id, materialConstraint.IsConcentrate)
            {
                Not100Percent = false,
                VisualPrice = productCompositionValue.VisualPrice,
                VisualPriceOnDM = productCompositionValue.VisualPriceOnDM,
                VisualPriceOnPercentDM = productCompositionValue.VisualPriceOnPercentDM,
                IngredientPriceSiteId = productCompositionValue.IngredientPriceSiteId,
                IngredientPriceCustomerId = productCompositionValue.IngredientPriceCustomerId,
                IsPriceOverlay = productCompositionValue.IsPriceOverlay,
                IsPriceDefault = productCompositionValue.IsPriceDefault,
                AmountBaseName = null,
                ConstraintTypeName = null,
                AmountAbsolute = null,
                AmountOnBase = null,
                VisualAmountPercentageMain = null,
                VisualAmountAbsolute = null,
                VisualAmountPercentage = null,
            };

            // The flag is set on the constraint as well as passed to SetCompositionRow. The latter
            // turns off price editing and print option for the row.
            materialConstraint.IsProductOnlyMaterial = true;

            // The remark and scrap arguments are left at their null defaults, so product-only rows
            // never get a remark or scrap value.
            SetCompositionRow(
                mainFormula,
                formula,
                composition,
                ++currentRowIndex,
                parentRowIndex,
                materialConstraint,
                compositionValue,
                productCompositionValue,
                isConcentrateTopLevel,
                isProductMaterial,
                true
            );
        }
    }

    /// <summary>
    /// Fills one row from the given values and appends it with a link to its parent row. Later
    /// steps only narrow IsPriceEditable, except the merged-recipe step, which can replace
    /// ConstraintType.
    /// </summary>
    private void SetCompositionRow(
        Formula mainFormula,
        Formula formula,
        List<CompositionRowAndParent> composition,
        int rowIndex,
        int? parentIndex,
        MaterialConstraint materialConstraint,
        CompositionValue compositionValue,
        ProductCompositionValue productCompositionValue,
        bool isConcentrateTopLevel,
        bool isProductMaterial,
        bool isProductOnlyMaterial,
        CompositionRemarkValue remarkValue = null,
        MaterialScrapValue materialScrapValue = null
    )
    {
        // Price editing starts out disabled for the project, product, create-product,
        // create-sub-recipe and merge-sub-recipe contexts, and for product-only rows.
        // IsConcentrate is true for the row's own concentrate flag or any concentrate ancestor.
        var compositionRow = new CompositionRow(Formula, _referenceExternalConstraintId.HasValue,_formulaOpenedFrom.IsAnyOf(FormulaOpenedFrom.Multiblend_MainRecipe, FormulaOpenedFrom.Multiblend_SubRecipe))
        {
            ParentFormulaTypedId = formula.GetTypedId(),
            ParentIsPercentual = formula.IsPercentual,
            ParentSiteId = mainFormula.SiteId,
            ConcentrateSiteId = mainFormula.ConcentrateRecipe?.SiteId,
            Id = materialConstraint.Id,
            MaterialTypeName = materialConstraint.MaterialTypeName,
            CompositionValue = compositionValue,
            ProductCompositionValue = productCompositionValue,
            MaterialConstraint = materialConstraint,
            ConstraintType = materialConstraint.ConstraintType,
            IsPriceEditable = _formulaOpenedFrom.IsNoneOf(FormulaOpenedFrom.Project, FormulaOpenedFrom.CreateProduct, FormulaOpenedFrom.Product, FormulaOpenedFrom.CreateSubRecipe,
                FormulaOpenedFrom.MergeSubRecipe) && isProductOnlyMaterial == false,
            IsConcentrate = materialConstraint.IsConcentrate | isConcentrateTopLevel,
            IsProductMaterial = isProductMaterial,
            IsProductOnlyMaterial = isProductOnlyMaterial,
            IsPriceBlockedByPermissions = IsMaterialBlockedByPermissions(materialConstraint),
            IsMergeSubRecipeRow = _formulaOpenedFrom == FormulaOpenedFrom.MergeSubRecipe,
            MaterialScrapValue = materialScrapValue
        };

        // A non-null value means the row's material is a recipe.
        var recipe = compositionRow.Material as Recipe; //Hämta receptet för recipebaserad composition

        if (recipe != null) //Set IsPriceEditable to false if MergeRecipe has overlay price from ingredient
        {
            // The recipe is resolved through the open Formula. If it takes its price from an
            // ingredient overlay, the row's price cannot be edited.
            var recipeBase = Formula.GetSubFormula(recipe.GetTypedId()); //Fetching the recipe from the formula in order to check the overlay property
            if (recipeBase != null && recipeBase.OverlayPriceFromIngredient)
            {
                compositionRow.IsPriceEditable = false;
            }
        }

        //Vill inte kunna editera pris för produkten (måste editera i produktmaster istället)
        var subRecipe = Formula.GetSubFormula(compositionRow.ParentFormulaTypedId);

        // In a main ration, a product row stays price-editable only while its constraint is an
        // active product. Elsewhere, rows inside a Product that has a historical price are never
        // price-editable.
        if (_isMainRation && compositionRow.IsProduct)
        {
            compositionRow.IsPriceEditable &= compositionRow.MaterialConstraint.IsActiveProduct;
        }
        else
        {
            compositionRow.IsPriceEditable = compositionRow.IsPriceEditable && (subRecipe is not Product || !((Product)subRecipe).HasHistoricalPrice);
        }

        // A recipe row uses its own recipe's ingredient price list; every other row uses the price
        // list of the formula level it belongs to.
        compositionRow.IngredientPricelistId = recipe != null ? recipe.IngredientPricelistId : Formula.GetSelfOrSubFormula(formula.GetTypedId()).IngredientPricelistId;

        //For multiblends: how the exported recipe did distribute its balance constraint colored "(o)" value
        if (mainFormula.DomainSubTypeName == BestmixRationSubType.AbsoluteRation.Name && !mainFormula.FormulateAsConcentrate && compositionRow.ParentFormulaTypedId == mainFormula.GetTypedId())
        {
            // Only direct rows of a non-concentrate absolute ration carry a balance flag. A
            // missing material info counts as false; UpdateBalance applies the same rule later.
            compositionRow.Balance = mainFormula.FormulaMaterialInfos.GetByDomainKey(materialConstraint.DomainKey)?.Balance ?? false;
        }

        // Hämta ev. värde från merged recept
        if (parentIndex.HasValue && mainFormula.MainMaterialConstraints.Any())
        {
            // Merged constraints are keyed by material plus containing formula. A match replaces
            // the constraint type taken from the row's own constraint; rows without a parent are
            // never looked up.
            var mergedRecipeMaterialConstraint = mainFormula.MainMaterialConstraints.GetByDomainKey(new MainMaterialConstraint(materialConstraint.MaterialTypeName, materialConstraint.Id, materialConstraint.IsConcentrate, formula.MaterialTypeName, formula.Id)
                .DomainKey);

            if (mergedRecipeMaterialConstraint != null)
            {
                compositionRow.ConstraintType = mergedRecipeMaterialConstraint.ConstraintType;
            }
        }

        // Product-only rows never get a print option.
        if (isProductOnlyMaterial)
        {
            compositionRow.PrintOptionType = null;
        }
        else if (mainFormula.MainMaterialInfos.Any())
        {
            // Rows of the open Formula and rows inside concentrates are looked up without a
            // parent. Other nested rows use the containing formula's id and type, so the same
            // material can carry different print options in different sub-recipes.
            var compositionParent = formula.GetTypedId() == Formula.GetTypedId() ? default(int?) : formula.Id;

            if (formula.IsConcentrate) //hämta inte koncentrat från blandning (de finns med i materialinfos i produkter...)
            {
                compositionParent = null;
            }

            var remarkParentType = compositionParent.HasValue ? formula.MaterialTypeName : null;

            var mainMaterialInfo = mainFormula.MainMaterialInfos.GetByDomainKey(new MainMaterialInfo(materialConstraint.MaterialTypeName, materialConstraint.Id, materialConstraint.IsConcentrate, remarkParentType, compositionParent)
                .DomainKey);

            if (mainMaterialInfo != null)
            {
                compositionRow.PrintOptionType = mainMaterialInfo.PrintOptionType;
            }
        }

        if (remarkValue != null)
        {
            // Without a remark value the row keeps whatever Remark the constructor set.
            compositionRow.Remark = remarkValue.Value;
        }

        // OwnMaterialHandling
        if (compositionRow.IsIngredient && Formula.OwnMaterialValuesDictionary != null)
        {
            (bool isOwnMaterial, bool isOwnMaterialReadonly) = _ownMaterialsHelper.GetOwnMaterialValue((compositionRow.MaterialTypedId, compositionRow.ParentFormulaTypedId));
            // Own-material flags come from the helper, keyed by the (material, containing formula)
            // pair. The same ingredient can therefore differ per sub-recipe.
            compositionRow.IsOwnMaterial = isOwnMaterial;
            compositionRow.IsOwnMaterialReadonly = isOwnMaterialReadonly;
        }
        else if (compositionRow.IsRecipeBase)
        {
            // Recipe bases are never own materials, and the flag is locked.
            compositionRow.IsOwnMaterial = false;
            compositionRow.IsOwnMaterialReadonly = true;
        }

        if (compositionRow.IsIngredient)
        {
            // An ingredient missing from the cache, or a missing cache, counts as evaporating.
            var tmpIngredient = mainFormula.FormulaRelatedData?.FormulaCache?.IngredientsById?.GetValueForKey(compositionRow.Id);
            compositionRow.Evaporate = tmpIngredient?.Evaporate ?? true;
        }
        else if (compositionRow.IsRecipeBase)
        {
            var tmpRecipe = mainFormula.GetSubFormula(compositionRow.MaterialTypedId);
            // A recipe row evaporates only when the sub-recipe uses main-recipe evaporation. A
            // sub-recipe that cannot be found gives false.
            compositionRow.Evaporate = tmpRecipe?.EvaporationMethodName == BestmixFormulaEvaporationMethod.MainRecipeEvaporation.Name;
        }
        else
        {
            compositionRow.Evaporate = false;
        }

        // The row is appended only when its index is at or beyond the list end; otherwise the
        // built row is dropped. The parent must already be in the list, which holds because a
        // parent row is always added before its sub-recipe is walked.
        if (rowIndex >= composition.Count)
        {
            CompositionRowAndParent parent = !parentIndex.HasValue ? null : composition[parentIndex.Value];
            composition.Add(new CompositionRowAndParent(parent, compositionRow));
        }
    }

    private Task<double?> CalculateVisualStdCostPerUnit(double visualCostPerUnit, int mainRecipeId)
    {
        // Delegates to the composition view model, so both compute standard cost the same way.
        return FormulaCompositionViewModel.CalculateVisualStdCostPerUnit(visualCostPerUnit, mainRecipeId);
    }

    /// <summary>
    /// Denna metod kollar helt enkelt om man har läsbehörighet på materialet för att skriva ut namnet på priset.
    /// </summary>
    public bool IsMaterialBlockedByPermissions(MaterialConstraint materialConstraint)
    {
        // Materials with an id of zero or less are never treated as blocked. Otherwise the answer
        // comes from the cached list object's read permission.
        return materialConstraint.Id > 0 && !ApiClient.ListObjectCache.Get(materialConstraint.MaterialType.ListObjectType, materialConstraint.Id).HasReadPermission;
    }

    public void UpdateBalance()
    {
        // Reapplies the balance rule from SetCompositionRow to the open Formula's direct rows.
        // Rows inside sub-recipes keep their current value.
        if (Formula.DomainSubTypeName == BestmixRationSubType.AbsoluteRation.Name && !Formula.FormulateAsConcentrate)
        {
            var parentTypedId = Formula.GetTypedId();
            foreach (var compositionRow in Composition.Where(c => c.ParentFormulaTypedId == parentTypedId))
            {
                compositionRow.Balance = Formula.FormulaMaterialInfos.GetByDomainKey(compositionRow.MaterialConstraint.DomainKey)?.Balance ?? false;
            }
        }
    }

    /// <summary>
    /// Builds the material pickers. The ingredient flyout always comes first; the recipe, product
    /// master and product flyouts are added only when the search is not restricted to ingredients
    /// without enzymes.
    /// </summary>
    private async
        Task<ISelectModelsFromSearchableFlyoutViewModel[]>
        CreateSearchableMaterialsFlyoutViewModels(bool onlyAddIngredientsWithoutEnzymes = false, EventHandler<EntitiesSelectedEventArgs> customEntitiesSelectedHandler = null)
    {
        var allModels = new List<ISelectModelsFromSearchableFlyoutViewModel>
        {
            await _materialsFlyoutHelper.CreateSearchableIngredientsFlyoutViewModel(_formulaOpenedFrom, onlyAddIngredientsWithoutEnzymes, OnIngredientFlyoutMaterialsSelected)
        };

        if (!onlyAddIngredientsWithoutEnzymes)
        {
            allModels.Add(_materialsFlyoutHelper.CreateSearchableRecipesFlyoutViewModel(_formulaOpenedFrom, OnRecipeFlyoutMaterialsSelected));
            allModels.Add(_materialsFlyoutHelper.CreateSearchableProductMastersFlyoutViewModel(_formulaOpenedFrom, OnProductMasterFlyoutMaterialsSelected));
            allModels.Add(_materialsFlyoutHelper.CreateSearchableProductFlyoutViewModel(_formulaOpenedFrom, OnProductFlyoutMaterialsSelected));
        }

        // Any helper result that is null is dropped, so the array may hold fewer flyouts than were
        // requested.
        return allModels.Where(x => x != null).ToArray();
    }
}
