/*
 * Builds a tree of a formula's composition: a root node stands for the formula, and each
 * composition value becomes a child, using the sub formulas and ingredient product sources
 * preloaded in the calculation data. BuildTree creates the root and hands it to
 * BuildTreeRecursive, which walks the composition. Sub formulas and split ingredients go through
 * AddSubFormula, which may recurse back into BuildTreeRecursive, while plain ingredients become
 * leaves through AddIngredientNode. The two flags decide whether blocked sub formulas are kept and
 * whether non-concentrate sub formulas are expanded, and a material found among its own ancestors
 * raises a self-referencing loop error.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.Business.Helpers.Formulas.ConsolidatedCompositions;

public class CompositionTreeHelper
{
    /// <summary>
    /// The root carries only the formula's typed id and site; it has no composition value and is
    /// not marked as part of a concentrate. Any sub formula reached during the walk must be present
    /// in SubFormulas, or the build throws partway through.
    /// </summary>
    public static CompositionTreeNode BuildTree(
        Formula formula,
        ConsolidatedCompositionCalculationData consolidatedCompositionCalculationData,
        bool includeSubRecipeCompositions,
        bool includeBlockedRecipes)
    {
        var root = new CompositionTreeNode
        {
            MaterialTypedId = formula.GetTypedId(),
            SiteId = formula.SiteId,
        };

        BuildTreeRecursive(
            formula,
            consolidatedCompositionCalculationData,
            includeSubRecipeCompositions,
            includeBlockedRecipes,
            root);

        return root;
    }

    private static void BuildTreeRecursive(
        Formula formula,
        ConsolidatedCompositionCalculationData consolidatedCompositionCalculationData,
        bool includeSubRecipeCompositions,
        bool includeBlockedRecipes,
        CompositionTreeNode parentNode)
    {
        foreach (CompositionValue compositionValue in formula.Composition)
        {
            // Concentrate status is inherited downward: if recipe R holds concentrate C, which
            // holds ingredient I, then I's node is marked even though I's own composition value is
            // not a concentrate.
            bool isPartOfConcentrate = compositionValue.IsConcentrate || (parentNode?.IsPartOfConcentrate ?? false);

            if (compositionValue.IsRecipeBase)
            {
                var subFormulaTypedId = compositionValue.MaterialTypedId;
                if (consolidatedCompositionCalculationData.SubFormulas.TryGetValue(
                        subFormulaTypedId,
                        out Formula? subFormula) == false)
                {
                        throw new Exception($"Sub formula '{subFormulaTypedId}' not found when " + $"building the composition tree for '{formula.GetTypedId()}'");
                } 

                bool selfReferencing = AddSubFormula(
                    consolidatedCompositionCalculationData,
                    includeSubRecipeCompositions,
                    includeBlockedRecipes,
                    parentNode,
                    subFormula,
                    isPartOfConcentrate,
                    compositionValue);

                // The flag only reports a loop found by this direct call; a loop found deeper
                // throws inside the nested walk and passes up through here unchanged.
                if (selfReferencing)
                {
                    throw new NorrorelException(
                        NorrorelExceptionCode.SelfReferencingLoopError,
                        $"Corrupt composition of '{formula.GetTypedId()}': '{subFormula.GetTypedId()}' is a descendant of itself.");
                }
            }
            else
            {
                var productTypedId = compositionValue.MaterialTypedId;
                // An ingredient is split only when sources exist for its id and its amount on base
                // is non-zero, so a zero-amount ingredient stays a plain leaf even when sources
                // are defined.
                if (consolidatedCompositionCalculationData.ProductSourcesForIngredientsToSplit.TryGetValue(
                        productTypedId.Id,
                        out List<IngredientProductSourceValue>? ingredientProductSources) && compositionValue.AmountOnBase.IsNonZeroNumericValue())
                {
                    // A source for the formula's own site wins, and the first all-sites source is
                    // the fallback. For example, with sources for site 5 and for all sites, a
                    // formula on site 7 takes the all-sites one; without that entry the ingredient
                    // stays a leaf.
                    var ingredientProductSource = ingredientProductSources.FirstOrDefault(
                        x => x.SourceSiteId == formula.SiteId);

                    ingredientProductSource ??= ingredientProductSources.FirstOrDefault(x => x.IsForAllSites);

                    IngredientProductSourceValue? productSource = ingredientProductSource;
                    if (productSource != null)
                    {
                        // The chosen source names a product, so the lookup uses a Product typed id
                        // built from its ProductId, not the ingredient's own id.
                        var subFormulaTypedId = NorrorelTypedId.Create(BestmixDomainType.Product.Name, productSource.ProductId);
                        if (consolidatedCompositionCalculationData.SubFormulas.TryGetValue(
                                subFormulaTypedId,
                                out Formula? subFormula) == false)
                        {
                            throw new Exception($"Product '{subFormulaTypedId}' not found when trying to split ingredient '{productTypedId}'");
                        }

                        bool selfReferencing = AddSubFormula(
                            consolidatedCompositionCalculationData,
                            includeSubRecipeCompositions,
                            includeBlockedRecipes,
                            parentNode,
                            subFormula,
                            isPartOfConcentrate,
                            compositionValue);

                        if (selfReferencing)
                        {
                            throw new NorrorelException(
                                NorrorelExceptionCode.SelfReferencingLoopError,
                                $"Corrupt composition of '{formula.GetTypedId()}': '{productTypedId}' is a descendant of itself.",
                                $"{productTypedId.Id}");
                        }
                    }
                    else
                    {
                        AddIngredientNode(compositionValue, isPartOfConcentrate, parentNode);
                    }
                }
                else
                {
                    AddIngredientNode(compositionValue, isPartOfConcentrate, parentNode);
                }
            }
        }
    }

    /// <summary>
    /// Returns true only when the sub formula is already an ancestor of its new node. A blocked sub
    /// formula, when blocked recipes are excluded, is dropped along with everything below it, and
    /// the method still returns false.
    /// </summary>
    private static bool AddSubFormula(
        ConsolidatedCompositionCalculationData consolidatedCompositionCalculationData,
        bool includeSubRecipeCompositions,
        bool includeBlockedRecipes,
        CompositionTreeNode parentNode,
        Formula subFormula,
        bool isPartOfConcentrate,
        CompositionValue compositionValue)
    {
        var childNode = new CompositionTreeNode
        {
            MaterialTypedId = subFormula.GetTypedId(),
            IsPartOfConcentrate = isPartOfConcentrate,
            CompositionValue = compositionValue,
            MaterialIsABlockedFormula = subFormula.BlockedRecipe,
            SiteId = subFormula.SiteId,
        };

        if (includeBlockedRecipes || subFormula.BlockedRecipe == false)
        {
            // The child is attached before the ancestor check so that its Ancestors chain runs
            // through parentNode up to the root; if it were checked while detached, it would have
            // no ancestors and a loop would go unnoticed.
            parentNode.AddChild(childNode);

            // Without includeSubRecipeCompositions, only concentrate sub formulas are expanded;
            // other sub formulas stay leaves and skip the loop check.
            if (includeSubRecipeCompositions || subFormula.IsConcentrate)
            {
                if (childNode.Ancestors.Any(x => x.MaterialTypedId == subFormula.GetTypedId()))
                {
                    return true;
                }

                BuildTreeRecursive(
                    subFormula,
                    consolidatedCompositionCalculationData,
                    includeSubRecipeCompositions,
                    includeBlockedRecipes,
                    childNode);
            }
        }
        return false;
    }

    private static void AddIngredientNode(
        CompositionValue compositionValue,
        bool isPartOfConcentrate,
        CompositionTreeNode parentNode)
    {
        // Ingredient nodes are always leaves and take the parent's site rather than a site of
        // their own.
        var childNode = new CompositionTreeNode
        {
            MaterialTypedId = compositionValue.MaterialTypedId,
            IsPartOfConcentrate = isPartOfConcentrate,
            CompositionValue = compositionValue,
            SiteId = parentNode.SiteId,
        };
        parentNode.AddChild(childNode);
    }
}
