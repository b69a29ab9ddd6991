/*
 * Keeps threshold actions in step with threshold values when grid cells are edited, and removes
 * declaration categories and ingredients from the edited declaration set. The edit handlers clear
 * a row's action when its threshold is emptied. When a threshold is entered and no action is set,
 * they supply a default: NoSplit for categories and Remove for ingredients. Category removal first
 * collects each category-to-ingredient link. Links to additive ingredients block the removal,
 * other links need OK/Cancel consent, and then the delete confirmation dialog and the API call
 * follow. Ingredient removal goes straight to that confirmation and refreshes only the ingredient
 * grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos;

namespace Bestmix.Frontend.ViewModels.Management.Labels;

public partial class DeclarationSetEditViewModel : EditViewModelBase<Bestmix.Domain.DomainObjects.DeclarationSet>, IHasTabIndexValidation
{
    /// <summary>
    /// Reads a JSON list of alternative set ids from user settings, under a key built from the
    /// prefix and the entity Id. A newly created entity returns null without touching the settings.
    /// </summary>
    private List<int> GetFilteredAlternativeSets(string userSettingsPrefix)
    {
        if(IsNewlyCreatedEntity)
        {
            return null;
        }

        var key = UserSettingKey.GetDeclarationSetAvailableAlternativeSetsFilterKey(userSettingsPrefix, Entity.Id);
        return UserSettingsService.Data.GetValueForKey(key.Name).FromJson<List<int>>();
    }

    /// <summary>
    /// Editing a category threshold keeps the action consistent: an empty threshold clears the
    /// action, and a new threshold with no action gets NoSplit. An action that is already set is
    /// left alone. A null row or a row that is not a category row is ignored, and the returned task
    /// is already complete.
    /// </summary>
    private Task OnCategoryThresholdEdited(RowCellValue row)
    {
        var currentRow = row?.CurrentRow as DeclarationCategoryRow;
        if(currentRow != null)
        {
            if(!currentRow.Threshold.HasValue)
            {
                currentRow.ActionForThreshold = null;
            }
            else if(currentRow.ActionForThreshold == null)
            {
                currentRow.ActionForThreshold = DeclarationCategoryActionForThreshold.NoSplit;
                // The display name is set together with the value, so the grid shows the default
                // right away.
                currentRow.ActionForThresholdName = DeclarationCategoryActionForThreshold.NoSplit.Name;
            }
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Applies the same rule as the plain category handler, but to the overlay for the given
    /// alternative set id. The value goes into ActionForCategoryThreshold and the text into the
    /// overlay's ActionForThresholdName.
    /// </summary>
    private Task OnCategoryAlternativeThresholdEdited(RowCellValue row, string alternativeSetId)
    {
        
        var currentRow = row?.CurrentRow as DeclarationCategoryRow;
        if(currentRow != null)
        {
            if(!currentRow.AlternativeSetOverlays[alternativeSetId].Threshold.HasValue)
            {
                currentRow.AlternativeSetOverlays[alternativeSetId].ActionForCategoryThreshold = null;
            }
            else if(currentRow.AlternativeSetOverlays[alternativeSetId].ActionForCategoryThreshold == null)
            {
                currentRow.AlternativeSetOverlays[alternativeSetId].ActionForCategoryThreshold = DeclarationCategoryActionForThreshold.NoSplit;
                currentRow.AlternativeSetOverlays[alternativeSetId].ActionForThresholdName = DeclarationCategoryActionForThreshold.NoSplit.Name;
            }
        }

        return Task.CompletedTask;
    }
    
    /// <summary>
    /// This handler mirrors the category handler for ingredient rows, with Remove as the default
    /// action when a threshold is entered.
    /// </summary>
    private Task OnIngredientThresholdEdited(RowCellValue row)
    {
        var currentRow = row?.CurrentRow as DeclarationIngredientRow;
        if(currentRow != null)
        {
            if(!currentRow.Threshold.HasValue)
            {
                currentRow.ActionForThreshold = null;
            }
            else if(currentRow.ActionForThreshold == null)
            {
                currentRow.ActionForThreshold = DeclarationIngredientActionForThreshold.Remove;
                currentRow.ActionForThresholdName = DeclarationIngredientActionForThreshold.Remove.Name;
            }
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Does the overlay counterpart for ingredients, using ActionForIngredientThreshold for the
    /// value and Remove as the default.
    /// </summary>
    private Task OnIngredientAlternativeThresholdEdited(RowCellValue row, string alternativeSetId)
    {
        
        var currentRow = row?.CurrentRow as DeclarationIngredientRow;
        if(currentRow != null)
        {
            if(!currentRow.AlternativeSetOverlays[alternativeSetId].Threshold.HasValue)
            {
                currentRow.AlternativeSetOverlays[alternativeSetId].ActionForIngredientThreshold = null;
            }
            else if(currentRow.AlternativeSetOverlays[alternativeSetId].ActionForIngredientThreshold == null)
            {
                currentRow.AlternativeSetOverlays[alternativeSetId].ActionForIngredientThreshold = DeclarationIngredientActionForThreshold.Remove;
                currentRow.AlternativeSetOverlays[alternativeSetId].ActionForThresholdName = DeclarationIngredientActionForThreshold.Remove.Name;
            }
        }

        return Task.CompletedTask;
    }
    
    /// <summary>
    /// The order of checks matters here: additive links are checked first, so they never reach the
    /// confirm prompt. For example, with categories 3 and 5 selected, where 3 is linked to an
    /// additive ingredient, the stop message is shown and neither category is removed.
    /// </summary>
    private async Task RemoveDeclarationCategories(NorrorelDomainType domainType, NorrorelObservableCollection<DeclarationCategoryRow> selectedRows)
    {
        // This is a lazy query over selectedRows, so every later use enumerates the selection
        // again.
        var idsToRemove = selectedRows.Select(x => x.Id);

        var categoriesAndIngredients = GetCategoriesUsedInDeclarationIngredients(idsToRemove);
        var additiveUsedCategoriesIngredientsMap = categoriesAndIngredients.Where(x => x.Item2.TypeName == DeclarationIngredientType.Additive.Name);
        // The stop dialog offers only OK, so its result is ignored and the removal ends here.
        if(additiveUsedCategoriesIngredientsMap.Any())
        {
            ShowDialogRemoveAdditive(additiveUsedCategoriesIngredientsMap);
            return;
        }

        // Non-additive links need explicit consent; Cancel ends the removal before any dialog or
        // API call.
        if(categoriesAndIngredients.Any())
        {
            var confirmed = ShowDialogRemoveUsed(categoriesAndIngredients);
            if(!confirmed)
            {
                return;
            }
        }

        // All category list objects are loaded and then filtered locally to the selected ids, to
        // fill the confirmation dialog.
        var listDeclarationCategories = (await ApiClient.GetListObjects<ListDeclarationCategory>(null)).Where(x => idsToRemove.Contains(x.Id)).ToList();

        var dlg = ViewModelFactory.CreateDeleteConfirmationDialogViewModel(BestmixDomainType.DeclarationCategory, TabManager, listDeclarationCategories);
        await DialogProvider.ShowWindow(dlg, true, this);

        // The API call runs only when the confirmation dialog reports DeleteConfirmed as true.
        if(dlg is DeleteConfirmationViewModel { DeleteConfirmed : true })
        {
            var idsToSend = new FunctionArgument().WithIntList(idsToRemove);
            await ApiClient.ExecuteFunction(ApiFunction.RemoveDeclarationCategoriesInDeclarationSet, Entity, idsToSend);
            
            // Ingredients are refreshed too, because ingredient rows refer to categories through
            // Categories.EntityIds.
            RefreshDeclarationCategories();
            RefreshDeclarationIngredients();
        }
    }

    /// <summary>
    /// Builds one pair for each link from a selected category to an ingredient, using the entity's
    /// in-memory collections. For example, if category 3 is used by ingredients A and B, the result
    /// holds (3,A) and (3,B), and an unused category adds nothing. First throws when an id is not
    /// among Entity.DeclarationCategories.
    /// </summary>
    private IEnumerable<Tuple<DeclarationCategory, DeclarationIngredient>> GetCategoriesUsedInDeclarationIngredients(IEnumerable<int> idsToRemove)
    {
        var categoriesAndIngredients = new List<Tuple<DeclarationCategory, DeclarationIngredient>>();
        foreach(var idToRemove in idsToRemove)
        {
            var declarationCategory = Entity.DeclarationCategories.First(x => x.Id == idToRemove);
            Entity.DeclarationIngredients.Where(x => x.Categories.EntityIds.Any(categoryId => categoryId == idToRemove)).ForEach(x =>
            {
                categoriesAndIngredients.Add(new Tuple<DeclarationCategory, DeclarationIngredient>(declarationCategory, x));
            });
        }

        return categoriesAndIngredients;
    }

    /// <summary>
    /// Shows a stop message listing the additive links and returns the message box result's Value.
    /// </summary>
    private bool ShowDialogRemoveAdditive(IEnumerable<Tuple<DeclarationCategory, DeclarationIngredient>> additiveUsedCategoriesIngredientsMap)
    {
        var message = GetMessageDeleteCategoriesNotPossible(additiveUsedCategoriesIngredientsMap,
            BestmixToken.ErrMsg_DeleteNotPossibleDeclarationCategoriesLinked);
        var caption = BestmixToken.MsgBox_DeleteNotPossible;
        
        return DialogProvider.ShowMessageBox(this, message, 
            caption, 
            MsgBoxButton.OK, 
            MsgBoxImage.Stop).Value;
    }

    /// <summary>
    /// Asks with OK/Cancel, appending the note that the declaration set will be saved. The caller
    /// treats a true result as consent.
    /// </summary>
    private bool ShowDialogRemoveUsed(IEnumerable<Tuple<DeclarationCategory, DeclarationIngredient>> usedCategoriesIngredientsMap)
    {
        var message = GetMessageDeleteCategoriesNotPossible(usedCategoriesIngredientsMap, BestmixToken.ErrMsg_DeclarationCategoriesLinked, BestmixToken.MsgBox_DeclarationSetWillBeSaved);
        var caption = BestmixToken.MsgBox_DeleteDeclarationCategories;
        
        return DialogProvider.ShowMessageBox(this, message, 
            caption, 
            MsgBoxButton.OKCancel, 
            MsgBoxImage.Question).Value;
    }

    /// <summary>
    /// Builds text from the translated prefix, a newline, and then one line per pair. Each line
    /// fills the usage token with "Code - Description" for the category and the ingredient.
    /// </summary>
    private NorrorelTranslateToken GetMessageDeleteCategoriesNotPossible(IEnumerable<Tuple<DeclarationCategory, DeclarationIngredient>> usedCategoriesIngredientsMap, NorrorelTranslateToken prefix)
    {
        string message = prefix.TokenTranslatedValue + "\n";
        usedCategoriesIngredientsMap.ForEach(x =>
        {
            var declarationCategory = x.Item1.Code + " - " + x.Item1.DescriptionOrNoDescription;
            var declarationIngredient = x.Item2.Code + " - " + x.Item2.DescriptionOrNoDescription;
            message += "\n"+BestmixToken.ErrMsg_DeclarationCategoryUsedInDeclarationIngredient
                .WithParams(declarationCategory, declarationIngredient).TokenTranslatedValue;
        });

        return NorrorelTranslateToken.FromText(message);
    }

    /// <summary>
    /// Adds a blank line and the translated postfix after the message built by the two-argument
    /// overload.
    /// </summary>
    private NorrorelTranslateToken GetMessageDeleteCategoriesNotPossible(IEnumerable<Tuple<DeclarationCategory, DeclarationIngredient>> usedCategoriesIngredientsMap, NorrorelTranslateToken prefix, NorrorelTranslateToken postfix)
    {
        var messageStart = GetMessageDeleteCategoriesNotPossible(usedCategoriesIngredientsMap, prefix).TokenTranslatedValue + "\n\n" + postfix.TokenTranslatedValue;
        return messageStart.AsToken();
    }
    
    /// <summary>
    /// Ingredient removal skips the link check. The id list is materialized once and reused for the
    /// filter and the API argument.
    /// </summary>
    private async Task RemoveDeclarationIngredients(NorrorelDomainType domainType, NorrorelObservableCollection<DeclarationIngredientRow> selectedRows)
    {
        var idsToRemove = selectedRows.Select(x => x.Id).ToList();
    
        var listDeclarationIngredients = (await ApiClient.GetListObjects<ListDeclarationIngredient>(null)).Where(x => idsToRemove.Contains(x.Id)).ToList();
    
        var dlg = ViewModelFactory.CreateDeleteConfirmationDialogViewModel(BestmixDomainType.DeclarationIngredient, TabManager, listDeclarationIngredients);
        await DialogProvider.ShowWindow(dlg, true, this);
    
        if(dlg is DeleteConfirmationViewModel { DeleteConfirmed : true })
        {
            var idsToSend = new FunctionArgument().WithIntList(idsToRemove);
            await ApiClient.ExecuteFunction(ApiFunction.RemoveDeclarationIngredientsInDeclarationSet, Entity, idsToSend);
            
            // Only the ingredient grid is reloaded, since removing ingredients changes no category
            // data shown here.
            RefreshDeclarationIngredients();
        }
    }
}
