using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using CompositionRow = Bestmix.Frontend.ViewModels.Dtos.Formulas.CompositionRow;

namespace Bestmix.Frontend.ViewModels.Helpers;

/// <summary>
/// This helper is used to: 
/// - determine if a material can and will be replaced by a sub product/recipe
/// - make sure the incoming material can continue with the outgoing material's recipe/quid declaration settings
/// </summary>
/// <remarks>
/// Context: The replace material logic:
/// If the outgoing material is an INGREDIENT and it has Quid Declaration Settings AND the INGREDIENT to REPLACE exists in a Quid/Recipe excluded material list, then display a messagebox asking if the Quid Declaration and/or Exclude materials settings should be replaced. The new INGREDIENT that is being applied, will receive all 
/// * Quid Declaration Settings, with all the percentages, and 
/// * Remove the Quid Declaration and/or Exclude materials for the INGREDIENT to REMOVE, 
/// then the Material should be swapped and the Quid Declaration and/or Exclude materials settings of the old INGREDIENT that was removed, should be given to the INGREDIENT to REPLACE.
/// Context: The update set logic:
/// If the outgoing material is a RECIPE and it has Declaration Settings, and the recipe exists in a Quid/Recipe excluded material list
/// then display a messagebox asking if the Recipe declaration and/or Exclude materials settings  should be updated.
/// In this situation the new INGREDIENT will be assigned all Declaration settings and exclude material settings fo the RECIPE which will be
/// replaced. Because The recipe will continue as a productie order with its own declaration based on declaration design and compostion using a quid'cord.
/// </remarks>
public class ReplaceDeclarationViewModelHelper(ViewModelBase viewModelBase)
{
    /// <summary>
    /// Holds the outgoing declaration values and the list-of-ingredients input gathered by
    /// ShowChooseDeclarationActionDialog, for use later in UpdateDeclarationAfterReplaceMaterial.
    /// </summary>
    private ReplaceDeclarationInputArgument ReplaceDeclarationInputArgument { get; set; } = new();
    private readonly ViewModelBase _viewModelBase = viewModelBase;
    /// <summary>
    /// Set only when the dialog is shown. When it stays false,
    /// UpdateDeclarationAfterReplaceMaterial does nothing.
    /// </summary>
    private bool DialogResult { get; set; }

    /// <summary>
    /// Call this before the material swap. The user is asked only if the formula has declaration
    /// settings, the type change is allowed, and the outgoing material has recipe declaration
    /// values in the containing formula.
    /// </summary>
    public void ShowChooseDeclarationActionDialog(
        Formula? formula,
        CompositionRow outgoingMaterial,
        NorrorelTypedId ingoingMaterialTypedId,
        NorrorelTypedId containingFormulaTypedId
    )
    {
        // formula is passed as Recipe, so a Formula that is not a Recipe arrives as null there.
        if (formula is IHasDeclarationSettings && MaterialToMaterialTypeUpdateDeclarationIsAllowed(
                outgoingMaterial.MaterialTypeName, ingoingMaterialTypedId.DomainTypeName)
            && ReplaceDeclarationDomainHelper.TryGetRecipeDeclarationValues(declarationFormula: formula as Recipe,
                outgoingMaterial.MaterialTypedId, containingFormulaTypedId,
                out Dictionary<int, List<RecipeDeclarationCompositionValue>>? outgoingRecipeDeclarationValues))
        {
            // Ingredients get the ingredient-impact message; every other outgoing type gets the
            // formula-impact message.
            NorrorelTranslateToken messageToken =
                outgoingMaterial.MaterialTypeName == BestmixDomainType.Ingredient.Name
                    ? BestmixToken.UILabel_ReplaceIngredientImpact
                    : BestmixToken.UILabel_ReplaceFormulaImpact;

            // A closed dialog returns null, which is treated the same as Cancel.
            DialogResult = _viewModelBase.DialogProvider.ShowMessageBox(_viewModelBase, messageToken,
                BestmixToken.MsgBox_ReplaceMaterialTitle,
                MsgBoxButton.OKCancel, MsgBoxImage.Question).GetValueOrDefault();

            if (DialogResult)
            {
                ReplaceDeclarationInputArgument.OutgoingRecipeDeclarationCompositionValuesByDeclarationSetId =
                    outgoingRecipeDeclarationValues;

                // Builds the declaration input once for each list-of-ingredients setting, with the
                // root at weight 1.0. The results are written into
                // ReplaceDeclarationInputArgument; the local dictionary is thrown away.
                foreach (var listIngredientsSetting in formula.ListIngredientsSettings)
                {
                    var inputDictionary = new Dictionary<string, RecipeDeclarationInputDto>();
                    DeclarationRowsBuilder.DetermineRecipeDeclarationInputRecursive(
                        mainRecipe: formula,
                        parentTypedId: formula.GetTypedId(),
                        percentageFactor: 1.0,
                        recipeDeclarationInputByDomainKey: inputDictionary,
                        declarationSet: new DeclarationSet { Id = listIngredientsSetting.DeclarationSetId! },
                        declarationIngredientsById: null,
                        determineMaterialParticipations: false,
                        quidRuleName: BestmixQuidRule.IngoingWeightOverTotalWeight.Name,
                        hierarchy: null,
                        consolidationParent: null,
                        forCompositionData: false,
                        recursedFormulas: null,
                        replaceDeclarationInputArgument: ReplaceDeclarationInputArgument
                    );
                }
            }
        }
    }

    /// <summary>
    /// Checks if updating the recipe/quid declaration and composition enumerable
    /// dictionaries (Recipe / Quid Declaration Settings) is allowed. In cases where
    /// bad/good are switched, the declaration should not be replaced. 
    /// So, empty lists are given to the incoming material and the original quid'codes/excluded
    /// materials are kept with the outgoing material with the declaration settings.
    /// </summary>
    private bool MaterialToMaterialTypeUpdateDeclarationIsAllowed(string? outgoingMaterialTypeName,
        string ingoingMaterialTypeName)
    {
        // Same type to same type is always allowed. Of the mixed pairs, only product to recipe and
        // ingredient to recipe are allowed.
        if (outgoingMaterialTypeName == ingoingMaterialTypeName)
        {
            return true;
        }

        if (outgoingMaterialTypeName == BestmixDomainType.Product.Name &&
            ingoingMaterialTypeName == BestmixDomainType.Recipe.Name)
        {
            return true;
        }

        if (outgoingMaterialTypeName == BestmixDomainType.Ingredient.Name &&
            ingoingMaterialTypeName == BestmixDomainType.Recipe.Name)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Call this after the swap, on the same instance that showed the dialog, because it depends on
    /// the state stored there.
    /// </summary>
    public void UpdateDeclarationAfterReplaceMaterial(Formula formula, NorrorelTypedId outgoingTypedId,
        NorrorelTypedId ingoingTypedId)
    {
        if (!DialogResult)
        {
            return;
        }

        // Swapping an ingredient for a recipe spreads the settings over the new recipe's
        // materials. Every other allowed pair goes to the else branch and replaces occurrences one
        // to one.
        if (outgoingTypedId.DomainTypeName == BestmixDomainType.Ingredient.Name
            && ingoingTypedId.DomainTypeName == BestmixDomainType.Recipe.Name)
        {
            // The incoming recipe must already be included in the formula; the null-forgiving
            // operator assumes GetSelfOrInclude finds it.
            var ingoingMaterialSubformula = formula.GetSelfOrInclude(ingoingTypedId) as Recipe;

            // Materials found in both the recipe's composition and its constraints are listed once
            // here, because Union removes duplicates.
            var idsAlreadyInCompositionAndConstraints = ingoingMaterialSubformula!.Composition
                .Select(x => x.MaterialTypedId)
                .Union(ingoingMaterialSubformula.MaterialConstraints.Select(x => x.MaterialTypedId))
                .ToList();

            // update ingredient -> recipe updateRecipeComposition
            ReplaceDeclarationDomainHelper.CopyAndRemoveRecipeDeclarationCompositionValueToIncomingMaterials(
                formula.RecipeDeclarationSettings,
                ReplaceDeclarationInputArgument.OutgoingRecipeDeclarationCompositionValuesByDeclarationSetId,
                ingoingTypedId,
                idsAlreadyInCompositionAndConstraints,
                formulasByTypedId: formula.IncludedSubFormulas.ToDictionary(x => x.GetTypedId(), x => x),
                null,
                null);

            // Filled by CollectAllIngoingMaterialTypedIds with the incoming recipe's materials.
            // The ingredient-list rows are then copied to them.
            var subformulaTypedIds = new List<NorrorelTypedId>();

            ReplaceDeclarationDomainHelper.CollectAllIngoingMaterialTypedIds(
                formula,
                ingoingMaterialSubformula,
                subformulaTypedIds);

            ReplaceDeclarationDomainHelper.CopyAndRemoveListOfIngredientRowsToIncomingMaterials(
                formula.ListIngredientsSettings,
                ReplaceDeclarationInputArgument,
                subformulaTypedIds);
        }
        else
        {
            // only replace if the removed and replaced materials are both ingredients and part of the composition
            // and/or part of ListOfIngredients.
            ReplaceDeclarationDomainHelper.ReplaceSpecificRecipeDeclarationCompositionValueOccurrence(
                formula.RecipeDeclarationSettings,
                ReplaceDeclarationInputArgument
                    .OutgoingRecipeDeclarationCompositionValuesByDeclarationSetId,
                ingoingTypedId);

            ReplaceDeclarationDomainHelper.ReplaceSpecificListOfIngredientMaterialOccurrences(
                formula.ListIngredientsSettings,
                ReplaceDeclarationInputArgument,
                ingoingTypedId);
        }
    }
}
