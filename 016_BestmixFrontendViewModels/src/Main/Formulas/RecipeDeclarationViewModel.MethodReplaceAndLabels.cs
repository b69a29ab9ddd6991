/*
 * Keeps the recipe's per-declaration-set composition edits in sync, runs a dialog-driven bulk
 * replace of declaration methods on ingredient rows, and backs the recipe labels grid.
 * MarkDeclarationChanges attaches a changed row to the Entity.RecipeDeclarationSettings entry of
 * SelectedDeclarationSet, or detaches an unchanged one. DeclarationMethodReplace calls it for
 * every row its dialog callback processes. For labels, InitializeRecipeLabels builds the grid
 * context and then loads the list. The grid reads RecipeLabels through a delegate, so a reload
 * only has to replace that property. The empty-state callback resolves to one fixed state.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Dialog;
using Norrorel.Framework.Frontend.Classes.EmptyStatesView;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Ingredients;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.Replace;
using Bestmix.Reporting.Helpers;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Dynamic.Core.Exceptions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;
#pragma warning disable SA1402
#pragma warning disable SA1649

public partial class RecipeDeclarationViewModel : FormulaDeclarationViewModelBase<Recipe>
{
    /// <summary>
    /// HasChanges picks the branch: true adds the row to the selected set's entry, creating the
    /// entry if needed; false detaches it. When this method empties an entry, it deletes the entry.
    /// </summary>
    private void MarkDeclarationChanges(RecipeDeclarationCompositionValue row)
    {
        if (row.HasChanges)
        {
            var recipeDeclarationValue = Entity
                .RecipeDeclarationSettings
                .FirstOrDefault(x => x.DeclarationSetId == SelectedDeclarationSet.Id);

            if (recipeDeclarationValue != null)
            {
                // The Contains check keeps a row that is marked repeatedly from being added twice
                // to the same entry.
                if (!recipeDeclarationValue.RecipeDeclarationCompositionValues.Contains(row))
                {
                    recipeDeclarationValue.RecipeDeclarationCompositionValues.Add(row);
                }
            }
            else
            {
                // There is no entry yet for the selected declaration set, so one is created
                // holding just this row and registered on the entity.
                recipeDeclarationValue = new RecipeDeclarationValue(SelectedDeclarationSet.Id);
                recipeDeclarationValue.RecipeDeclarationCompositionValues.Add(row);
                Entity.RecipeDeclarationSettings.Add(recipeDeclarationValue);
            }
        }
        else
        {
            var recipeDeclarationValue = Entity
                .RecipeDeclarationSettings
                .FirstOrDefault(x => x.DeclarationSetId == SelectedDeclarationSet.Id);

            if (recipeDeclarationValue != null)
            {
                // This branch runs when the row no longer has changes, for example after an edit
                // is reverted, so it stops being stored as an override.
                recipeDeclarationValue.RecipeDeclarationCompositionValues.Remove(row);

                // Removing the last row also drops the now-empty entry.
                if (!recipeDeclarationValue.RecipeDeclarationCompositionValues.Any())
                {
                    Entity
                        .RecipeDeclarationSettings
                        .Remove(recipeDeclarationValue);
                }
            }
        }

        // Both branches notify, so the view refreshes whether the row was attached or detached.
        NotifyDeclarationChanges(row);
    }

    private NorrorelGridControlEmptyStatesManager GetRecipeDeclarationEmptyStateManager()
    {
        // Only one possible state is registered, and the callback below always selects it.
        return new NorrorelGridControlEmptyStatesManager
        {
            ViewSize = default(EEmptyStatesViewSize),
            DetermineCurrentState = DetermineCurrentRecipeDeclarationStateCallback,
            PossibleStates =
            {
                {
                    RecipeDeclarationEmptyState.NeedToCreateSelectionInSettings.Name,
                    new EmptyStateViewDto
                    {
                        EmptyState = NorrorelViewEmptyState.Empty,
                        Image = RecipeDeclarationEmptyState.NeedToCreateSelectionInSettings.Image,
                        Title = RecipeDeclarationEmptyState.NeedToCreateSelectionInSettings.TranslateToken,
                    }
                },
            },
        };
    }

    private void DetermineCurrentRecipeDeclarationStateCallback(INorrorelGridContext ctx, bool gridFiltersActive)
    {
        // The NeedToCreateSelectionInSettings state is chosen regardless of gridFiltersActive or
        // the grid contents.
        ctx.EmptyStatesManager.CurrentState = ctx.EmptyStatesManager.PossibleStates.GetValueForKey(RecipeDeclarationEmptyState.NeedToCreateSelectionInSettings.Name);
        // This is true only when a state was found and its EmptyState asks to hold. A null state
        // gives false.
        ctx.EmptyStatesManager.HoldCurrentState = ctx.EmptyStatesManager.CurrentState?.EmptyState.HoldCurrentState == true;
    }

    /// <summary>
    /// rows holds every grid row and selectedRows holds the user's selection. The dialog decides
    /// which of the two the replacement works on.
    /// </summary>
    private async Task DeclarationMethodReplace(IList rows, IReadOnlyCollection<IHasDeclarationValues> selectedRows)
    {
        // With null or no rows, no dialog is shown.
        if (rows is { Count: > 0 })
        {
            // The old-value choices are the methods actually in use, deduplicated by id. For
            // example, rows using A, A and B yield two entries, ordered by description.
            var availableDeclarationMethods = rows
                .Cast<IHasDeclarationValues>()
                .Where(x => x.DeclarationMethodId != null)
                .Select(x => x.DeclarationMethod)
                .OrderBy(x => x.DescriptionOrNoDescription)
                .Select(x => new IngredientDeclarationMethodDto(x.Id))
                .DistinctBy(x => x.DeclarationMethodId)
                .ToList();

            // An empty DTO stands for "no method". It is offered first only when some ingredient
            // row has no method.
            if (rows.Cast<IHasDeclarationValues>().Any(x => x.MaterialTypeName == BestmixDomainType.Ingredient.Name && x.DeclarationMethodId == null))
            {
                availableDeclarationMethods.Insert(0, new IngredientDeclarationMethodDto());
            }

            // New-value choices are limited to the methods of the selected declaration set.
            var listDeclarationMethods = ApiClient.ListObjectCache.Get<ListDeclarationMethod>().Where(x => x.DeclarationSetId == SelectedDeclarationSet.Id).ToList();
            var dialogViewModel = new ReplaceDeclarationMethodDialogViewModel(
                BestmixToken.Field_Method,
                inputFields =>
                {
                    var newDeclarationMethod = inputFields.NewValue as IngredientDeclarationMethodDto;

                    // In all-rows mode, rows already using the new method are skipped. Selected
                    // rows are taken as they are.
                    IEnumerable<IHasDeclarationValues> rowsToReplace = inputFields.NorrorelReplaceRowSelection == NorrorelReplaceRowSelection.SelectedRows
                        ? selectedRows
                        : rows.Cast<IHasDeclarationValues>().Where(r => r.DeclarationMethodId != newDeclarationMethod.DeclarationMethodId);

                    // Only plain ingredient rows qualify: no overwritten declaration values, no
                    // declare-as name, and no mixed declarations.
                    rowsToReplace = rowsToReplace.Where(x => x.MaterialTypeName == BestmixDomainType.Ingredient.Name
                        && x.OverwrittenDeclarationValues.IsNullOrEmpty()
                        && x.DeclareAsName == null
                        && !x.MixedDeclarations);

                    // ReplaceValueWith with an old value narrows the rows to those using that
                    // method. Otherwise every qualifying row is targeted.
                    if (inputFields.SelectedReplaceOptionName == NorrorelReplaceDialogOption.ReplaceValueWith.Name && inputFields.OldValue != null)
                    {
                        var oldDeclarationMethod = inputFields.OldValue as IngredientDeclarationMethodDto;
                        rowsToReplace = rowsToReplace.Where(r => r.DeclarationMethodId == oldDeclarationMethod.DeclarationMethodId);
                    }

                    // ToList materialises the lazy filters first. They read DeclarationMethodId,
                    // which this loop changes, so iterating them directly would re-evaluate
                    // against changed rows.
                    foreach (var row in rowsToReplace.ToList())
                    {
                        // The methods this row can take are the ones in its own
                        // IngredientDeclarationValues for the selected set, deduplicated by id.
                        var rowDeclarationMethods = row.IngredientDeclarationValues
                            .Where(x => x.DeclarationMethodId != null)
                            .Select(x => x.DeclarationMethod)
                            .Where(x => x.DeclarationSetId == SelectedDeclarationSet?.Id)
                            .DistinctBy(x => x.Id)
                            .OrderBy(x => x.DescriptionOrNoDescription)
                            .Select(x => new IngredientDeclarationMethodDto(x.Id))
                            .DistinctBy(x => x.DeclarationMethodId)
                            .ToList();

                        // The empty DTO is always allowed, so the new value can also be "no
                        // method".
                        rowDeclarationMethods.Insert(0, new IngredientDeclarationMethodDto());

                        // The new method is applied only if the row can take it. Otherwise the row
                        // keeps its method but is still marked below. This match relies on how
                        // IngredientDeclarationMethodDto compares.
                        if (rowDeclarationMethods.Contains(newDeclarationMethod))
                        {
                            row.DeclarationMethodId = newDeclarationMethod.DeclarationMethodId;
                        }

                        // Dispatch is by runtime type. Any row type other than the two cases
                        // throws NotImplementedException.
                        switch (row)
                        {
                            case RecipeDeclarationCompositionValue compositionValue:
                                MarkDeclarationChanges(compositionValue);
                                break;
                            case RecipeDeclarationConsolidatedCompositionRow consolidatedRow:
                                MarkDeclarationChanges(consolidatedRow);
                                break;
                            default:
                                throw new NotImplementedException($"Type: {row.GetType().Name} is not yet implemented for DeclarationMethodReplace");
                        }
                    }

                    // The callback does all its work synchronously and returns a completed task.
                    return Task.CompletedTask;
                },
                availableDeclarationMethods,
                listDeclarationMethods,
                true,
                selectedRows.Count,
                true);

            // The callback above runs only from inside this dialog.
            await DialogProvider.ShowDialog(dialogViewModel);
        }
    }

    #region Recipe labels

    private INorrorelGridContext _recipeLabelsGridContext;
    /// <summary>
    /// The setter raises PropertyChanged only when Equals reports a different value, so assigning
    /// the same context does nothing.
    /// </summary>
    public INorrorelGridContext RecipeLabelsGridContext
    {
        get => _recipeLabelsGridContext;
        private set
        {
            if (Equals(_recipeLabelsGridContext, value))
            {
                return;
            }

            _recipeLabelsGridContext = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(RecipeLabelsGridContext)));
        }
    }

    private IList<RecipeLabel> _recipeLabels;
    /// <summary>
    /// The list is replaced as a whole, never edited in place. The same Equals guard applies before
    /// the change notification.
    /// </summary>
    public IList<RecipeLabel> RecipeLabels
    {
        get => _recipeLabels;
        private set
        {
            if (Equals(_recipeLabels, value))
            {
                return;
            }

            _recipeLabels = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(RecipeLabels)));
        }
    }

    /// <summary>
    /// This fetches the labels again and assigns them, which refreshes the grid through the
    /// DynamicItems delegate.
    /// </summary>
    public async Task ReloadRecipeLabels()
    {
        RecipeLabels = await GetRecipeLabels();
    }

    private async Task InitializeRecipeLabels()
    {
        PreviousSelectedTabIndex = 3;
        // The context only reads RecipeLabels through a delegate, so it can exist before the first
        // load completes.
        RecipeLabelsGridContext = CreateRecipeLabelsGridContext();
        await ReloadRecipeLabels();
    }

    private async Task<List<RecipeLabel>> GetRecipeLabels()
    {
        // The dimension id is null when the recipe has no FormulaDimension.
        var recipeLabelsArg = new RecipeGetRecipeLabelsArg(Entity.Id, Entity.FormulaDimension?.DimensionId);

        // The function result's JSON payload is deserialised into the label list.
        return (await ExecuteFunction(ApiFunction.RecipeGetRecipeLabels, new Recipe(), recipeLabelsArg)).Result.Json.FromJson<List<RecipeLabel>>();
    }

    private INorrorelGridContext CreateRecipeLabelsGridContext()
    {
        var ctx = new NorrorelGridContext<RecipeLabel>();

        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);

        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.DescriptionText);

        // Extended description, creator and creation date start hidden.
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescriptionText)
           .WithIsVisible(false);

        ctx.AddFieldLabel(BestmixToken.Field_Site, x => x.Site.DescriptionOrNoDescription);

        ctx.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer.DescriptionOrNoDescription);

        ctx.AddFieldLabel(BestmixToken.Field_MainLanguage, x => x.Language.DescriptionOrNoDescription);

        ctx.AddFieldLabel(BestmixToken.UiLabel_LabelDefinition, x => x.LabelDefinition.DescriptionOrNoDescription);

        ctx.AddFieldLabel(BestmixToken.Field_ProductMaster, x => x.ProductMaster.DisplayValue);

        ctx.AddFieldLabel(NorrorelTranslateToken.Field_CreatedBy, x => x.CreatedByUserName)
           .WithIsVisible(false);

        ctx.AddFieldLabel(NorrorelTranslateToken.Field_CreatedOn, x => x.CreatedOn)
           .WithIsVisible(false);

        // A lambda, not a snapshot, so the grid sees the list assigned by the latest reload.
        ctx.DynamicItems = () => RecipeLabels;
        // Double-clicking a row does the same as the Edit menu item: it opens the preview.
        ctx.RowDoubleClicked = ShowLabelPreview;

        // Edit is bound to Enter and requires read access. Delete is bound to the Delete key and
        // requires update access.
        ctx.ContextMenuItems = new NorrorelMenuItemCollection
        {
            new NorrorelMenuButton(
                NorrorelTranslateToken.Button_Edit,
                NorrorelImage.Edit,
                CommandBuilder.CreateAsync(async () =>
                {
                    await ShowLabelPreview(ctx.SelectedItem);
                },
                    key: Key.Enter),
                () => HasAccessRead),
            new NorrorelMenuButton(
                NorrorelTranslateToken.Button_Delete,
                NorrorelImage.Delete,
                CommandBuilder.CreateAsync(async () =>
                {
                    // Delete gets all selected items, while Edit uses only the single
                    // SelectedItem.
                    await DeleteRecipeLabel(ctx.SelectedItems);
                },
                    key: Key.Delete),
                () => HasAccessUpdate),
        };

        // The grid layout is stored per user under this setting key.
        ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Recipe_RecipeDeclarationRecipeLabelsGrid);
        return ctx;
    }

    private async Task ShowLabelPreview(RecipeLabel recipeLabel)
    {
        // The helper is built from the API client, the application settings and the permissions,
        // including whether product-specification mode is active.
        var rawDataHelper = new LabelRawDataHelper(
            ApiClient,
            Permissions.IsProductSpecification(),
            ClientContext.ApplicationSettings,
            Permissions);

        // The label definition is rebuilt from the stored label, and the preview is shown as a
        // dialog owned by ParentViewModel.
        var convertedLabelDefinition = await rawDataHelper.ReconstructLabelDefinitionFromLabels(recipeLabel);
        var recipeLabelPreviewViewModel = new RecipeLabelPreviewViewModel(convertedLabelDefinition);

        await DialogProvider.ShowDialog(recipeLabelPreviewViewModel, ParentViewModel);
    }

    #endregion
}
