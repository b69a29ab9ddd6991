/*
 * Builds the two grid context-menu dropdowns that switch an included sub-recipe row between the
 * Free, Fixed and Manual composition states, either for the selected recipe alone or for it
 * together with every recipe nested below it. Permission flags are read once in the constructor
 * and decide which dropdowns and entries exist. When a command runs, the change follows a fixed
 * order: lock the affected recipes, optionally clear overlay prices, set the read-only flag on
 * nested rows, raise read-only notifications, send the state change to the backend, then refresh
 * images and reset the rows' new-material state. Backend calls go through ExecuteFunction when the
 * formula is used in a project and through ExecuteSharedFunction otherwise.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas;
using System.Linq.Expressions;
using System.Windows.Input;

namespace Bestmix.Frontend.ViewModels.Helpers;

public class FormulaChangeCompositionStateHelper<TFormula> where TFormula : Formula
{
    /// <summary>
    /// The owning composition view model supplies permissions, the command builder, the composition
    /// rows, dialogs and the backend execution calls used by every method here.
    /// </summary>
    private readonly FormulaCompositionControlViewModel<TFormula> _viewModel;
    /// <summary>
    /// Taken from the view model once at construction, so all lookups of sub-formulas and included
    /// sub-recipes run against this formula object.
    /// </summary>
    private readonly Formula _formula;

    /// <summary>
    /// Chooses the backend route for each write: project API functions when true, shared functions
    /// when false.
    /// </summary>
    private readonly bool _isUsedInProject;

    /// <summary>
    /// Lets the state dropdown open on a row whose recipe is blocked.
    /// </summary>
    private readonly bool _hasPermissionIgnoreBlockedRecipe;
    /// <summary>
    /// Gate for every other permission: without it, all six per-state flags below stay false and
    /// neither dropdown is added.
    /// </summary>
    private readonly bool _hasPermissionSetCompositionStateInc;

    /// <summary>
    /// Read from the ChangeToManualRecipe permission and checked for the Manual entry in
    /// HasPermissionForChangeRecipeState.
    /// </summary>
    private readonly bool _hasPermissionsForOptimizable;
    /// <summary>
    /// Read from the ChangeToOptimizableRecipe permission and checked for the Free entry.
    /// </summary>
    private readonly bool _hasPermissionsForFree;
    private readonly bool _hasPermissionsForFixed;

    /// <summary>
    /// Multilevel counterparts of the three flags above, used only by the dropdown that includes
    /// sub-recipes.
    /// </summary>
    private readonly bool _hasPermissionsForMultilevelOptimizable;
    private readonly bool _hasPermissionsForMultilevelFree;
    private readonly bool _hasPermissionsForMultilevelFixed;


    /// <summary>
    /// True when the user may change at least one single-level state, so the single-level dropdown
    /// is worth showing.
    /// </summary>
    private readonly bool _hasPermissionForChangeState;
    private readonly bool _hasPermissionForChangeMultilevelState;

    /// <summary>
    /// Written by MultilevelLockEntities and read by ChangeMultilevelCompositionState directly
    /// after awaiting it; each lock attempt resets it first.
    /// </summary>
    private bool _multilevelLockFailed;

    public FormulaChangeCompositionStateHelper(FormulaCompositionControlViewModel<TFormula> viewModel, bool isUsedInProject)
    {
        _viewModel = viewModel;
        _formula = viewModel.Formula;
        _isUsedInProject = isUsedInProject;

        // A Recipe formula reads the RecipeFunction permissions; any other formula reads the
        // RationFunction ones.
        var isRecipe = _formula is Recipe;

        _hasPermissionIgnoreBlockedRecipe = _viewModel.Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe, false);
        _hasPermissionSetCompositionStateInc = _viewModel.Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_SetCompositionStateInc, false);

        // Example: a recipe user holding SetCompositionStateInc and only ChangeToFixedRecipe gets
        // _hasPermissionsForFixed true, so the single-level dropdown shows just the Fixed entry.
        if (isRecipe && _hasPermissionSetCompositionStateInc)
        {
            _hasPermissionsForOptimizable = _viewModel.Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ChangeToManualRecipe, false);
            _hasPermissionsForFree = _viewModel.Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ChangeToOptimizableRecipe, false);
            _hasPermissionsForFixed = _viewModel.Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ChangeToFixedRecipe, false);
            _hasPermissionsForMultilevelOptimizable = _viewModel.Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ChangeToManualMultilevelRecipe, false);
            _hasPermissionsForMultilevelFree = _viewModel.Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ChangeToOptimizableMultilevelRecipe, false);
            _hasPermissionsForMultilevelFixed = _viewModel.Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ChangeToFixedMultilevelRecipe, false);
        }
        else if (!isRecipe && _hasPermissionSetCompositionStateInc)
        {
            _hasPermissionsForOptimizable = _viewModel.Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_ChangeToManualRecipe, false);
            _hasPermissionsForFree = _viewModel.Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_ChangeToOptimizableRecipe, false);
            _hasPermissionsForFixed = _viewModel.Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_ChangeToFixedRecipe, false);
            _hasPermissionsForMultilevelOptimizable = _viewModel.Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_ChangeToManualMultilevelRecipe, false);
            _hasPermissionsForMultilevelFree = _viewModel.Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_ChangeToOptimizableMultilevelRecipe, false);
            _hasPermissionsForMultilevelFixed = _viewModel.Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_ChangeToFixedMultilevelRecipe, false);
        }

        // True only if the base permission is held and at least one of the three state permissions
        // is too.
        _hasPermissionForChangeState = _hasPermissionSetCompositionStateInc && (_hasPermissionsForOptimizable || _hasPermissionsForFree || _hasPermissionsForFixed);
        _hasPermissionForChangeMultilevelState = _hasPermissionSetCompositionStateInc && (_hasPermissionsForMultilevelOptimizable || _hasPermissionsForMultilevelFree || _hasPermissionsForMultilevelFixed);
    }

    /// <summary>
    /// Adds nothing when no single-level state change is permitted; otherwise adds one dropdown
    /// with an entry for each permitted target state.
    /// </summary>
    public void AddChangeIncludedCompositionStateButton(NorrorelGridContext<CompositionRow> ctx)
    {
        if (!_hasPermissionForChangeState)
        {
            return;
        }

        // The dropdown's own command does nothing on execute; only its canExecute matters, so it
        // is enabled only when the selected row qualifies under CanEnableStateDropdown.
        ICommand cmdDropdown = _viewModel.CommandBuilder.Create(() => { }, canExecute: () => CanEnableStateDropdown(ctx.SelectedItem));

        // Access for the whole dropdown depends on update rights; the child entries pass an access
        // check that always returns true, so the parent's check is what restricts them.
        var button = new NorrorelMenuButton(BestmixToken.Field_ChangeCompositionState, null, cmdDropdown, hasAccess: () => _viewModel.HasAccessUpdate)
        {
            Type = NorrorelMenuButton.ButtonType.Dropdown
        };

        if (HasPermissionForChangeRecipeState(BestmixFormulaCompositionState.Free))
        {
            // An entry is enabled only after the view model is initialized and when the row's
            // recipe is not already in the target state. Example: for a recipe already Free, the
            // Free entry stays disabled.
            ICommand cmdChangeToOptimizable = _viewModel.CommandBuilder.CreateAsync(
                asyncexecute: async () =>
                {
                    await ChangeCompositionState(ctx.SelectedItem, BestmixFormulaCompositionState.Free);
                },
                canExecute: () => _viewModel.Initialized && CanChangeCompositionState(ctx.SelectedItem, BestmixFormulaCompositionState.Free));

            button.Add(new NorrorelMenuButton(BestmixToken.Field_OptimizableRecipe, null, cmdChangeToOptimizable, () => true));
        }

        if (HasPermissionForChangeRecipeState(BestmixFormulaCompositionState.Fixed))
        {
            ICommand cmdChangeToFixed = _viewModel.CommandBuilder.CreateAsync(
                asyncexecute: async () =>
                {
                    await ChangeCompositionState(ctx.SelectedItem, BestmixFormulaCompositionState.Fixed);
                },
                canExecute: () => _viewModel.Initialized && CanChangeCompositionState(ctx.SelectedItem, BestmixFormulaCompositionState.Fixed));

            button.Add(new NorrorelMenuButton(BestmixToken.Field_FixedRecipe, null, cmdChangeToFixed, () => true));
        }

        if (HasPermissionForChangeRecipeState(BestmixFormulaCompositionState.Manual))
        {
            ICommand cmdChangeToFree = _viewModel.CommandBuilder.CreateAsync(
                asyncexecute: async () =>
                {
                    await ChangeCompositionState(ctx.SelectedItem, BestmixFormulaCompositionState.Manual);
                },
                canExecute: () => _viewModel.Initialized && CanChangeCompositionState(ctx.SelectedItem, BestmixFormulaCompositionState.Manual));

            button.Add(new NorrorelMenuButton(BestmixToken.Field_ManualRecipe, null, cmdChangeToFree, () => true));
        }

        // The dropdown is added even when no entry was added to it; that happens if the granted
        // permissions don't match any of the three states.
        ctx.ContextMenuItems.Add(button);
    }

    /// <summary>
    /// Works like AddChangeIncludedCompositionStateButton but uses the multilevel permission flags
    /// and routes each entry to ChangeMultilevelCompositionState, which changes the selected recipe
    /// and all recipes nested below it.
    /// </summary>
    public void AddChangeIncludedCompositionStateMultilevelButton(NorrorelGridContext<CompositionRow> ctx)
    {
        if (!_hasPermissionForChangeMultilevelState)
        {
            return;
        }

        ICommand cmdDropdown = _viewModel.CommandBuilder.Create(() => { }, canExecute: () => CanEnableStateDropdown(ctx.SelectedItem));

        var button = new NorrorelMenuButton(BestmixToken.Field_ChangeCompositionStateInclSubRecipes, null, cmdDropdown, hasAccess: () => _viewModel.HasAccessUpdate)
        {
            Type = NorrorelMenuButton.ButtonType.Dropdown
        };

        if (HasPermissionForChangeMultilevelRecipeState(BestmixFormulaCompositionState.Free))
        {
            ICommand cmdChangeToOptimizable = _viewModel.CommandBuilder.CreateAsync(
                asyncexecute: async () =>
                {
                    await ChangeMultilevelCompositionState(ctx.SelectedItem, BestmixFormulaCompositionState.Free);
                },
                canExecute: () => _viewModel.Initialized && CanChangeCompositionState(ctx.SelectedItem, BestmixFormulaCompositionState.Free));

            button.Add(new NorrorelMenuButton(BestmixToken.Field_OptimizableRecipe, null, cmdChangeToOptimizable, () => true));
        }

        if (HasPermissionForChangeMultilevelRecipeState(BestmixFormulaCompositionState.Fixed))
        {
            ICommand cmdChangeToFixed = _viewModel.CommandBuilder.CreateAsync(
                asyncexecute: async () =>
                {
                    await ChangeMultilevelCompositionState(ctx.SelectedItem, BestmixFormulaCompositionState.Fixed);
                },
                canExecute: () => _viewModel.Initialized && CanChangeCompositionState(ctx.SelectedItem, BestmixFormulaCompositionState.Fixed));

            button.Add(new NorrorelMenuButton(BestmixToken.Field_FixedRecipe, null, cmdChangeToFixed, () => true));
        }

        if (HasPermissionForChangeMultilevelRecipeState(BestmixFormulaCompositionState.Manual))
        {
            ICommand cmdChangeToFree = _viewModel.CommandBuilder.CreateAsync(
                asyncexecute: async () =>
                {
                    await ChangeMultilevelCompositionState(ctx.SelectedItem, BestmixFormulaCompositionState.Manual);
                },
                canExecute: () => _viewModel.Initialized && CanChangeCompositionState(ctx.SelectedItem, BestmixFormulaCompositionState.Manual));

            button.Add(new NorrorelMenuButton(BestmixToken.Field_ManualRecipe, null, cmdChangeToFree, () => true));
        }

        ctx.ContextMenuItems.Add(button);
    }

    /// <summary>
    /// Applies one state to the selected recipe row and every recipe row below it; rows that are
    /// missing or not recipes make it return without any effect.
    /// </summary>
    private async Task ChangeMultilevelCompositionState(CompositionRow? selectedItem, BestmixFormulaCompositionState compositionState)
    {
        if (selectedItem == null || selectedItem.MaterialTypeName != BestmixDomainType.Recipe.Name)
        {
            return;
        }

        var selectedRecipe = _formula.GetSubFormula(selectedItem.MaterialTypedId);
        var selectedRecipeWithSubRecipesRowsByTypedId = new Dictionary<NorrorelTypedId, CompositionRow>();
        var selectedRecipeWithSubRecipesByTypedId = new Dictionary<NorrorelTypedId, RecipeBase>();
        // Fills both dictionaries keyed by typed id: the composition rows, and the resolved recipe
        // objects of the selected recipe and its sub-recipes.
        GetSubRecipesOfSelectedRecipe(selectedItem, selectedRecipeWithSubRecipesRowsByTypedId, selectedRecipeWithSubRecipesByTypedId);

        // If locking was attempted and did not return EntitiesLocked, stop before anything is
        // changed locally or sent to the backend.
        await MultilevelLockEntities(compositionState, selectedRecipeWithSubRecipesByTypedId);
        if (_multilevelLockFailed)
        {
            return;
        }

        await MultilevelClearOverlayPrice(compositionState, selectedRecipe, selectedRecipeWithSubRecipesRowsByTypedId,
            selectedRecipeWithSubRecipesByTypedId);

        // Fixed marks nested rows read-only and other states clear that flag; the false argument
        // disables the single-level exclusion, so rows under already-fixed sub-recipes are updated
        // too.
        if (compositionState.Name == BestmixFormulaCompositionState.Fixed.Name)
        {
            ToggleAvailabilityForAllMaterialsInSubRecipe(selectedItem, false, true);
        }
        else
        {
            ToggleAvailabilityForAllMaterialsInSubRecipe(selectedItem, false, false);
        }
        // Must follow the flag changes so bound read-only properties are re-evaluated with the new
        // values.
        ToggleMaterialAvailabilityOfComposition();
        if (_isUsedInProject)
        {
            // One call carries the typed ids of all collected recipe rows together with the target
            // state.
            await _viewModel.ExecuteFunction(ApiFunction.FormulaSetCompositionStateInc, _formula,
                new FunctionArgument()
                    .WithTypedIdList(selectedRecipeWithSubRecipesRowsByTypedId.Values.Select(x => x.MaterialTypedId))
                    .WithEnum(compositionState));
        }
        else
        {
            await _viewModel.ExecuteSharedFunction(SharedFunction.FormulaSetCompositionStateInc, _formula, new FunctionArgument()
                .WithTypedIdList(selectedRecipeWithSubRecipesRowsByTypedId.Values.Select(x => x.MaterialTypedId))
                .WithEnum(compositionState));
        }

        // Runs after the backend call, followed by a reset of the new-material state on each
        // affected row.
        _viewModel.RefreshImages();

        foreach (var newRow in selectedRecipeWithSubRecipesRowsByTypedId.Values)
        {
            _viewModel.ResetNewStateForNewlyAddedMaterial(newRow);
        }
    }

    /// <summary>
    /// Finds sub recipes of the selected one and put them to passed dictionaries
    /// </summary>
    private void GetSubRecipesOfSelectedRecipe(CompositionRow? selectedItem,
        Dictionary<NorrorelTypedId, CompositionRow> selectedRecipeWithSubRecipesRowsByTypedId,
        Dictionary<NorrorelTypedId, RecipeBase> selectedRecipeWithSubRecipesByTypedId)
    {
        // Seeds the list with the selected row so the recipe itself is changed together with its
        // descendants.
        var selectedRecipeWithSubRecipesRows = new List<CompositionRow>
        {
            selectedItem
        };
        // Adds every recipe row whose parent key contains the selected row's key, i.e. recipe rows
        // at any depth below it; rows without a parent key are skipped.
        selectedRecipeWithSubRecipesRows.AddRange(_viewModel.Composition.Where(x => x.ParentHierarchicalKey != null && x.IsRecipe && x.ParentHierarchicalKey.Contains(selectedItem.HierarchicalKey)));

        var selectedRecipeWithSubRecipes = new List<RecipeBase>();
        foreach (var row in selectedRecipeWithSubRecipesRows)
        {
            // Rows whose typed id doesn't resolve to a sub-formula stay in the row dictionary but
            // add no recipe object, so they get no lock and no overlay-price check.
            var recipe = _formula.GetSubFormula(row.MaterialTypedId);
            if (recipe != null)
            {
                selectedRecipeWithSubRecipes.Add(recipe);
            }
        }

        // ToDictionary throws on a duplicate key, so a sub-recipe that appears in several branches
        // under the selected recipe is kept only once.
        selectedRecipeWithSubRecipesRowsByTypedId.AddRange(selectedRecipeWithSubRecipesRows.DistinctBy(x => x.MaterialTypedId).ToDictionary(x => x.MaterialTypedId));
        selectedRecipeWithSubRecipesByTypedId.AddRange(selectedRecipeWithSubRecipes.DistinctBy(x => x.GetTypedId()).ToDictionary(x => x.GetTypedId()));
    }

    /// <summary>
    /// Locks are only requested when the target is not Fixed and EntityLockHelper says locking
    /// applies for this formula, permissions and view mode; otherwise the flag stays false and the
    /// change goes ahead.
    /// </summary>
    private async Task MultilevelLockEntities(BestmixFormulaCompositionState compositionState, Dictionary<NorrorelTypedId, RecipeBase> selectedRecipeWithSubRecipesByTypedId)
    {
        _multilevelLockFailed = false;
        if (!(compositionState == BestmixFormulaCompositionState.Fixed) && EntityLockHelper.ShouldLockEntities(_formula, _viewModel.Permissions, _viewModel.IsViewMode))
        {
            var entityLocks = new List<(NorrorelTypedId typedId, string ts)>();

            foreach (var recipeWithSubRecipe in selectedRecipeWithSubRecipesByTypedId.Values)
            {
                // Each lock entry pairs the recipe's database typed id with its Ts value.
                entityLocks.Add((recipeWithSubRecipe.GetTypedDatabaseId(), recipeWithSubRecipe.Ts));
            }

            // Any result other than EntitiesLocked counts as a failure. Going by its name, the
            // strategy method may show a dialog itself, so nothing is reported here.
            _multilevelLockFailed = await _viewModel.Controller.FormulaEditLockStrategy.AddLocksToGroupOrShowMdc(EntityLockActionType.ChangingCompositionStateInc(compositionState), entityLocks, _viewModel.FormulaCompositionViewModel.FormulaEditViewModel) != LockResult.EntitiesLocked;
        }
    }

    private async Task MultilevelClearOverlayPrice(BestmixFormulaCompositionState compositionState, RecipeBase? selectedRecipe, Dictionary<NorrorelTypedId, CompositionRow> selectedRecipeWithSubRecipesRowsByTypedId, Dictionary<NorrorelTypedId, RecipeBase> selectedRecipeWithSubRecipesByTypedId)
    {
        // Asks only when the target is Free and at least one collected recipe has an overlay
        // price; one Yes/No question covers all of them.
        if (compositionState == BestmixFormulaCompositionState.Free && selectedRecipeWithSubRecipesByTypedId.Any(x => x.Value.OverlayPrice.HasValue))
        {
            // Only an explicit Yes clears prices; No or a null result leaves them unchanged, and
            // the state change still continues.
            if (_viewModel.DialogProvider.ShowMessageBox(_viewModel, BestmixToken.MsgBox_SubRecipeCompositionState_RemoveMultilevelOverlayPrice, null, MsgBoxButton.YesNo, MsgBoxImage.Question, false, false) == true)
            {
                // Keeps the recipes that have an overlay price and maps them through the shared
                // typed-id key to their composition rows, which are what ClearOverlayPrice needs.
                var recipesOfSelectedRecipeWithOverlayPrice =
                    selectedRecipeWithSubRecipesByTypedId
                    .Where(x => x.Value.OverlayPrice.HasValue)
                    .Join(selectedRecipeWithSubRecipesRowsByTypedId, x => x.Key, y => y.Key, (_, y) => y.Value)
                    .ToList();
                await ClearOverlayPrice(recipesOfSelectedRecipeWithOverlayPrice);
            }
        }
    }

    /// <summary>
    /// Maps a target state to its multilevel permission flag by comparing state names.
    /// </summary>
    private bool HasPermissionForChangeMultilevelRecipeState(BestmixFormulaCompositionState compositionState)
    {
        if (compositionState.Name == BestmixFormulaCompositionState.Manual.Name)
        {
            return _hasPermissionsForMultilevelOptimizable;
        }
        else if (compositionState.Name == BestmixFormulaCompositionState.Free.Name)
        {
            return _hasPermissionsForMultilevelFree;
        }
        else if (compositionState.Name == BestmixFormulaCompositionState.Fixed.Name)
        {
            return _hasPermissionsForMultilevelFixed;
        }

        // A state whose name matches none of the three is not restricted here.
        return true;
    }

    /// <summary>
    /// Single-level counterpart of ChangeMultilevelCompositionState: it acts only on the selected
    /// recipe row, and for Fixed it leaves rows below already-fixed sub-recipes untouched.
    /// </summary>
    private async Task ChangeCompositionState(CompositionRow? selectedItem, BestmixFormulaCompositionState compositionState)
    {
        if (selectedItem == null || selectedItem.MaterialTypeName != BestmixDomainType.Recipe.Name)
        {
            return;
        }

        // Locks only the selected recipe under the same conditions as the multilevel path; if
        // locking fails, return before any local or backend change.
        if (compositionState != BestmixFormulaCompositionState.Fixed && EntityLockHelper.ShouldLockEntities(_formula, _viewModel.Permissions, _viewModel.IsViewMode))
        {
            var recipe = _formula.GetSubFormula(selectedItem.MaterialTypedId);

            if(await _viewModel.Controller.FormulaEditLockStrategy.AddLocksToGroupOrShowMdc(EntityLockActionType.ChangingCompositionStateInc(compositionState), new[] { (recipe.GetTypedDatabaseId(), recipe.Ts) }, _viewModel.FormulaCompositionViewModel.FormulaEditViewModel) != LockResult.EntitiesLocked)
            {
                return;
            }
        }

        if(compositionState == BestmixFormulaCompositionState.Free)
        {
            // First needs the row's recipe to be in IncludedSubRecipes and throws when no element
            // matches.
            if(_formula.IncludedSubRecipes.First(x => x.GetTypedId() == selectedItem.MaterialTypedId).OverlayPrice.HasValue)
            {
                if (_viewModel.DialogProvider.ShowMessageBox(_viewModel, BestmixToken.MsgBox_SubRecipeCompositionState_RemoveOverlayPrice, null, MsgBoxButton.YesNo, MsgBoxImage.Question, false, false) == true)
                {
                    await ClearOverlayPrice(selectedItem);
                }
            }
        }

        if (compositionState.Name == BestmixFormulaCompositionState.Fixed.Name)
        {
            // The true argument turns on the exclusion of materials under sub-recipes that are
            // already fixed.
            ToggleAvailabilityForAllMaterialsInSubRecipe(selectedItem, true, true);
        }
        else
        {
            ToggleAvailabilityForAllMaterialsInSubRecipe(selectedItem, true, false);
        }

        ToggleMaterialAvailabilityOfComposition();

        if (_isUsedInProject)
        {
            // The id list holds only the selected recipe's typed id.
            await _viewModel.ExecuteFunction(ApiFunction.FormulaSetCompositionStateInc, _formula, new FunctionArgument()
                .WithTypedIdList([selectedItem.MaterialTypedId])
                .WithEnum(compositionState));
        }
        else
        {
            await _viewModel.ExecuteSharedFunction(SharedFunction.FormulaSetCompositionStateInc, _formula, new FunctionArgument()
                .WithTypedIdList([selectedItem.MaterialTypedId])
                .WithEnum(compositionState));
        }

        _viewModel.RefreshImages();
        _viewModel.ResetNewStateForNewlyAddedMaterial(selectedItem);
    }

    /// <summary>
    /// Maps a target state to its single-level permission flag by comparing state names; names
    /// matching none of the three are allowed.
    /// </summary>
    private bool HasPermissionForChangeRecipeState(BestmixFormulaCompositionState compositionState)
    {
        if (compositionState.Name == BestmixFormulaCompositionState.Manual.Name)
        {
            return _hasPermissionsForOptimizable;
        }
        else if (compositionState.Name == BestmixFormulaCompositionState.Free.Name)
        {
            return _hasPermissionsForFree;
        }
        else if (compositionState.Name == BestmixFormulaCompositionState.Fixed.Name)
        {
            return _hasPermissionsForFixed;
        }

        return true;
    }

    /// <summary>
    /// Enables the dropdown for rows whose material is a Recipe, that are not product-only, and
    /// whose recipe is either not blocked or the user may ignore blocked recipes.
    /// </summary>
    private bool CanEnableStateDropdown(CompositionRow? selectedItem)
    {
        return selectedItem?.Material is Recipe r && !selectedItem.IsProductOnlyMaterial && (!r.BlockedRecipe || _hasPermissionIgnoreBlockedRecipe);
    }

    /// <summary>
    /// False for non-recipe rows and when the recipe's current included-composition state name
    /// already equals the target's name.
    /// </summary>
    private bool CanChangeCompositionState(CompositionRow? selectedItem, BestmixFormulaCompositionState compositionState)
    {
        return selectedItem?.Material is Recipe r && r.CompositionStateIncName != compositionState.Name;
    }

    /// <summary>
    /// Wraps one row in a list so both the single-level and multilevel paths share a single backend
    /// call.
    /// </summary>
    private async Task ClearOverlayPrice(CompositionRow? selectedItem)
    {
        await ClearOverlayPrice([selectedItem]);
    }

    private async Task ClearOverlayPrice(List<CompositionRow> recipeRowsWithOverlayPrice)
    {
        // Stays null, so each row's VisualPrice is sent as null; this is how the overlay price is
        // cleared.
        double? visualPrice = default;
        List<FormulaSetMaterialPriceArg.ValueArg> args = [];
        foreach (var recipeRowWithOverlayPrice in recipeRowsWithOverlayPrice)
        {
            // Identifies each material by its parent formula's typed id and its own typed id, so
            // rows from different nesting levels are handled in the same batch.
            var formulaMaterialArg = new FormulaMaterialArg(recipeRowWithOverlayPrice.ParentFormulaTypedId, recipeRowWithOverlayPrice.MaterialTypedId, false);
            args.Add(new FormulaSetMaterialPriceArg.ValueArg
            {
                FormulaMaterial = formulaMaterialArg,
                VisualPrice = visualPrice
            });
        }

        // The field name must equal the composition value property name, and nameof keeps it in
        // step when the property is renamed.
        var arg = new FormulaSetMaterialPriceArg(nameof(CompositionRow.CompositionValue.VisualPrice), args, _viewModel.AutomaticRunFinancialEquation);

        // All rows go out in one FormulaSetMaterialPrice call, together with the view model's
        // automatic financial-equation setting.
        if (_isUsedInProject)
        {
            await _viewModel.ExecuteFunction(ApiFunction.FormulaSetMaterialPrice, _formula,
                new FunctionArgument().WithJsonObject(arg));
        }
        else
        {
            await _viewModel.ExecuteSharedFunction(SharedFunction.FormulaSetMaterialPrice, _formula,
                new FunctionArgument().WithJsonObject(arg));
        }
    }

    /// <summary>
    /// Sets IsFixedMaterial on every row (materials and recipes) whose parent key contains the
    /// selected row's key. isSinglelevelState skips rows below sub-recipes already fixed;
    /// isMaterialsReadonly is the value written.
    /// </summary>
    private void ToggleAvailabilityForAllMaterialsInSubRecipe(CompositionRow? selectedItem, bool isSinglelevelState, bool isMaterialsReadonly)
    {
        // Deferred query: the filters are evaluated when the loop below enumerates them, against
        // the composition at that moment.
        IEnumerable<CompositionRow>? materials = _viewModel.Composition.Where(x => x.ParentHierarchicalKey != null && x.ParentHierarchicalKey.Contains(selectedItem.HierarchicalKey));

        if (isSinglelevelState)
        {
            // Example: selected recipe A contains fixed sub-recipe B, which contains material M.
            // M's parent key contains B's key, so M is removed and keeps its current flag, while
            // A's direct rows are updated.
            var alreadyFixedSubRecipes = materials.Where(x => x.MaterialTypeName == BestmixDomainType.Recipe.Name && x.IsFixed);

            var alreadyFixedMaterials = new List<CompositionRow>();

            foreach (var alreadyFixedSubRecipe in alreadyFixedSubRecipes)
            {
                alreadyFixedMaterials.AddRange(materials.Where(x => x.ParentHierarchicalKey.Contains(alreadyFixedSubRecipe.HierarchicalKey)));
            }

            // Except compares rows by their default equality, removing the collected rows below
            // fixed sub-recipes; it also drops duplicates from the result.
            materials = materials.Except(alreadyFixedMaterials);
        }


        foreach (var row in materials)
        {
            row.IsFixedMaterial = isMaterialsReadonly;
        }
    }

    /// <summary>
    /// Raises change notifications for a fixed list of read-only property names so that bound
    /// editors re-read them after row flags change; these strings have to match the view model's
    /// property names.
    /// </summary>
    private void ToggleMaterialAvailabilityOfComposition()
    {
        _viewModel.NotifyOfPropertyChange("IsFloaterReadOnly");
        _viewModel.NotifyOfPropertyChange("IsUseReadOnly");
        _viewModel.NotifyOfPropertyChange("IsConcentrateReadOnly");
        _viewModel.NotifyOfPropertyChange("IsMixReadOnly");
        _viewModel.NotifyOfPropertyChange("IsMinimumReadOnly");
        _viewModel.NotifyOfPropertyChange("IsMaximumReadOnly");
        _viewModel.NotifyOfPropertyChange("IsLowerLimitReadOnly");
        _viewModel.NotifyOfPropertyChange("IsUpperLimitReadOnly");
        _viewModel.NotifyOfPropertyChange("IsProductionMinimumReadOnly");
        _viewModel.NotifyOfPropertyChange("IsCapacityReadOnly");
        _viewModel.NotifyOfPropertyChange("IsStepValueReadOnly");
        _viewModel.NotifyOfPropertyChange("IsAmountMainReadOnly");
        _viewModel.NotifyOfPropertyChange("IsAmountReadOnly");
        _viewModel.NotifyOfPropertyChange("IsTypeReadOnly");
        _viewModel.NotifyOfPropertyChange("IsSequenceReadOnly");
    }
}
