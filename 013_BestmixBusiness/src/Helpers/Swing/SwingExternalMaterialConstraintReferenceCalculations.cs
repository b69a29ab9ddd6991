/*
 * Computes swing reference values for external sum constraints, either for one product or combined
 * across several products. For each product, GetValues indexes the consolidated composition by
 * ingredient id and, for each sum constraint, adds up percentage × factor over the constraint's
 * ingredient numerators. A constraint for which none of those ingredients has a value gets no
 * entry for that product. The multi-product methods flatten these per-product values, group them
 * by constraint id and pass each group to an aggregation delegate: plain mean, weighted sum, or a
 * max/min pair. Every public method first requires that no product is excluded from swing.
 */
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Swing.References;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.Business.Helpers.Swing;

public static class SwingExternalMaterialConstraintReferenceCalculations
{
    /// <summary>
    /// Builds one single-value reference for each constraint that produced a value; constraints
    /// with no matching ingredient are left out of the list.
    /// </summary>
    public static List<SwingExternalMaterialReference> GetForActiveProduct(Product activeProduct, IReadOnlyCollection<ExternalConstraint> sumConstraints)
    {
        Ensure.That(!activeProduct.ExcludeFromSwing);
        return GetValues(activeProduct, sumConstraints)
               .Select(v => new SwingExternalMaterialReference
               {
                   ExternalConstraintId = v.constraintId,
                   SwingReference = new SwingReference(v.value)
               })
               .ToList();
    }

    public static List<SwingExternalMaterialReference> GetForAverageProduct(
        List<Product> products,
        List<ExternalConstraint> externalSumConstraints)
    {
        Ensure.That(products.All(x => !x.ExcludeFromSwing), "The caller is responsible for filtering out excluded Products");

        // Divides by the number of products, not by the size of the group, so a product without a
        // value for a constraint still counts in the denominator: values 10 and 20 from two of
        // three products give 30 / 3 = 10.
        return GetForMultipleProducts(products,
            externalSumConstraints,
            (externalConstraintIdGrouping) => new SwingReference(externalConstraintIdGrouping.Sum(x => x.value) / products.Count()));
    }

    public static List<SwingExternalMaterialReference> GetForWeightedAverageProduct(
        List<Product> products,
        List<ExternalConstraint> externalSumConstraints,
        Dictionary<int, double> productWeights)
    {
        Ensure.That(products.All(x => !x.ExcludeFromSwing), "The caller is responsible for filtering out excluded Products");

        return GetForMultipleProducts(products,
            externalSumConstraints,
            (nutrientIdGrouping) => new SwingReference(nutrientIdGrouping.Sum(x => x.value * productWeights[x.product.Id])));
    }

    public static List<SwingExternalMaterialReference> GetForToughestConstraint(List<Product> products, List<ExternalConstraint> sumConstraints)
    {
        Ensure.That(products.All(x => !x.ExcludeFromSwing), "The caller is responsible for filtering out excluded Products");

        return GetForMultipleProducts(products,
            sumConstraints,
            (nutrientIdGrouping) =>
            {
                // Max and min cover only the products that produced a value for this constraint,
                // e.g. values 3, 7 and 5 give the pair (7, 3).
                var max = nutrientIdGrouping.Max(x => x.value);
                var min = nutrientIdGrouping.Min(x => x.value);
                return new SwingReference(max, min);
            });
    }

    private static List<(int constraintId, double value)> GetValues(Product product, IReadOnlyCollection<ExternalConstraint> sumConstraints)
    {
        // A product without a consolidated composition contributes nothing, and in that case the
        // constraint checks below are not reached.
        if (product.ConsolidatedComposition?.Values == null)
        {
            return new List<(int, double)>();
        }

        Ensure.That(sumConstraints.All(x => x.DomainSubTypeName == BestmixExternalMaterialConstraintType.Sum.Name),
            "Only sum constraint references are calculated");
        Ensure.That(sumConstraints.All(x => x.Constraints != null), "Constraints are needed to do the reference calculations.");

        // ToDictionary throws if two non-concentrate entries share an ingredient id.
        var consolidatedCompositionValuesDic =
            product.ConsolidatedComposition.Values
                   // The consolidated concentrates are not ingredients. We can skip them.
                   .Where(x => !x.IsConsolidatedConcentrate)
                   .ToDictionary(x => x.IngredientId);

        var constraintValues = new List<(int Id, double value)>();

        foreach (var sumConstraint in sumConstraints)
        {
            // A null result means none of the constraint's ingredient numerators matched a
            // composition value, so the constraint is skipped for this product.
            var externalConstraintValue = CalculateExternalConstraintValue(sumConstraint, consolidatedCompositionValuesDic);

            if (externalConstraintValue.HasValue)
            {
                constraintValues.Add((sumConstraint.Id, externalConstraintValue.Value));
            }
        }

        return constraintValues;
    }

    private static double? CalculateExternalConstraintValue(ExternalConstraint sumConstraint,
        Dictionary<int, ConsolidatedCompositionValue> consolidatedCompositionValuesDic)
    {
        // Maps each ingredient numerator to percentage × factor, or to null when the ingredient is
        // absent from the composition or has no percentage; numerators of other material types are
        // ignored.
        var materialConstraintValues = sumConstraint.Constraints.NumeratorConstraints
                                                    // Currently only ingredients are supported
                                                    .Where(x =>
                                                        x.MaterialTypeName == BestmixDomainType.Ingredient.Name)
                                                    .Select(x =>
                                                    {
                                                        var value = consolidatedCompositionValuesDic.GetValueForKey(x.Id);
                                                        if (value == null)
                                                        {
                                                            return default(double?);
                                                        }

                                                        var percentage = value.Percentage;
                                                        var factor = x.Factor;
                                                        if (percentage == null)
                                                        {
                                                            return default(double?);
                                                        }

                                                        return percentage.GetValueOrDefault() * factor;
                                                    })
                                                    .ToList();

        // In this case we shouldn't include it. Therefore return null
        if (materialConstraintValues.All(x => x == null))
        {
            // All is also true for an empty list, so a constraint with no ingredient numerators
            // returns null as well.
            return default(double?);
        }

        // Here the null values should be skipped, since those null are calculations of values that are not declared in the consolidated composition, no value on 0
        var countSum = materialConstraintValues.Sum(x => x.GetValueOrDefault());

        return countSum;
    }

    private static List<SwingExternalMaterialReference> GetForMultipleProducts(
        IReadOnlyCollection<Product> products,
        IReadOnlyCollection<ExternalConstraint> externalSumConstraints,
        Func<IGrouping<int, (Product product, int constraintId, double value)>, SwingReference> aggregateReferences)
    {
        // Each product's values are tagged with the product so that the weighted aggregation can
        // find the product's weight; GroupBy keeps the keys in the order they first appear.
        return products
               .SelectMany(product => GetValues(product, externalSumConstraints)
                                      .Select(y => (product, y.constraintId, y.value)))
               .GroupBy(x => x.constraintId)
               .Select(grouping =>
               {
                   var value = aggregateReferences(grouping);

                   return new SwingExternalMaterialReference { ExternalConstraintId = grouping.Key, SwingReference = value };
               })
               .ToList();
    }
}
