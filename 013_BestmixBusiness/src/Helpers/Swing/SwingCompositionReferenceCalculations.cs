/*
 * Turns each product's formula composition into swing reference values for its ingredients and
 * sub-products. A share is an item's AmountOnBase divided by the composition's total base amount.
 * For one active product the shares are used as they are. For several products, each public method
 * checks its inputs and passes two aggregation lambdas to GetForMultipleProducts, which computes
 * per-product shares, groups them (ingredients by ingredient id, sub-products by recipe id) and
 * calls the lambdas once per group. Sub-product composition entries are matched to
 * SwingSubProductLink records whose ProductId equals the entry's Id.
 */
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Swing;
using Bestmix.Domain.Blobs.Swing.References;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Business.Helpers.Swing;

public static class SwingCompositionReferenceCalculations
{
    /// <summary>
    /// Ingredient references keep the product's own share as a single-value SwingReference.
    /// Sub-product references take RecipeId and ProductMasterId from the matching link.
    /// </summary>
    public static (List<SwingIngredientReference>, List<SwingProductReference>) GetForActiveProduct(
        Product activeProduct,
        IEnumerable<SwingSubProductLink> subProductLinks)
    {
        // These checks must run before any share is computed, because
        // GetPercentualCompositionValues dereferences the composition.
        Ensure.That(!activeProduct.ExcludeFromSwing);
        Ensure.NotNull(activeProduct.FormulaComposition);

        var percentualCompositionValues = GetPercentualCompositionValues(activeProduct.FormulaComposition);

        var swingIngredientReferences = GetIngredientValues(activeProduct.FormulaComposition, percentualCompositionValues)
            .Select(v => new
                {
                    IngredientId = v.Id, 
                    SwingReference = new SwingReference(v.Value)
                })
            .Select(x => new SwingIngredientReference
            {
                IngredientId = x.IngredientId,
                SwingReference = x.SwingReference,
            })
            .ToList();

        var subProductValues = GetSubProductValues(activeProduct.FormulaComposition, percentualCompositionValues);

        // ToDictionary throws if two links share a ProductId.
        var subProductLinksByProductId = subProductLinks.ToDictionary(x => x.ProductId);

        // The indexer throws KeyNotFoundException when a sub-product in the composition has no
        // link with that ProductId.
        var swingProductReferences = subProductValues
            .Select(v => new
                {
                    SwingReference = new SwingReference(v.Value), 
                    Product = subProductLinksByProductId[v.Id]
                })
            .Select(x => new SwingProductReference
            {
                RecipeId = x.Product.RecipeId,
                ProductMasterId = x.Product.ProductMasterId,
                SwingReference = x.SwingReference,
            })
            .ToList();

        return (swingIngredientReferences, swingProductReferences);
    }

    /// <summary>
    /// Divides by the full product count, not by the number of products containing the item, so a
    /// missing item counts as zero. With three products where an ingredient has shares 0.3, 0.3 and
    /// is absent, the result is 0.6 / 3 = 0.2.
    /// </summary>
    public static (List<SwingIngredientReference>, List<SwingProductReference>) GetForAverageProduct(
        List<Product> products,
        List<SwingSubProductLink> subProductLinks)
    {
        Ensure.That(products.All(x => !x.ExcludeFromSwing),
            "The caller is responsible for filtering out excluded Products");

        Ensure.That(products.All(x => x.FormulaComposition is not null));

        Ensure.NotNull(subProductLinks);

        // This lambda only runs for groups that exist, so an empty product list yields empty
        // results and never divides by zero.
        var averageSwingIngredientReferences = (IGrouping<int, (Product product, int id, double amount)> ingredientIdGrouping) =>
            new SwingReference(ingredientIdGrouping.Sum(x => x.amount) / products.Count);

        var averageSwingProductReferences = (IGrouping<int, (Product product, SwingSubProductLink link, double amount)> recipeIdGrouping) =>
            new SwingReference(recipeIdGrouping.Sum(x => x.amount) / products.Count);

        var (ingredientReferences, productReferences) =
            GetForMultipleProducts(
                products,
                subProductLinks,
                averageSwingIngredientReferences,
                averageSwingProductReferences);

        return (ingredientReferences, productReferences);
    }

    /// <summary>
    /// The result is the weighted sum of shares with no division by the total weight, and products
    /// lacking an item add nothing. For weights 0.25 and 0.75 with shares 0.4 and 0.2, the result
    /// is 0.1 + 0.15 = 0.25.
    /// </summary>
    public static (List<SwingIngredientReference>, List<SwingProductReference>) GetForWeightedAverageProduct(
        List<Product> products,
        List<SwingSubProductLink> subProductLinks,
        Dictionary<int, double> productWeights)
    {
        Ensure.That(products.All(x => !x.ExcludeFromSwing),
            "The caller is responsible for filtering out excluded Products");

        Ensure.That(products.All(x => x.FormulaComposition is not null));

        Ensure.NotNull(subProductLinks);

        Ensure.That(productWeights.IsNotNullOrEmpty());

        var weightedIngredientReference
            = (IGrouping<int, (Product product, int id, double amount)> ingredientIdGrouping) =>
            {
                // The productWeights indexer throws KeyNotFoundException if a contributing
                // product's Id has no weight.
                return new SwingReference(ingredientIdGrouping.Sum(x => x.amount * productWeights[x.product.Id]));
            };

        var weightedSubProductReference
            = (IGrouping<int, (Product product, SwingSubProductLink link, double amount)> subProductGrouping) =>
            {
                return new SwingReference(subProductGrouping.Sum(x => x.amount * productWeights[x.product.Id]));
            };

        var (ingredientReferences, productReferences) =
            GetForMultipleProducts(
                products,
                subProductLinks,
                weightedIngredientReference,
                weightedSubProductReference);

        return (ingredientReferences, productReferences);
    }

    /// <summary>
    /// Builds a (max, min) range per item across the products that contain it. Products without the
    /// item are not in the group, so they do not pull the minimum down to zero. Shares 0.2 and 0.5
    /// give SwingReference(0.5, 0.2).
    /// </summary>
    public static (List<SwingIngredientReference>, List<SwingProductReference>) GetForToughestConstraint(
        List<Product> products,
        List<SwingSubProductLink> subProductLinks)
    {
        Ensure.That(products.All(x => !x.ExcludeFromSwing),
            "The caller is responsible for filtering out excluded Products");

        Ensure.That(products.All(x => x.FormulaComposition is not null));

        var averageSwingIngredientReferences = (IGrouping<int, (Product product, int id, double amount)> ingredientIdGrouping) =>
        {
            var max = ingredientIdGrouping.Max(x => x.amount);
            var min = ingredientIdGrouping.Min(x => x.amount);

            return new SwingReference(max, min);
        };

        var averageSwingProductReferences = (IGrouping<int, (Product product, SwingSubProductLink link, double amount)> subProductGrouping) =>
        {
            var max = subProductGrouping.Max(x  => x.amount);
            var min = subProductGrouping.Min(x  => x.amount);
            return new SwingReference(max, min);
        };

        var (ingredientReferences, productReferences) =
            GetForMultipleProducts(
                products,
                subProductLinks,
                averageSwingIngredientReferences,
                averageSwingProductReferences);

        return (ingredientReferences, productReferences);
    }

    /// <summary>
    /// Returns the shares of entries whose MaterialTypeName is exactly "Ingredient", in composition
    /// order. The lookup cannot miss, because the dictionary was built from the same composition.
    /// </summary>
    private static List<(int Id, double Value)> GetIngredientValues(
        CompositionValueCollection composition,
        Dictionary<(int id, string materialTypeName), double> percentualCompositionValues)
    {
        var ingredientValues = new List<(int Id, double Value)>();

        var ingredients = composition.Where(x => x.MaterialTypeName == "Ingredient");

        foreach (var ingredient in ingredients)
        {
            var value = percentualCompositionValues[(ingredient.Id, ingredient.MaterialTypeName)];
            ingredientValues.Add((ingredient.Id, value));
        }

        return ingredientValues;
    }

    /// <summary>
    /// Same as GetIngredientValues but for entries typed "Product". The returned Id is the
    /// composition entry's Id, which callers match against SwingSubProductLink.ProductId.
    /// </summary>
    private static List<(int Id, double Value)> GetSubProductValues(
        CompositionValueCollection composition,
        Dictionary<(int id, string materialTypeName), double> percentualCompositionValues)
    {
        var subProductValues = new List<(int Id, double Value)>();

        var subProducts = composition.Where(x => x.MaterialTypeName == "Product");

        foreach (var subProduct in subProducts)
        {
            var value = percentualCompositionValues[(subProduct.Id, subProduct.MaterialTypeName)];
            var masterId = subProduct.Id;
            subProductValues.Add((masterId, value));
        }

        return subProductValues;
    }

    /// <summary>
    /// Maps each (Id, MaterialTypeName) pair to its share of the summed AmountOnBase, with null
    /// amounts counted as 0. Amounts 30, 70 and null give a total of 100 and shares 0.3, 0.7 and 0.
    /// A zero total makes every share 0. ToDictionary throws on a duplicate (Id, MaterialTypeName)
    /// pair.
    /// </summary>
    private static Dictionary<(int id, string materialTypeName), double> GetPercentualCompositionValues(CompositionValueCollection composition)
    {
        var totalAmountOnBase = composition.Select(x => x.AmountOnBase ?? 0).Sum();

        return composition.ToDictionary(
            x => (x.Id, x.MaterialTypeName), 
            x => totalAmountOnBase == 0 ? 0 : x.AmountOnBase / totalAmountOnBase ?? 0);
    }

    /// <summary>
    /// The aggregate functions receive every (product, item, share) tuple in a group, so they
    /// control how products without the item are treated.
    /// </summary>
    private static (List<SwingIngredientReference>, List<SwingProductReference>) GetForMultipleProducts(
        IReadOnlyCollection<Product> products,
        List<SwingSubProductLink> subProductLinks,
        Func<IGrouping<int, (Product product, int id, double amount)>, SwingReference> aggregateIngredientReferences,
        Func<IGrouping<int, (Product product, SwingSubProductLink link, double amount)>, SwingReference> aggregateSubProductReferences)
    {
        // ToDictionary throws on duplicate ProductId values in the links.
        var subProductLinksByProductId = subProductLinks.ToDictionary(x => x.ProductId);

        // Shares are computed once per product and reused by both passes below. Duplicate product
        // Ids throw here.
        var percentualCompositionValuesByProductId = products.ToDictionary(
            x => x.Id,
            x => GetPercentualCompositionValues(x.FormulaComposition!));

        // Flattens all products' ingredient shares, then groups them by ingredient id, so each
        // ingredient yields one reference whatever the number of products containing it.
        var averageSwingIngredientReferences = products
            .SelectMany(product =>
            {
                var percentualCompositionValues = percentualCompositionValuesByProductId[product.Id];

                return GetIngredientValues(product.FormulaComposition!, percentualCompositionValues)
                    .Select(y => (product, id: y.Id, amount: y.Value));
            })
            .GroupBy(x => x.id)
            .Select(grouping =>
            {
                var averageReference = aggregateIngredientReferences(grouping);

                return new SwingIngredientReference
                {
                    IngredientId = grouping.Key,
                    SwingReference = averageReference
                };
            })
            .ToList();

        // Sub-products are grouped by the linked RecipeId rather than by composition Id. Different
        // sub-product ids sharing a RecipeId therefore merge into one reference.
        var averageSwingProductReferences = products
            .SelectMany(product =>
            {
                var percentualCompositionValues = percentualCompositionValuesByProductId[product.Id];

                return GetSubProductValues(product.FormulaComposition!, percentualCompositionValues)
                    .Select(x =>
                    {
                        // The indexer throws if a sub-product has no link.
                        var link = subProductLinksByProductId[x.Id];
                        return (product, link, amount: x.Value);
                    });
            })
            .GroupBy(x => x.link.RecipeId)
            .Select(grouping =>
            {
                var averageReference = aggregateSubProductReferences(grouping);
                // ProductMasterId comes from the first link in the group. When the merged links
                // differ, the later ones are not used.
                var link = grouping.First().link;

                return new SwingProductReference
                {
                    RecipeId = link.RecipeId,
                    ProductMasterId = link.ProductMasterId,
                    SwingReference = averageReference
                };
            })
            .ToList();

        return (averageSwingIngredientReferences, averageSwingProductReferences);
    }
}
