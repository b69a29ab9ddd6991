/*
 * Keeps the list of recipe versions shown by a recipe edit view model, and runs the copy of a
 * recipe to a new version. RecipeVersionIds holds the ids to show. SetVersions reloads list
 * objects from the API for those ids, drops any without read permission and raises
 * VersionsChanged. AddVersion and RemoveVersions edit the ids and then reload. A reload only
 * happens while IsDirty is true; a Transition from KeepVersions clears that flag until it is
 * disposed. CopyRecipeToNewVersion goes through confirmation, the optional sub-recipe and
 * reason-for-change dialogs and the API call, then adds and opens the new version.
 */
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Copy;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.CommonEventArgs.Formulas;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Bestmix.Frontend.ViewModels.Formulas.Popups;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public class RecipeVersionsSwitchState
    {
        #region Field

        private readonly RecipeEditViewModel _editVM;
        private readonly ApplicationSettings _applicationSettings;
        /// <summary>
        /// Used by SetVersions: when true, every loaded version gets BlockedRecipe set to false,
        /// whatever the server sent.
        /// </summary>
        private readonly bool IgnoreBlockedRecipePermission;
        /// <summary>
        /// A single reason object is kept for the life of this instance. The reason-for-change
        /// dialog edits it and both copy calls read ReasonForChange from it, so a reason entered
        /// for one copy is still there for the next.
        /// </summary>
        private AuditTrailReasonForChange _reasonForChange { get; set; }

        #endregion Field

        #region Property

        /// <summary>
        /// The ids that SetVersions filters the API list down to. Versions is only rebuilt from
        /// these ids when a reload runs.
        /// </summary>
        public List<int> RecipeVersionIds { get; set; } = new List<int>();

        #endregion Property


        #region Constructor

        public RecipeVersionsSwitchState(RecipeEditViewModel editVM, bool ignoreBlockedRecipePermission)
        {
            _editVM = editVM;
            _applicationSettings = new ApplicationSettings(editVM.ClientContext);
            _reasonForChange = new AuditTrailReasonForChange();
            // Starts dirty so that the first SetVersions call actually loads the list.
            IsDirty = true;
            Versions = new List<ListRecipe>();
            IgnoreBlockedRecipePermission = ignoreBlockedRecipePermission;
        }

        #endregion Constructor

        #region Functions

        /// <summary>
        /// Gates SetVersions: while this is false, reloads and VersionsChanged are skipped. It is
        /// changed only through Transition.
        /// </summary>
        public bool IsDirty { get; private set; }

        public ListRecipe CurrentVersion { get; private set; }
        public ListRecipe DefaultVersion { get; private set; }

        public List<ListRecipe> Versions { get; set; }

        public bool RefreshAfterClosingManageVersions { get; set; }



        public List<int> GetVersionIds() => Versions.Select(x => x.Id).ToList();

        public List<ComboFormItem> GetComboItems() => Versions.Select(GetItem).ToList();

        public ComboFormItem GetItem(ListRecipe rec) => new ComboFormItem(rec.Id, rec.VersionListDisplayValue);

        /// <summary>
        /// Wrap work in a using block with this Transition so that SetVersions calls inside it do
        /// nothing. Dispose restores the flag to its earlier value.
        /// </summary>
        public RecipeVersionsSwitchState.Transition KeepVersions() => new RecipeVersionsSwitchState.Transition(this, false);

        public Task SwitchEntity(int id) => _editVM.SwitchEntity(id);

        /// <summary>
        /// SingleOrDefault throws if more than one version is active. If none is active, reading Id
        /// on the null result throws.
        /// </summary>
        public int GetActiveVersionId() => Versions.SingleOrDefault(x => x.ActiveVersion).Id;

        public async Task<DeactivateRecipeVersionResult> DisableActiveVersionForRecipe(int entityId, Guid formulaMasterGuid)
        {
            var result = await _editVM.ExecuteFunction(
                ApiFunction.DeactivateRecipeVersion,
                _editVM.Entity,
                new DeactivateRecipeVersionArg(entityId, formulaMasterGuid)).ConfigureAwait(false);
            return result.Result.Json.FromJson<DeactivateRecipeVersionResult>();
        }

        /// <summary>
        /// A null dialog result counts as false, so a No answer and a Cancel answer are handled the
        /// same way.
        /// </summary>
        public bool ConfirmCopyToNewVersion(ViewModelBase vmb = null)
        {
            var ownerViewModel = vmb ?? _editVM;
            return _editVM.DialogProvider.ShowMessageBox(ownerViewModel, BestmixToken.MsgBox_CopyToNewVersionConfirmation,
                BestmixToken.UILabel_CopyToNewVersion, Norrorel.Framework.Frontend.Enums.MsgBoxButton.YesNoCancel,
                Norrorel.Framework.Frontend.Enums.MsgBoxImage.Warning).GetValueOrDefault();
        }

        // Proceeds with/without sub recipes dialog and reason for change if requested.
        public async Task CopyRecipeToNewVersion(Recipe entity, bool withSubRecipes)
        {
            // Stops with an error box before any dialog or API call when the entity's status
            // settings do not allow a new version.
            if (!StatusSettingsHelper.CanCreateNewVersion(entity))
            {
                _editVM.DialogProvider.ShowMessageBox(_editVM, BestmixToken.ErrMsg_MissingStatusSetting_CannotCopyToNewVersion,
                    BestmixToken.UILabel_CopyToNewVersion, Norrorel.Framework.Frontend.Enums.MsgBoxButton.Ok,
                    Norrorel.Framework.Frontend.Enums.MsgBoxImage.Error);
                return;
            }

            // Built before the dialog is shown because its CopyItems are read after the dialog
            // closes and are passed to the copy call.
            var recipeCopyToNewVersionWithIncludesDialogViewModel =
                new RecipeCopyToNewVersionWithIncludesDialogViewModel(entity, RecipeCopyToNewVersionWithIncludesDialogViewModel.DataOrigin.InMemoryData);
            // With sub recipes, the plain yes/no confirmation is skipped and the includes dialog
            // takes its place. Without them, the confirmation must return true.
            if (withSubRecipes || ConfirmCopyToNewVersion())
            {
                if (!withSubRecipes || await _editVM.DialogProvider.ShowDialog(recipeCopyToNewVersionWithIncludesDialogViewModel))
                {
                    // When settings ask for a reason, cancelling that dialog aborts the copy
                    // before the API is called.
                    if (_applicationSettings.RecipeAuditTrailAskReasonForChange)
                    {
                        var reasonForChangeViewModel = new ReasonForChangeViewModel(_reasonForChange);
                        var dialogResult = await _editVM.DialogProvider.ShowDialog(reasonForChangeViewModel, _editVM);
                        if (!dialogResult)
                            return;
                    }

                    Recipe newVersion;
                    if (withSubRecipes)
                    {
                        newVersion = await ExecuteCopyRecipeAndSubRecipesToNewVersion(entity,
                            recipeCopyToNewVersionWithIncludesDialogViewModel.CopyItems.ToList());
                        // Packaging set changes are attached to the copy before the new id is
                        // added to the version list.
                        await RecipeEditViewModel.AddPackagingSetsChangesToCopy(_editVM, newVersion.Id);
                        // Passing false means VersionsChanged carries a null new-version id. The
                        // list is still reloaded if IsDirty is true.
                        await AddVersion(newVersion.Id, false);
                        // This path opens the new version by id; the plain path below passes the
                        // returned Recipe object.
                        await _editVM.OpenEntity(newVersion.Id);
                    }
                    else
                    {
                        newVersion = await ExecuteCopyRecipeToNewVersion(entity);
                        await RecipeEditViewModel.AddPackagingSetsChangesToCopy(_editVM, newVersion.Id);

                        await AddVersion(newVersion.Id, false);
                        await _editVM.OpenEntity(newVersion);
                    }

                    //only refresh the parts of the formula namely the ingredients and other parts if the formula is not closed.
                    //it could happen that the formula is closed and the newversion is still being copied. In that case we obtained
                    //a error while refreshing.
                    if (!_editVM.IsClosed)
                    {
                        await _editVM.RefreshParts();
                        _editVM.TabManager.UpdateConcurrentTab(_editVM, newVersion.Id);
                    }
                }
            }
        }

        /// <summary>
        /// The wait cursor stays up until the response is deserialized into the new Recipe.
        /// </summary>
        private async Task<Recipe> ExecuteCopyRecipeToNewVersion(Recipe entity)
        {
            using (_editVM.WaitCursor.CreateWaitCursor())
            {
                var arg = new RecipeCopyToNewVersionArg(entity.Id, false, entity, _reasonForChange.ReasonForChange);

                var result = await _editVM.ApiClient.ExecuteFunction(
                    ApiFunction.RecipeCopyToNewVersion,
                    entity,
                    arg);

                return result.Result.Json.FromJson<Recipe>();
            }
        }

        /// <summary>
        /// Same as ExecuteCopyRecipeToNewVersion, but calls the with-includes function and passes
        /// the sub-recipe copy items.
        /// </summary>
        private async Task<Recipe> ExecuteCopyRecipeAndSubRecipesToNewVersion(Recipe entity, List<CopyRecipeDto> copyRecipeDtos)
        {
            using (_editVM.WaitCursor.CreateWaitCursor())
            {
                var arg = new RecipeCopyToNewVersionArg(entity.Id, false, entity, _reasonForChange.ReasonForChange, copyRecipeDtos);

                var result = await _editVM.ApiClient.ExecuteFunction(
                    ApiFunction.RecipeCopyWithIncludesToNewVersion,
                    entity,
                    arg);

                return result.Result.Json.FromJson<Recipe>();
            }
        }

        #endregion Functions

        #region Events

        public event EventHandler<VersionChangedEventArgs> CurrentVersionChanged;

        public event EventHandler<VersionCollectionChangedEventArgs> VersionsChanged;

        #endregion Events
        /// <summary>
        /// If fewer versions come back than there are ids, the fetch is retried up to 10 more
        /// times, 500 ms apart. For example, with 3 ids and 2 rows returned, it waits at most about
        /// 5 s and then uses whatever it has.
        /// </summary>
        public async Task SetVersions(int? newEntityVersionId = null, List<int> removedEntityIds = null)
        {
            if (IsDirty)
            {
                int retryTimeout = 0;
                var versions = (from recipe in await _editVM.ApiClient.GetListObjects<ListRecipe>() where RecipeVersionIds.Contains(recipe.Id) select recipe).ToList();

                if (RecipeVersionIds.Count != versions.Count)
                {
                    while (retryTimeout < 10)
                    {
                        await Task.Delay(500);
                        versions = (from recipe in await _editVM.ApiClient.GetListObjects<ListRecipe>() where RecipeVersionIds.Contains(recipe.Id) select recipe).ToList();
                        ++retryTimeout;
                        if (RecipeVersionIds.Count == versions.Count)
                        {
                            break;
                        }
                    }
                }

                // Select changes BlockedRecipe on the fetched list objects themselves before they
                // become Versions.
                versions = versions.Where(x => x.HasReadPermission).Select(x => { x.BlockedRecipe = x.BlockedRecipe && !IgnoreBlockedRecipePermission; return x; }).ToList();
                Versions = versions;
                // Raised after every dirty reload, even when the list did not change.
                VersionsChanged?.Invoke(this, new VersionCollectionChangedEventArgs(newEntityVersionId, removedEntityIds));
            }
        }

        /// <summary>
        /// The id is added first so that the reload includes it. When updateMudc is true, the id is
        /// also passed as the new version in the event args.
        /// </summary>
        public async Task AddVersion(int versionId, bool updateMudc = true)
        {
            RecipeVersionIds.Add(versionId);

            await SetVersions(updateMudc ? versionId : (int?)null);
        }

        public async Task RemoveVersions(List<int> versionIds)
        {
            // Every matching id is removed, duplicates included. The removed ids are then passed
            // to the reload's event args.
            RecipeVersionIds.RemoveAll(x => versionIds.Contains(x));
            await SetVersions(null, versionIds);
        }

        public void SetCurrentVersion(int currentVersionId)
        {
            // An unknown id sets CurrentVersion to null and raises no event.
            CurrentVersion = Versions.FirstOrDefault(x => x.Id == currentVersionId);
            if (CurrentVersion is not null)
                CurrentVersionChanged?.Invoke(this, new VersionChangedEventArgs(CurrentVersion.Id));
        }

        /// <summary>
        /// Scoped override of IsDirty: the constructor saves the current value and applies the
        /// given one, and Dispose puts the saved value back.
        /// </summary>
        public class Transition : IDisposable
        {
            #region Fields

            private RecipeVersionsSwitchState _state;
            private bool _wasDirty;


            #endregion Fields

            #region Constructor

            public Transition(RecipeVersionsSwitchState state, bool isDirty)
            {
                _state = state;
                _wasDirty = state.IsDirty;
                state.IsDirty = isDirty;
            }

            #endregion Constructor

            #region Functions

            public void Dispose() => _state.IsDirty = _wasDirty;

            #endregion Functions
        }
    }
}
