/*
 * Runs the declaration tab of the recipe editor. It builds the declaration-set grid, the view-mode
 * form and the per-set and consolidated composition grids, then loads the declaration sets that
 * the product master label definitions allow and loads the declaration. Picking a set in the set
 * grid goes to DeclarationSetWasSelected. The view mode chosen for each set is stored in user
 * settings as JSON keyed by set id. The consolidated mode gets its rows from a shared function fed
 * with the per-set rows. Edits made on a consolidated row are copied to its linked per-set rows,
 * and the formula is marked for a full recalculation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using System.Windows.Threading;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.User;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.Trackers.Formula;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Dialogs;
using Bestmix.Frontend.ViewModels.Helpers;
using Caliburn.Micro;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public partial class RecipeDeclarationViewModel : FormulaDeclarationViewModelBase<Recipe>
{
    /// <summary>
    /// Holds only the sets whose id appears on a used label definition row, sorted by description;
    /// the setter raises a change notification only when the new value differs by Equals.
    /// </summary>
    private IList<ListDeclarationSet> _declarationSets;
    public IList<ListDeclarationSet> DeclarationSets
    {
        get => _declarationSets;
        private set
        {
            if (Equals(_declarationSets, value))
            {
                return;
            }

            _declarationSets = value;
            OnPropertyChanged(nameof(DeclarationSets));
        }
    }

    private ListDeclarationSet _selectedDeclarationSet;
    public ListDeclarationSet SelectedDeclarationSet
    {
        get => _selectedDeclarationSet;
        private set
        {
            if (Equals(_selectedDeclarationSet, value))
            {
                return;
            }

            _selectedDeclarationSet = value;
            OnPropertyChanged(nameof(SelectedDeclarationSet));
        }
    }

    /// <summary>
    /// Per-set rows that feed the consolidated calculation in SetDeclarationViewMode and receive
    /// edits in MarkDeclarationChanges.
    /// </summary>
    private IList<RecipeDeclarationCompositionValue> _visualRowsPerDeclarationSet;
    public IList<RecipeDeclarationCompositionValue> VisualRowsPerDeclarationSet
    {
        get => _visualRowsPerDeclarationSet;
        private set
        {
            if (Equals(_visualRowsPerDeclarationSet, value))
            {
                return;
            }

            _visualRowsPerDeclarationSet = value;
            OnPropertyChanged(nameof(VisualRowsPerDeclarationSet));
        }
    }

    /// <summary>
    /// Waits for the settings tab to finish starting first. A blocked recipe stops here, before any
    /// grid context exists. The total composition is built at most once, guarded by
    /// _isRecipeDeclarationInitialized. The grid contexts must exist before
    /// GetAndSetDeclarationSets, because that method writes DeclarationSetGridContext.SelectedItem.
    /// </summary>
    private async Task InitializeRecipeDeclaration()
    {
        if (!_initializeSettingsTab.IsCompleted) await _initializeSettingsTab;
        if (HasBlockedRecipes())
        {
            IsBlocked = true;
            return;
        }

        IsBlocked = false;
        PreviousSelectedTabIndex = 1;
        if (!_isRecipeDeclarationInitialized)
        {
            if (RecipeEditViewModel.FormulaCompositionViewModel.FormulaTotalCompositionControl == null)
                await RecipeEditViewModel.FormulaCompositionViewModel.InitializeTotalComposition();
            _isRecipeDeclarationInitialized = true;
        }

        DeclarationSetGridContext = CreateDeclarationSetGridContext();
        DeclarationSetGridContext.WithEmptyStatesManager(GetRecipeDeclarationEmptyStateManager());
        SelectDeclarationViewModeFormContext = CreateDeclarationViewModeCompositionFormContext();
        DeclarationCompositionGridContext = CreateDeclarationCompositionGridContext();
        ConsolidatedDeclarationCompositionGridContext = CreateConsolidatedCompositionGridContext();

        await GetAndSetDeclarationSets();
        await LoadRecipeDeclaration();
    }

    /// <summary>
    /// The grid reads its rows through DynamicItems on each request, so assigning
    /// ConsolidatedCompositionRows later changes what it shows without rebuilding the context.
    /// </summary>
    private NorrorelGridContext<RecipeDeclarationConsolidatedCompositionRow> CreateConsolidatedCompositionGridContext()
    {
        NorrorelGridContext<RecipeDeclarationConsolidatedCompositionRow> ctx = new();
        ApplicationSettings applicationSettings = new(ClientContext);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Ingredient.Code);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.IngredientDescription);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Ingredient.ExtendedDescription).WithIsVisible(false);
        ctx.AddFieldLabel(BestmixToken.Field_Customer, x => x.Ingredient.Customer!.DescriptionOrNoDescription);
        // The status column is added only when the client uses statuses, and even then it starts
        // hidden.
        if (applicationSettings.UseStatuses)
        {
            ctx.AddFieldLabel(BestmixToken.Field_Status, x => x.Status).WithIsVisible(false);
        }

        ctx.AddFieldNumeric(BestmixToken.Field_Percentage, x => x.VisualPercentage, false, RecipeEditViewModel.Controller.CompositionDecimals);
        // The edit button on this column is enabled through CanExecuteEditConsolidatedDeclaration,
        // and its image and tooltip are taken from each row.
        ctx.AddFieldCommandEdit(BestmixToken.Field_DeclarationIngredientOrCategory, x => x.DeclarationIngredientOrCategoryDisplayValue, CommandBuilder.CreateAsync(EditConsolidatedDeclaration, CanExecuteEditConsolidatedDeclaration))
            .WithDynamicCommandButtonImage<RecipeDeclarationConsolidatedCompositionRow>(x => x.DeclarationIngredientOrCategoryImage)
            .WithDynamicTooltipBindingPath<RecipeDeclarationConsolidatedCompositionRow>(x => x.DeclarationIngredientOrCategoryDisplayValue)
            .WithApplyRichTextStyle(NorrorelTextStyle.Bold)
            .WithIsOneWayBinding(true);
        // The replace handler gets the grid's selected rows at the time it runs, so a replace can
        // cover several rows.
        ctx.AddFieldLabel(BestmixToken.Field_Method, x => x.DeclarationMethodDescription).OnColumnReplaceValues = x => DeclarationMethodReplace(x, ctx.SelectedItems);
        ctx.DynamicItems = () => ConsolidatedCompositionRows;
        ctx.ShowAutoFilterRow = false;
        ctx.ShowEditorButtonsAlways = true;
        ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Recipe_RecipeDeclarationConsolidatedCompositionGrid);
        return ctx;
    }


    /// <summary>
    /// Gives false for anything that is not a consolidated row. A row with no mixed declarations
    /// can be edited. A mixed row can be edited only if it has a DeclareAsName, so a mixed row
    /// without one keeps its button disabled.
    /// </summary>
    private static bool CanExecuteEditConsolidatedDeclaration(object row)
    {
        return row is RecipeDeclarationConsolidatedCompositionRow consolidatedRecipeDeclarationRow && (!consolidatedRecipeDeclarationRow.MixedDeclarations ||
                                                                                                      consolidatedRecipeDeclarationRow.DeclareAsName.IsNotNullOrEmpty());
    }

    /// <summary>
    /// With a DeclareAsName the user picks a declaration ingredient; without one the overwrite
    /// dialog opens. The selection dialog can come back null, and then nothing happens.
    /// </summary>
    private async Task EditConsolidatedDeclaration(object row)
    {
        RecipeDeclarationConsolidatedCompositionRow consolidatedRecipeDeclarationRow = (RecipeDeclarationConsolidatedCompositionRow)row;
        IDialogWrappable dialog = consolidatedRecipeDeclarationRow.DeclareAsName.IsNotNullOrEmpty()
            ? await GetDialogForDeclarationIngredientSelection(consolidatedRecipeDeclarationRow, consolidatedRecipeDeclarationRow.IngredientDescription)
            : new OverwriteDeclarationDialogViewModel(consolidatedRecipeDeclarationRow, SelectedDeclarationSet, consolidatedRecipeDeclarationRow.IngredientDescription);
        if (dialog != null)
        {
            await Dispatcher.CurrentDispatcher.InvokeAsync(async () =>
            {
                bool result = await DialogProvider.ShowDialog(dialog, this);
                // Only a confirmed dialog pushes the values to the linked per-set rows. It then
                // refreshes the two displayed columns and marks the formula dirty with
                // RecalculateAll.
                if (result)
                {
                    MarkDeclarationChanges(consolidatedRecipeDeclarationRow);
                    consolidatedRecipeDeclarationRow.NotifyOfPropertyChange(nameof(RecipeDeclarationConsolidatedCompositionRow.DeclarationIngredientOrCategoryDisplayValue));
                    consolidatedRecipeDeclarationRow.NotifyOfPropertyChange(nameof(RecipeDeclarationConsolidatedCompositionRow.DeclarationMethodDescription));
                    Entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.RecalculateAll);
                }
            });
        }
    }

    private void MarkDeclarationChanges(RecipeDeclarationConsolidatedCompositionRow row)
    {
        // One consolidated row can map to several per-set rows. Every per-set row linked to it
        // (by domain key) gets the edited values.
        foreach (RecipeDeclarationCompositionValue rd in VisualRowsPerDeclarationSet.Where(a => row.LinkedRecipeDeclarationCompositionValueDomainKeys.Contains(a.DomainKey)))
        {
            rd.OverwrittenDeclarationValues = row.OverwrittenDeclarationValues;
            rd.DeclarationIngredientId = row.DeclarationIngredientId;
            rd.DeclarationMethodId = row.DeclarationMethodId;
            MarkDeclarationChanges(rd);
        }
    }

    /// <summary>
    /// A one-field form whose entity is this view model itself. The lookup lists every view mode,
    /// and a new pick goes straight to SetDeclarationViewMode.
    /// </summary>
    private INorrorelFormContext CreateDeclarationViewModeCompositionFormContext()
    {
        NorrorelFormContext<RecipeDeclarationViewModel> ctx = new(null);
        ctx.AddFieldEnumLookup(NorrorelTranslateToken.Button_View, x => x.ViewModeName, () => BestmixRecipeDeclarationViewMode.GetAll(), SetDeclarationViewMode, DisplayWidth.Expand150);
        ctx.Entity = this;
        ctx.LabelWidth = 100;
        return ctx;
    }

    /// <summary>
    /// Null or missing JSON becomes an empty dictionary. The stored mode is looked up by the
    /// selected set's id, or by 0 when no set is selected. When nothing is stored, the current view
    /// mode stays as it is.
    /// </summary>
    private async Task ApplyViewModeUserSetting()
    {
        ViewModeUserSettingsKey = RecipeEditViewModel.Controller.GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsFormula_RecipeDeclarationViewMode);
        _viewModeUserSetting = UserSettingsService.Data.GetValueForKey(ViewModeUserSettingsKey.Name).FromJson<Dictionary<int, string>>() ?? new Dictionary<int, string>();
        if (_viewModeUserSetting.IsNotNullOrEmpty())
        {
            await SetDeclarationViewMode(_viewModeUserSetting.GetValueForKey(SelectedDeclarationSet?.Id ?? 0));
        }
    }

    /// <summary>
    /// Inserts or overwrites this set's entry, then saves the whole dictionary again. For example,
    /// choosing the consolidated mode while set 7 is selected stores the consolidated mode's name
    /// under key 7.
    /// </summary>
    private async Task SetDeclarationViewMode(string viewMode)
    {
        ViewModeName = viewMode;
        if (!_viewModeUserSetting.TryAdd(SelectedDeclarationSet.Id, viewMode))
        {
            _viewModeUserSetting[SelectedDeclarationSet.Id] = viewMode;
        }

        UserSettingsService.Data.SetValueForKey(ViewModeUserSettingsKey.Name, _viewModeUserSetting.ToJson());
        // The consolidated mode sends the per-set rows as JSON to the shared calculation and turns
        // the JSON result into the rows the consolidated grid shows.
        if (viewMode == BestmixRecipeDeclarationViewMode.Consolidated.Name)
        {
            ConsolidatedCompositionRows = (await ExecuteSharedFunction<Recipe>(SharedFunction.FormulaCalculateConsolidatedRecipeDeclaration, Entity,
                new FunctionArgument().WithJsonObject(VisualRowsPerDeclarationSet))).Result.Json.FromJson<List<RecipeDeclarationConsolidatedCompositionRow>>();
            ShowConsolidatedView = true;
        }
        else
        {
            ShowConsolidatedView = false;
        }
    }

    /// <summary>
    /// Example: label rows that are in use name sets 3 and 5, and the API returns sets 3, 4 and 5.
    /// DeclarationSets then holds 3 and 5, sorted by description, and the first one is selected in
    /// the grid. Recipe settings for set 4 are then removed.
    /// </summary>
    private async Task GetAndSetDeclarationSets()
    {
        List<int?> allowedDeclarationSetIds = ProductMasterLabelDefinitionRows.Where(x => x.Use).Select(x => x.DeclarationSetId).ToList();
        List<ListDeclarationSet> result = (await ApiClient.GetListObjects<ListDeclarationSet>())
            .OrderBy(x => x.DescriptionOrNoDescription)
            .ToList();
        DeclarationSets = result.Where(x => allowedDeclarationSetIds.Contains(x.Id)).ToList();
        if (DeclarationSets.Any())
        {
            DeclarationSetGridContext.SelectedItem = DeclarationSets[0];
        }
        else
        {
            // With no allowed sets the grid has nothing to select, so the selection handler is
            // called directly with null to reset the per-set state.
            await DeclarationSetWasSelected(null);
        }

        CleanupRecipeDeclaration();
    }

    public override async Task OnTabActivated()
    {
        await base.OnTabActivated();
        // Reloads only after the first initialization has run and only while the declaration tab,
        // index 1, is the selected one.
        if (_isRecipeDeclarationInitialized && SelectedTabIndex == 1)
        {
            await LoadRecipeDeclaration();
        }
    }

    /// <summary>
    /// Uses the same allowed-set rule as GetAndSetDeclarationSets and drops the recipe's
    /// declaration settings for every other set. The cast needs the collection to be a
    /// NorrorelObservableCollection at runtime, or it throws InvalidCastException.
    /// </summary>
    private void CleanupRecipeDeclaration()
    {
        var allowedDeclarationSetIds = ProductMasterLabelDefinitionRows.Where(x => x.Use).Select(x => x.DeclarationSetId).ToList();
        ((NorrorelObservableCollection<RecipeDeclarationValue>)Entity.RecipeDeclarationSettings).RemoveAll(x => !allowedDeclarationSetIds.Contains(x.DeclarationSetId));
    }

    /// <summary>
    /// Takes its rows from DeclarationSets on each request and sends every selection change to
    /// DeclarationSetWasSelected.
    /// </summary>
    private INorrorelGridContext CreateDeclarationSetGridContext()
    {
        NorrorelGridContext<ListDeclarationSet> ctx = DeclarationViewModelHelper.CreateDeclarationSetContext();
        ctx.DynamicItems = () => DeclarationSets;
        ctx.SelectedItemChanged = DeclarationSetWasSelected;
        return ctx;
    }
}
