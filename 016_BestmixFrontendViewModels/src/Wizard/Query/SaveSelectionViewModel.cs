/*
 * Lets the user save a query selection either as a new Selection entity or over an existing one
 * they may update. Picking a toggle image runs SelectSaveMethod, which drops the three form
 * contexts, opens a new or existing Selection through the API client into Entity, and then
 * rebuilds the forms for it. Entity is a server-side document, so opening another one first closes
 * the one before it, and Cleanup closes whatever is left open. OnInitialized must run before a
 * save method is chosen, because it creates the validator and loads the folder and selection lists
 * that the forms use. Save validates Entity, attaches the Selections taken from the constructor's
 * selection, saves, closes the document and then closes the dialog.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.ToggleImage;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business;
using Bestmix.Business.Validators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Validation;

namespace Bestmix.Frontend.ViewModels.Wizard.Query
{
    public class SaveSelectionViewModel
        : DialogViewModelBase, IHasEntity<Selection>
    {
        #region fields

        /// <summary>
        /// The selection given to the constructor. It supplies the sub type for new entities and
        /// the lookup filter, the default entry in Update mode, and the Selections that Save writes
        /// into Entity.
        /// </summary>
        private readonly Selection _selection;
        /// <summary>
        /// Created in OnInitialized, so that method must have run before Save is called.
        /// </summary>
        private IValidator<Selection> _validator;
        /// <summary>
        /// Loaded once with HasUpdatePermission=True, so the lookup offers only selections the user
        /// may overwrite.
        /// </summary>
        private IList<ListSelection> _availableSelections;
        /// <summary>
        /// Holds the folders of the Selection domain type. CustomizeHeaderFormContext narrows them
        /// further by the FolderId security property.
        /// </summary>
        private IList<ListFolder> _availableFolders;

        #endregion

        #region IHasEntity

        IDomainObject IHasEntity.Entity => Entity;

        private Selection entity;
        /// <summary>
        /// The Selection currently opened through the API client. It is null while a switch is in
        /// progress, when the lookup is cleared, and after a successful save.
        /// </summary>
        public Selection Entity
        {
            get => entity;
            private set
            {
                if (Equals(entity, value)) return;
                entity = value;
                OnPropertyChanged(nameof(Entity));
            }
        }

        #endregion

        #region Properties

        private bool isNewlyCreatedEntity;
        /// <summary>
        /// OpenNewSelection sets this to true and OpenExistingSelection sets it to false.
        /// CreateHeaderFormContext uses it to pick editable header fields or all read-only ones.
        /// </summary>
        public bool IsNewlyCreatedEntity
        {
            get => isNewlyCreatedEntity;
            set
            {
                if (isNewlyCreatedEntity == value) return;
                isNewlyCreatedEntity = value;
                OnPropertyChanged(nameof(IsNewlyCreatedEntity));
            }
        }

        private bool isPublicReadonly;
        /// <summary>
        /// Read by the Public checkbox through WithDynamicIsReadOnly, so changing it locks or
        /// unlocks the box without rebuilding the form.
        /// </summary>
        public bool IsPublicReadonly
        {
            get => isPublicReadonly;
            private set
            {
                if (isPublicReadonly == value) return;
                isPublicReadonly = value;
                OnPropertyChanged(nameof(IsPublicReadonly));
            }
        }

        private NorrorelFormContext<SaveSelectionViewModel> selectionFormContext;
        /// <summary>
        /// Built only in Update mode. Save treats a non-null value as the sign that a target
        /// selection must be chosen.
        /// </summary>
        public NorrorelFormContext<SaveSelectionViewModel> SelectionFormContext
        {
            get => selectionFormContext;
            private set
            {
                if (Equals(selectionFormContext, value)) return;
                selectionFormContext = value;
                OnPropertyChanged(nameof(SelectionFormContext));
            }
        }

        private NorrorelFormContext<Selection> headerFormContext;
        public NorrorelFormContext<Selection> HeaderFormContext
        {
            get => headerFormContext;
            private set
            {
                if (Equals(headerFormContext, value)) return;
                headerFormContext = value;
                OnPropertyChanged(nameof(HeaderFormContext));
            }
        }

        private NorrorelFormContext<Selection> generalFormContext;
        public NorrorelFormContext<Selection> GeneralFormContext
        {
            get => generalFormContext;
            private set
            {
                if (Equals(generalFormContext, value)) return;
                generalFormContext = value;
                OnPropertyChanged(nameof(GeneralFormContext));
            }
        }

        private ListSelection selectedSelection;
        public ListSelection SelectedSelection
        {
            get => selectedSelection;
            set
            {
                if (Equals(selectedSelection, value)) return;
                selectedSelection = value;
                OnPropertyChanged(nameof(SelectedSelection));
            }
        }

        private ESaveSelection selectedSaveMethod;
        /// <summary>
        /// Stays None until a toggle image is picked. The Save button's command is disabled while
        /// it is None.
        /// </summary>
        public ESaveSelection SelectedSaveMethod
        {
            get => selectedSaveMethod;
            private set
            {
                if (selectedSaveMethod == value) return;
                selectedSaveMethod = value;
                OnPropertyChanged(nameof(SelectedSaveMethod));
            }
        }

        private List<NorrorelToggleImage> toggleImages;
        public List<NorrorelToggleImage> ToggleImages
        {
            get => toggleImages;
            set
            {
                if (Equals(toggleImages, value)) return;
                toggleImages = value;
                OnPropertyChanged(nameof(ToggleImages));
            }
        }

        public override NorrorelImage Image => BestmixImage.Selection;

        /// <summary>
        /// Keeps User and UserId out of the field names used for validation.
        /// </summary>
        public override HashSet<string> ValidationFieldNamesToExclude => ["User", "UserId"];

        #endregion

        #region Initialization

        public SaveSelectionViewModel(Selection selection)
        {
            _selection = selection;
            DialogTitle = BestmixToken.UILabel_SaveSelection;
            UseModernStyle = false;
            // Uses the stored window size for this dialog, or creates a setting starting at 900 by
            // 500.
            WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.WizardSaveSelection, 900d, 500d);

            ToggleImages = new List<NorrorelToggleImage>
            {
                new NorrorelToggleImage(BestmixToken.Button_CreateSelection, NorrorelImage.CreateNew, ESaveSelection.Create, NorrorelImageSize.Size64)
                {
                    // The Create toggle depends on the create permission for Selection. The Update
                    // toggle is always enabled.
                    IsEnabled = Permissions.HasPermissionForGivenDomainType(BestmixDomainType.Selection, EntityPermission.Create)
                },
                new NorrorelToggleImage(BestmixToken.Button_UpdateSelection, BestmixImage.UpdateExisting, ESaveSelection.Update, NorrorelImageSize.Size64)
            };

            CustomButtons.Add(new DialogButton(NorrorelTranslateToken.Button_Save, CommandBuilder.CreateAsync(Save, () => SelectedSaveMethod != ESaveSelection.None), colorStyle: ButtonColorStyle.Success, isDefault: true));
        }

        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            _validator = new SelectionValidator(this);

            // Loads the folder and selection lists here rather than in the constructor, because
            // each call is awaited.
            _availableFolders = await ApiClient.GetListObjects<ListFolder>(ApiFilter.ForDomainType(BestmixDomainType.Selection.Name));
            _availableSelections = await ApiClient.GetListObjects<ListSelection>(new ApiFilter { { "HasUpdatePermission", "True" } });
        }
        
        #endregion
        
        #region FormContext

        private NorrorelFormContext<SaveSelectionViewModel> CreateSelectionFormContext()
        {
            var formContext = new NorrorelFormContext<SaveSelectionViewModel>();

            var filter = new NorrorelFilter<ListSelection>();
            // Limits the lookup to selections that share the DomainSubTypeName of the selection
            // being saved.
            filter.AddFilterOrFields(x => x.DomainSubTypeName, [_selection.DomainSubTypeName]);

            // additionalOnSelectItemChanged routes every lookup change through
            // OpenExistingSelection, so Entity follows the chosen row.
            formContext
                .AddFieldForeignKeyLookup(null, this, BestmixDomainType.Selection.TranslateToken, x => x.SelectedSelection, _availableSelections, filter, additionalOnSelectItemChanged: OpenExistingSelection)
                    .WithIsRequired()
                ;

            formContext.Entity = this;
            return formContext;
        }

        private async Task<NorrorelFormContext<Selection>> CreateHeaderFormContext()
        {
            var formContext = await HeaderFormContextBuilder.CreateHeaderForm(this);
            // A new entity gets editable header fields. An existing one is shown read-only, so
            // only its selections and public flag can change.
            if (IsNewlyCreatedEntity)
            {
                CustomizeHeaderFormContext(formContext);
            }
            else
            {
                formContext.FormFields.ForEach(field => field.IsReadOnly = true);
            }

            return formContext;
        }

        public void CustomizeHeaderFormContext(NorrorelFormContext<Selection> formContext)
        {
            // Swaps the builder's folder field for a lookup limited to folders the user may set as
            // FolderId and that belong to the Selection domain type.
            var folderFormField = formContext.GetField(x => x.Folder);
            formContext.FormFields.Remove(folderFormField);

            var availableListFolders = Permissions.FilterForGivenDomainTypeSecurityProperty(_availableFolders, BestmixDomainType.Selection, nameof(Selection.FolderId));
            formContext.AddFieldForeignKeyLookup(this, this, NorrorelTranslateToken.Field_Folder, x => x.Folder, availableListFolders,
                new NorrorelFilter<ListFolder>(x => x.DomainTypeName, BestmixDomainType.Selection.Name));
        }

        private NorrorelFormContext<Selection> CreateGeneralFormContext()
        {
            var formContext = new NorrorelFormContext<Selection>();

            // Shows the sub type of the current entity as display text only.
            formContext.AddFieldText(NorrorelTranslateToken.Field_Type, s => s.DomainSubType.DisplayValue)
                    .WithIsReadOnly()
                    .WithIsOneWayBinding();

            // One-way binding means ticking the box does not write IsPublic. IsPublicChanged sends
            // SetPrivate with the inverted flag instead, so ticking Public sends
            // SetPrivate(false).
            formContext.AddFieldCheckBox(NorrorelTranslateToken.Field_Public, x => x.IsPublic, IsPublicChanged)
                .WithIsOneWayBinding()
                .WithDynamicIsReadOnly(() => IsPublicReadonly)
                ;

            // A lambda rather than a fixed entity, so the form always reads whichever Selection is
            // open now.
            formContext.DynamicEntity = () => Entity;

            return formContext;
        }

        #endregion
        
        #region Functions

        private Task IsPublicChanged(bool isPublic)
        {
            return ExecuteFunction(ApiFunction.SetPrivate, Entity, new FunctionArgument().WithBool(!isPublic));
        }

        private ListSelection GetDefaultSelectionForSelection()
        {
            // Returns null when no selection was given or its Id is 0, meaning it is not stored.
            // Update mode then opens nothing, and the lookup starts empty.
            if (_selection == null || _selection.Id == 0) return null;

            // Without read permission the selection is not offered as the default either.
            if (!Permissions.HasDataPermission(_selection, EntityPermission.Read))
                return null;

            return (ListSelection) _selection.ConvertToListObject();
        }

        private async Task OpenNewSelection()
        {
            using (WaitCursor.CreateWaitCursor())
            {
                // Clears the state before the awaited close, so the bound view stops showing the
                // document that is being closed.
                var previousSelection = Entity;

                IsNewlyCreatedEntity = true;
                SelectedSelection = null;
                Entity = null;
                
                // Close Previous Opened Selection
                if (previousSelection != null) await ApiClient.Close(previousSelection);

                // Creates the entity with SetDomainSubType chained to _selection's sub type, so it
                // matches the query being saved.
                var functions = new ApiFunctionWithArgumentCollection
                {
                    new(NorrorelApiFunction.SetDomainSubType, new FunctionArgument().WithString(_selection.DomainSubTypeName))
                };
                var arguments = functions.ComposeChainedFunctionArgument();

                Entity = await ApiClient.Create<Selection>(arguments);

                // A new entity can be made public only with the create-public-item function
                // permission.
                IsPublicReadonly = !Permissions.HasFunctionPermission(BestmixFunctionPermission.SelectionFunction_CreatePublicItem);
            }
        }

        private async Task OpenExistingSelection(ListSelection selection)
        {
            // Does nothing when the lookup picks the stored entity already open. With Entity Id 7
            // open and selection Id 7 chosen, it returns here instead of closing and reopening the
            // document.
            if (selection != null && Entity != null && !Entity.IsNew && Entity.Id == selection.Id) return;

            using (WaitCursor.CreateWaitCursor())
            {
                IsNewlyCreatedEntity = false;
                SelectedSelection = selection;
                
                var previousSelection = Entity;

                // Close New EntityContext (in case he wants to choose an existing)
                if (previousSelection is {IsNew: true}) Entity = null;

                // Close Previous Opened Selection
                if (previousSelection != null) await ApiClient.Close(previousSelection);

                // A cleared lookup leaves no entity open, and Save then reports the required
                // field.
                if (SelectedSelection == null)
                {
                    Entity = null;
                    return;
                }

                // Open new Selection
                Entity = await ApiClient.Open<Selection>(selection.Id);

                // The public flag stays editable only on a private selection with the
                // create-public permission. An already public selection gives false here, so the
                // checkbox is read-only.
                var mayChangeAccessProperty = !Entity.IsPublic && Permissions.HasFunctionPermission(BestmixFunctionPermission.SelectionFunction_CreatePublicItem);
                IsPublicReadonly = !mayChangeAccessProperty;
            }
        }
        
        /// <summary>
        /// Closes any document still open when the dialog ends. After a successful save Entity is
        /// null, so nothing is closed twice.
        /// </summary>
        public override async Task Cleanup()
        {
            if (Entity != null)
                await ApiClient.Close(Entity);
        }

        #endregion

        #region Toggle Method and Save
        
        public async Task SelectSaveMethod(object selectedItem)
        {
            // Ignores any item that is not a toggle image carrying an ESaveSelection value.
            if (selectedItem is NorrorelToggleImage norrorelToggleImage && norrorelToggleImage.Enum is ESaveSelection saveSelection)
            {
                // Drops the forms before awaiting the new entity, so no form stays bound to the
                // entity being closed.
                SelectionFormContext = null;
                HeaderFormContext = null;
                GeneralFormContext = null;
                
                SelectedSaveMethod = saveSelection;

                switch (saveSelection)
                {
                    case ESaveSelection.Create:
                        await OpenNewSelection();
                        break;
                    case ESaveSelection.Update:
                        // Opens the default selection first, so the lookup form is built with
                        // SelectedSelection already set.
                        await OpenExistingSelection(GetDefaultSelectionForSelection());
                        SelectionFormContext = CreateSelectionFormContext();
                        break;
                }

                // Built after the open call, because the header depends on IsNewlyCreatedEntity
                // and the current Entity.
                HeaderFormContext = await CreateHeaderFormContext();
                GeneralFormContext = CreateGeneralFormContext();
            }
        }

        /// <summary>
        /// Returns true only when the server save succeeds. Each failure shows a message and leaves
        /// the dialog open.
        /// </summary>
        public async Task<bool> Save()
        {
            if (SelectionFormContext != null)
            {
                // In Update mode a missing entity or an empty lookup marks SelectedSelection as
                // required.
                if (Entity == null || (SelectedSaveMethod == ESaveSelection.Update && SelectedSelection == null))
                {
                    var errors = new NorrorelFieldErrors();
                    errors.AddError(this, nameof(SelectedSelection), NorrorelTranslateToken.RequiredValue);
                    SelectionFormContext.ProcessFieldErrors(errors);

                    DialogProvider.ShowMessageBox(this, NorrorelTranslateToken.MsgBox_StillRequiredFields, NorrorelTranslateToken.MsgBox_SaveFailedTitle, MsgBoxButton.Ok, MsgBoxImage.Warning, defaultButton: MsgBoxResult.Ok);
                    
                    return false;
                }

                // Passes an empty error set so earlier lookup errors disappear once the check
                // passes.
                SelectionFormContext.ProcessFieldErrors(new NorrorelFieldErrors());
            }

            // Validation results are read back from Entity.FieldErrors.
            await _validator.Validate(Entity);
            if (Entity.FieldErrors.HasErrors())
            {
                this.ShowSaveFailedMessage(Entity);
                return false;
            }

            // Writes the Clone of _selection's Selections into Entity just before saving, so the
            // latest query content is stored.
            Entity.Selections = GetSelections();

            var response = await ApiClient.Save(Entity);
            if (!response.Success)
            {
                this.ShowSaveFailedMessage(Entity);
                return false;
            }
            
            // Close EntityContext Document (used for Query Execution)
            await ApiClient.Close(Entity);

            Entity = null;

            // Closes the dialog with a true result after a successful save.
            await CloseDialog(true);
            return response.Success;
        }

        /// <summary>
        /// Supplies Entity.Selections at save time as the Clone of the constructor selection's
        /// Selections.
        /// </summary>
        private EntityIdBlobCollection GetSelections()
        {
            return _selection.Selections.Clone();
        }

        #endregion
    }
}
