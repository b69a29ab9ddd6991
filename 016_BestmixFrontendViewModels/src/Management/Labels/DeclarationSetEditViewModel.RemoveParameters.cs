/*
 * Adds part of the declaration set editor: the category and ingredient rows, per-tab error flags,
 * overlay seeding and removal of selected parameters. The two overlay methods add an overlay entry
 * for a given id to both the displayed rows and the entity's initial lists, skipping rows that
 * already have it. RemoveParameters confirms with the user and sends the selected parameter ids to
 * a server function. If that function reports references, it loads lookup lists to name each
 * parameter and each linked item in a message. It then refreshes the parameter grid in either
 * case.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.DeclarationSets;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using System.ComponentModel.DataAnnotations;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Frontend.ViewModels.Dtos;

namespace Bestmix.Frontend.ViewModels.Management.Labels;

public partial class DeclarationSetEditViewModel : EditViewModelBase<Domain.DomainObjects.DeclarationSet>, IHasTabIndexValidation
{
    private DeclarationSetLinkedIngredientsViewModel linkedIngredientsViewModel = new();
    private NorrorelObservableCollection<DeclarationCategoryRow> DeclarationCategories { get; } = new();
    private NorrorelObservableCollection<DeclarationIngredientRow> DeclarationIngredients { get; } = new();
    /// <summary>
    /// Holds exactly ten flags, so any tab index from 0 to 9 can be set; a higher index throws.
    /// </summary>
    public bool[] TabErrors { get; } = new bool[10];

    private readonly List<ListParameter> listDeclarationParameters = new();

    /// <summary>
    /// Gives every displayed ingredient row and every initial entity ingredient an overlay with id
    /// x, unless it already has one. For example, a row with overlay ids 1 and 2 gets a new entry
    /// when x is 3 and stays unchanged when x is 2, so repeated calls with the same x add nothing.
    /// </summary>
    private void AddNewAlternativeOverlayForIngredients(int x)
    {
        DeclarationIngredients.ForEach(y =>
        {
            if (y.AlternativeSetOverlays.Any(z => z.Id == x)) return;
            y.AlternativeSetOverlays.Add(new AlternativeSetOverlaysValue() { Id = x });
        });
        Entity.InitialDeclarationIngredients.ForEach(y =>
        {
            if (y.AlternativeSetOverlays.Any(z => z.Id == x)) return;
            y.AlternativeSetOverlays.Add(new AlternativeSetOverlaysValue() { Id = x });
        });
    }
    
    /// <summary>
    /// Does the same as the ingredient version, but for category rows and the entity's initial
    /// categories.
    /// </summary>
    private void AddNewAlternativeOverlayForCategories(int x)
    {
        DeclarationCategories.ForEach(y =>
        {
            if (y.AlternativeSetOverlays.Any(z => z.Id == x)) return;
            y.AlternativeSetOverlays.Add(new AlternativeSetOverlaysValue() { Id = x });
        });
        Entity.InitialDeclarationCategories.ForEach(y =>
        {
            if (y.AlternativeSetOverlays.Any(z => z.Id == x)) return;
            y.AlternativeSetOverlays.Add(new AlternativeSetOverlaysValue() { Id = x });
        });
    }
    
    private async Task RemoveParameters()
    {
        // A null selection makes the left side null, which does not equal false, so only a
        // non-null empty selection returns here.
        if (ParametersGridContext.SelectedItems?.Any() == false) return;

        // Only an explicit Yes proceeds; any other answer leaves the parameters untouched.
        if (DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_RemoveSelectedParameters, BestmixToken.MsgBox_RemoveSelectedParametersTitle, MsgBoxButton.YesNo, MsgBoxImage.Question) is true)
        {
            // The entity and the selected ids go to the server together; the reply carries JSON
            // that is read back into a typed result.
            var result = await ApiClient.ExecuteFunction(ApiFunction.RemoveParametersFromDeclarationSet, Entity, new FunctionArgument().WithIntList(ParametersGridContext.SelectedItems.Select(x => x.Id)));
            var functionResult = result.Result.Json.FromJson<RemoveParametersFromDeclarationSetResult>();

            // Without references, no message is shown and the code goes straight to the refresh.
            if (functionResult.HasReferences)
            {
                string message = BestmixToken.MsgBox_ParametersLinkedToIngredients.TokenDefaultValue + "\n";

                // The union removes duplicate ids, so keys {5} and {5, 7} from two maps give {5,
                // 7}.
                var allParameterIds = functionResult.LinkedDeclarationIngredientsByParameterId.Keys
                    .Union(functionResult.LinkedIngredientsByParameterId.Keys)
                    .Union(functionResult.LinkedRecipesByParameterId.Keys)
                    .ToList();

                // Loads the full parameter list and keeps only the referenced ids; a repeated Id
                // in the list would make ToDictionary throw.
                var parameters = await ApiClient.GetListObjects<ListParameter>();
                var parameterDict = parameters.Where(x => allParameterIds.Contains(x.Id))
                    .ToDictionary(x => x.Id);

                // Collects every declaration ingredient id across all parameters so that one
                // lookup list can serve all the message lines.
                var declarationIngredientIds = functionResult.LinkedDeclarationIngredientsByParameterId.SelectMany(x => x.Value).ToList();

                var declarationIngredients = await ApiClient.GetListObjects<ListDeclarationIngredient>(null);
                var declarationIngredientsDict = declarationIngredients.Where(x => declarationIngredientIds.Contains(x.Id))
                    .ToDictionary(x => x.Id);

                var ingredientIds = functionResult.LinkedIngredientsByParameterId.SelectMany(x => x.Value).ToList();

                var ingredients = await ApiClient.GetListObjects<ListIngredient>();
                var ingredientsDict = ingredients.Where(x => ingredientIds.Contains(x.Id))
                    .ToDictionary(x => x.Id);

                var recipeIds = functionResult.LinkedRecipesByParameterId.SelectMany(x => x.Value).ToList();

                var recipes = await ApiClient.GetListObjects<ListRecipe>();
                var recipesDict = recipes.Where(x => recipeIds.Contains(x.Id))
                    .ToDictionary(x => x.Id);

                // Writes one line per parameter and linked item. Parameter 5 linked to declaration
                // ingredients 10 and 11 gives two lines, each naming parameter 5.
                foreach (var (paramId, usedIngredients) in functionResult.LinkedDeclarationIngredientsByParameterId)
                {
                    foreach (var usedIngredient in usedIngredients)
                    {
                        var paramName = parameterDict.GetValueForKey(paramId).DisplayValue;
                        var ingredientName = declarationIngredientsDict.GetValueForKey(usedIngredient).DisplayValue;
                        message += "\n" + BestmixToken.MsgBox_ParameterUsedInDeclarationIngredient.WithParams(paramName, ingredientName);
                    }
                }
                
                foreach (var (paramId, usedIngredients) in functionResult.LinkedIngredientsByParameterId)
                {
                    foreach (var usedIngredient in usedIngredients)
                    {
                        var paramName = parameterDict.GetValueForKey(paramId).DisplayValue;
                        var ingredientName = ingredientsDict.GetValueForKey(usedIngredient).DisplayValue;
                        message += "\n" + BestmixToken.MsgBox_ParameterUsedInIngredient.WithParams(paramName, ingredientName);
                    }
                }

                foreach (var (paramId, usedRecipes) in functionResult.LinkedRecipesByParameterId)
                {
                    foreach (var usedRecipe in usedRecipes)
                    {
                        var paramName = parameterDict.GetValueForKey(paramId).DisplayValue;
                        var recipeName = recipesDict.GetValueForKey(usedRecipe).DisplayValue;
                        message += "\n" + BestmixToken.MsgBox_ParameterUsedInRecipe.WithParams(paramName, recipeName);
                    }
                }

                // Shows all collected lines in a single box that reuses the removal title.
                DialogProvider.ShowMessageBox(this, message.AsToken(), BestmixToken.MsgBox_RemoveSelectedParametersTitle);
            }
            
            // Runs after the confirmed removal whether or not any references were reported.
            RefreshParameters();
        }
    }
}
