/*
 * Sets up the addenda grid and the commands that edit the categories, allergens and origins of a
 * declaration ingredient row. Each Select method opens a multi-select dialog with the row's
 * current ids preselected, and on confirmation passes the chosen ids to the matching Set method.
 * Clear methods pass an empty set, so the same Set method removes every id. Set methods change the
 * row's id list in place by difference, then raise a change notice for the row's display text. For
 * allergens and origins, the dialog is refused if any current item is blocked by security.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.ListObjects;
using AutoMapper;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Interfaces;

namespace Bestmix.Frontend.ViewModels.Management.Labels;

public partial class DeclarationSetEditViewModel : EditViewModelBase<DeclarationSet>, IHasTabIndexValidation
{
    /// <summary>
    /// Builds the grid context for the entity's addenda and stores it in AddendaGridContext. The
    /// menu command below reads that property, so the assignment at the end is what makes the
    /// delete command work.
    /// </summary>
    public void CreateAddendaGridContext()
    {
        var contextAddenda = new NorrorelGridContext<AddendaValue>();
        // The code column is read-only; only the display option is chosen from a lookup of all
        // AddendaDisplayOption values.
        contextAddenda.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Library.Code).WithIsEditable(false);
        contextAddenda.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Library.DescriptionText).WithIsLabelTextBound(true);
        contextAddenda.AddFieldEnumLookup<AddendaValue, AddendaDisplayOption>(
            BestmixToken.Field_DisplayOption,
            x => x.DisplayOption,
            NorrorelEnum.GetAll<AddendaDisplayOption>());
            
        // The remove command is enabled only while a grid row is selected, is also bound to the
        // Delete key, and is gated by HasAccessRead.
        contextAddenda.ContextMenuItems = new NorrorelMenuItemCollection
        {
            new NorrorelMenuButton(
                BestmixToken.MsgBox_RemoveSelectedLibraryItemsTitle, 
                NorrorelImage.Delete, 
                CommandBuilder.CreateAsync(RemoveTextLibrary, () => AddendaGridContext.SelectedItem != null,  Key.Delete)
                , () => HasAccessRead
            )
        };
        
        // Given as a lambda, so the grid reads Entity.Addenda each time it asks for items rather
        // than keeping the list from setup time.
        contextAddenda.DynamicItems = () => Entity.Addenda;
        AddendaGridContext = contextAddenda;
    }

    /// <summary>
    /// Returns a decoration that sets only the background colour.
    /// </summary>
    private NorrorelGridCellDecoration ApplyDecoration<T>(RowCellValue<T> x, NorrorelColor color)
    {
        return new NorrorelGridCellDecoration { BackgroundColor = color };
    }

    /// <summary>
    /// The argument arrives as object from the command; anything other than a
    /// DeclarationIngredientRow is ignored.
    /// </summary>
    private async Task SelectCategories(object declarationIngredientRow)
    {
        if (declarationIngredientRow is DeclarationIngredientRow row)
        {
            var filterCategories = new NorrorelFilter<ListDeclarationCategory>();
            filterCategories.AddFilterField(NorrorelBooleanOperator.And, x => x.DeclarationSetId, NorrorelFilterOperator.Eq, Entity.Id);
            // The category type follows the row type: a Regular row gets regular categories, and
            // any other row type gets additive-function categories. The list is also limited to
            // categories of the current declaration set.
            filterCategories.AddFilterField(NorrorelBooleanOperator.And, x => x.TypeName, NorrorelFilterOperator.Eq, row.Type == DeclarationIngredientType.Regular.Name ? DeclarationCategoryType.Regular.Name : DeclarationCategoryType.AdditiveFunction.Name);
            // The row's current category ids are passed in so the dialog opens with them
            // preselected.
            var dlg = new SelectFromListDialogViewModel<ListDeclarationCategory>(true, filterCategories, null, null, null, null, null, row.Categories.EntityIds, "Description");

            await Dispatcher.CurrentDispatcher.InvokeAsync(async () =>
            {
                // Ids are applied only when the dialog returns true; cancelling leaves the row
                // unchanged.
                if (await DialogProvider.ShowDialog(dlg, this))
                    SetCategories(row, dlg.SelectedItems.Select(x => x.Id));
            });
        }
    }

    private Task ClearCategories(object declarationIngredientRow)
    {
        if (declarationIngredientRow is DeclarationIngredientRow row)
        {
            SetCategories(row, Enumerable.Empty<int>());
        }
        return Task.CompletedTask;
    }
    
    private async Task SelectAllergens(object declarationIngredientRow)
    {
        if (declarationIngredientRow is DeclarationIngredientRow row)
        {
            // If any current allergen is blocked by security, the whole selection is refused with
            // a message, so the user cannot replace items they cannot see.
            if (row.Allergens.ListObjects.Any(x => x.BlockedBySecurity))
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.UILabel_AllergenNoAccessRights, BestmixToken.UILabel_AllergenSelection);
            }
            else
            {
                // Unlike categories, allergens are offered unfiltered.
                var dlg = new SelectFromListDialogViewModel<ListAllergen>(true, new NorrorelFilter<ListAllergen>(), null, null, null, null, null, row.Allergens.EntityIds, "Description");

                await Dispatcher.CurrentDispatcher.InvokeAsync(async () =>
                {
                    if (await DialogProvider.ShowDialog(dlg, this))
                        SetAllergens(row, dlg.SelectedItems.Select(x => x.Id));
                });
            }
        }
    }

    private Task ClearAllergens(object declarationIngredientRow)
    {
        if (declarationIngredientRow is DeclarationIngredientRow row)
        {
            SetAllergens(row, Enumerable.Empty<int>());
        }
        return Task.CompletedTask;
    }

    private void SetCategories(DeclarationIngredientRow row, IEnumerable<int> categoryIds)
    {
        // Both lists are materialised with ToList before EntityIds is changed, because the lambdas
        // read EntityIds and lazy evaluation would see the list part-way through the change.
        // Example: current [1,2,3] and chosen [2,4] give toAdd [4] and toRemove [1,3], so the
        // result is [2,4].
        var toAdd = categoryIds.Where(x => !row.Categories.EntityIds.Contains(x)).ToList();
        var toRemove = row.Categories.EntityIds.Where(x => !categoryIds.Contains(x)).ToList();

        row.Categories.EntityIds.AddRange(toAdd);
        row.Categories.EntityIds.RemoveRange(toRemove);
        // Changing the id list alone does not refresh the shown text, so the display property is
        // notified by name.
        row.NotifyOfPropertyChange(nameof(DeclarationIngredientRow.CategoriesDisplayValue));
    }

    private void SetAllergens(DeclarationIngredientRow row, IEnumerable<int> allergenIds)
    {
        var toAdd = allergenIds.Where(x => !row.Allergens.EntityIds.Contains(x)).ToList();
        var toRemove = row.Allergens.EntityIds.Where(x => !allergenIds.Contains(x)).ToList();

        row.Allergens.EntityIds.AddRange(toAdd);
        row.Allergens.EntityIds.RemoveRange(toRemove);
        row.NotifyOfPropertyChange(nameof(DeclarationIngredientRow.AllergensDisplayValue));

    }

    private async Task SelectOrigins(object declarationIngredientRow)
    {
        if (declarationIngredientRow is DeclarationIngredientRow row)
        {
            // Same security guard as allergens: one blocked origin stops the dialog from opening.
            if (row.Origins.ListObjects.Any(x => x.BlockedBySecurity))
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.UILabel_OriginsNoAccessRights, BestmixToken.UILabel_OriginSelection);
            }
            else
            {
                var dlg = new SelectFromListDialogViewModel<ListOrigin>(true, new NorrorelFilter<ListOrigin>(), null, null, null, null, null, row.Origins.EntityIds, "Description");

                await Dispatcher.CurrentDispatcher.InvokeAsync(async () =>
                {
                    if (await DialogProvider.ShowDialog(dlg, this))
                        SetOrigins(row, dlg.SelectedItems.Select(x => x.Id));
                });
            }
        }
    }

    private Task ClearOrigins(object declarationIngredientRow)
    {
        if (declarationIngredientRow is DeclarationIngredientRow row)
        {
            SetOrigins(row, Enumerable.Empty<int>());
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// Uses the same difference update as SetCategories. With an empty originIds, toAdd is empty
    /// and every current id is removed.
    /// </summary>
    private void SetOrigins(DeclarationIngredientRow row, IEnumerable<int> originIds)
    {
        var toAdd = originIds.Where(x => !row.Origins.EntityIds.Contains(x)).ToList();
        var toRemove = row.Origins.EntityIds.Where(x => !originIds.Contains(x)).ToList();

        row.Origins.EntityIds.AddRange(toAdd);
        row.Origins.EntityIds.RemoveRange(toRemove);
        row.NotifyOfPropertyChange(nameof(DeclarationIngredientRow.OriginsDisplayValue));

    }
}
