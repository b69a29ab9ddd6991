/*
 * Drives a dialog that stores a query built elsewhere, either as a new query definition or by
 * overwriting an existing one the user may update. The constructor offers a Create and an Update
 * toggle and a Save button that is enabled once a method is picked. OnInitialized loads the
 * validator, the folders and the updatable definitions; it must finish before SelectSaveMethod
 * runs, because the lookups dereference those lists. SelectSaveMethod creates or opens a
 * server-side QueryDefinition as Entity and rebuilds the forms around it. Save copies the filter
 * of the passed query into Entity, validates, saves and closes it; Cleanup closes whatever entity
 * is still open.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.ToggleImage;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.Validation;
using Bestmix.Business.Validators.QueryDefinitions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.QueryDefinitions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using System.Linq.Expressions;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Frontend.Classes;

namespace Bestmix.Frontend.ViewModels.Wizard.Query
{
    /// <summary>
    /// Dialog view model whose Entity is a server-side QueryDefinition opened or created through
    /// ApiClient, separate from the query passed to the constructor.
    /// </summary>
    public class SaveQueryDefinitionViewModel : DialogViewModelBase, IHasEntity<QueryDefinition>, ICanCancel
    {
        #region private and protected fields : ------------------------------------------------------------

        /// <summary>
        /// The query being saved. It is never saved itself; it supplies the domain subtype name for
        /// new entities, the default Update selection, and the filter that Save writes into Entity.
        /// </summary>
        private readonly QueryDefinition _queryDefinition;

        /// <summary>
        /// Created in OnInitialized; Save dereferences it with "!", so Save needs initialization
        /// first.
        /// </summary>
        private IValidator<QueryDefinition>? _validator;
        /// <summary>
        /// Definitions the current user may update, loaded in OnInitialized and offered by the
        /// Update selection lookup.
        /// </summary>
        private IList<ListQueryDefinition>? _availableQueryDefinitions;
        /// <summary>
        /// Folders in which the user may create query definitions, loaded in OnInitialized and used
        /// by the folder lookup for new entities.
        /// </summary>
        private IList<ListFolder>? _availableFolders;

        #endregion

        #region properties : -------------------------------------------------------------------------------

        private QueryDefinition? entity;

        /// <summary>
        /// Non-generic interface access returns the same possibly null Entity.
        /// </summary>
        IDomainObject IHasEntity.Entity
        {
            get
            {
                return Entity;
            }
        }

        /// <summary>
        /// The entity the dialog edits. Every method that replaces it closes the previous one
        /// through ApiClient.Close, and Save and Cleanup close it as well.
        /// </summary>
        public QueryDefinition? Entity
        {
            get
            {
                return entity;
            }
            private set
            {
                if (Equals(this.entity, value))
                {
                    return;
                }

                this.entity = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Entity));
            }
        }

        /// <summary>
        /// True after OpenNewQueryDefinition and false after OpenExistingQueryDefinition;
        /// CreateHeaderFormContext uses it to choose between an editable folder and a fully
        /// read-only header.
        /// </summary>
        private bool isNewlyCreatedEntity;

        public bool IsNewlyCreatedEntity
        {
            get
            {
                return isNewlyCreatedEntity;
            }
            set
            {
                if (isNewlyCreatedEntity == value)
                {
                    return;
                }

                isNewlyCreatedEntity = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Feeds the dynamic read-only state of the Public checkbox in the general form.
        /// </summary>
        private bool isPublicReadonly;

        public bool IsPublicReadonly
        {
            get
            {
                return isPublicReadonly;
            }
            private set
            {
                if (isPublicReadonly == value)
                {
                    return;
                }

                isPublicReadonly = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Only built for the Update method; Save treats a non-null value as the signal that a
        /// selection is required.
        /// </summary>
        private NorrorelFormContext<SaveQueryDefinitionViewModel>? selectionFormContext;

        public NorrorelFormContext<SaveQueryDefinitionViewModel>? SelectionFormContext
        {
            get
            {
                return selectionFormContext;
            }
            private set
            {
                if (Equals(this.selectionFormContext, value))
                {
                    return;
                }

                selectionFormContext = value;
                OnPropertyChanged();
            }
        }

        private NorrorelFormContext<QueryDefinition>? headerFormContext;

        public NorrorelFormContext<QueryDefinition>? HeaderFormContext
        {
            get
            {
                return headerFormContext;
            }
            private set
            {
                if (Equals(this.headerFormContext, value))
                {
                    return;
                }

                headerFormContext = value;
                OnPropertyChanged();
            }
        }

        private NorrorelFormContext<QueryDefinition>? generalFormContext;

        public NorrorelFormContext<QueryDefinition>? GeneralFormContext
        {
            get
            {
                return generalFormContext;
            }
            private set
            {
                if (Equals(this.generalFormContext, value))
                {
                    return;
                }

                generalFormContext = value;
                OnPropertyChanged();
            }
        }

        private ListQueryDefinition? selectedQueryDefinition;

        /// <summary>
        /// Bound two-way by the selection lookup, which also calls OpenExistingQueryDefinition
        /// after storing a new value.
        /// </summary>
        public ListQueryDefinition? SelectedQueryDefinition
        {
            get
            {
                return selectedQueryDefinition;
            }
            set
            {
                if (Equals(this.selectedQueryDefinition, value))
                {
                    return;
                }

                this.selectedQueryDefinition = value;
                OnPropertyChanged();
            }
        }

        private ESaveQueryDefinition selectedSaveMethod;

        /// <summary>
        /// Stays None until a toggle is picked, which keeps the Save command disabled.
        /// </summary>
        public ESaveQueryDefinition SelectedSaveMethod
        {
            get
            {
                return selectedSaveMethod;
            }
            private set
            {
                if (selectedSaveMethod == value)
                {
                    return;
                }

                selectedSaveMethod = value;
                OnPropertyChanged();
            }
        }

        private List<NorrorelToggleImage>? toggleImages;

        public List<NorrorelToggleImage>? ToggleImages
        {
            get
            {
                return toggleImages;
            }
            set
            {
                if (Equals(this.toggleImages, value))
                {
                    return;
                }

                toggleImages = value;
                OnPropertyChanged();
            }
        }

        public override NorrorelImage Image
        {
            get { return BestmixImage.QueryDefinition; }
        }

        public override HashSet<string> ValidationFieldNamesToExclude
        {
            // Returns a new set on every read.
            get { return new HashSet<string>() { "User", "UserId" }; }
        }

        #endregion

        #region constructor : ------------------------------------------------------------------------------

        public SaveQueryDefinitionViewModel(QueryDefinition queryDefinition, ITabManager tabManager)
        {
            _queryDefinition = queryDefinition;

            TabManager = tabManager;
            DialogTitle = BestmixToken.UILabel_SaveQueryDefinition;
            UseModernStyle = false;
            // Window settings default to 900 by 500 when no stored setting exists.
            WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.WizardSaveQueryDefinition, 900, 500);

            ToggleImages = new()
            {
                new NorrorelToggleImage(BestmixToken.Button_CreateQueryDefinition, NorrorelImage.CreateNew, ESaveQueryDefinition.Create, NorrorelImageSize.Image64)
                {
                    // Only the Create toggle is gated here; the Update list is limited instead by
                    // the HasUpdatePermission filter in OnInitialized.
                    IsEnabled = Permissions.HasPermissionForGivenDomainType(BestmixDomainType.QueryDefinition, EntityPermission.Create),
                },
                new NorrorelToggleImage(BestmixToken.Button_UpdateQueryDefinition, BestmixImage.UpdateExisting, ESaveQueryDefinition.Update, NorrorelImageSize.Image64),
            };

            // Save is the default button and can execute only when SelectedSaveMethod is not None.
            CustomButtons.Add(new DialogButton(NorrorelTranslateToken.Button_Save, CommandBuilder.CreateAsync(Save, () => SelectedSaveMethod != ESaveQueryDefinition.None), isDefault: true));
        }

        #endregion

        #region OnInitialized : ----------------------------------------------------------------------------

        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            // Initialize validator
            _validator = new QueryDefinitionValidator(this, ApiClient.ListObjectCache, Permissions);

            // Load available query definitions and folders
            IList<ListFolder> folders = await ApiClient.GetListObjects<ListFolder>(ApiFilter.ForDomainType(BestmixDomainType.QueryDefinition.Name), false);
            // Keeps only folders whose folder security grants Create for query definitions, so a
            // new entity cannot be placed elsewhere.
            _availableFolders = Permissions.FilterFoldersForGivenDomainTypeFolderSecurityProperty<ListFolder>(folders, BestmixDomainType.QueryDefinition, EntityPermission.Create, SharedBusinessServices.ListObjectCache);

            // Asks the server only for definitions the current user may update.
            ApiFilter apiFilter = new() { { "HasUpdatePermission", "True" } };
            _availableQueryDefinitions = await ApiClient.GetListObjects<ListQueryDefinition>(apiFilter);
        }

        #endregion

        #region SelectSaveMethod : -------------------------------------------------------------------------

        /// <summary>
        /// Items that are not toggle images carrying an ESaveQueryDefinition are ignored.
        /// </summary>
        public async Task SelectSaveMethod(object? selectedItem)
        {
            if (selectedItem is NorrorelToggleImage selectedToggleImage)
            {
                if (selectedToggleImage.Enum is ESaveQueryDefinition saveQueryDefinition)
                {
                    // All forms are cleared first so the view drops forms bound to the old entity
                    // while it is closed and replaced.
                    SelectionFormContext = null;
                    HeaderFormContext = null;
                    GeneralFormContext = null;

                    SelectedSaveMethod = saveQueryDefinition;

                    if (saveQueryDefinition == ESaveQueryDefinition.Create)
                    {
                        await OpenNewQueryDefinition();
                    }
                    else if (saveQueryDefinition == ESaveQueryDefinition.Update)
                    {
                        // Opens the passed query itself when it is saved and readable; otherwise
                        // the selection and Entity end up null until the user picks one.
                        await OpenExistingQueryDefinition(GetDefaultQueryDefinitionSelection());
                        SelectionFormContext = CreateSelectionFormContext();
                    }

                    // Header and general forms are built last because they read Entity and
                    // IsNewlyCreatedEntity as set by the open methods.
                    HeaderFormContext = await CreateHeaderFormContext();
                    GeneralFormContext = CreateGeneralFormContext();
                }
            }
        }

        #endregion

        #region CreateSelectionFormContext : --------------------------------------------------------------

        private NorrorelFormContext<SaveQueryDefinitionViewModel> CreateSelectionFormContext()
        {
            NorrorelFormContext<SaveQueryDefinitionViewModel> formContext = new();

            NorrorelFilter<ListQueryDefinition> queryDefinitionFilter = new();
            // Restricts the lookup to definitions with the same domain subtype name as the query
            // being saved.
            queryDefinitionFilter.AddFilterOrFields(x => x.DomainSubTypeName, [_queryDefinition.DomainSubTypeName]);

            // Picking an item reopens Entity via OpenExistingQueryDefinition; the field is
            // required, and Save enforces this separately.
            formContext.AddFieldForeignKeyLookup(null, this, BestmixDomainType.QueryDefinition.TranslateToken, x => x.SelectedQueryDefinition, _availableQueryDefinitions!, queryDefinitionFilter, additionalOnSelectItemChanged: OpenExistingQueryDefinition)
                .WithIsRequired();

            // The form is bound to the view model itself, not to Entity.
            formContext.Entity = this;

            return formContext;
        }

        private async Task<NorrorelFormContext<QueryDefinition>> CreateHeaderFormContext()
        {
            NorrorelFormContext<QueryDefinition> formContext = await HeaderFormContextBuilder.CreateHeaderForm(this);

            if (IsNewlyCreatedEntity)
            {
                CustomizeHeaderFormContext(formContext);
            }
            else
            {
                // An existing definition's header cannot be edited in this dialog; only Public
                // stays editable, in the general form.
                formContext.FormFields.ForEach(field => field.IsReadOnly = true);
            }

            return formContext;
        }

        /// <summary>
        /// Swaps the builder's folder field for a lookup limited to _availableFolders, so a new
        /// definition can only go into a folder that allows creation.
        /// </summary>
        private void CustomizeHeaderFormContext(NorrorelFormContext<QueryDefinition> formContext)
        {
            INorrorelFormField folderFormField = formContext.GetField(x => x.Folder);
            _ = formContext.FormFields.Remove(folderFormField);
            formContext.AddFieldForeignKeyLookup(this, this, NorrorelTranslateToken.Field_Folder, x => x.Folder, _availableFolders!);
        }

        private NorrorelFormContext<QueryDefinition> CreateGeneralFormContext()
        {
            NorrorelFormContext<QueryDefinition> formContext = new();

            // The type text is display only and reads the subtype of whatever Entity is current.
            formContext.AddFieldText(NorrorelTranslateToken.Field_Type, s => s.DomainSubType!.DisplayValue, DisplayWidth.Width300)
                .WithIsReadOnly()
                .WithIsOneWayBinding();

            // One-way binding means a click does not write IsPublic directly; the change goes to
            // the server through IsPublicChanged.
            formContext.AddFieldCheckBox(NorrorelTranslateToken.Field_Public, x => x.IsPublic, IsPublicChanged)
                .WithIsOneWayBinding()
                .WithDynamicIsReadOnly(() => IsPublicReadonly);

            // Resolved on each use, so the form follows Entity when it is replaced without being
            // rebuilt.
            formContext.DynamicEntity = () => Entity;

            return formContext;
        }

        private Task IsPublicChanged(bool isPublic)
        {
            // The server function takes the private flag, so the checkbox value is negated:
            // ticking Public sends false.
            return ExecuteFunction(ApiFunction.SetPrivate, Entity!, new FunctionArgument().WithBool(!isPublic));
        }

        private ListQueryDefinition? GetDefaultQueryDefinitionSelection()
        {
            // An unsaved query (Id 0) has nothing to overwrite, so no default is preselected.
            if (_queryDefinition == null || _queryDefinition.Id == 0)
            {
                return null;
            }

            // A query the user cannot read is not preselected either.
            if (!Permissions.HasDataPermission(_queryDefinition, EntityPermission.Read))
            {
                return null;
            }

            return (ListQueryDefinition)_queryDefinition.ConvertToListObject();
        }

        private async Task OpenNewQueryDefinition()
        {
            // Clearing the selection and Entity before closing keeps bindings from touching an
            // entity that is being closed.
            using (WaitCursor.CreateWaitCursor())
            {
                QueryDefinition? existingEntity = Entity;
                IsNewlyCreatedEntity = true;
                SelectedQueryDefinition = null;
                Entity = null;

                if (existingEntity != null)
                {
                    await ApiClient.Close(existingEntity);
                }

                // The new entity is created with the domain subtype of the query being saved,
                // through a chained function argument.
                ApiFunctionWithArgumentCollection argumentCollection = new()
                {
                    new(NorrorelApiFunction.SetDomainSubType, new FunctionArgument().WithString(_queryDefinition.DomainSubTypeName)),
                };

                FunctionArgument functionArgument = argumentCollection.ComposeChainedFunctionArgument();
                Entity = await ApiClient.Create<QueryDefinition>(functionArgument);

                // Public can only be changed by users with the create-public-item permission.
                IsPublicReadonly = !Permissions.HasFunctionPermission(BestmixFunctionPermission.QueryDefinitionFunction_CreatePublicItem);
            }
        }

        private async Task OpenExistingQueryDefinition(ListQueryDefinition? queryDefinition)
        {
            // The lookup calls back here via onValueChanged after the setter has already stored
            // the value, so a selection of the already open saved entity returns early instead of
            // closing and reopening the same entity. A null selection always goes through, so the
            // open entity is closed.
            if (queryDefinition != null && Entity != null && !Entity.IsNew && Entity.Id == queryDefinition.Id)
            {
                return;
            }

            // This runs for every accepted selection, including a null one.
            using (WaitCursor.CreateWaitCursor())
            {
                IsNewlyCreatedEntity = false;
                SelectedQueryDefinition = queryDefinition;

                QueryDefinition? existingEntity = Entity;

                // Only an unsaved entity is cleared before it is closed; a saved one stays in
                // Entity until it is replaced at the open below or cleared when the selection is
                // null.
                if (existingEntity != null && existingEntity.IsNew)
                {
                    Entity = null;
                }

                if (existingEntity != null)
                {
                    await ApiClient.Close(existingEntity);
                }

                // With no selection the previous entity stays closed and Entity is null, which
                // Save later reports as a missing required value.
                if (SelectedQueryDefinition == null)
                {
                    Entity = null;

                    return;
                }

                Entity = await ApiClient.Open<QueryDefinition>(queryDefinition!.Id);

                // The local flag is true when Public may be switched on: the entity is private and
                // the user has the create-public-item permission. For example, a public entity
                // always gives IsPublicReadonly true, while a private entity with the permission
                // gives false.
                bool isPublicReadonly = !Entity.IsPublic && Permissions.HasFunctionPermission(BestmixFunctionPermission.QueryDefinitionFunction_CreatePublicItem);
                IsPublicReadonly = !isPublicReadonly;
            }
        }

        #endregion

        #region Save : ------------------------------------------------------------------------------------

        /// <summary>
        /// Validates and saves the current query definition entity and closes the dialog.
        /// </summary>
        /// <returns>True if save has gone successfully</returns>
        public async Task<bool> Save()
        {
            // Entity exists and is not new
            //---------------------------
            if (Entity != null)
            {
                // Only saved entities can be open in a tab; a new one skips this check.
                if (!Entity.IsNew)
                {
                    // If entity is opened in the tab manager, saving is not possible
                    if ((TabManager?.IsEntityOpen<QueryDefinition>(Entity.Id)) ?? false)
                    {
                       // The dialog stays open and the entity is not saved.
                       _ = DialogProvider.ShowMessageBox(this, BestmixToken.NotPossibleToSave_EntityIsOpened.WithParamsToLower(BestmixDomainType.QueryDefinition.TranslateToken), BestmixToken.NotPossibleToSave);
                        return false;
                    }
                }
            }

            // Verify if a query definition is selected
            //---------------------------
            if (SelectionFormContext != default)
            {
                // For Update, a missing selection or a failed open marks SelectedQueryDefinition
                // as required; for Create this block is skipped because no selection form exists.
                if (Entity == null || (SelectedSaveMethod == ESaveQueryDefinition.Update && SelectedQueryDefinition == null))
                {
                    NorrorelFieldErrors errors = new();
                    errors.AddError(this, nameof(SelectedQueryDefinition), NorrorelTranslateToken.RequiredValue);

                    SelectionFormContext.ProcessFieldErrors(errors, null);

                    _ = DialogProvider.ShowMessageBox(this, NorrorelTranslateToken.MsgBox_StillRequiredFields, NorrorelTranslateToken.MsgBox_SaveFailedTitle);

                    return false;
                }

                // Clears errors shown by an earlier failed attempt.
                SelectionFormContext.ProcessFieldErrors(new NorrorelFieldErrors(), null);
            }

            string? customerSpecificFilterName;

            // Only filters implementing ICustomerSpecificFilter contribute a name; others pass
            // null.
            if (_queryDefinition!.Filter is ICustomerSpecificFilter customerSpecificFilter)
            {
                customerSpecificFilterName = customerSpecificFilter.CustomerSpecificFilterName;
            }
            else
            {
                customerSpecificFilterName = null;
            }

            // The query content is carried over here: the source filter group is rebuilt for the
            // target entity's subtype and stored as JSON on Entity, overwriting any filter an
            // updated definition had.
            IFilter? queryFilter = QueryDefinitionHelper.GetFilterBasedOnQueryDefinitionType(_queryDefinition.Filter!.FilterGroup, Entity!.DomainSubType!.Name, customerSpecificFilterName);
            Entity.SetFilterJson(queryFilter);

            // Validate query definition filter entity
            //------------------------------------
            await _validator!.Validate(Entity);

            // The two known error tokens get their own messages, checked in this order; any other
            // error gets the generic save-failed message.
            if (Entity.FieldErrors.HasErrors())
            {
                if (Entity.FieldErrors.Any(x => x.ErrorTokenName == BestmixToken.UILabel_TheQueryYouBuiltIsNotComplete.Name))
                {
                    _ = DialogProvider.ShowMessageBox(this, BestmixToken.UILabel_TheQueryYouBuiltIsNotComplete, NorrorelTranslateToken.MsgBox_SaveFailedTitle);
                }
                else if (Entity.FieldErrors.Any(x => x.ErrorTokenName == BestmixToken.UiLabel_SaveQueryDefinitionFilterEntitiesInsufficientRights.Name))
                {
                    _ = DialogProvider.ShowMessageBox(this, BestmixToken.UiLabel_SaveQueryDefinitionFilterEntitiesInsufficientRights, NorrorelTranslateToken.MsgBox_SaveFailedTitle);
                }
                else
                {
                    this.ShowSaveFailedMessage(Entity);
                }

                return false;
            }

            // A failed server save keeps Entity open so the user can retry.
            FunctionResponse response = await ApiClient.Save(Entity);
            if (!response.Success)
            {
                this.ShowSaveFailedMessage(Entity);
                return false;
            }

            await ApiClient.Close(Entity);
            // Entity is cleared after closing so Cleanup does not close it a second time.
            Entity = null;

            await base.CloseDialog(true);

            // Always true at this point, since failures return earlier.
            return response.Success;
        }

        #endregion

        #region Cleanup : ---------------------------------------------------------------------------------

        /// <summary>
        /// Closes an entity left open when the dialog ends without a successful save, for example
        /// on cancel.
        /// </summary>
        public override async Task Cleanup()
        {
            if (Entity != null)
            {
                await ApiClient.Close(Entity);
            }
        }

        #endregion
    }
}
