/*
 * Swaps product masters for their active products in a formula's material collections, and back
 * again, and prices formulas from their compositions. The master-to-active swaps look up each
 * master id in a dictionary and rewrite the material in place. The reverse pass for one formula
 * builds an inverted dictionary from the main formula's material tree, so only masters that appear
 * there are restored. Pricing walks the composition recursively: ingredients are priced from a
 * per-site, per-price-list cache and sub-formulas by recursion. Along the way it can add each
 * material's forecast share into shared concurrent dictionaries.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Security;
using Bestmix.Business.Helpers;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Multiblend;
using System.Collections.Concurrent;
using System.Linq.Expressions;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Business.Helpers.Multiblend;

/// <summary>
/// Encapsulates logic to populated data for RecipeMultiBlend
/// </summary>
public partial class RecipeMultiblendDataHelper
{
    /// <summary>
    /// Rewrites every product-master element to its active product. A master with no entry throws
    /// KeyNotFoundException partway through the ForEach, so elements handled before it stay
    /// rewritten and the key map is not cleared.
    /// </summary>
    private static void ReplaceMasterWithActiveProduct<T>(OverwritableCollection<T> materials, IDictionary<int, NorrorelTypedId> activeProductTypedIdByProductMasterId)
        where T : OverwritableObject, IHasDomainKey, IHasMaterialTypedId, IHasSetMaterial, new()
    {
        // Set inside the lambda so that ClearDomainKeyMap runs only when at least one element was
        // rewritten.
        bool changes = false;

        materials.Where(x => x.MaterialTypeName.IsProductMaster()).ForEach
        (
            x =>
            {
                NorrorelTypedId? activeTypedId = activeProductTypedIdByProductMasterId.GetValueForKey(x.MaterialTypedId.Id);

                if (activeTypedId is null)
                {
                    throw new KeyNotFoundException("No Active Product found for ProductMaster");
                }

                x.SetMaterial(activeTypedId.Id, activeTypedId.DomainTypeName);
                changes = true;
            }
        );

        if (changes)
        {
            materials.ClearDomainKeyMap();
        }
    }

    /// <summary>
    /// The flag is set first, on the same product-master entries that the generic call then
    /// rewrites to their active products.
    /// </summary>
    private static void ReplaceMasterWithActiveProductMaterialConstraints(MaterialConstraintCollection materialConstraints, IDictionary<int, NorrorelTypedId> activeProductTypedIdByProductMasterId)
    {
        // Note, same as ReplaceMasterWithActiveProduct<MaterialConstraint>, but holds some additional logic due to the conversion; e.g. IsActiveProduct-property
        materialConstraints.Where(x => x.IsProductMaster).ForEach(x => x.IsActiveProduct = true);
        ReplaceMasterWithActiveProduct(materialConstraints, activeProductTypedIdByProductMasterId);
    }

    /// <summary>
    /// Main material constraints hold their material as a formula id and type name rather than
    /// through SetMaterial, so the type name is set directly to Product here.
    /// </summary>
    private static void ReplaceMasterWithActiveProductMainMaterialConstraints(OverwritableCollection<MainMaterialConstraint> materials, IDictionary<int, NorrorelTypedId> activeProductTypedIdByProductMasterId)
    {
        bool changes = false;

        materials.Where(x => x.FormulaTypeName.IsProductMaster()).ForEach
        (
            x =>
            {
                NorrorelTypedId? activeTypedId = activeProductTypedIdByProductMasterId.GetValueForKey(x.FormulaId);

                if (activeTypedId is null)
                {
                    throw new KeyNotFoundException("No Active Product found for ProductMaster");
                }

                x.FormulaId = activeTypedId.Id;
                x.FormulaTypeName = BestmixDomainType.Product.Name;
                changes = true;
            }
        );

        if (changes)
        {
            materials.ClearDomainKeyMap();
        }
    }

    /// <summary>
    /// Unlike the other master replacements, a master with no active product is left unchanged
    /// instead of throwing.
    /// </summary>
    private static void ReplaceMasterWithActiveProductMaterialInfos(OverwritableCollection<MaterialInfo> materialInfos, IDictionary<int, NorrorelTypedId> activeProductTypedIdByProductMasterId)
    {
        bool changes = false;

        materialInfos.Where(x => x.MaterialTypeName.IsProductMaster()).ForEach
        (
            x =>
            {
                NorrorelTypedId? activeTypedId = activeProductTypedIdByProductMasterId.GetValueForKey(x.MaterialTypedId.Id);

                if (activeTypedId is not null)
                {
                    x.SetMaterial(activeTypedId.Id, activeTypedId.DomainTypeName);
                    changes = true;
                }
            }
        );

        if (changes)
        {
            materialInfos.ClearDomainKeyMap();
        }
    }

    /// <summary>
    /// Restores product masters in one formula's collections. Each direct material of the formula
    /// that is a master in the tree is mapped as active id to master typed id, and products with
    /// those ids are switched back. A second map built from all tree materials is used only for the
    /// main material constraints.
    /// </summary>
    public static void ReplaceActiveProductsWithTheirProductMasterForFormula(NorrorelTypedId mainFormulaTypedId, NorrorelTypedId formulaTypedId, IHasMultiblendEditableFormulaCollections formula, IDictionary<int, NorrorelTypedId> activeProductTypedIdByProductMasterId, RecipeMultiblendDimensionFormulaRelatedData dimensionFormulaRelatedData)
    {
        // The tree is looked up by the main formula, so the same tree serves the main formula and
        // any of its sub-formulas.
        var materialTree = dimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(mainFormulaTypedId);
        Dictionary<int, NorrorelTypedId> isActiveProductDictionary = new();

        // For the main formula the tree's main-level nodes are its materials. For a sub-formula
        // the children of the first node carrying its typed id are used, and First throws if the
        // tree has no such node.
        foreach (var typedId in (mainFormulaTypedId == formulaTypedId ? materialTree.GetMainLevelNodeIds() : materialTree.GetChildNodeIdsForParent(materialTree.GetNodeIdsForTypedId(formulaTypedId).First())).Select(x => materialTree.GetTypedIdForNodeId(x)).Where(x => x.DomainTypeName.IsProductMaster()))
        {
            NorrorelTypedId? activeTypedId = activeProductTypedIdByProductMasterId.GetValueForKey(typedId.Id);

            if (activeTypedId is null)
            {
                throw new KeyNotFoundException("No Active Product found for ProductMaster");
            }

            // Add throws if two masters resolve to the same active product id or the same master
            // appears twice among these nodes.
            isActiveProductDictionary.Add(activeTypedId.Id, typedId);
        }

        if (isActiveProductDictionary.Any())
        {
            ReplaceActiveProductWithMaster(formula.MaterialConstraints, isActiveProductDictionary);
            ReplaceActiveProductWithMaster(formula.MaterialInfos, isActiveProductDictionary);
            ReplaceActiveProductWithMaster(formula.Composition, isActiveProductDictionary);

            if (formula.InternalMaterialConstraints is not null)
            {
                foreach (var materialConstraint in formula.InternalMaterialConstraints)
                {
                    ReplaceActiveProductWithMaster(materialConstraint.Constraints.NumeratorConstraints, isActiveProductDictionary);
                    ReplaceActiveProductWithMaster(materialConstraint.Constraints.DenominatorConstraints, isActiveProductDictionary);
                }
            }

            if (formula.RecipeDeclarationSettings is not null)
            {
                foreach (var recipeDeclaration in formula.RecipeDeclarationSettings)
                {
                    ReplaceActiveProductWithMaster(recipeDeclaration.RecipeDeclarationCompositionValues, isActiveProductDictionary);
                }
            }
        }

        // The map is cleared and refilled so the main material constraints see every master in the
        // whole tree, not only this formula's direct materials.
        isActiveProductDictionary.Clear();

        // Distinct stops a master used at several tree nodes from hitting Add twice.
        foreach (var typedId in materialTree.GetMaterialTypedIds().Where(x => x.DomainTypeName.IsProductMaster()).Distinct())
        {
            NorrorelTypedId? activeTypedId = activeProductTypedIdByProductMasterId.GetValueForKey(typedId.Id);

            if (activeTypedId is null)
            {
                throw new KeyNotFoundException("No Active Product found for ProductMaster");
            }

            isActiveProductDictionary.Add(activeTypedId.Id, typedId);
        }

        if (isActiveProductDictionary.Any())
        {
            ReplaceActiveProductWithMaster(formula.MainMaterialConstraints, isActiveProductDictionary);
            // Both calls receive the same collection. The generic one handles entries whose
            // material type is a product, and the specific one rewrites FormulaId and
            // FormulaTypeName to ProductMaster.
            ReplaceActiveProductWithMasterMainMaterialConstraints(formula.MainMaterialConstraints, isActiveProductDictionary);
        }
    }

    /// <summary>
    /// The dictionary is keyed by active product id. It returns early on an empty collection or
    /// empty map, and only product-typed elements whose Id is a key are rewritten.
    /// </summary>
    private static void ReplaceActiveProductWithMaster<T>(OverwritableCollection<T> materials, IDictionary<int, NorrorelTypedId> productMasterTypedIdByActiveProductId)
        where T : OverwritableObject, IHasDomainKey, IHasMaterialTypedId, IHasSetMaterial, new()
    {
        if (materials.IsNullOrEmpty() ||
            !productMasterTypedIdByActiveProductId.Any())
        {
            return;
        }

        bool changes = false;

        foreach(var material in materials.Where(x => x.MaterialTypeName.IsProduct()))
        {
            if(productMasterTypedIdByActiveProductId.TryGetValue(material.Id, out var productMasterTypedId))
            {
                material.SetMaterial(productMasterTypedId.Id, productMasterTypedId.DomainTypeName);
                changes = true;
            }
        }

        if (changes)
        {
            materials.ClearDomainKeyMap();
        }
    }

    /// <summary>
    /// Entries are matched on FormulaId, and ContainsKey in the filter guarantees the lookup below
    /// finds a value.
    /// </summary>
    private static void ReplaceActiveProductWithMasterMainMaterialConstraints(OverwritableCollection<MainMaterialConstraint> materials, IDictionary<int, NorrorelTypedId> productMasterTypedIdByActiveProductId)
    {
        if (materials.IsNullOrEmpty() ||
            !productMasterTypedIdByActiveProductId.Any())
        {
            return;
        }

        bool changes = false;

        materials.Where(x => x.FormulaTypeName.IsProduct() && productMasterTypedIdByActiveProductId.ContainsKey(x.FormulaId))
            .ForEach
            (
                x =>
                {
                    NorrorelTypedId productMasterTypedId = productMasterTypedIdByActiveProductId.GetValueForKey(x.FormulaId);

                    x.FormulaId = productMasterTypedId.Id;
                    x.FormulaTypeName = BestmixDomainType.ProductMaster.Name;
                    changes = true;
                }
            );

        if (changes)
        {
            materials.ClearDomainKeyMap();
        }
    }

    /// <summary>
    /// Prepares the formulas of the given main formulas for the multiblend calculations. The
    /// formulas themselves, their material trees and the data they need were loaded with the recipe
    /// data; here every formula gets its evaporation factor and the working data set's currency and
    /// composition display type.
    /// </summary>
    public async Task InitializeFixedFormulas(HashSet<NorrorelTypedId> mainFormulaTypedIds, HashSet<NorrorelTypedId> allFormulaTypedIds)
    {
        // The union removes formulas present in both sets. Typed ids with no loaded formula are
        // skipped rather than failing.
        var formulas = mainFormulaTypedIds.Union(allFormulaTypedIds)
            .Select(typedId => _dimensionData.Formulas.GetValueForKey(typedId))
            .Where(formula => formula != null)
            .ToList();
        // The evaporation factor is stored before the pre-initialization call, which receives the
        // same formula list.
        formulas.ForEach(formula => formula.Model.EvaporationFactor = FormulaDataHelper.EvaporationFactor(formula));
        await FormulaDataHelper.PreInitializeFormulas(formulas, _businessServices);
    }

    /// <summary>
    /// Bereken vanuit de samenstelling van een formula de prijs van die formula (VisualMultiblendPrice en MultiblendPrice worden berekend en ingevuld)
    /// </summary>
    public static double CalculatePricesFromFormulaComposition(double priceFactor, double forecast, FormulaData formula, IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId, ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, PriceData>>> pricesCacheBySiteAndPriceListId, int? ingredientPricelistId, CostsHelper costsHelper, ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double> fixedAmountsMaterials = null, ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double> fixedConsolidatedAmountsMaterials = null)
    {
        // The top-level call counts as a main formula, so a historical price is not used and the
        // composition is always evaluated.
        double visualPrice = CalculatePricesFromFormulaCompositionRecursive(priceFactor, forecast, true, formula, formulasByTypedId, pricesCacheBySiteAndPriceListId, ingredientPricelistId, costsHelper, fixedAmountsMaterials, fixedConsolidatedAmountsMaterials);

        formula.VisualMultiblendPrice = visualPrice;
        // The visual price is per unit before the factor. With a visual price of 10 and a price
        // factor of 1.2, MultiblendPrice becomes 12.
        formula.MultiblendPrice = visualPrice * priceFactor;
        return visualPrice;
    }

    /// <summary>
    /// Returns the price without storing it on the formula and without accumulating material
    /// amounts.
    /// </summary>
    public static double CalculatePricesFromFormulaComposition(double priceFactor, double forecast, bool isMainFormula, FormulaData formula, IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId, ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, PriceData>>> pricesCacheBySiteAndPriceListId, int? ingredientPricelistId, CostsHelper costsHelper)
    {
        return CalculatePricesFromFormulaCompositionRecursive(priceFactor, forecast, isMainFormula, formula, formulasByTypedId, pricesCacheBySiteAndPriceListId, ingredientPricelistId, costsHelper, null, null);
    }

    /// <summary>
    /// Returns the price per unit of the formula, excluding the price factor. When the two
    /// dictionaries are given, it adds each material's share of the forecast to them.
    /// </summary>
    private static double CalculatePricesFromFormulaCompositionRecursive(double priceFactor, double forecast, bool isMainFormula, FormulaData formula, IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId, ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, PriceData>>> pricesCacheBySiteAndPriceListId, int? ingredientPricelistId, CostsHelper costsHelper, ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double> fixedAmountsMaterials, ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double> fixedConsolidatedAmountsMaterials)
    {
        double visualPrice = 0;

        // A non-main formula with a historical price is not recomposed; its cached visual price is
        // used, or 0 if the site, price list or formula is missing from the cache.
        if (formula.HasHistoricalPrice && !isMainFormula)
        {
            return pricesCacheBySiteAndPriceListId.GetValueForKey(formula.SiteId)?.GetValueForKey(ingredientPricelistId!.GetValueOrDefault())?.GetValueForKey(formula.GetTypedId())?.VisualPrice ?? 0;
        }

        // An empty or all-null composition gives a sum of 0, and the price then consists only of
        // the cost terms below.
        double compositionSum = formula.Composition.Sum(x => x.AmountAbsolute ?? 0);

        if (compositionSum != 0)
        {
            int siteId = formula.SiteId;
            // A missing site or price-list entry yields an empty dictionary, so every ingredient
            // price falls back through the costs helper. A null price-list id reads as key 0.
            ConcurrentDictionary<NorrorelTypedId, PriceData> pricesByTypedIdOnProduct = pricesCacheBySiteAndPriceListId.GetValueForKey(siteId)?
                .GetValueForKey(ingredientPricelistId!.GetValueOrDefault()) ?? new ConcurrentDictionary<NorrorelTypedId, PriceData>();

            foreach (var compositionValue in formula.Composition)
            {
                if (compositionValue.AmountAbsolute is not null and not 0)
                {
                    // Amounts are normalised to shares. Absolute amounts of 30 and 70 give shares
                    // of 0.3 and 0.7, whatever the unit.
                    double amount = compositionValue.AmountAbsolute.Value / compositionSum;

                    if (formula.IsPercentual)
                    {
                        amount *= formula.EvaporationFactor;
                    }

                    double materialPrice;

                    if (compositionValue.MaterialTypedId.IsIngredient())
                    {
                        double? priceOnProduct = pricesByTypedIdOnProduct.GetValueForKey(compositionValue.MaterialTypedId)?.VisualPriceOnProduct;
                        (double? pricOnProductWithFallback, bool _) = costsHelper.ApplyPriceForMissingIngredientPriceIfRequired(ingredientPricelistId!.GetValueOrDefault(), priceOnProduct, BestmixDomainType.Recipe.Name);

                        materialPrice = pricOnProductWithFallback.GetValueOrDefault();
                    }
                    else
                    {
                        var subFormula = formulasByTypedId.GetValueForKey(compositionValue.MaterialTypedId);
                        // The sub-formula's forecast is its share of this one. Passing null for
                        // fixedAmountsMaterials means only this formula's direct materials are
                        // counted there, while the consolidated dictionary collects every level.
                        materialPrice = CalculatePricesFromFormulaCompositionRecursive(priceFactor, amount * forecast, false, subFormula, formulasByTypedId, pricesCacheBySiteAndPriceListId, ingredientPricelistId, costsHelper, null, fixedConsolidatedAmountsMaterials);
                        // An overlay price replaces the computed one. The recursion still runs
                        // first, so the consolidated amounts of the sub-formula's materials are
                        // recorded.
                        materialPrice = subFormula.VisualOverlayPrice ?? materialPrice;
                    }

                    if (forecast != 0)
                    {
                        MultiblendOptimizerGlobalUsedMaterial materialKey = new(compositionValue.MaterialTypedId, siteId, null);
                        // With a forecast of 1000 and a share of 0.3, 300 is added to whatever
                        // this material already has at this site.
                        double contribution = amount * forecast;
                        if (fixedAmountsMaterials is not null)
                        {
                            fixedAmountsMaterials.AddOrUpdate(materialKey, contribution, (key, current) => current + contribution);
                        }
                        if (fixedConsolidatedAmountsMaterials is not null)
                        {
                            fixedConsolidatedAmountsMaterials.AddOrUpdate(materialKey, contribution, (key, current) => current + contribution);
                        }
                    }

                    visualPrice += materialPrice * amount;
                }
            }

            // Absolute compositions are scaled once on the total, while percentual ones were
            // scaled per share above.
            if (formula.HasAbsoluteComposition)
            {
                visualPrice *= formula.EvaporationFactor;
            }
        }

        // Only the added cost is multiplied by the evaporation factor. All costs are divided by
        // the price factor so that multiplying by it later yields them unscaled. With production
        // 2, margin 1, added 0.5, factor 1.1 and price factor 2, this adds (3 + 0.55) / 2 = 1.775.
        visualPrice += (((formula.ProductionCost ?? 0) + (formula.Margin ?? 0)) + (formula.AddedCost ?? 0) * formula.EvaporationFactor) / priceFactor;
        return visualPrice;
    }

    public static bool CheckCompareWithProduction(PermissionSet permissions, RecipeMultiblend recipeMultiblend)
    {
        // A null CompareWithProduction counts as false, and without the UseProducts feature the
        // flag is ignored.
        return permissions.HasFeature(BestmixFeature.UseProducts) && recipeMultiblend.CompareWithProduction == true;
    }

    public static bool CheckCompareAnalysisWithProduction(PermissionSet permissions, RecipeMultiblend recipeMultiblend)
    {
        // Same rule as the production check but for CompareAnalysis; a null value counts as false.
        return permissions.HasFeature(BestmixFeature.UseProducts) && recipeMultiblend.CompareAnalysis == true;
    }
}
