/*
 * Computes a consolidated ingredient declaration for a formula and returns it as JSON. The caller
 * supplies the visual declaration rows as JSON. RecursiveDeterminePercentages walks the
 * composition and any expanded sub formulas or products, summing each ingredient's share into one
 * row per ingredient id. It also records which visual rows, by domain key, fed each consolidated
 * row. DetermineDeclarationStatus then compares those linked visual rows and copies their
 * declaration settings only when they all agree.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

/// <summary>
/// Shared function executor that works on the current Formula entity, exposed to callers as Entity.
/// </summary>
[ExecutesSharedFunction(nameof(SharedFunction.FormulaCalculateConsolidatedRecipeDeclaration))]
public class FormulaCalculateConsolidatedRecipeDeclaration : BestmixSharedFunctionExecutor<Formula>
{
    /// <summary>
    /// Parses the visual rows and indexes them by DomainKey, where ToDictionary throws on a
    /// duplicate key. It fills the consolidated rows, sets their declaration status, then
    /// serialises the dictionary values.
    /// </summary>
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        List<RecipeDeclarationCompositionValue>? visualRowsForDeclarationSet = args.Json.FromJson<List<RecipeDeclarationCompositionValue>>();

        Dictionary<int, RecipeDeclarationConsolidatedCompositionRow> consolidatedRowsByIngredientId = new Dictionary<int, RecipeDeclarationConsolidatedCompositionRow>();

        // Starts at the main formula itself with factor 1, so every percentage is a fraction of
        // the whole formula rather than a value out of 100.
        RecursiveDeterminePercentages(Entity,
            Entity.GetTypedId(),
            1,
            consolidatedRowsByIngredientId,
            visualRowsForDeclarationSet.ToDictionary(x => x.DomainKey));

        // Must run after the recursion, because it reads the domain keys that the recursion linked
        // to each consolidated row.
        DetermineDeclarationStatus(consolidatedRowsByIngredientId, visualRowsForDeclarationSet);

        FunctionArgument result = new FunctionArgument().WithJsonObject(consolidatedRowsByIngredientId.Values);

        return FunctionResponse.OkTask(result);
    }

    /// <summary>
    /// The hierarchy argument is the chain of parent nodes leading to the formula being visited; at
    /// the top level it is null. The percentageFactor argument is the visited formula's share of
    /// the main formula.
    /// </summary>
    protected void RecursiveDeterminePercentages(Formula mainFormula, NorrorelTypedId norrorelTypedId, double percentageFactor, Dictionary<int, RecipeDeclarationConsolidatedCompositionRow> consolidatedRowsByIngredientId, Dictionary<string, RecipeDeclarationCompositionValue> visualRowsForDeclarationSetByDomainKey, HierarchicalCompositionItem? hierarchy = null)
    {
        ICanOptimize formula = mainFormula.GetSelfOrInclude(norrorelTypedId);

        // Missing amounts count as zero, both in this total and in each row's share below.
        double totalAmountOnBase = formula.Composition.Sum(x => x.AmountOnBase ?? 0);

        foreach (CompositionValue compValue in formula.Composition)
        {
            // The key includes the parent hierarchy, so the same material placed under different
            // parents maps to different visual rows.
            string getRecipeDeclarationCompositionValueDomainKey = GetRecipeDeclarationCompositionValueDomainKey(mainFormula, compValue, hierarchy);
            RecipeDeclarationCompositionValue visualValue = visualRowsForDeclarationSetByDomainKey.GetValueForKey(getRecipeDeclarationCompositionValueDomainKey);

            if (compValue.IsIngredient)
            {
                // Example: the main formula holds A at 60 and sub recipe R at 40, and R holds A at
                // 50 and B at 50. Top-level A gets 60/100*1 = 0.6 and R recurses with 0.4. Inside
                // R, A gets 50/100*0.4 = 0.2, so A totals 0.8 and B totals 0.2.
                double extendedPercentage = (compValue.AmountOnBase ?? 0) / totalAmountOnBase * percentageFactor;

                // Rows are keyed by ingredient id, so an ingredient reached through several paths
                // accumulates into one row and gathers one linked key per path.
                RecipeDeclarationConsolidatedCompositionRow value = consolidatedRowsByIngredientId.GetOrAddValueForKey(compValue.Id, () => new RecipeDeclarationConsolidatedCompositionRow(compValue.Id));

                value.Percentage += extendedPercentage;

                value.LinkedRecipeDeclarationCompositionValueDomainKeys.Add(getRecipeDeclarationCompositionValueDomainKey);
            }
            else if (visualValue.DeclareAsName != RecipeDeclarationDeclareAs.Ingredient.Name)
            {
                // A non-ingredient whose visual row is declared as Ingredient is neither expanded
                // nor added here. Any other non-ingredient is expanded with its own share as the
                // new factor and a hierarchy extended by one node.
                RecursiveDeterminePercentages(mainFormula, compValue.MaterialTypedId, (compValue.AmountOnBase ?? 0) / totalAmountOnBase * percentageFactor, consolidatedRowsByIngredientId, visualRowsForDeclarationSetByDomainKey, ExtendHierarchy(mainFormula, formula, compValue, hierarchy));
            }
        }
    }

    /// <summary>
    /// Builds a throwaway RecipeDeclarationCompositionValue only to reuse its DomainKey, so the key
    /// has the same form as those of the deserialised visual rows.
    /// </summary>
    private static string GetRecipeDeclarationCompositionValueDomainKey(IDeclarationMainFormula mainRecipe, CompositionValue compValue, HierarchicalCompositionItem? hierarchy)
    {
        int databaseId = compValue.Id;

        // If we are dealing with a sub formula we need to retrieve the desired database id
        // for the recipe declaration composition value to match with the saved ones
        if (compValue.IsProduct || compValue.IsRecipe)
        {
            databaseId = mainRecipe.GetSelfOrSubFormula(compValue.MaterialTypedId).DatabaseId;
        }

        RecipeDeclarationCompositionValue recipeDeclarationCompositionValue = new RecipeDeclarationCompositionValue()
        {
            Id = databaseId,
            MaterialTypeName = compValue.MaterialTypeName,
            Parent = hierarchy
        };

        return recipeDeclarationCompositionValue.DomainKey;
    }

    /// <summary>
    /// Creates the hierarchy node for a composition value that is about to be expanded, chained
    /// under the parent node so that child keys carry the full path.
    /// </summary>
    private static HierarchicalCompositionItem ExtendHierarchy(IDeclarationMainFormula mainRecipe, ICanOptimize formula, CompositionValue currentCompositionValue, HierarchicalCompositionItem? parentHierarchyItem = null)
    {
        HierarchicalCompositionItem result;
        if (currentCompositionValue.IsProduct)
        {
            // We want to treat all products equal, regardless of in what decimal box the product is added.
            result = new HierarchicalCompositionItem(GetProductTypedId(mainRecipe, formula, currentCompositionValue));
        }
        else if (currentCompositionValue.IsRecipe)
        {
            // We want to treat all recipes equal, regardless of in what decimal box the same recipe is added multiple times.
            IDeclarationFormula subFormulaRow = mainRecipe.GetSelfOrSubFormula(currentCompositionValue.MaterialTypedId);
            // A recipe node uses the material type name with the sub formula's database id, not
            // the composition value's own typed id.
            result = new HierarchicalCompositionItem(NorrorelTypedId.Create(currentCompositionValue.MaterialTypeName, subFormulaRow.DatabaseId));
        }
        else
        {
            // Any other material keeps its own typed id as the node.
            result = new HierarchicalCompositionItem(currentCompositionValue.MaterialTypedId);
        }

        // At the top level there is no parent, so Parent is left unset.
        if (parentHierarchyItem is not null)
        {
            result.Parent = parentHierarchyItem;
        }

        return result;
    }

    /// <summary>
    /// A product that its material constraint marks as an active product is identified by its
    /// product master id, so placements sharing a product master share one node. Other products use
    /// the material type name with the sub formula's database id.
    /// </summary>
    private static NorrorelTypedId GetProductTypedId(IDeclarationMainFormula mainRecipe, ICanOptimize formula, CompositionValue compositionValue)
    {
        if (formula.MaterialConstraints.GetByDomainKey(compositionValue.DomainKey).IsActiveProduct)
        {
            IDeclarationFormula formulaRow = mainRecipe.GetSelfOrSubFormula(compositionValue.MaterialTypedId);

            return NorrorelTypedId.Create(BestmixDomainType.ProductMaster.Name, formulaRow.ProductMasterId);
        }

        IDeclarationFormula subFormulaRow = mainRecipe.GetSelfOrSubFormula(compositionValue.MaterialTypedId);

        return NorrorelTypedId.Create(compositionValue.MaterialTypeName, subFormulaRow.DatabaseId);
    }

    /// <summary>
    /// For each consolidated row, it finds the visual rows linked to it. When these agree on
    /// declaration ingredient, declare-as name, method and both declaration value lists, the shared
    /// settings are copied onto the row.
    /// </summary>
    private void DetermineDeclarationStatus(Dictionary<int, RecipeDeclarationConsolidatedCompositionRow> consolidatedRowsByIngredientId, List<RecipeDeclarationCompositionValue>? visualRowsForDeclarationSet)
    {
        foreach (KeyValuePair<int, RecipeDeclarationConsolidatedCompositionRow> consolidatedRow in consolidatedRowsByIngredientId)
        {
            List<RecipeDeclarationCompositionValue> compositionValues = visualRowsForDeclarationSet.Where(x => consolidatedRow.Value.LinkedRecipeDeclarationCompositionValueDomainKeys.Contains(x.DomainKey)).ToList();
            // The first linked row is the reference that every other linked row is compared
            // against.
            RecipeDeclarationCompositionValue commonRecipeDeclarationValue = compositionValues.First();

            bool declarationsMixed = compositionValues.All(x => x.DeclarationIngredientId == commonRecipeDeclarationValue.DeclarationIngredientId
                                                                && x.DeclareAsName == commonRecipeDeclarationValue.DeclareAsName
                                                                && DeclarationIsEqual(x.OverwrittenDeclarationValues, commonRecipeDeclarationValue.OverwrittenDeclarationValues)
                                                                && DeclarationIsEqual(x.IngredientDeclarationValues, commonRecipeDeclarationValue.IngredientDeclarationValues)
                                                                && x.DeclarationMethodId == commonRecipeDeclarationValue.DeclarationMethodId);

            // The flag above is true when every linked row matches the reference, and
            // MixedDeclarations receives its negation.
            consolidatedRow.Value.MixedDeclarations = !declarationsMixed;
            if (declarationsMixed)
            {
                consolidatedRow.Value.IngredientDeclarationValues = commonRecipeDeclarationValue.IngredientDeclarationValues;
                consolidatedRow.Value.OverwrittenDeclarationValues = commonRecipeDeclarationValue.OverwrittenDeclarationValues;
                consolidatedRow.Value.DeclarationIngredientId = commonRecipeDeclarationValue.DeclarationIngredientId;
                consolidatedRow.Value.DeclareAsName = commonRecipeDeclarationValue.DeclareAsName;
                consolidatedRow.Value.DeclarationMethodId = commonRecipeDeclarationValue.DeclarationMethodId;
            }

            // The description always comes from the reference row, whether or not the declarations
            // matched.
            consolidatedRow.Value.IngredientDescription = commonRecipeDeclarationValue.MaterialDescription;
        }
    }

    /// <summary>
    /// Two null lists are equal. A null list and an empty list differ, because the Count values are
    /// null and 0. Otherwise every entry of the first list needs a match in the second on set,
    /// category and ingredient, with percentages equal within tolerance, in any order.
    /// </summary>
    private static bool DeclarationIsEqual(List<IngredientDeclarationValue>? ingredientDeclarationValuesToCompare, List<IngredientDeclarationValue>? ingredientDeclarationValuesToCompareTo)
    {
        if (ingredientDeclarationValuesToCompare?.Count != ingredientDeclarationValuesToCompareTo?.Count)
        {
            return false;
        }

        // Matches are not consumed, so with equal counts a list [a, a] counts as equal to [a, b].
        foreach (IngredientDeclarationValue? ingredientDeclarationValueToCompare in ingredientDeclarationValuesToCompare ?? [])
        {
            bool resultComparison = ingredientDeclarationValuesToCompareTo?.FirstOrDefault(x => x.DeclarationSetId == ingredientDeclarationValueToCompare.DeclarationSetId &&
                                                                                      x.DefaultCategoryId == ingredientDeclarationValueToCompare.DefaultCategoryId &&
                                                                                      x.DeclarationIngredientId == ingredientDeclarationValueToCompare.DeclarationIngredientId &&
                                                                                      x.Percentage.EqualsWithinTolerance(ingredientDeclarationValueToCompare.Percentage)) != null;

            if (!resultComparison)
            {
                return false;
            }
        }

        return true;
    }
}
