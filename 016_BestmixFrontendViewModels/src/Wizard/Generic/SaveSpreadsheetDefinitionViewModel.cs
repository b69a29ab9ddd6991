/*
 * Saves a spreadsheet layout string into a spreadsheet definition, either a new one or an existing
 * one the user picks, from a dialog. The two toggle buttons call SetProcessTo, which picks or
 * fetches Entity, rebuilds the header, general and selection form contexts and the validator, and
 * marks the dialog initialized so its Save button can run. Save refuses when the entity is open in
 * a tab or a required pick is missing, then validates, copies the layout in and saves through the
 * API client. It opens a working copy around an update when none is held and closes it afterwards.
 * Cleanup closes any working copies still held when the dialog goes away, and the property setters
 * raise notifications for the computed properties that depend on them.
 */
using System.Runtime.CompilerServices;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Validation;
using Bestmix.Business.Validators;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Wizard.Generic;

public class SaveSpreadsheetDefinitionViewModel : DialogViewModelBase,
    IHasEntity<SpreadsheetDefinition>,
    IHasEntity,
    ICanSave,
    ICanCancel
{
    #region Private fields

    /// <summary>
    /// Gates the dialog's Save button command; it becomes true on the first SetProcessTo call and
    /// is never reset.
    /// </summary>
    private bool _isInitialized;
    /// <summary>
    /// Copied into Entity.Layout immediately before each save, whichever mode is chosen.
    /// </summary>
    private readonly string _layout;
    /// <summary>
    /// The definition the dialog was opened with; it is the create-mode entity when still new and
    /// supplies the DomainSubTypeName that limits the update choices.
    /// </summary>
    private readonly SpreadsheetDefinition _spreadsheetDefinition;
    /// <summary>
    /// Applied to a definition created on the server, through the
    /// SetSpreadsheetDefinitionDomainSubType API function.
    /// </summary>
    private readonly BestmixSpreadsheetDefinitionType _spreadsheetDefinitionType;
    /// <summary>
    /// Cached so switching to Create several times reuses one server-created definition instead of
    /// creating a new one each time; Cleanup closes its working copy.
    /// </summary>
    private SpreadsheetDefinition _newlyCreatedSpreadsheetDefinition;

    #endregion

    #region Public properties

    public override NorrorelImage Image => NorrorelImage.SpreadsheetDefinition;

    /// <summary>
    /// Depends on two setters, IsNewlyCreatedEntity and SpreadsheetDefinitionToUpdate, which both
    /// raise a change for this name.
    /// </summary>
    public bool IsFormVisible => IsNewlyCreatedEntity || SpreadsheetDefinitionToUpdate != null;

    private NorrorelFormContext<SpreadsheetDefinition> _headerFormContext;

    public NorrorelFormContext<SpreadsheetDefinition> HeaderFormContext
    {
        get => _headerFormContext;
        set
        {
            // Assigning the same instance again returns early, so bound views get no redundant
            // change notification.
            if (Equals(_headerFormContext, value))
            {
                return;
            }

            _headerFormContext = value;
            OnPropertyChanged();
        }
    }

    private NorrorelFormContext<SpreadsheetDefinition> _generalFormContext;

    public NorrorelFormContext<SpreadsheetDefinition> GeneralFormContext
    {
        get => _generalFormContext;
        set
        {
            if (Equals(_generalFormContext, value))
            {
                return;
            }

            _generalFormContext = value;
            OnPropertyChanged();
        }
    }

    private NorrorelFormContext<SaveSpreadsheetDefinitionViewModel> _selectionFormContext;

    public NorrorelFormContext<SaveSpreadsheetDefinitionViewModel> SelectionFormContext
    {
        get => _selectionFormContext;
        private set
        {
            if (Equals(_selectionFormContext, value))
            {
                return;
            }

            _selectionFormContext = value;
            OnPropertyChanged();
        }
    }

    private ListSpreadsheetDefinition _spreadsheetDefinitionToUpdate;

    public ListSpreadsheetDefinition SpreadsheetDefinitionToUpdate
    {
        get => _spreadsheetDefinitionToUpdate;
        set
        {
            if (Equals(_spreadsheetDefinitionToUpdate, value))
            {
                return;
            }

            _spreadsheetDefinitionToUpdate = value;
            // IsFormVisible and CanSave read this value, so they are re-announced along with it.
            OnPropertyChanged(nameof(IsFormVisible));
            OnPropertyChanged(nameof(CanSave));
            OnPropertyChanged();
        }
    }

    private NorrorelMenuItemCollection _saveOptionsButtons;

    public NorrorelMenuItemCollection SaveOptionsButtons
    {
        get => _saveOptionsButtons;
        set
        {
            if (Equals(_saveOptionsButtons, value))
            {
                return;
            }

            _saveOptionsButtons = value;
            OnPropertyChanged();
        }
    }

    private bool _isParametersVisible;

    public bool IsParametersVisible
    {
        get => _isParametersVisible;
        set
        {
            if (_isParametersVisible == value)
            {
                return;
            }

            _isParametersVisible = value;
            OnPropertyChanged();
        }
    }

    private ESaveSpreadsheet _saveMethod;

    public ESaveSpreadsheet SaveMethod
    {
        get => _saveMethod;
        set
        {
            if (_saveMethod == value)
            {
                return;
            }

            // IsProcessToExisting, IsProcessToNew and CanSave all derive from SaveMethod, so each
            // is notified when it changes.
            _saveMethod = value;
            OnPropertyChanged(nameof(IsProcessToExisting));
            OnPropertyChanged(nameof(IsProcessToNew));
            OnPropertyChanged(nameof(CanSave));
            OnPropertyChanged();
        }
    }

    public bool IsProcessToExisting => SaveMethod == ESaveSpreadsheet.Update;

    public bool IsProcessToNew => SaveMethod == ESaveSpreadsheet.Create;

    private IValidator<SpreadsheetDefinition> _validator;

    public IValidator<SpreadsheetDefinition> Validator
    {
        get => _validator;
        private set
        {
            if (Equals(_validator, value))
            {
                return;
            }

            _validator = value;
            OnPropertyChanged();
        }
    }

    #endregion

    /// <summary>
    /// Stores the inputs and builds the toggle buttons and the Save button; no entity is chosen
    /// yet, so Entity stays null until a toggle is pressed.
    /// </summary>
    public SaveSpreadsheetDefinitionViewModel(
        SpreadsheetDefinition spreadsheetDefinition,
        BestmixSpreadsheetDefinitionType spreadsheetDefinitionType,
        string layout,
        ITabManager tabManager)
    {
        DialogTitle = BestmixToken.UILabel_SaveSpreadsheet;
        // The window setting is created with a 1000 by 500 size when none is stored yet.
        WindowUserSetting = UserSettingsService.Controls
            .GetOrCreateUserSettingForWindow(UserSettingKey.WizardSaveSpreadsheetDefinition, 1000, 500);

        _spreadsheetDefinition = spreadsheetDefinition;
        _spreadsheetDefinitionType = spreadsheetDefinitionType;
        _layout = layout;
        TabManager = tabManager;

        SaveOptionsButtons = AddSaveOptionsButtons();

        // The Save button's command can run only after a save method has been chosen, because its
        // condition reads _isInitialized.
        CustomButtons.Add(new Norrorel.Framework.Frontend.Classes.DialogButton(
            NorrorelTranslateToken.Button_Save,
            CommandBuilder.CreateAsync(
                Save,
                () => _isInitialized),
            Norrorel.Framework.Frontend.Classes.ButtonColorStyle.Primary,
            false,
            false,
            true));
        UseModernStyle = false;
    }

    public override async Task OnActivated()
    {
        await base.OnActivated();
        // Re-announces the mode flags so the toggle buttons' isChecked lambdas are evaluated again
        // when the dialog becomes active.
        NotifyOfPropertyChange(nameof(IsProcessToExisting));
        NotifyOfPropertyChange(nameof(IsProcessToNew));
    }

    /// <summary>
    /// Builds the Update and Create toggles; each is checked from the current SaveMethod and both
    /// are always accessible.
    /// </summary>
    private NorrorelMenuItemCollection AddSaveOptionsButtons()
    {
        var collection = new NorrorelMenuItemCollection();

        collection.Add(new NorrorelMenuButton(
            token: BestmixToken.Button_UpdateSpreadSheet,
            image: BestmixImage.UpdateExisting,
            isChecked: () => IsProcessToExisting, isTwoWay: false,
            command: CommandBuilder.Create(async () => await SetProcessTo(ESaveSpreadsheet.Update)),
            hasAccess: () => true)
        {
            Type = NorrorelMenuButton.ButtonType.Toggle,
            RightMargin = 100,
            UseBorderHighLighting = true
        });

        collection.Add(new NorrorelMenuButton(
            token: BestmixToken.Button_CreateSpreadsheet,
            image: NorrorelImage.CreateNew,
            isChecked: () => IsProcessToNew, isTwoWay: false,
            command: CommandBuilder.Create(async () => await SetProcessTo(ESaveSpreadsheet.Create)),
            hasAccess: () => true)
        {
            Type = NorrorelMenuButton.ButtonType.Toggle,
            UseBorderHighLighting = true
        });

        return collection;
    }

    /// <summary>
    /// Switches mode and resets the dialog's entity and forms for it, so it can run any number of
    /// times as the user toggles back and forth.
    /// </summary>
    private async Task SetProcessTo(ESaveSpreadsheet saveSpreadsheet)
    {
        SaveMethod = saveSpreadsheet;

        // Create SpreadsheetDefinition
        if (SaveMethod == ESaveSpreadsheet.Create)
        {
            // Composes the function argument that gives a server-created definition the subtype
            // passed to the constructor; it is only used when a definition has to be created.
            var collection = new ApiFunctionWithArgumentCollection(
                new ApiFunctionWithArgument(
                    ApiFunction.SetSpreadsheetDefinitionDomainSubType,
                    new FunctionArgument().WithEnum(_spreadsheetDefinitionType)));

            var functionArgument = collection.ComposeChainedFunctionArgument();

            // Three cases: a still-new original becomes the entity itself; otherwise the first
            // Create call asks the server for a new definition; later Create calls reuse that
            // cached one.
            if (_spreadsheetDefinition.IsNew)
            {
                Entity = _spreadsheetDefinition;
            }
            else if (_newlyCreatedSpreadsheetDefinition == null)
            {
                Entity = await ApiClient.Create<SpreadsheetDefinition>(functionArgument);
                _newlyCreatedSpreadsheetDefinition = Entity;
            }
            else
            {
                Entity = _newlyCreatedSpreadsheetDefinition;
            }

            // In create mode the original is not what gets saved, so an open working copy on it is
            // closed here.
            if (_spreadsheetDefinition.IsNotNew && _spreadsheetDefinition.HasWorkingCopy)
            {
                await ApiClient.Close(_spreadsheetDefinition);
            }

            IsNewlyCreatedEntity = true;
        }

        // Update SpreadsheetDefinition
        else
        {
            // The lookup is rebuilt each time Update is chosen, with the list loaded fresh from
            // the server.
            SelectionFormContext = await CreateSelectionFormContextForSpreadsheetToUpdate();

            Entity = _spreadsheetDefinition;

            // An existing original is preselected as the target by querying the list by its Id;
            // SingleOrDefault yields null when no row comes back.
            if (_spreadsheetDefinition.IsNotNew)
            {
                var listSpreadSheetDefinitions = await ApiClient.GetListObjects<ListSpreadsheetDefinition>(
                    new ApiFilter { { nameof(SpreadsheetDefinition.Id), _spreadsheetDefinition.Id.ToString() } });
                SpreadsheetDefinitionToUpdate = listSpreadSheetDefinitions.SingleOrDefault();
            }

            // When a target is set, either just now or from an earlier pick, the full definition
            // is fetched so Entity reflects current server data.
            if (SpreadsheetDefinitionToUpdate != null)
            {
                Entity = await ApiClient.Get<SpreadsheetDefinition>(SpreadsheetDefinitionToUpdate.Id);
            }

            IsNewlyCreatedEntity = false;
        }

        // Once set, the Save button command stays enabled for the rest of the dialog's life.
        if (!_isInitialized)
        {
            _isInitialized = true;
        }

        // Runs after Entity and IsNewlyCreatedEntity are set, because the header form reads the
        // entity and the read-only choice reads the flag.
        await CreateNewSpreadsheetContext();
        CreateGeneralFormContext();
        Validator = new SpreadsheetDefinitionValidator(this);
    }

    /// <summary>
    /// Offers only definitions listed with update permission, and the lookup filter narrows them
    /// further to the original's DomainSubTypeName. The pick is bound to
    /// SpreadsheetDefinitionToUpdate and the field is marked required.
    /// </summary>
    public async Task<NorrorelFormContext<SaveSpreadsheetDefinitionViewModel>> CreateSelectionFormContextForSpreadsheetToUpdate()
    {
        var formContext = new NorrorelFormContext<SaveSpreadsheetDefinitionViewModel>();

        var apiFilter = new ApiFilter { { nameof(ListSpreadsheetDefinition.HasUpdatePermission), "True" } };
        var spreadsheetDefinitions = await ApiClient.GetListObjects<ListSpreadsheetDefinition>(apiFilter);

        var filter = new NorrorelFilter<ListSpreadsheetDefinition>();
        filter.AddFilterOrFields<string>(
            x => x.DomainSubTypeName,
            [_spreadsheetDefinition.DomainSubTypeName]);

        formContext
            .AddFieldForeignKeyLookup(
                (IHasEntity)null,
                this,
                BestmixToken.Field_SpreadsheetDefinition,
                x => x.SpreadsheetDefinitionToUpdate,
                spreadsheetDefinitions,
                filter,
                additionalOnSelectItemChanged: OnSpreadsheetDefinitionSelectionUpdated)
            .WithIsRequired();

        // The form's entity is this view model, so the lookup reads and writes
        // SpreadsheetDefinitionToUpdate directly.
        formContext.Entity = this;
        return formContext;
    }
    
    /// <summary>
    /// Keeps Entity in step with the lookup: a null pick clears it, and a pick with a different Id
    /// loads that definition. Re-picking the current Id keeps the loaded instance, including any
    /// working copy.
    /// </summary>
    private async Task OnSpreadsheetDefinitionSelectionUpdated(ListSpreadsheetDefinition selectedSpreadsheetDefinition)
    {
        SpreadsheetDefinitionToUpdate = selectedSpreadsheetDefinition;

        if (selectedSpreadsheetDefinition == null ||
            Entity == null ||
            Entity.Id != selectedSpreadsheetDefinition.Id)
        {
            Entity = selectedSpreadsheetDefinition == null
                ? null
                : await ApiClient.Get<SpreadsheetDefinition>(selectedSpreadsheetDefinition.Id);
        }
        
    }

    private async Task CreateNewSpreadsheetContext()
    {
        HeaderFormContext = await HeaderFormContextBuilder.CreateHeaderForm<SpreadsheetDefinition>(this);

        // In update mode every header field is read-only, so only the layout changes on an
        // existing definition.
        if (!IsNewlyCreatedEntity)
        {
            HeaderFormContext.FormFields.ForEach(x => x.IsReadOnly = true);
        }
    }

    /// <summary>
    /// Shows the entity's subtype as a single read-only text field.
    /// </summary>
    private void CreateGeneralFormContext()
    {
        var formContext = new NorrorelFormContext<SpreadsheetDefinition>();

        formContext
            .AddFieldText(
                NorrorelTranslateToken.Field_Type,
                x => x.DomainSubType.DisplayValue)
            .WithIsReadOnly()
            .WithIsOneWayBinding();

        // The form reads Entity through a lambda, so later Entity changes show without rebuilding
        // the form.
        formContext.DynamicEntity = () => Entity;
        GeneralFormContext = formContext;
    }

    #region ICanSave

    /// <summary>
    /// Requires Update mode, a chosen target, completed initialization and update data permission
    /// on Entity; in Create mode it is always false.
    /// </summary>
    public bool CanSave => _isInitialized && SaveMethod == ESaveSpreadsheet.Update && SpreadsheetDefinitionToUpdate != null && Permissions.HasDataPermission(Entity, EntityPermission.Update);

    /// <summary>
    /// Returns false without closing the dialog when any check fails; otherwise it saves, closes
    /// the dialog with true and returns whether the API reported success.
    /// </summary>
    public async Task<bool> Save()
    {
        // * Check: If the spreadsheet is open for editing, save operation cannot be performed.
        if (Entity != null && !Entity.IsNew && TabManager != null)
        {
            var isEntityCurrentlyOpen = TabManager?.IsEntityOpen<SpreadsheetDefinition>(Entity.Id);

            if (isEntityCurrentlyOpen == true)
            {
                DialogProvider.ShowMessageBox(
                    owner: this,
                    message: BestmixToken.NotPossibleToSave_EntityIsOpened.WithParamsToLower(BestmixDomainType.SpreadsheetDefinition.TranslateToken),
                    title: BestmixToken.NotPossibleToSave,
                    buttons: MsgBoxButton.OK,
                    image: MsgBoxImage.Attention);

                return false;
            }
        }

        // * Check for required fields to update
        if (Entity == null || SaveMethod == ESaveSpreadsheet.Update && SpreadsheetDefinitionToUpdate == null)
        {
            var fieldErrors = new NorrorelFieldErrors();
            fieldErrors.AddError(this, nameof(SpreadsheetDefinitionToUpdate), NorrorelTranslateToken.RequiredValue);
            // The required-value error is shown on the lookup field in the selection form.
            SelectionFormContext.ProcessFieldErrors(fieldErrors);

            DialogProvider.ShowMessageBox(
                owner: this,
                message: NorrorelTranslateToken.MsgBox_StillRequiredFields,
                title: NorrorelTranslateToken.MsgBox_SaveFailedTitle,
                buttons: MsgBoxButton.OK,
                image: MsgBoxImage.Attention);
            return false;
        }

        // Clears any required-value error left from an earlier failed attempt before validating.
        SelectionFormContext?.ProcessFieldErrors(new NorrorelFieldErrors());
        // Validation results are read back from HeaderFormContext.FieldErrors on the next step.
        await Validator.Validate(Entity);

        if (HeaderFormContext.FieldErrors.HasErrors())
        {
            ShowSaveFailedMessage(Entity);
            return false;
        }

        FunctionResponse response;
        // A created definition is saved directly, with no explicit open or close around it.
        if (IsNewlyCreatedEntity)
        {
            UpdateLayout();
            response = await ApiClient.Save(Entity);
        }
        else
        {
            // When no working copy is held, one is opened only for this save and closed
            // afterwards, so the definition ends up in the state it was found.
            var isEntityOpened = Entity.HasWorkingCopy;
            if (!isEntityOpened)
            {
                Entity = await ApiClient.Open<SpreadsheetDefinition>(Entity.Id);
            }
            
            // Throws when the target is another definition whose subtype differs from the
            // original's.
            if (Entity != _spreadsheetDefinition && Entity.DomainSubTypeName != _spreadsheetDefinition.DomainSubTypeName)
            {
                throw new InvalidOperationException("DomainSubTypeName must match to update Spreadsheet definition");
            }
            
            UpdateLayout();
            response = await ApiClient.Save(Entity);

            if (!isEntityOpened)
            {
                await ApiClient.Close(Entity);
            }
        }

        // The dialog closes with true even when the response reports failure; the caller sees that
        // only through the returned value.
        await CloseDialog(true);
        return response.Success;
    }

    private void UpdateLayout()
    {
        Entity.Layout = _layout;
    }

    #endregion

    #region Cleanup

    /// <summary>
    /// Up to three distinct definitions may hold working copies: the original, the current Entity
    /// and the server-created one. Each is checked and closed separately.
    /// </summary>
    public override async Task Cleanup()
    {
        if (_spreadsheetDefinition.HasWorkingCopy)
        {
            await ApiClient.Close(_spreadsheetDefinition);
        }

        if (Entity?.HasWorkingCopy ?? false)
        {
            await ApiClient.Close(Entity);
        }

        if (_newlyCreatedSpreadsheetDefinition?.HasWorkingCopy ?? false)
        {
            await ApiClient.Close(_newlyCreatedSpreadsheetDefinition);
        }
    }

    #endregion

    #region IHasEntity

    /// <summary>
    /// Exposes the typed Entity through the non-generic interface.
    /// </summary>
    IDomainObject IHasEntity.Entity => Entity;

    private SpreadsheetDefinition _entity;

    public SpreadsheetDefinition Entity
    {
        get => _entity;
        set
        {
            if (Equals(_entity, value))
            {
                return;
            }

            _entity = value;
            OnPropertyChanged(nameof(CanSave));
            // Raises the explicit interface member's full name so bindings made through IHasEntity
            // also refresh.
            OnPropertyChanged("Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions.IHasEntity.Entity");
            OnPropertyChanged();
        }
    }

    private bool _isNewlyCreatedEntity;

    /// <summary>
    /// True in create mode and false in update mode; CreateNewSpreadsheetContext and Save both
    /// branch on it.
    /// </summary>
    public bool IsNewlyCreatedEntity
    {
        get => _isNewlyCreatedEntity;
        set
        {
            if (_isNewlyCreatedEntity == value)
            {
                return;
            }

            _isNewlyCreatedEntity = value;
            OnPropertyChanged(nameof(IsFormVisible));
            OnPropertyChanged();
        }
    }

    #endregion
}
