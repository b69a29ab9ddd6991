/*
 * Drives a dialog that lists all versions of one recipe in a grid, where the user can open a
 * version, copy one to a new version, make one the default or delete versions. The shared
 * RecipeVersionsSwitchState passed in holds the current version and the version list; the dialog
 * copies these into CurrentVersion and RecipeVersions and takes later updates through
 * OnCurrentVersionChanged and OnVersionsChanged. The grid is built in OnInitialized, is bound to
 * RecipeVersions and is rebuilt after the default changes. Server work runs through ApiClient
 * functions, asking first for a reason for change when the settings require it. On close, the
 * close callback runs once and is then cleared.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Copy;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Main.Formulas;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Frontend.ViewModels.Formulas.Popups;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public sealed class RecipeVersionsManageDialogViewModel : DialogViewModelBase, ICanCancel
{
    private readonly EntityLockHelper _entityLockHelper;

    private readonly ViewModelBase _shellViewModel;
    private readonly Recipe _entity;
    /// <summary>
    /// Starts as the open recipe's ActiveVersion flag; SetActiveVersion sets it to whether the
    /// recipe open in the caller became the default and compares it with _entity.ActiveVersion to
    /// decide whether a refresh is needed.
    /// </summary>
    private bool _openedEntityActiveVersion;

    private readonly ApplicationSettings _applicationSettings;
    /// <summary>
    /// One instance serves every copy in this dialog: ReasonForChangeViewModel fills it, and
    /// ExecuteCopyToNewVersionFromDialog sends its ReasonForChange text.
    /// </summary>
    private AuditTrailReasonForChange _reasonForChange;

    private NorrorelGridContext<ListRecipe> gridContext;
    private ListRecipe currentVersion;
    private RecipeVersionsSwitchState versionsSwitchState;
    private Action closeCallback;
    
    /// <summary>
    /// Set only by GetEntitiesToDelete when deleting with sub recipes and handed to the
    /// confirmation dialog in that case; a failed response leaves the set from the previous call in
    /// place.
    /// </summary>
    private HashSet<int> _recipeIdsWithoutReadPermission = new HashSet<int>();


    public RecipeVersionsManageDialogViewModel(
        ViewModelBase shellViewModel, Recipe recipe, RecipeVersionsSwitchState versionsSwitchState,
        Action closeCallback, ApplicationSettings applicationSettings
    )
    {
        _shellViewModel = shellViewModel;
        _entity = recipe;
        _applicationSettings = applicationSettings;

        _reasonForChange = new AuditTrailReasonForChange();

        RecipeVersions = new NorrorelObservableCollection<ListRecipe>();

        // Fills VersionsSwitchState, CurrentVersion and RecipeVersions before any grid exists, so
        // CreateGridContext can bind to them later.
        ApplyInitialSwitchState(versionsSwitchState);

        CloseCallback = closeCallback;
        _entityLockHelper = new EntityLockHelper();
        // Snapshot of the opened recipe's default flag, which later default changes are compared
        // against.
        _openedEntityActiveVersion = _entity.ActiveVersion;

        CancelOverrideToken = NorrorelTranslateToken.Button_Close;
        UseModernStyle = false;
        // The button's predicate always returns true, so OpenVersion itself must handle having no
        // selected row.
        CustomButtons.Add(new(
            BestmixToken.Button_OpenVersion,
            CommandBuilder.CreateAsync(OpenVersion, () => true),
            ButtonColorStyle.Standard));
    }

    // Properties

    public override NorrorelImage Image => BestmixImage.RecipeVersion;

    /// <summary>
    /// Dialog title carrying the current version's display value; the CurrentVersion setter raises
    /// a change for this property so the title follows version switches.
    /// </summary>
    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_ManageRecipeVersions.WithParams(CurrentVersion.VersionManagementDisplayValue);

    /// <summary>
    /// Each of these setters returns early on an equal value and raises PropertyChanged only on a
    /// real change.
    /// </summary>
    public NorrorelGridContext<ListRecipe> GridContext { get => gridContext; private set { if (Equals(gridContext, value)) return; gridContext = value; OnPropertyChanged(); } }
    public ListRecipe CurrentVersion { get => currentVersion; private set { if (Equals(currentVersion, value)) return; currentVersion = value; OnPropertyChanged(nameof(DisplayToken)); OnPropertyChanged(); } }
    public RecipeVersionsSwitchState VersionsSwitchState { get => versionsSwitchState; private set { if (Equals(versionsSwitchState, value)) return; versionsSwitchState = value; OnPropertyChanged(); } }
    public NorrorelObservableCollection<ListRecipe> RecipeVersions { get; }

    public Action CloseCallback { get => closeCallback; private set { if (Equals(closeCallback, value)) return; closeCallback = value; OnPropertyChanged(); } }

    public bool HasFunctionSetAsDefault =>
        Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ManageVersions_SetAsDefault);
    
    public bool HasFunctionCopyRecipeToNewVersion =>
        Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ManageVersions_CopyRecipeToNewVersion);
    public bool HasFunctionCopyRecipeAndSubRecipeToNewVersion =>
        Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ManageVersions_CopyRecipeAndSubRecipeToNewVersion);
    /// <summary>
    /// The copy label is shown when the user holds at least one of the two copy permissions.
    /// </summary>
    public bool ShowCopyToNewVersionLabel
        => HasFunctionCopyRecipeToNewVersion || HasFunctionCopyRecipeAndSubRecipeToNewVersion;

    public bool HasFunctionDeleteRecipe =>
        Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ManageVersions_DeleteRecipes);
    public bool HasFunctionDeleteRecipeWithSubRecipes =>
        Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ManageVersionsDeleteRecipeAndSubRecipes);
    public bool ShowDeleteLabel
        => HasFunctionDeleteRecipe || HasFunctionDeleteRecipeWithSubRecipes;

    // Methods
    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        // The grid is built only after base initialization has run, not in the constructor.
        GridContext = CreateGridContext();
    }

    private void ApplyInitialSwitchState(RecipeVersionsSwitchState versionsSwitchState)
    {
        VersionsSwitchState = versionsSwitchState;
        CurrentVersion = VersionsSwitchState.CurrentVersion;
        RecipeVersions.AddRange(VersionsSwitchState.Versions);
    }

    /// <summary>
    /// Callback from <see cref="RecipeVersionsSwitchState"/> after user has selected another version to work with
    /// </summary>
    public void OnCurrentVersionChanged(ListRecipe currentVersion)
    {
        CurrentVersion = currentVersion;
    }

    /// <summary>
    /// Callback from VersionsSwitchState when a new version is added.
    /// </summary>
    public void OnVersionsChanged(List<ListRecipe> versions)
    {
        // ReplaceAll refills the existing collection, so the grid, whose Items points at this same
        // instance, sees the new versions.
        RecipeVersions.ReplaceAll(versions);
    }
    
    public async Task CopyToNewVersion() => await CopyRecipeVersion(false);
    
    public async Task CopyToNewVersionWithIncludes() => await CopyRecipeVersion(true);
    
    /// <summary>
    /// Deletion acts on every selected row, not only the focused one.
    /// </summary>
    public async Task DeleteRecipe() => await Remove(GridContext.SelectedItems);
    
    public async Task DeleteRecipeWithSubRecipes() => await Remove(GridContext.SelectedItems, deleteWithSubRecipes: true);
    
    
    private async Task CopyRecipeVersion(bool withSubRecipes)
    {
        // Copying needs exactly one selected row; none or several shows a message and stops.
        if (GridContext.SelectedItems.Count != 1)
        {
            DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_RecipeCannotCreateNewVersionFromMultipleVersions);
            return;
        }
        
        var originalVersion = GridContext.SelectedItem
                .ConvertToDomainObject()
            as Recipe;

        // The selected version's status must allow creating a new version; otherwise a warning is
        // shown and nothing is copied.
        if (!StatusSettingsHelper.CanCreateNewVersion((IHasStatus)originalVersion))
        {
            DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_MissingStatusSetting_CannotCopyToNewVersion, BestmixToken.UILabel_CopyToNewVersion, MsgBoxButton.Ok, MsgBoxImage.Warning);
            return;
        }
        
        
        // The includes dialog is created even for a plain copy; its CopyItems is then passed on,
        // and the null-conditional keeps a null CopyItems as null.
        var dialog = new RecipeCopyToNewVersionWithIncludesDialogViewModel(originalVersion, RecipeCopyToNewVersionWithIncludesDialogViewModel.DataOrigin.DatabaseData);
        // Because && binds tighter than ||, a plain copy asks only the switch state's confirmation
        // and a copy with sub recipes shows only the includes dialog; just one of them runs.
        var confirmDialogReturn = !withSubRecipes && VersionsSwitchState.ConfirmCopyToNewVersion(this)
                                  || (withSubRecipes && await DialogProvider.ShowDialog(dialog));

        if (confirmDialogReturn)
        {
            // When reasons are required, cancelling the reason dialog aborts the copy before any
            // server call.
            if (_applicationSettings.RecipeAuditTrailAskReasonForChange)
            {
                var reasonForChangeDialog = new ReasonForChangeViewModel(_reasonForChange);
                if (!await DialogProvider.ShowDialog(reasonForChangeDialog, this))
                {
                    return;
                }
            }
            
            using (WaitCursor.CreateWaitCursor())
            using (new BusyIndicator(this))
            {
                // The server returns the new recipe, whose Id is then added to the switch state.
                var newVersion =  await ExecuteCopyToNewVersionFromDialog(originalVersion.Id, withSubRecipes, dialog.CopyItems?.ToList());
                await VersionsSwitchState.AddVersion(newVersion.Id, true);
            }
        }
    }
    /// <summary>
    /// Both copy variants send the same argument object; only the ApiFunction chosen by
    /// withSubRecipes differs, and the response JSON is read back as a Recipe.
    /// </summary>
    private async Task<Recipe> ExecuteCopyToNewVersionFromDialog(int recipeIdToCopy, bool withSubRecipes, List<CopyRecipeDto> copyItems)
    {
        using (WaitCursor.CreateWaitCursor())
        {
            var args = new RecipeCopyToNewVersionArg(recipeIdToCopy, true, new Recipe(), _reasonForChange.ReasonForChange, copyItems);
            var response = withSubRecipes ?
                await ApiClient.ExecuteFunction(ApiFunction.RecipeCopyWithIncludesToNewVersion, new Recipe(), args) :
                await ApiClient.ExecuteFunction(ApiFunction.RecipeCopyToNewVersion, new Recipe(), args);
            
            return response.Result.Json.FromJson<Recipe>();
        }
    }
    
    public async Task SetCurrentVersionAsActive()
    {
        // Only a single selected version can become the default.
        if (GridContext.SelectedItems.Count != 1)
        {
            DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_RecipeCannotSetMultipleVersionsAsDefault);
            return;
        }

        // A row that is already the default needs no work.
        if (GridContext.SelectedItem.ActiveVersion)
        {
            return;
        }
        
        // The selected version's status must allow saving it as default; otherwise a warning is
        // shown.
        if (!StatusSettingsHelper.CanSaveDefaultVersion((IHasStatus)GridContext.SelectedItem))
        {
            DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_MissingStatusSetting_CannotSetDefaultVersion, NorrorelTranslateToken.Button_ManageVersions, MsgBoxButton.Ok, MsgBoxImage.Warning);
            return;
        }

        var recipeToActivate = GridContext.SelectedItem;
        var recipeOpenInCaller = _entity;
        using (new BusyIndicator(this))
        {
            // The new default is set on the server only when the switch state reports that it
            // disabled the old active version; the cast requires FormulaMasterGuid to have a
            // value.
            if ((await VersionsSwitchState.DisableActiveVersionForRecipe(recipeToActivate.Id, (Guid)recipeToActivate.FormulaMasterGuid)).DisabledActiveVersion)
            {
                await SetActiveVersion(recipeToActivate.Id, recipeOpenInCaller.Id);
            }

            // The grid is rebuilt so the Default checkbox column reflects the change, then the
            // activated row is selected again.
            GridContext = CreateGridContext();
            GridContext.SelectedItem = recipeToActivate;
        }
    }
    
    private async Task SetActiveVersion(int recipeToActivateId, int recipeOpenInCallerId)
    {
        await ApiClient.ExecuteFunction(ApiFunction.RecipeSetActiveVersion, new Recipe(), new FunctionArgument().WithInt(recipeToActivateId));
        
        // Example: if the open recipe was not the default and the user activates it, the ids
        // match, the flag becomes true, the two values differ and a refresh after closing is
        // requested; activating another version while the open recipe was also not the default
        // leaves both false and no refresh.
        _openedEntityActiveVersion = recipeToActivateId == recipeOpenInCallerId;
        VersionsSwitchState.RefreshAfterClosingManageVersions = !(_entity.ActiveVersion == _openedEntityActiveVersion);
    }
    
    public async Task<NorrorelObservableCollection<ListRecipe>> GetEntitiesToDelete(NorrorelObservableCollection<ListRecipe> selectedVersions, bool deleteWithSubRecipes)
    {
        // Without sub recipes the selection is returned unchanged.
        if (deleteWithSubRecipes)
        {
            var response = await ApiClient.ExecuteFunction(
                ApiFunction.RecipeGetOrderedRecipesToDelete, new Recipe(),
                new FunctionArgument().WithIntList(selectedVersions.Select(x => x.Id)));

            // On an unsuccessful response the original selection is kept and the no-permission set
            // is not updated.
            if (response.Success)
            {
                // The server gives ids in deletion order; the full list objects are filtered to
                // those ids and sorted by each id's position in that list, and ids missing from
                // the list objects drop out.
                var listRecipes = await ApiClient.GetListObjects<ListRecipe>();
                (List<int> ids, HashSet<int> recipeIdsWithoutReadPermission) =
                    response.Result.Json.FromJson<(List<int>, HashSet<int>)>();

                var filteredAndOrderedRecipes = listRecipes
                    .Where(x => ids.Contains(x.Id))
                    .OrderBy(x => ids.IndexOf(x.Id))
                    .ToList();

                selectedVersions = new NorrorelObservableCollection<ListRecipe>(filteredAndOrderedRecipes);
                _recipeIdsWithoutReadPermission = recipeIdsWithoutReadPermission;
            }
        }
        
        return selectedVersions;
    }

    public async Task Remove(NorrorelObservableCollection<ListRecipe> versionsToDelete, bool deleteWithSubRecipes = false)
    {
        // A null or empty selection does nothing.
        if (versionsToDelete.IsNullOrEmpty())
        {
            return;
        }

        versionsToDelete = await GetEntitiesToDelete(versionsToDelete, deleteWithSubRecipes);
        
        // If the recipe open in the caller is among the rows to delete, deletion stops here and
        // only a lock-conflict check for that recipe runs.
        if (versionsToDelete.Select(x => x.Id).Contains(_entity.Id))
        {
            var typedIdOpenedFormula = _entity.GetTypedId();
            await _entityLockHelper.CheckForLockConflicts(EntityLockActionType.DeletingItems, new List<NorrorelTypedId> {typedIdOpenedFormula}, this);
            return;
        }

        // A lazy query over versionsToDelete, evaluated later when filtering RecipeVersions.
        var idsToRemove = versionsToDelete.Select(x => x.Id);
        // Only the sub-recipe variant receives the set of recipe ids the user cannot read.
        var dlg = deleteWithSubRecipes ? new DeleteRecipesConfirmationViewModel(_shellViewModel.TabManager, versionsToDelete, _recipeIdsWithoutReadPermission) : new DeleteRecipesConfirmationViewModel(_shellViewModel.TabManager, versionsToDelete);
        await DialogProvider.ShowWindow(dlg, true, this);

        if (dlg.DeleteConfirmed)
        {
            using (new BusyIndicator(this))
            {
                // Removes rows of this dialog's list that were chosen for deletion and are not
                // keys of the confirmation dialog's EntitiesToDeleteDict.
                var versionsToRemove = RecipeVersions.Where(x => 
                    idsToRemove.Contains(x.Id) && !dlg.EntitiesToDeleteDict.Keys.Contains(x.Id)).ToList();
                var versionsToKeep = RecipeVersions.Except(versionsToRemove).ToList();
                
                // If the default is being removed, the default moves to the nearest lower kept
                // version, else the nearest higher one: kept 1 and 3 with active 2 removed gives
                // 1; kept 2 and 3 with active 1 removed gives 2.
                var activeToRemove = versionsToRemove.FirstOrDefault(x => x.ActiveVersion);
                var idToDefault = 0;
                ListRecipe recipeToActivate = null;
                if (activeToRemove != null)
                {
                    var previous = versionsToKeep.Where(x => x.Version < activeToRemove.Version).OrderByDescending(x => x.Version).FirstOrDefault();
                    previous ??= versionsToKeep.Where(x => x.Version > activeToRemove.Version).OrderBy(x => x.Version).First();
                    recipeToActivate = previous;

                    idToDefault = recipeToActivate.Id;
                    await SetActiveVersion(idToDefault, _entity.Id);
                }

                // Versions are removed from the switch state only after any new default has been
                // set on the server.
                await VersionsSwitchState.RemoveVersions(versionsToRemove.Select(x => x.Id).ToList());

                // Selects the kept row flagged as default, falling back to the version just
                // activated.
                var version = versionsToKeep.FirstOrDefault(x => x.ActiveVersion); // First default
                GridContext.SelectedItem = version ?? recipeToActivate;
                // Re-syncs the switch state's current version with this dialog's CurrentVersion.
                VersionsSwitchState.SetCurrentVersion(CurrentVersion.Id);
            }
        }
    }

    /// <summary>
    /// Builds the version grid with its columns; extended description and the created columns start
    /// hidden, the status column exists only when recipe statuses are enabled, and column layout
    /// comes from a per-grid user setting.
    /// </summary>
    private NorrorelGridContext<ListRecipe> CreateGridContext()
    {
        var context = new NorrorelGridContext<ListRecipe>();

        context.AddFieldLabel(NorrorelTranslateToken.Field_Version, x => x.Version);
        context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
        context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);
        context.AddFieldLabel(NorrorelTranslateToken.Field_VersionInformation, x => x.VersionInformation);
        context.AddFieldCheckBox(BestmixToken.Field_Default, x => x.ActiveVersion);
        if (_applicationSettings.UseRecipeStatuses)
        {
            context.AddFieldLabel(BestmixToken.Field_SampleStatus, x => x.Status);
        }

        // User and time values are cast to IComparable for the grid column.
        context.AddFieldLabel(NorrorelTranslateToken.Field_ModifiedBy, x => (IComparable)x.ModifiedByUserName);
        context.AddFieldLabel(NorrorelTranslateToken.Field_ModifiedOn, x => (IComparable)x.ModifiedOnLocalTime);

        context.AddFieldLabel(NorrorelTranslateToken.Field_CreatedBy, x => (IComparable)x.CreatedByUserName).WithIsVisible(false);
        context.AddFieldLabel(NorrorelTranslateToken.Field_CreatedOn, x => (IComparable)x.CreatedOnLocalTime).WithIsVisible(false);
        
        // Items is the RecipeVersions instance itself, so replacing or removing versions updates
        // the grid without rebuilding it.
        context.Items = RecipeVersions;
        context.SelectedItem = CurrentVersion;
        context.RowDoubleClicked = RowDoubleClicked;
        context.UserSettings = (IControlUserSetting)UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Formula_ManageRecipeVersionsDialogGrid);
        
        return context;
    }
    
    // Events
    private async Task RowDoubleClicked(ListRecipe listRecipe)
    {
        // The caller switches only to a different recipe; the dialog closes in both cases.
        if (listRecipe.Id != _entity.Id)
        {
            await VersionsSwitchState.SwitchEntity(listRecipe.Id);
        }
        await CloseDialog(true);
    }

    public async Task OpenVersion()
    {
        // With no selected row the button does nothing and the dialog stays open.
        if (GridContext.SelectedItem == null)
        {
            return;
        }
        // Same rule as a row double-click: switch only to a different recipe, then close.
        if (GridContext.SelectedItem.Id != _entity.Id)
        {
            await VersionsSwitchState.SwitchEntity(GridContext.SelectedItem.Id);
        }
        await CloseDialog(true);
    }

    public override async Task OnDeactivated(bool close)
    {
        // The callback runs only on a real close and is cleared afterwards, so a later
        // deactivation cannot invoke it again.
        if (close)
        {
            CloseCallback?.Invoke();
            CloseCallback = null;
        }
        await base.OnDeactivated(close);
    }
}
