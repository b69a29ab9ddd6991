/*
 * Works out, for a product and each sub-product it includes, the visual amount percentage of every
 * composition value relative to the main product, then copies those figures onto the matching
 * sub-formulas of a recipe. CalculateVisualAmountPercentage first runs the batch weight and
 * absolute percentage helpers on the products. It then walks product composition values
 * recursively to fill VisualAmountPercentageMain, and only after that calls
 * CreateProductCompositionValue. That method pairs the recipe with the product through a diff tree
 * from CompareRecipeHelper. HydrateProductComposition then recursively rebuilds each paired recipe
 * sub-formula's ProductComposition list, and AddProductCompositionValue writes one entry per
 * mapped composition value using the VisualAmountPercentageMain set earlier.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Multiblend;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.DomainObjects;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.Business.Helpers;

/// <summary>
/// Holds no state besides the shared services, which it passes on to every helper it creates.
/// </summary>
public class ProductVisualAmountPercentageHelper
{
    private readonly IBestmixSharedBusinessServices _businessServices;

    public ProductVisualAmountPercentageHelper(IBestmixSharedBusinessServices businessServices)
    {
        _businessServices = businessServices;
    }

    /// <summary>
    /// Changes the product and the recipe in place rather than returning values. The steps must run
    /// in this order because the final copy into the recipe reads VisualAmountPercentageMain, which
    /// the recursive walk sets.
    /// </summary>
    public async Task CalculateVisualAmountPercentage(Formula mainRecipe, Product mainActiveProduct)
    {
        // In order to display correct visual amount percentages we need to set the visual amount
        // percentage for each composition value that is a product.
        var productsByTypedId = mainActiveProduct.IncludedSubProducts
            .Append(mainActiveProduct)
            .GroupBy(product => product.GetTypedId())
            .ToDictionary(x => x.Key, x => x.First());

        // The grouping above keeps the first product for each typed id, so the main product,
        // appended last, is dropped if a sub-product shares its id. The batch weight helper
        // receives each distinct product once.
        var helper = new BatchWeightHelper(_businessServices);
        await helper.VisualizeBatchWeight(productsByTypedId.Values.Cast<IHasBatchWeight>().ToList());
        // The absolute percentage calculation runs for each product against the main product
        // before the walk below reads the VisualAmountPercentage values.
        var formulaHelper = new FormulaCalculateCompositionAmountsHelper(_businessServices, null);
        foreach (var product in productsByTypedId.Values)
        {
            formulaHelper.CalculateVisualAmountsFormulaAbsolutePercentage(mainActiveProduct, product, null);
        }

        var productVisualAmountPercentageHelper = new FormulaHelper(_businessServices);

        // Only the main product's product-type composition values start a walk, and its other
        // composition values are not touched here.
        foreach (var compositionValue in mainActiveProduct.Composition.Where(x => x.IsProduct))
        {
            visualAmountAndDensityRecursive(compositionValue);
        }

        // Scales each child value by its parent's share in the main product. With a parent at 40,
        // a child at 25 and a divisor of 100, the child gets 40 * 25 / 100 = 10, and that 10
        // becomes the parent share one level further down.
        void visualAmountAndDensityRecursive(CompositionValue parentCompositionValue)
        {
            var product = productsByTypedId.GetValueForKey(parentCompositionValue.MaterialTypedId);

            // A product that is not among the included sub-products has no composition to read, so
            // its branch stops here.
            if (product is null)
                return;

            // When no main-relative figure has been set on the parent, for example at the top
            // level, the parent's own percentage is used instead.
            var parentVisualAmountPercentage = parentCompositionValue.VisualAmountPercentageMain ?? parentCompositionValue.VisualAmountPercentage;
            // The divisor comes from the product's composition display factor relative to the main
            // product, and it is the same for every child of this product.
            var divisor = productVisualAmountPercentageHelper.ApplyCompositionDisplayFactor(mainActiveProduct, product);

            foreach (var compositionValue in product.Composition)
            {
                compositionValue.VisualAmountPercentageMain =
                    parentVisualAmountPercentage *
                    compositionValue.VisualAmountPercentage /
                    divisor;

                if (compositionValue.IsProduct)
                {
                    visualAmountAndDensityRecursive(compositionValue);
                }
            }
        }

        // Must run after the walk, because the entries it builds copy VisualAmountPercentageMain.
        CreateProductCompositionValue(mainRecipe, mainActiveProduct);
    }

    /// <summary>
    /// Pairs the recipe's top-level parts with the product's parts through the diff tree, then
    /// hydrates each pair whose source is a recipe base.
    /// </summary>
    private void CreateProductCompositionValue(Formula mainRecipe, Product mainActiveProduct)
    {
        var compareRecipeHelper = new CompareRecipeHelper(_businessServices);
        // The out dictionary maps source typed ids to target typed ids, and it is extended below
        // before any mapping call uses it.
        var diffTree = compareRecipeHelper.CreateDiffMaterialTree(mainRecipe, mainActiveProduct, out var targetTypedIdsBySourceTypedId, false);

        // ToDictionary throws if two included sub-formulas share a typed id, and the same holds
        // for the product's sub-formulas on the next line.
        var mainRecipeSubFormulasByTypedId = mainRecipe.IncludedSubFormulas.ToDictionary(x => x.GetTypedId());
        var mainActiveProductSubFormulasByTypedId = mainActiveProduct.IncludedSubFormulas.ToDictionary(x => x.GetTypedId());

        // Lets a recipe id map to the products built from it. The product sub-formulas are grouped
        // under a recipe typed id made from their RecipeId, and each group's typed ids are added
        // to that key's target set, which is created when it is missing.
        mainActiveProductSubFormulasByTypedId
            .Where(formula => formula.Key.IsProduct())
            .Select(formula => formula.Value as Product)
            .GroupBy(product => NorrorelTypedId.Create(BestmixDomainType.Recipe, product.RecipeId))
            .ToDictionary(
                products => products.Key,
                products => products.Select(product => product.GetTypedId()).ToHashSet())
            .ForEach(productTypedIdsByRecipeTypedId =>
            {
                targetTypedIdsBySourceTypedId
                    .GetOrAddValueForKey(productTypedIdsByRecipeTypedId.Key, () => [])
                    .AddRange(productTypedIdsByRecipeTypedId.Value);
            });

        var mainProductNodeIds = diffTree.GetMainLevelNodeIds();
        // The ids already mapped at this level are collected here and passed to each later
        // MapMaterialTypedId call, while nested levels start their own lists.
        var mappedSourceMaterialTypedIds = new List<NorrorelTypedId>();
        var mappedTargetMaterialTypedIds = new List<NorrorelTypedId>();

        foreach (var mainNodeId in mainProductNodeIds)
        {
            var sourceMaterialTypedId = diffTree.GetTypedIdForNodeId(mainNodeId);
            var sourceSubFormulaMaterialTypedId = compareRecipeHelper.MapMaterialTypedId(
                sourceMaterialTypedId,
                mainRecipe,
                mainRecipeSubFormulasByTypedId,
                targetTypedIdsBySourceTypedId,
                mappedSourceMaterialTypedIds);
            var targetSubFormulaMaterialTypedId = compareRecipeHelper.MapMaterialTypedId(
                sourceMaterialTypedId,
                mainActiveProduct,
                mainActiveProductSubFormulasByTypedId,
                targetTypedIdsBySourceTypedId,
                mappedTargetMaterialTypedIds);

            // Mapping runs for every main node, but only recipe-base nodes record their mapped ids
            // and are hydrated.
            if (!sourceMaterialTypedId.IsRecipeBase())
                continue;

            if (sourceSubFormulaMaterialTypedId is not null)
            {
                mappedSourceMaterialTypedIds.Add(sourceSubFormulaMaterialTypedId);
            }

            if (targetSubFormulaMaterialTypedId is not null)
            {
                mappedTargetMaterialTypedIds.Add(targetSubFormulaMaterialTypedId);
            }

            HydrateProductComposition(
                compareRecipeHelper,
                diffTree,
                targetTypedIdsBySourceTypedId,
                mainRecipeSubFormulasByTypedId,
                mainActiveProductSubFormulasByTypedId,
                sourceMaterialTypedId,
                sourceSubFormulaMaterialTypedId,
                targetSubFormulaMaterialTypedId);
        }
    }

    /// <summary>
    /// Resets the source sub-formula's product data. When the counterpart in the product is a
    /// Product, it fills that data with one entry per composition value the two sides share, and it
    /// recurses into nested recipe bases.
    /// </summary>
    private static void HydrateProductComposition(
        CompareRecipeHelper compareRecipeHelper,
        MaterialTree diffTree,
        Dictionary<NorrorelTypedId, HashSet<NorrorelTypedId>> targetTypedIdsBySourceTypedId,
        Dictionary<NorrorelTypedId, RecipeBase> mainRecipeSubFormulasByTypedId,
        Dictionary<NorrorelTypedId, RecipeBase> mainActiveProductSubFormulasByTypedId,
        NorrorelTypedId materialTypedId,
        NorrorelTypedId? sourceSubFormulaMaterialTypedId,
        NorrorelTypedId? targetSubFormulaMaterialTypedId)
    {
        var sourceSubFormula = mainRecipeSubFormulasByTypedId.GetValueForKey(sourceSubFormulaMaterialTypedId);

        // Without a mapped source sub-formula there is nowhere to store the data, so nothing is
        // changed.
        if (sourceSubFormula is null)
            return;

        // ProductData is replaced rather than merged, so a repeated call rebuilds the list from
        // scratch. When the target below is not a Product, the list stays empty.
        sourceSubFormula.FormulaRelatedData ??= new();
        sourceSubFormula.FormulaRelatedData.ProductData = new FormulaRelatedProductData
        {
            ProductComposition = []
        };

        if (mainActiveProductSubFormulasByTypedId.GetValueForKey(targetSubFormulaMaterialTypedId) is not Product targetSubFormula)
            return;

        // Keeps the tree ids of this include that match either a source composition value or a
        // non-product target value, in tree order and without duplicates. A value with an Id of
        // zero or less is matched by the typed id of the value it was cloned from.
        var sourceCompositionValues = diffTree.GetMaterialTypedIdsForInclude(materialTypedId).Join(
                sourceSubFormula.Composition.Concat(targetSubFormula.Composition.Where(cv => !cv.IsProduct)),
                x => x,
                y => y.Id > 0 ? y.MaterialTypedId : NorrorelTypedId.Create(y.MaterialType, y.CloneFromId),
                (x, _) => x)
            .Distinct()
            .ToList();

        var mappedSourceMaterialTypedIds = new List<NorrorelTypedId>();
        var mappedTargetMaterialTypedIds = new List<NorrorelTypedId>();

        foreach (var sourceCompositionMaterialTypedId in sourceCompositionValues)
        {
            var targetCompositionMaterialTypedId = compareRecipeHelper.MapMaterialTypedId(
                sourceCompositionMaterialTypedId,
                targetSubFormula,
                mainActiveProductSubFormulasByTypedId,
                targetTypedIdsBySourceTypedId,
                mappedTargetMaterialTypedIds);

            // A source part with no counterpart in the target product gets no entry.
            if (targetCompositionMaterialTypedId is null)
                continue;

            var compositionValue = targetSubFormula.Composition.Find(targetCompositionMaterialTypedId);

            // An ingredient ends its branch, a recipe base adds an entry and recurses, and any
            // other kind throws.
            if (compositionValue.IsIngredient)
            {
                AddProductCompositionValue(sourceSubFormula, compositionValue);
            }
            else if (compositionValue.IsRecipeBase)
            {
                var sourceCompositionSubFormulaMaterialTypedId = compareRecipeHelper.MapMaterialTypedId(
                    sourceCompositionMaterialTypedId,
                    sourceSubFormula,
                    mainRecipeSubFormulasByTypedId,
                    targetTypedIdsBySourceTypedId,
                    mappedSourceMaterialTypedIds);

                // A nested part that maps to a product records the recipe that product was made
                // from; otherwise it records the id of the mapped source recipe, if one is mapped.
                if (sourceCompositionSubFormulaMaterialTypedId?.IsProduct() == true)
                {
                    var product = mainActiveProductSubFormulasByTypedId.GetValueForKey(targetCompositionMaterialTypedId) as Product;
                    AddProductCompositionValue(sourceSubFormula, compositionValue, product.RecipeId);
                }
                else
                {
                    var recipe = mainRecipeSubFormulasByTypedId.GetValueForKey(sourceCompositionSubFormulaMaterialTypedId);
                    AddProductCompositionValue(sourceSubFormula, compositionValue, recipe?.Id);
                }

                if (sourceCompositionSubFormulaMaterialTypedId is not null)
                {
                    mappedSourceMaterialTypedIds.Add(sourceCompositionSubFormulaMaterialTypedId);
                }

                if (targetCompositionMaterialTypedId is not null)
                {
                    mappedTargetMaterialTypedIds.Add(targetCompositionMaterialTypedId);
                }

                // The recursion passes the source material id, so the next level reads the tree
                // include of this nested part.
                HydrateProductComposition(
                    compareRecipeHelper,
                    diffTree,
                    targetTypedIdsBySourceTypedId,
                    mainRecipeSubFormulasByTypedId,
                    mainActiveProductSubFormulasByTypedId,
                    sourceCompositionMaterialTypedId,
                    sourceCompositionSubFormulaMaterialTypedId,
                    targetCompositionMaterialTypedId);
            }
            else
                throw new NotImplementedException("BestmixDomainType " + materialTypedId.DomainTypeName);
        }
    }

    /// <summary>
    /// Requires FormulaRelatedData.ProductData to be set, which HydrateProductComposition does
    /// before any call. The entry's percentage is the target value's VisualAmountPercentageMain, so
    /// a value the walk never reached carries whatever that property already held.
    /// </summary>
    private static void AddProductCompositionValue(
        RecipeBase sourceSubFormula,
        CompositionValue targetSubFormulaComposition,
        int? recipeId = null)
    {
        var productComposition = new ProductCompositionValue
        {
            MaterialId = targetSubFormulaComposition.Id,
            MaterialTypeName = targetSubFormulaComposition.MaterialTypeName,
            RecipeId = recipeId,
            VisualAmountPercentage = targetSubFormulaComposition.VisualAmountPercentageMain
        };

        sourceSubFormula.FormulaRelatedData.ProductData.ProductComposition.Add(productComposition);
    }
}
