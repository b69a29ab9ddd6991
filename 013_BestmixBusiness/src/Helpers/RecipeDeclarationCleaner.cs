/*
 * Removes stale composition entries from each recipe declaration set of a main formula. For every
 * set, ValidateRecipeDeclarationRecursive walks the composition tree and descends into included
 * sub-formulas. It records each domain key that DeclarationRowsBuilder derives and that the set
 * already holds. Entries whose keys were not recorded are then dropped. Deeper keys depend on the
 * hierarchy built from entries found higher up.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Business.Helpers;

public static class RecipeDeclarationCleaner
{
    public static void CleanRecipeDeclaration(IDeclarationMainFormula mainRecipe)
    {
        foreach (RecipeDeclarationValue recipeDeclaration in mainRecipe.RecipeDeclarationSettings)
        {
            List<RecipeDeclarationCompositionValue> compsToRemove = [];
            // Keys are collected per declaration set, so a key found for one set never keeps an
            // entry of another.
            HashSet<string> availableDomainKeys = [];

            // The walk starts at the main formula itself with no hierarchy, so top-level rows get
            // keys with no parent.
            ValidateRecipeDeclarationRecursive(mainRecipe, mainRecipe.GetTypedId(), availableDomainKeys, recipeDeclaration.DeclarationSetId);

            // The lazy filter is copied into a list before removal, so the collection is not
            // changed while it is being enumerated. An empty composition tree records no keys and
            // removes every entry of the set.
            compsToRemove.AddRange(recipeDeclaration.RecipeDeclarationCompositionValues.Where(x => !availableDomainKeys.Contains(x.DomainKey)));

            recipeDeclaration.RecipeDeclarationCompositionValues.RemoveRange(compsToRemove);
        }
    }

    private static void ValidateRecipeDeclarationRecursive(IDeclarationMainFormula mainRecipe, NorrorelTypedId parentTypedId, HashSet<string> availableDomainKeys, int declarationSetId, HierarchicalCompositionItem hierarchy = null)
    {
        IDeclarationFormula formula = mainRecipe.GetSelfOrSubFormula(parentTypedId);
        foreach (CompositionValue compValue in formula.Composition.AsEnumerable())
        {
            string recipeDeclarationCompositionValueDomainKey = DeclarationRowsBuilder.GetRecipeDeclarationCompositionValueDomainKey(mainRecipe, compValue, hierarchy);
            // When no entry exists, the out value is left at its default and is read later only if
            // hasValue is true.
            var hasValue = mainRecipe.RecipeDeclarationSettings.TryGetRecipeDeclarationCompositionValue(declarationSetId, recipeDeclarationCompositionValueDomainKey, out RecipeDeclarationCompositionValue recipeDeclarationComponentValue);
            if (hasValue)
            {
                availableDomainKeys.Add(recipeDeclarationCompositionValueDomainKey);
            }

            // Included components are expanded recursively with the hierarchy extended by this
            // row. When no entry was found, the input passed to ExtendHierarchy is null.
            if (compValue.IsInclude)
            {
                RecipeDeclarationInputDto input = CreateMockFormulaDeclarationInput(mainRecipe, hierarchy, compValue, recipeDeclarationComponentValue, hasValue, formula);
                ValidateRecipeDeclarationRecursive(mainRecipe, compValue.MaterialTypedId, availableDomainKeys, declarationSetId, DeclarationRowsBuilder.ExtendHierarchy(mainRecipe, formula, compValue, input, hierarchy));
            }
        }
    }

    private static RecipeDeclarationInputDto CreateMockFormulaDeclarationInput(IDeclarationMainFormula mainRecipe, HierarchicalCompositionItem hierarchy, CompositionValue compValue, RecipeDeclarationCompositionValue recipeDeclarationCompositionValue, bool hasRecipeDeclarationCompositionValue, IDeclarationFormula formula)
    {
        RecipeDeclarationInputDto input = null;
        if (hasRecipeDeclarationCompositionValue)
        {
            input = new RecipeDeclarationInputDto();

            NorrorelTypedId materialId = compValue.MaterialTypedId;

            // When both are products, the nested formula's DatabaseId is used, falling back to the
            // component's Id when it is 0. For example, DatabaseId 0 and Id 42 give Product 42.
            if (mainRecipe.IsProduct && compValue.IsProduct)
            {
                var nestedFormula = mainRecipe.GetSelfOrSubFormula(compValue.MaterialTypedId);
                int id = nestedFormula.DatabaseId == 0 ? compValue.Id : nestedFormula.DatabaseId;
                materialId = NorrorelTypedId.Create(BestmixDomainType.Product.Name, id);
            }
            else
            {
                if (compValue.IsProduct)
                {
                    materialId = DeclarationRowsBuilder.GetProductTypedId(mainRecipe, formula, compValue);
                    input.Id = materialId.Id;
                }
                else if (compValue.IsRecipe || compValue.IsProductionOrder)
                {
                    var nestedFormula = mainRecipe.GetSelfOrSubFormula(compValue.MaterialTypedId);
                    materialId = NorrorelTypedId.Create(compValue.IsProductionOrder ? BestmixDomainType.ProductionOrder.Name : BestmixDomainType.Recipe.Name, nestedFormula.DatabaseId);
                    input.Id = nestedFormula.DatabaseId;
                }
            }

            // Id and type name always come from materialId here. A component that is not a
            // product, recipe or production order keeps its own MaterialTypedId.
            input.Id = materialId.Id;
            input.MaterialTypeName = materialId.DomainTypeName;
            input.Parent = hierarchy;
            input.DeclareAsName = recipeDeclarationCompositionValue.DeclareAsName;
            // The ingredient id is copied only when the entry is declared as a product.
            if (input.DeclareAsName.IsNotNullOrEmpty() && input.DeclareAsName == Bestmix.Domain.NorrorelEnums.RecipeDeclarationDeclareAs.Product.Name)
            {
                input.DeclarationIngredientId = recipeDeclarationCompositionValue.DeclarationIngredientId;
            }

        }

        return input;
    }
}
