/*
 * Tests the amount on base of one material in a formula's composition against the filter using the
 * filter's operator. Product materials are resolved through the formula's included sub-products,
 * matched by product master id and, when given, by version. Other material types are looked up
 * directly by type name and material id. When nothing is found, the not-found rule applies with
 * queryAsEmpty. For an ingoing-weight filter on a percentual recipe, the amount is multiplied by
 * 100 before comparing.
 */
using Bestmix.Business.Helpers.QueryDefinitions.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.QueryDefinitions.Formula.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Product.Composition;
using Norrorel.Framework.Core;

namespace Bestmix.Business.Helpers.QueryDefinitions.Evaluators;

public static class ProductCompositionFilterEvaluator
{
    public static bool Evaluate(Formula formula, ProductCompositionValueFilter filter, bool queryAsEmpty)
    {
        CompositionValue compositionValue;
        if (filter.MaterialTypeName == "Product")
        {
            compositionValue = EvaluateForProductType(formula, filter);
        }
        else
        {
            // MaterialId must be set for non-product materials. The null-forgiving operator does
            // not stop Value from throwing InvalidOperationException when it is null.
            compositionValue = formula.Composition.Find(new NorrorelTypedId { DomainTypeName = filter.MaterialTypeName, Id = filter.MaterialId!.Value });
        }

        if (compositionValue == null)
        {
            return NumericComparisonHelper.HandleNotFoundOperatorClause(filter.OperatorName, filter.Value, queryAsEmpty);
        }

        // Example: an amount on base of 0.025 is compared as 2.5.
        if (filter.ValueTypeName == FormulaCompositionValueType.IngoingWeight.Name && formula.DomainSubTypeName == BestmixRecipeSubType.PercentualRecipe.Name)
        {
            return Evaluate(filter, compositionValue.AmountOnBase * 100);
        }

        // A null AmountOnBase reaches the overload, which throws ArgumentNullException.
        return Evaluate(filter, compositionValue.AmountOnBase);
    }

    private static CompositionValue EvaluateForProductType(Formula formula, ProductCompositionValueFilter filter)
    {
        CompositionValue compositionValue = null;
        // Without a version, a version whose amount on base satisfies the filter is preferred;
        // the last one that matches wins.
        if (!filter.Version.HasValue)
        {
            var linkableSubProducts = formula.IncludedSubProducts.Where(x => x.ProductMasterId == filter.MaterialId!.Value);
            // Holds the last version that failed the filter. A version that is present but does
            // not match can then still be returned and compared, instead of falling into the
            // not-found rule.
            CompositionValue unmatchedHidden = null;
            foreach (var linkableSubProduct in linkableSubProducts)
            {
                var childCompositionValue = formula.Composition.Find(new NorrorelTypedId { DomainTypeName = filter.MaterialTypeName, Id = linkableSubProduct.Id });
                if (childCompositionValue != null)
                {
                    // Uses the same percentual scaling as the main path, so the version chosen
                    // here agrees with the final comparison.
                    var childValue = filter.ValueTypeName == FormulaCompositionValueType.IngoingWeight.Name && formula.DomainSubTypeName == BestmixRecipeSubType.PercentualRecipe.Name
                        ? childCompositionValue.AmountOnBase * 100
                        : childCompositionValue.AmountOnBase;
                    if (Evaluate(filter, childValue))
                    {
                        compositionValue = childCompositionValue;
                    }
                    else
                    {
                        unmatchedHidden = childCompositionValue;
                    }
                }
            }
            // Example: versions A (fails) and B (passes) give B. If both fail, B is returned and
            // the outer comparison fails.
            if (compositionValue == null && unmatchedHidden != null)
            {
                compositionValue = unmatchedHidden;
            }
        }
        else
        {
            // With a version given, the first sub-product of that master and version that appears
            // in the composition is used, without testing its value.
            foreach (var subProduct in formula.IncludedSubProducts.Where(x => x.ProductMasterId == filter.MaterialId!.Value && x.Version == filter.Version!.Value))
            {
                compositionValue = formula.Composition.Find(new NorrorelTypedId { DomainTypeName = filter.MaterialTypeName, Id = subProduct.Id });
                if (compositionValue != null) break;
            }
        }

        return compositionValue;
    }

    private static bool Evaluate(ProductCompositionValueFilter filter, double? value)
    {
        if (value == null)
        {
            throw new ArgumentNullException(nameof(value));
        }

        return NumericComparisonHelper.Compare(value.Value, filter.OperatorName, filter.Value, false);
    }
}
