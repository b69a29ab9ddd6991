/*
 * Computes swing reference values per nutrient from a product's formula analysis, either for one
 * product or combined across several products. GetValues first runs the absolute amount
 * calculation on the product, then converts each analysis row's persisted premix value to a value
 * on the product. The conversion uses the product's analysis base value and the ratio and inverse
 * flags taken from SwingNutrientData. The multi-product methods group these values by nutrient id
 * and combine them as a mean, a weighted sum or a max/min pair. Every analysis row yields a value,
 * because a null conversion result is stored as 0.
 */
using Norrorel.Framework.Exceptions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.Blobs.Swing.References;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Business.Helpers.Swing;

/// <summary>
/// Copies both id collections into hash sets so that the per-analysis membership checks in
/// GetValues are set lookups.
/// </summary>
public class SwingNutrientData(IReadOnlyCollection<int> ratioNutrientIds, IReadOnlyCollection<int> inverseNutrientIds)
{
    public HashSet<int> RatioNutrientIds { get; } = ratioNutrientIds.ToHashSet();
    public HashSet<int> InverseNutrientIds { get; } = inverseNutrientIds.ToHashSet();
}

public static class SwingNutrientReferenceCalculations
{
    public static List<SwingNutrientReference> GetForActiveProduct(Product product, SwingNutrientData nutrientData)
    {
        Ensure.That(!product.ExcludeFromSwing);
        
        return GetValues(product, nutrientData)
               .Select(v => new SwingNutrientReference
               {
                   NutrientId = v.nutrientId,
                   SwingReference = new SwingReference(v.value)
               })
               .ToList();
    }

    public static List<SwingNutrientReference> GetForAverageProduct(IReadOnlyCollection<Product> products,
        SwingNutrientData nutrientData)
    {
        Ensure.That(products.All(x => !x.ExcludeFromSwing), "The caller is responsible for filtering out excluded Products");

        return GetForMultipleProducts(products,
            nutrientData,
            (nutrientIdGrouping) =>
                new SwingReference(nutrientIdGrouping.Sum(x => x.value) / products.Count()));
    }

    public static List<SwingNutrientReference> GetForWeightedAverageProduct(
        IReadOnlyCollection<Product> products,
        SwingNutrientData nutrientData,
        Dictionary<int, double> productWeights)
    {
        Ensure.That(products.All(x => !x.ExcludeFromSwing), "The caller is responsible for filtering out excluded Products");

        return GetForMultipleProducts(products,
            nutrientData,
            nutrientIdGrouping =>
                new SwingReference(nutrientIdGrouping.Sum(x => x.value * productWeights[x.product.Id])));
    }

    public static List<SwingNutrientReference> GetForToughestConstraint(List<Product> products,
        SwingNutrientData nutrientData)
    {
        Ensure.That(products.All(x => !x.ExcludeFromSwing), "The caller is responsible for filtering out excluded Products");

        return GetForMultipleProducts(products,
            nutrientData,
            (nutrientIdGrouping) =>
            {
                // Max and min are taken across the products that have this nutrient, e.g. 1.2 and
                // 0.8 give the pair (1.2, 0.8).
                var max = nutrientIdGrouping.Max(x => x.value);
                var min = nutrientIdGrouping.Min(x => x.value);
                return new SwingReference(max, min);
            });
    }

    private static List<(int nutrientId, double value)> GetValues(Product product, SwingNutrientData nutrientData)
    {
        // Missing inputs throw here rather than producing an empty list, which differs from the
        // external constraint helper.
        Ensure.NotNull(product.FormulaAnalysis, "Needed for on nutrient values");
        Ensure.NotNull(product.FormulaNutrientConstraints, "Needed for supply values");
        Ensure.NotNull(product.FormulaComposition, "Needed for AnalysisBaseValue");
        Ensure.NotNull(product.DomainSubTypeName, "Needed for AnalysisBaseValue");
        Ensure.That(product.EvaporationFactor > 0, "Needed for AnalysisBaseValue");

        // Runs on the product before AnalysisBaseValue is read; the checks above guard the inputs
        // this step and the base value use.
        FormulaCalculateCompositionAmountsHelper.CalculateAmountsAbsolute(product);
        var analysisBaseValue = product.AnalysisBaseValue;

        var nutrientValues = new List<(int, double)>();
        foreach (var analysis in product.FormulaAnalysis)
        {
            var valueOnPremix = analysis.PersistedValue;
            var isRatioNutrient = nutrientData.RatioNutrientIds.Contains(analysis.NutrientId);
            var isInverseNutrient = nutrientData.InverseNutrientIds.Contains(analysis.NutrientId);
            var valueOnProduct = AnalysisCalculator.GetValueOnProduct(valueOnPremix, analysisBaseValue, isRatioNutrient, isInverseNutrient);

            // A null conversion result becomes 0, so the nutrient still appears and pulls down the
            // mean and the minimum.
            nutrientValues.Add((analysis.NutrientId, valueOnProduct ?? 0));
        }

        return nutrientValues;
    }

    private static List<SwingNutrientReference> GetForMultipleProducts(
        IReadOnlyCollection<Product> products,
        SwingNutrientData nutrientData,
        Func<IGrouping<int, (Product product, int nutrientId, double value)>, SwingReference>
            aggregateReferences)
    {
        // GetValues runs for each product, so the amount calculation is repeated once per product.
        return products
               .SelectMany(product =>
                   GetValues(product, nutrientData)
                       .Select(y => (product, y.nutrientId, y.value)))
               .GroupBy(x => x.nutrientId)
               .Select(grouping =>
               {
                   var value = aggregateReferences(grouping);

                   return new SwingNutrientReference { NutrientId = grouping.Key, SwingReference = value };
               })
               .ToList();
    }
}
