/*
 * Handles the edit screen of a declaration set: grid context-menu actions for addenda, declaration
 * ingredients and declaration categories, an extra toolbar button for alternative sets, and the
 * logic that runs when the user switches tabs. Child windows and dialogs are created with this
 * view model as owner and shown through DialogProvider. Tab switching shares state through
 * SelectedTabIndex and _previousSelectedTabIndex. Pending changes to the child collections are
 * either discarded, when the user lacks update access, or passed to HandlePendingChanges, and a
 * refused save moves the tab back. RecreateButtonsAndGrid is handed to the alternative-sets dialog
 * as a callback.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.WpfControls.Controls.GridControl;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.DeclarationSets;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Bestmix.Frontend.ViewModels.Management.Labels;

public partial class DeclarationSetEditViewModel : EditViewModelBase<DeclarationSet>, IHasTabIndexValidation
{
    #region Grid Context Menu Commands

    private async Task RemoveTextLibrary()
    {
        // Stops when there is a selected-items list with no entries in it.
        if (AddendaGridContext.SelectedItems?.Any() == false) return;

        var itemToken = BestmixDomainType.Library.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization();
        var msgBoxConfirm = BestmixToken.MsgBox_RemoveSelectedLibraryItems;
        var msgBoxConfirmTitel = BestmixToken.MsgBox_RemoveSelectedLibraryItemsTitle;
        // The result is a nullable bool, so both No and a dialog closed without an answer end the
        // command before any server call.
        var result = DialogProvider.ShowMessageBox(this, msgBoxConfirm, msgBoxConfirmTitel, MsgBoxButton.YesNo, MsgBoxImage.Question);
        if (result != true) return;

        // Sends the current set together with the TextId of every selected addenda row as one int
        // list.
        var response = await ApiClient.ExecuteFunction(ApiFunction.RemoveTextLibraryFromDeclarationSet, Entity, new FunctionArgument().WithIntList(AddendaGridContext.SelectedItems.Select(x => x.TextId)));
        var functionResult = response.Result.Json.FromJson<RemoveTextLibraryFromDeclarationSetResult>();

        // The follow-up report is built only when the server reports links. Otherwise the command
        // ends silently after the removal call.
        if (functionResult.HasLogging)
        {
            var message = BestmixToken.MsgBox_AddendaLinkedToIngredients.TokenDefaultValue + "\n";
            // Library ids are merged from both link maps so each one is resolved once. For
            // example, ingredient links {5:[10]} and recipe links {5:[20], 7:[21]} give [5, 7].
            var allLibraryIds = functionResult.LinkedIngredientsByTextLibraryId.Keys.Union(functionResult.LinkedRecipesByTextLibraryId.Keys).ToList();

            // Loads the full library list and keeps only the libraries involved, keyed by Id, so
            // the display codes can be looked up per link below.
            var libraries = await ApiClient.GetListObjects<ListLibrary>();
            var libraryDict = libraries.Where(x => allLibraryIds.Contains(x.Id)).ToDictionary(x => x.Id);

            // Flattens every ingredient id across all libraries. The same filter-and-key step is
            // then applied to ingredients and, below, to recipes.
            var allIngredientIds = functionResult.LinkedIngredientsByTextLibraryId.SelectMany(x => x.Value).ToList();
            var ingredients = await ApiClient.GetListObjects<ListIngredient>();
            var ingredientsDict = ingredients.Where(x => allIngredientIds.Contains(x.Id)).ToDictionary(x => x.Id);

            var allRecipesIds = functionResult.LinkedRecipesByTextLibraryId.SelectMany(x => x.Value).ToList();
            var recipes = await ApiClient.GetListObjects<ListRecipe>();
            var recipeDict = recipes.Where(x => allRecipesIds.Contains(x.Id)).ToDictionary(x => x.Id);

            // Adds one line per library–ingredient pair under the header. For example, library 5
            // linked to ingredients 10 and 11 adds two lines, each showing the library code and
            // the ingredient code.
            foreach (var keyValuePair in functionResult.LinkedIngredientsByTextLibraryId)
            {
                foreach (var ingredientId in keyValuePair.Value)
                {
                    var libraryCode = libraryDict.GetValueForKey(keyValuePair.Key).DisplayValue;
                    var ingredientCode = ingredientsDict.GetValueForKey(ingredientId).DisplayValue;
                    message += $"\n" + BestmixToken.MsgBox_AddendaUsedInIngredient.WithParams(libraryCode, ingredientCode);
                }
            }

            // Recipe links are appended after all ingredient lines, with one line per
            // library–recipe pair, in the same way.
            foreach (var keyValuePair in functionResult.LinkedRecipesByTextLibraryId)
            {
                foreach (var recipeId in keyValuePair.Value)
                {
                    var libraryCode = libraryDict.GetValueForKey(keyValuePair.Key).DisplayValue;
                    var recipeCode = recipeDict.GetValueForKey(recipeId).DisplayValue;
                    message += $"\n" + BestmixToken.MsgBox_AddendaUsedInRecipe.WithParams(libraryCode, recipeCode);
                }
            }

            // The assembled text is wrapped as a token so it can be shown like the other message
            // tokens, under the remove-addenda title.
            DialogProvider.ShowMessageBox(this, message.AsToken(), BestmixToken.MsgBox_RemoveAddendaTitle);
        }
    }

    private async Task CreateNewDeclarationIngredient()
    {
        // The new ingredient is tied to this set through Entity.Id. An entity still marked IsNew
        // only gets an information message, and no window opens.
        if (Entity.IsNew)
        {
            DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_DeclarationIngredientDeclarationSetIsNew, BestmixToken.UILabel_CreateNewDeclarationIngredient, MsgBoxButton.OK, MsgBoxImage.Information);
        }
        else
        {
            var vm = new DeclarationIngredientCreateViewModel(this);
            // The create view model receives the API function and this set's Id before its window
            // is shown modally with this view model as owner.
            await vm.CreateNew(new ApiFunctionWithArgument(ApiFunction.SetDeclarationSetForDeclarationIngredient, new FunctionArgument().WithInt(Entity.Id)));
            await DialogProvider.ShowWindow(vm, true, this);
        }
    }

    /// <summary>
    /// Same flow as for ingredients, but for declaration categories and their own set-linking API
    /// function.
    /// </summary>
    private async Task CreateNewDeclarationCategory()
    {
        if (Entity.IsNew)
        {
            DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_DeclarationCategoryDeclarationSetIsNew, BestmixToken.UILabel_CreateNewDeclarationCategory, MsgBoxButton.OK, MsgBoxImage.Information);
        }
        else
        {
            var vm = new DeclarationCategoryCreateViewModel(this);
            await vm.CreateNew(new ApiFunctionWithArgument(ApiFunction.SetDeclarationSetForDeclarationCategory, new FunctionArgument().WithInt(Entity.Id)));
            await DialogProvider.ShowWindow(vm, true, this);
        }
    }

    private async Task RowDoubleClicked(DeclarationCategoryRow declarationCategoryRow)
    {
        // Builds a domain object from the row's entity. OnAfterEntityOpened is awaited before the
        // window opens, so the edit view model is prepared first.
        var declarationCategory = new DeclarationCategory(declarationCategoryRow.Entity);
        var vm = new DeclarationCategoryEditViewModel(this) { Entity = declarationCategory };
        await vm.OnAfterEntityOpened();
        await DialogProvider.ShowWindow(vm, true, this);
    }

    private async Task RowDoubleClicked(DeclarationIngredientRow declarationIngredientRow)
    {
        // Overload for ingredient rows; it follows the same open sequence with the ingredient edit
        // view model.
        var declarationIngredient = new DeclarationIngredient(declarationIngredientRow.Entity);
        var vm = new DeclarationIngredientEditViewModel(this) { Entity = declarationIngredient };
        await vm.OnAfterEntityOpened();
        await DialogProvider.ShowWindow(vm, true, this);
    }

    #endregion

    #region Menu Commands

    public override Task CustomizeGroupedButtonBar(NorrorelMenuItemGroupCollection buttonGroupsCollection)
    {
        // The base customization is started first, and its task is returned only after the extra
        // button is added to the same collection.
        var baseTask = base.CustomizeGroupedButtonBar(buttonGroupsCollection);

        // Adds the alternative-sets button to group 100 with priority 71. It is shown only with
        // the DeclarationSet_AlternativeSets function permission and enabled while HasAccessRead
        // is true.
        buttonGroupsCollection.AddToSpecificGroup(100,
            new NorrorelMenuButton(BestmixToken.Button_DeclarationSetAlternativeSets, BestmixImage.AlternativeSet, CommandBuilder.CreateAsync(ManageAlternativeSets), () => HasAccessRead, priority: 71)
                .WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.DeclarationSet_AlternativeSets))
        );

        return baseTask;
    }

    public Task ManageAlternativeSets()
    {
        // Uses IsNewlyCreatedEntity rather than Entity.IsNew to decide that the set cannot have
        // alternative sets managed yet.
        if (IsNewlyCreatedEntity)
        {
            DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_AlternativeSetsDeclarationSetIsNew, BestmixToken.UILabel_AlternativeSets, MsgBoxButton.OK, MsgBoxImage.Information);
        }
        else
        {
            // The dialog title combines the set's code and description. RecreateButtonsAndGrid is
            // passed so the dialog can have this screen rebuilt.
            var dialogViewModel = new ManageAlternativeSetsViewModel(Entity, BestmixToken.UILabel_ManageAlternativeSets.WithParams(Entity.Code + " - " + Entity.DescriptionOrNoDescription), RecreateButtonsAndGrid);
            DialogProvider.ShowDialog(dialogViewModel, this);
        }

        // ShowDialog is not awaited, so a completed task is returned to satisfy the async command
        // signature.
        return Task.CompletedTask;
    }

    private void RecreateButtonsAndGrid()
    {
        // The stored filter selections are updated first, so the buttons and grids rebuilt below
        // read the filters that match the current alternative sets.
        UpdateFilterSelections("DeclarationIngredients");
        UpdateFilterSelections("DeclarationCategories");

        CreateDeclarationIngredientsButtons();
        CreateDeclarationCategoriesButtons();

        RefreshDeclarationIngredients();
        RefreshDeclarationCategories();

        // Is not done via binding, so recreate here
        CreateDeclarationIngredientsGridContext();
        CreateDeclarationCategoriesGridContext();
    }

    private void UpdateFilterSelections(string userSettingsKeyPrefix)
    {
        // A null result means there is no stored filter for this grid, so nothing is written.
        var filteredAlternativeSets = GetFilteredAlternativeSets(userSettingsKeyPrefix);
        if (filteredAlternativeSets == null) return;

        // The join keeps only filtered ids that still exist among the set's available alternative
        // sets. For example, a filter of [3, 8] with available sets [3, 5] stores "[3]" as JSON.
        var filteredIdsJson = filteredAlternativeSets.Join(Entity.AvailableAlternativeSets.ListObjects, o => o, n => n.Id, (o, n) => o).ToJson();
        // The key combines the grid prefix and the set's Id, so each grid of each declaration set
        // keeps its own filter.
        var settingKey = UserSettingKey.GetDeclarationSetAvailableAlternativeSetsFilterKey(userSettingsKeyPrefix, Entity.Id);
        UserSettingsService.Data.SetValueForKey(settingKey.Name, filteredIdsJson!);
    }

    #endregion

    #region Tab handling

    public async void OnSelectedTabIndexChanged()
    {
        // Nothing needs saving or undoing when there is no entity, when none of the four change
        // areas has changes, or when the tab did not actually change.
        if (Entity == null || (Entity.GetDeclarationCategoriesWithChanges().Any() == false
                               && Entity.GetDeclarationIngredientsWithChanges().Any() == false
                               && Entity.AddendaChanged() == false
                               && Entity.ParametersChanged() == false)
            || SelectedTabIndex == _previousSelectedTabIndex)
        {
            { _previousSelectedTabIndex = SelectedTabIndex; }

            // Tab 4 initializes its linked-ingredients view model every time it is entered.
            if (SelectedTabIndex == 4) // Tab: Linked ingredients
            {
                await DeclarationSetLinkedIngredientsViewModel.OnInitialized();
            }

            return;
        }
        
        // Without update access, changes cannot be saved, so every change area is reset to its
        // initial snapshot and the switch is allowed.
        if (HasAccessUpdate == false)
        {
            UndoChangesForDeclarationCategories();
            UndoChangesForDeclarationIngredients();
            UndoChangesForAddenda();
            UndoChangesForParameters();
            _previousSelectedTabIndex = SelectedTabIndex;

            if (SelectedTabIndex == 4) // Tab: Linked ingredients
            {
                await DeclarationSetLinkedIngredientsViewModel.OnInitialized();
            } 
            else if (SelectedTabIndex == 1 && Entity.Parameters.EntityIds != Entity.InitialParameters.EntityIds)
            {
                CreateDeclarationIngredientsGridContext();
            }

            return;
        }

        // When HandlePendingChanges reports false, the selection is set back to the previous tab
        // so the user stays where the unsaved changes are.
        var isSaved = await HandlePendingChanges();
        if(isSaved == false)
        {
            SelectedTabIndex = _previousSelectedTabIndex;
            return;
        }

        if (SelectedTabIndex == 4) // Tab: Linked ingredients
        {
            await DeclarationSetLinkedIngredientsViewModel.OnInitialized();
        }
        else if (SelectedTabIndex == 1 && Entity.Parameters.EntityIds != Entity.InitialParameters.EntityIds)
        {
            CreateDeclarationIngredientsGridContext();
        }
    }

    private void UndoChangesForDeclarationCategories()
    {
        // The list is refilled with clones of the initial items, so later edits do not change the
        // stored snapshot. The grid is then refreshed to show the restored rows.
        Entity.DeclarationCategories.Clear();
        Entity.DeclarationCategories.AddRange(Entity.InitialDeclarationCategories.Select(x => x.Clone()));
        RefreshDeclarationCategories();
    }

    private void UndoChangesForDeclarationIngredients()
    {
        Entity.DeclarationIngredients.Clear();
        Entity.DeclarationIngredients.AddRange(Entity.InitialDeclarationIngredients.Select(x => x.Clone()));
        RefreshDeclarationIngredients();
    }

    private void UndoChangesForAddenda()
    {
        // Addenda are replaced by a clone of the initial addenda. No grid refresh follows here.
        Entity.Addenda.Clear();
        Entity.Addenda = Entity.InitialAddenda.Clone();
    }

    private void UndoChangesForParameters()
    {
        // The parameter ids are reset the same way, using a clone of the initial id list.
        Entity.Parameters.EntityIds.Clear();
        Entity.Parameters.EntityIds = Entity.InitialParameters.EntityIds.Clone();
    }

    #endregion

    #region Privates

    /// <summary>
    /// Saves all changes made to DeclarationCategories by directly calling the API function to save all DeclarationCategories
    /// with changes without checking the IsDirty state for the DeclarationSet.
    /// Neccesary because handling changes to DeclarationCategories for a new declarationset triggers a newly created DeclarationSet
    /// to be saved since any items in a collection is saved with their parent DeclarationSet.
    /// </summary>
    private async Task SaveDeclarationCategoriesWithChanges()
    {
        // Does nothing without an entity, without update access, or when no category has changes.
        // The wait cursor from the using block is released even if the call throws.
        if (Entity == null) return;
        if (HasAccessUpdate == false) return;
        if (Entity.GetDeclarationCategoriesWithChanges().Any())
        {
            using (WaitCursor.CreateWaitCursor())
            {
                await ExecuteFunction(ApiFunction.SaveDeclarationCategoriesWithChanges);
            }
        }
    }

    /// <summary>
    /// Saves all changes made to DeclarationIngredients by directly calling the API function to save all DeclarationIngredients
    /// with changes without checking the IsDirty state for the DeclarationSet.
    /// Neccesary because handling changes to DeclarationIngredients for a new declarationset triggers a newly created DeclarationSet
    /// to be saved since any items in a collection is saved with their parent DeclarationSet.
    /// </summary>
    private async Task SaveDeclarationIngredientsWithChanges()
    {
        // Uses the same guards and wait cursor as the category save, calling the ingredients API
        // function.
        if (Entity == null) return;
        if (HasAccessUpdate == false) return;
        if (Entity.GetDeclarationIngredientsWithChanges().Any())
        {
            using (WaitCursor.CreateWaitCursor())
            {
                await ExecuteFunction(ApiFunction.SaveDeclarationIngredientsWithChanges);
            }
        }
    }

    #endregion
}
