/*
 * Refreshes the detail rows of one ingredient-details entry in the recipe's list-of-ingredients
 * settings. It picks the entry for the given label definition, declaration set, alternative set
 * and layout component, then clears that entry's row values. Next it loads the declaration
 * ingredients and categories onto the setting if they are not there yet. Last, it hands the rows
 * to ListIngredientSettingHelper to fill them in again. The recipe Entity is changed in place, and
 * the response carries no data.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

/// <summary>
/// The attribute binds this executor to the RecipeUpdateDetailRows shared function, and the base
/// class supplies Entity as a Recipe.
/// </summary>
[ExecutesSharedFunction(nameof(SharedFunction.RecipeUpdateDetailRows))]
public class RecipeUpdateDetailRows : BestmixSharedFunctionExecutor<Recipe>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var arg = args.Json.FromJson<RecipeUpdateDetailRowsArg>();

        int labelDefinitionId = arg.LabelDefinitionId;
        int declarationSetId = arg.DeclarationSetId;
        int? alternativeSetId = arg.AlternativeSetId;
        int layoutComponentId = arg.LayoutComponentId;
        bool splitCategory = arg.SplitCategory;

        //get detailrows from the list of ingredient settings 
        ListIngredientsSettingValue listIngredientSetting =
            Entity.ListIngredientsSettings.GetListIngredientSettingValue(labelDefinitionId, declarationSetId, alternativeSetId);

        // Only the first entry whose LayoutComponentId matches is used, and any later entries with
        // the same id are left untouched.
        LabelingComponentSettingsIngredientDetailsValue labelingComponentSettingsIngredientDetailsValue = listIngredientSetting
            .Collection
            .FirstOrDefault(x => x.LayoutComponentId == layoutComponentId);

        //reset detailrow values so that they do not refer to old values
        labelingComponentSettingsIngredientDetailsValue.Details.DetailRows
            .ForEach(x =>
            {
                // All four value variants are cleared so that rows the hydration does not reach
                // end up empty rather than keeping results from an earlier run.
                x.Value = null;
                x.NonHydratedValue = null;
                x.NonWaterHydratedValue = null;
                x.NonWaterValue = null;
            });

        //retrieve additional data for ingredient set settings based on the declare as value
        string declareAs = labelingComponentSettingsIngredientDetailsValue.Settings.LabelingDeclareAsName;

        // The lookup runs if either dictionary is null or empty, and then both are replaced.
        // Because the results are stored on the setting, a later call for the same setting skips
        // the remote call.
        if (listIngredientSetting.DeclarationIngredientsById.IsNullOrEmpty() ||
            listIngredientSetting.DeclarationCategoriesById.IsNullOrEmpty())
        {
            // The request asks for a single declaration set, and a fresh Recipe is passed as the
            // entity for the call.
            var declarationIngredientAndCategoriesResult = (await BusinessServices
                .ExecuteFunction(
                    ApiFunction.RecipeGetDeclarationIngredientAndCategories, new Recipe(),
                    new RecipeGetDeclarationIngredientAndCategoriesArg([declarationSetId])))
                .Result.Json.FromJson<RecipeGetDeclarationIngredientAndCategoriesResult>();

            // A declaration set missing from the result gives an empty dictionary. ToDictionary
            // throws if two items share an Id.
            listIngredientSetting.DeclarationIngredientsById =
                declarationIngredientAndCategoriesResult
                    .DeclarationIngredientsByDeclarationSetId
                    .GetValueForKey(declarationSetId)?
                    .ToDictionary(x => x.Id) ?? [];

            listIngredientSetting.DeclarationCategoriesById =
                declarationIngredientAndCategoriesResult
                    .DeclarationCategoriesByDeclarationSetId
                    .GetValueForKey(declarationSetId)?
                    .ToDictionary(x => x.Id) ?? [];
        }

        // Hydration uses the cached declaration maps together with the formula cache's ingredients
        // by id, and it writes into the same DetailRows list that was cleared above.
        await new ListIngredientSettingHelper(BusinessServices, Entity)
            .HydrateDeclarationRows(labelingComponentSettingsIngredientDetailsValue.Details.DetailRows, declarationSetId, layoutComponentId,
                alternativeSetId, true, declareAs, splitCategory,
                listIngredientSetting.DeclarationIngredientsById, listIngredientSetting.DeclarationCategoriesById,
                Entity.FormulaRelatedData.FormulaCache.IngredientsById);

        return FunctionResponse.Ok();
    }
}
