/*
 * Builds and drives the declaration composition grid of a recipe. The grid has one row per
 * total-composition row, excluding product-only materials, for the selected declaration set, with
 * columns for the amounts, the declared ingredient or category, the declare-as choice and the
 * percentage calculation. Choosing a declaration set clears the cached ingredient list and
 * reloads. The reload rebuilds the rows from the total composition, reusing the values stored for
 * the set by domain key, then hides the sub-rows of base rows declared as ingredient and fetches
 * declaration data for ingredient rows from a server function. Edits made through dialogs or
 * lookups mark the row and flag the recipe declaration as dirty.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Trackers.Formula;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using Bestmix.Domain.DomainInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.Frontend.Interfaces.Dialog;


namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public partial class RecipeDeclarationViewModel : FormulaDeclarationViewModelBase<Recipe>
{
    /// <summary>
    /// Columns are added in display order, ending with the editable declaration, declare-as,
    /// calculation and method columns. Rows are read through a delegate, so replacing
    /// VisualRowsPerDeclarationSet changes what the grid shows on its next refresh.
    /// </summary>
    private NorrorelGridContext<RecipeDeclarationCompositionValue> CreateDeclarationCompositionGridContext()
    {
        NorrorelGridContext<RecipeDeclarationCompositionValue> gridContext = new NorrorelGridContext<RecipeDeclarationCompositionValue>();
            gridContext.AddFieldImageLabel(NorrorelTranslateToken.Field_Code, x => x.Material.Code, x => x.Image);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.CompositionValue.MaterialDescription);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Material.ExtendedDescriptionText)
                        .WithIsVisible(false);
            gridContext.AddFieldLabel(BestmixToken.Field_Site, x => x.Site.DescriptionOrNoDescription);
            gridContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer.DescriptionOrNoDescription);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Version, x => x.Version);

            // The status column is added only when recipe statuses or general statuses are enabled
            // in these settings, and even then it starts hidden.
            var settings = new ApplicationSettings(ClientContext);

            if (settings.UseRecipeStatuses || settings.UseStatuses)
            {
                gridContext.AddFieldLabel(BestmixToken.Field_Status, x => x.Status).WithIsVisible(false);
            }

            // The caption token and decimal count come from the recipe edit controller, so both
            // amount columns follow its percentage-or-batch mode and composition precision.
            gridContext.AddFieldNumeric(
                        RecipeEditViewModel.Controller.TranslatedEnumHelper.FieldPercOrBatchToken,
                        x => x.CompositionValue.VisualAmountPercentageMainFE,
                        false,
                        RecipeEditViewModel.Controller.CompositionDecimals);
            gridContext.AddFieldNumeric(
                        RecipeEditViewModel.Controller.TranslatedEnumHelper.FieldPercEvaporatedOrBatchToken,
                        x => x.CompositionValue.VisualAmountPercentageEvaporatedMain,
                        false,
                        RecipeEditViewModel.Controller.CompositionDecimals);
        // The column is not read-only but is bound one way, so its value changes only through
        // EditDeclaration. CanExecuteEditDeclaration decides per row whether the button can run.
        gridContext.AddFieldCommandEdit(
                    BestmixToken.Field_DeclarationIngredientOrCategory, x => x.DeclarationIngredientOrCategoryDisplayValue,
                    CommandBuilder.CreateAsync(EditDeclaration, CanExecuteEditDeclaration),
                    isReadonly: false)
                .WithDynamicCommandButtonImage<RecipeDeclarationCompositionValue>(x => x.DeclarationIngredientOrCategoryImage)
                .WithDynamicTooltipBindingPath<RecipeDeclarationCompositionValue>(x => x.DeclarationIngredientOrCategoryDisplayValue)
                .WithApplyRichTextStyle(NorrorelTextStyle.Bold)
                .WithIsOneWayBinding(true);

        // Picking or clearing a value calls DeclareAsWasSelected with the row and the chosen item,
        // which is null after the clear button. IsDeclareAsReadonly locks the cell per row.
        gridContext.AddFieldEnumLookup(BestmixToken.Field_DeclareAs, x => x.DeclareAs, RecipeDeclarationDeclareAs.GetAll(), DeclareAsWasSelected, isReadonly: false)
                    .WithShowClearButton(true)
                    .WithDynamicIsReadonly<RecipeDeclarationCompositionValue>(x => x.IsDeclareAsReadonly);

        gridContext.AddFieldEnumLookup(BestmixToken.Field_CalculationOfPercentage, x => x.CalculationOfPercentage,
                        RecipeDeclarationCalculationOfPercentage.GetAll(),
                        CalculationOfPercentageChanged,
                        isReadonly: false)
                    .WithDynamicIsReadonly<RecipeDeclarationCompositionValue>(x => x.IsCalculationOfPercentageReadonly);

        // The replace action reads gridContext.SelectedItems when it runs, so it acts on the
        // selection at that moment, not at build time.
        gridContext.AddFieldLabel(BestmixToken.Field_Method, x => x.DeclarationMethodDescription)
                   .OnColumnReplaceValues = x => DeclarationMethodReplace(x, gridContext.SelectedItems);

        // Both are delegates rather than snapshots, so the grid re-reads the current rows and
        // filter each time it asks for them.
        gridContext.DynamicItems = () => VisualRowsPerDeclarationSet;

        gridContext.DynamicFixedFilter = () => DeclarationCompositionFilter;

        gridContext.IsHierarchical = true;
        gridContext.ShowAutoFilterRow = false;
        gridContext.ShowEditorButtonsAlways = true;
        // The column layout is stored and restored under this user-setting key.
        gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Recipe_RecipeDeclarationCompositionGrid);
        
        return gridContext;
    }

    private async Task DeclarationSetWasSelected(ListDeclarationSet selectedDeclarationSet)
    {
        // The cached ingredient list belongs to the previous set. Clearing it makes the next
        // selection dialog fetch the list for the new set.
        _prefetchedDeclarationIngredients = null;
        SelectedDeclarationSet = selectedDeclarationSet;
        await LoadRecipeDeclaration();
    }

    private static bool CanExecuteEditDeclaration(object row)
    {
        // Rows that are not recipe base rows are always editable, and base rows only once a
        // declare-as value is set. Any object that is not a composition row gives false.
        return row is RecipeDeclarationCompositionValue declarationRow && (!declarationRow.IsRecipeBaseRow || declarationRow.DeclareAsName.IsNotNullOrEmpty());
    }

    private async Task EditDeclaration(object row)
    {
        // The direct cast relies on CanExecuteEditDeclaration having already rejected anything
        // that is not a composition row.
        var declarationCompositionValue = (RecipeDeclarationCompositionValue)row;

        // Rows that allow ingredient selection get the selection dialog, and all others get the
        // overwrite dialog. The selection path yields null when the set has no ingredients, and
        // then no dialog opens.
        var dialog = declarationCompositionValue.CanSelectDeclarationIngredient
            ? await GetDialogForDeclarationIngredientSelection(declarationCompositionValue, declarationCompositionValue.CompositionValue.MaterialDescription)
            : new OverwriteDeclarationDialogViewModel(declarationCompositionValue, SelectedDeclarationSet, declarationCompositionValue.CompositionValue.MaterialDescription) as IDialogWrappable;

        if (dialog != null)
        {
            await Dispatcher.CurrentDispatcher.InvokeAsync(async () =>
            {
                // The row is marked as changed only when the dialog is confirmed, not when it is
                // cancelled.
                if (await DialogProvider.ShowDialog(dialog, this))
                {
                    MarkDeclarationChanges(declarationCompositionValue);
                }
            });
        }
    }

    /// <summary>
    /// Raises change notifications for the display and method columns so the grid redraws them,
    /// then flags the recipe declaration as dirty.
    /// </summary>
    private void NotifyDeclarationChanges(RecipeDeclarationCompositionValue declarationCompositionValue)
    {
        declarationCompositionValue.NotifyOfPropertyChange(nameof(RecipeDeclarationCompositionValue.DeclarationIngredientOrCategoryDisplayValue));
        declarationCompositionValue.NotifyOfPropertyChange(nameof(RecipeDeclarationCompositionValue.DeclarationMethodDescription));

        Entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.RecipeDeclaration);
    }

    private async Task<SelectDeclarationIngredientDialogViewModel> GetDialogForDeclarationIngredientSelection( IHasDeclarationValues declarationCompositionValue, string materialDescription = null)
    {
        // The list is fetched once per declaration set and reused for later dialogs until
        // DeclarationSetWasSelected clears it. SelectedDeclarationSet must not be null at this
        // point.
        if (_prefetchedDeclarationIngredients == null)
        {
            var declarationIngredients = await ApiClient.GetListObjects<ListDeclarationIngredient>(ApiFilter.ForField(nameof(ListDeclarationIngredient.DeclarationSetId), SelectedDeclarationSet.Id));
            // For an empty set the user gets an information message and null is returned. The
            // cache stays null, so the next call queries the server again.
            if (!declarationIngredients.Any())
            {
                 await Task.Run(() => DialogProvider.ShowMessageBox(this,
                     BestmixToken.MsgBox_ThereAreNoDeclarationIngredientsInDeclarationSet.WithParams(SelectedDeclarationSet.Code, SelectedDeclarationSet.DescriptionOrNoDescription),
                     BestmixDomainType.DeclarationSet.DisplayToken, MsgBoxButton.Ok, MsgBoxImage.Information));
                return null;
            }

            _prefetchedDeclarationIngredients = declarationIngredients;
        }

        return new SelectDeclarationIngredientDialogViewModel(declarationCompositionValue, SelectedDeclarationSet.Id, _prefetchedDeclarationIngredients, materialDescription);
    }

    private async Task DeclareAsWasSelected(RecipeDeclarationCompositionValue declarationCompositionValue, RecipeDeclarationDeclareAs declareAs)
    {
        // A call that arrives while another is still running returns at once, so nested changes to
        // the same lookup are not processed twice.
        if (_isDeclareAsModified)
            return;

        _isDeclareAsModified = true;

        // A non-null choice counts only if the required ingredient selection succeeds. Declaring
        // as Ingredient clears the calculation method, and any other choice sets NoRecalculation.
        // For a base row, its sub-rows are hidden for Ingredient and shown otherwise.
        if (declareAs != null)
        {
            if (await OpenRequiredDeclarationIngredientSelection(declarationCompositionValue))
            {
                bool isIngredient = declareAs.Name == RecipeDeclarationDeclareAs.Ingredient.Name;

                declarationCompositionValue.CalculationOfPercentageName = isIngredient ? null : RecipeDeclarationCalculationOfPercentage.NoRecalculation.Name;

                if (declarationCompositionValue.IsRecipeBaseRow)
                {
                    SetVisibilityForRow(declarationCompositionValue, isIngredient);
                    DeclarationCompositionGridContext.RefreshData();
                }
            }
            else
            {
                // A cancelled or impossible selection restores the previous declare-as value.
                declarationCompositionValue.DeclareAsName = declarationCompositionValue.OldDeclareAsName;
            }
        }
        else
        {
            // Clearing the choice also drops the calculation method and the selected ingredient,
            // and shows any sub-rows of a base row again.
            declarationCompositionValue.CalculationOfPercentageName = null;
            declarationCompositionValue.DeclarationIngredientId = null;

            if (declarationCompositionValue.IsRecipeBaseRow)
            {
                SetVisibilityForRow(declarationCompositionValue, isHidden: false);
                DeclarationCompositionGridContext.RefreshData();
            }
        }

        // This runs on every path, including the restore after a cancelled selection.
        MarkDeclarationChanges(declarationCompositionValue);

        declarationCompositionValue.NotifyOfPropertyChange(nameof(RecipeDeclarationCompositionValue.DeclarationIngredientOrCategoryDisplayValue));

        Entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.RecipeDeclaration);

        _isDeclareAsModified = false;
    }

    /// <summary>
    /// Only the dirty flag is set here; the grid binding stores the chosen value on the row.
    /// </summary>
    private Task CalculationOfPercentageChanged(RecipeDeclarationCompositionValue declarationCompositionValue, RecipeDeclarationCalculationOfPercentage calculationOfPercentage)
    {
        Entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.RecipeDeclaration);

        return Task.CompletedTask;
    }

    private async Task<bool> OpenRequiredDeclarationIngredientSelection(RecipeDeclarationCompositionValue declarationCompositionValue)
    {
        // The dialog is forced only the first time a row gets a declare-as value. Rows that
        // already had one keep their ingredient and pass.
        if (declarationCompositionValue.OldDeclareAsName != null)
            return true;

        // The result stays false when the set has no ingredients or the dialog is cancelled.
        bool result = false;

        var dialog = await GetDialogForDeclarationIngredientSelection(declarationCompositionValue, declarationCompositionValue.CompositionValue.MaterialDescription);
        if (dialog != null)
        {
            await Dispatcher.CurrentDispatcher.InvokeAsync(async () =>
            {
                result = await DialogProvider.ShowDialog(dialog, this);
            });
        }

        return result;
    }

    private async Task LoadRecipeDeclaration()
    {
        // The tree's expanded state is saved before the rows are rebuilt and restored after, so
        // replacing the row list does not collapse the user's tree.
        DeclarationCompositionGridContext?.SaveNodeState();

        SynchronizeDeclarationComposition();

        DeclarationCompositionGridContext?.RestoreNodeState();

        HideRowsWhenDeclareAsIngredient();

        await LoadDeclarationSetData();

        // Set data is loaded before the view-mode setting is applied.
        await ApplyViewModeUserSetting();

        NotifyOfPropertyChange(nameof(IsMultiLevelFormula));
    }

    private void SynchronizeDeclarationComposition()
    {
        var totalComposition = RecipeEditViewModel.FormulaCompositionViewModel.FormulaTotalCompositionControl.Composition;

        var visualComposition = new List<RecipeDeclarationCompositionValue>();

        // With no stored settings for the selected set, previousValues is null and every row below
        // is created new.
        var declarationValues = Entity.RecipeDeclarationSettings.FirstOrDefault(x => x.DeclarationSetId == SelectedDeclarationSet?.Id);

        // Domain keys must be unique within the stored values, because ToDictionary throws on
        // duplicates.
        var previousValues = declarationValues?.RecipeDeclarationCompositionValues.ToDictionary(x => x.DomainKey);

        foreach (CompositionRow totalCompositionRow in totalComposition.Where(x => !x.IsProductOnlyMaterial))
        {
            var parent = totalCompositionRow.GetParent(totalComposition);
            // The key combines the row with its parent, so the same material under two different
            // parents gives two separate stored values.
            var key = totalCompositionRow.GetKey(parent);

            // Comparing with true also covers a null dictionary, which counts as no match. A match
            // keeps the user's declaration settings and only refreshes the composition, image,
            // tree keys and description.
            if (previousValues?.TryGetValue(key, out var previousValue) == true)
            {
                previousValue.CompositionValue = totalCompositionRow.CompositionValue;
                previousValue.Image = totalCompositionRow.Image;
                previousValue.HierarchicalKey = totalCompositionRow.HierarchicalKey;
                previousValue.ParentHierarchicalKey = totalCompositionRow.ParentHierarchicalKey;
                previousValue.MaterialDescription = totalCompositionRow.CompositionValue.MaterialDescription;
            }
            else
            {
                previousValue = new RecipeDeclarationCompositionValue(totalCompositionRow.GetOriginalMaterialId(),
                    totalCompositionRow.MaterialTypeName,
                    totalCompositionRow,
                    totalCompositionRow.CompositionValue,
                    totalCompositionRow.Image,
                    parent);
            }

            visualComposition.Add(previousValue);
        }

        // Stored values whose key no longer appears in the total composition are left out of the
        // new list.
        VisualRowsPerDeclarationSet = visualComposition;
    }

    private async Task LoadDeclarationSetData()
    {
        // Only rows whose material type is Ingredient take part in the server call and the
        // clean-up below.
        var ingredientRows = VisualRowsPerDeclarationSet.Where(x => x.MaterialTypeName == BestmixDomainType.Ingredient.Name)
                                                        .ToList();


        if (SelectedDeclarationSet != null)
        {            
            // The function receives the set id and the ingredient row ids, and returns JSON that
            // is read as a dictionary from row id to that row's declaration values.
            var declarationsPerRecipeDeclarationCompositionValueIds = ((await ExecuteFunction(ApiFunction.RecipeLoadDeclarationSetData,
                                                            new Recipe(),
                                                            new FunctionArgument()
                                                                .WithInt(SelectedDeclarationSet.Id)
                                                                .WithIntList(ingredientRows.Select(x => x.Id)))).Result.Json).FromJson<Dictionary<int, List<IngredientDeclarationValue>>>();

            foreach (var declarationValue in ingredientRows)
            {
                // Rows missing from the result keep whatever declaration values they already had.
                if (declarationsPerRecipeDeclarationCompositionValueIds.TryGetValue(declarationValue.Id, out var ingredientDeclarationValues))
                {
                    declarationValue.IngredientDeclarationValues = ingredientDeclarationValues;
                }

                // A row whose declare-as cell is read-only cannot hold a declare-as or calculation
                // choice, so both are cleared.
                if (declarationValue.IsDeclareAsReadonly)
                {
                    declarationValue.DeclareAsName = null;
                    declarationValue.CalculationOfPercentageName = null;
                }
            }
        }
        else
        {
            // Without a set the grid has no rows, and the grid context is dropped.
            VisualRowsPerDeclarationSet = [];
            DeclarationCompositionGridContext = null;
        }
    }

    private void HideRowsWhenDeclareAsIngredient()
    {
        // Each base row declared as Ingredient has its sub-rows hidden, and their declaration
        // values are cleared by SetVisibilityForRow.
        foreach (var visibleRow in VisualRowsPerDeclarationSet.Where(x => x.IsRecipeBaseRow
                                                                          && x.DeclareAsName == RecipeDeclarationDeclareAs.Ingredient.Name))
        {
            SetVisibilityForRow(visibleRow, isHidden: true);
        }

        DeclarationCompositionGridContext?.RefreshData();
    }


    private void SetVisibilityForRow(RecipeDeclarationCompositionValue row, bool isHidden)
    {
        // The rows directly under this base row in the tree are hidden or shown; nested base rows
        // pass the change on to their own sub-rows below.
        foreach (var sameRow in VisualRowsPerDeclarationSet.Where(x => x.ParentHierarchicalKey == row.HierarchicalKey))
        {
            // Hiding a row clears its overwritten values, calculation method, ingredient and
            // declare-as value. Showing a row leaves these unchanged.
            sameRow.IsHidden = isHidden;

            if (isHidden)
            {
                sameRow.OverwrittenDeclarationValues = null;
                sameRow.CalculationOfPercentageName = null;
                sameRow.DeclarationIngredientId = null;
                sameRow.DeclareAsName = null;
            }

            // Example: base row A contains base row B declared as Ingredient. Showing A passes
            // false for A's children, so B becomes visible, but B's own sub-rows get true | false,
            // which is true, and they stay hidden.
            if (sameRow.IsRecipeBaseRow)
            {
                // The non-short-circuit | hides a nested base row's own sub-rows when it is itself
                // declared as an ingredient or when it is being hidden.
                SetVisibilityForRow(sameRow, sameRow.DeclareAsName == RecipeDeclarationDeclareAs.Ingredient.Name | isHidden);
            }
        }
    }
}
