using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ButtonBar;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.UserSettings.Controls;
using Autofac;
using Bestmix.Business.Validators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Main;

/// <summary>
/// Dialog that creates a new supplier and then copies it onto the source entity through
/// HasSupplierCopy before saving.
/// </summary>
public class SupplierCreateDialogViewModel :
    ViewModelBase,
    IHasEntity<Supplier>,
    ICanSaveAndClose,
    IHasButtonBar,
    IHasButtonBarAutomationID
{
    private Supplier _entity;
    private bool _isNewlyCreatedEntity;
    private NorrorelFormContext<Supplier> _headerFormContext;
    private bool _alreadyConfirmed;
    private WindowUserSetting _windowUserSetting;

    private readonly IHasSupplier _sourceEntity;
    private Business.Validators.SupplierValidator _validator;
    private NorrorelMenuItemCollection _buttons = new();

    /// <summary>
    /// The title is name of the new supplier containing dialog.
    /// [mae.beheermenu.nieuw.leverancierbestand]
    /// </summary>
    public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_CreateNewSupplier;

    /// <summary>
    /// [mae.general.heading.leveranciersbestand]
    /// </summary>
    public override NorrorelImage Image => BestmixImage.Suppliers;

    /// <summary>
    /// The menu items responsible for the buttons:
    ///  - opslaan en openen
    ///  - sluiten
    /// </summary>
    public NorrorelMenuItemCollection Buttons
    {
        get => _buttons;
        set
        {
            if (Equals(_buttons, value)) return;
            _buttons = value;
            OnPropertyChanged(nameof(Buttons));
        }
    }

    /// <summary>
    /// The selector for automation testing which is bound to the button container ToolBar.
    /// Used in the MVVMDecorators to set the "AutomationProperties.AutomationID" when the 'EnableAutomation' option is on.
    /// </summary>
    public string ButtonBarAutomationID
        => AutomationIdHelper.GetAutomationIdForToolBar(NorrorelTranslateToken.Navigation_Details);

    /// <inheritdoc />
    IDomainObject IHasEntity.Entity => Entity;

    public Supplier Entity
    {
        get => _entity;
        set
        {
            if (Equals(_entity, value)) return;
            _entity = value;
            OnPropertyChanged(nameof(DisplayName));
            OnPropertyChanged(nameof(Entity));
        }
    }

    /// <summary>
    /// Indicates that the opened entity is not saved. This influences some key actions in the UI: 
    /// - setting the focus on the first field in the form
    /// - displaying properties of HasId and HasName 
    /// </summary>
    public bool IsNewlyCreatedEntity
    {
        get => _isNewlyCreatedEntity;
        set
        {
            if (_isNewlyCreatedEntity == value) return;
            _isNewlyCreatedEntity = value;
            OnPropertyChanged(nameof(IsNewlyCreatedEntity));
        }
    }

    /// <summary>
    /// Represents the 'main group' of fields that's placed at the top of the form
    /// </summary>
    public NorrorelFormContext<Supplier> HeaderFormContext
    {
        get => _headerFormContext;
        set
        {
            if (Equals(_headerFormContext, value)) return;
            _headerFormContext = value;
            OnPropertyChanged(nameof(HasValidationErrors));
            OnPropertyChanged(nameof(HeaderFormContext));
        }
    }

    /// <summary>
    /// Indicates whether there are any validation errors.
    /// </summary>
    public override bool HasValidationErrors => HeaderFormContext?.IsValid != true;

    private bool AlreadyConfirmed
    {
        get => _alreadyConfirmed;
        set
        {
            if (_alreadyConfirmed == value) return;
            _alreadyConfirmed = value;
            OnPropertyChanged(nameof(AlreadyConfirmed));
        }
    }

    /// <summary>
    /// A window user setting to save the properties of the dialog (position, size)
    /// </summary>
    public WindowUserSetting WindowUserSetting
    {
        get => _windowUserSetting;
        set
        {
            if (Equals(_windowUserSetting, value)) return;
            _windowUserSetting = value;
            OnPropertyChanged(nameof(WindowUserSetting));
        }
    }


    public SupplierCreateDialogViewModel(IHasSupplier sourceEntity)
    {
        // Opens at 900 by 450 when the window setting does not exist yet.
        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(
            UserSettingKey.Supplier_Create_Dialog,
            900,
            450);

        IsNewlyCreatedEntity = true;
        _sourceEntity = sourceEntity;
    }


    /// <summary>
    /// Initializes the supplier create dialog:
    ///  - assign buttons
    ///  - set the header form
    ///  - create and assign new entity (Supplier) 
    /// </summary>
    public override async Task OnInitialized()
    {
        // Buttons and the header form are built before the entity exists. The form reads the
        // entity lazily through DynamicEntity, so it picks up the new supplier once CreateNew
        // assigns it.
        await base.OnInitialized();
        CreateButtons();
        await SetHeaderFormContext();
        await CreateNew();
    }

    private void CreateButtons()
    {
        // Both predicates always return true, so the buttons are never disabled by this view
        // model.
        Buttons.Add(
            ButtonBuilder.CreateSaveOpenButton(
                this,
                () => true));
        Buttons.Add(
            ButtonBuilder.CreateCloseButton(
                this,
                () => true));
    }

    private async Task CreateNew()
    {
        var functions = new ApiFunctionWithArgumentCollection();
        // The function collection is empty, so the supplier is created without any initial API
        // functions.
        Entity = await ApiClient.Create<Supplier>(functions.ComposeChainedFunctionArgument());
        // The validator is built and subscribed only after Entity is assigned, because it
        // subscribes to that particular instance. OnCleanup disposes it, and it is null if cleanup
        // runs before CreateNew finishes.
        _validator = new Business.Validators.SupplierValidator(this);
        _validator.Subscribe(Entity);
    }

    /// <summary>
    /// Sets the header form containing the 'main group' of fields placed on the top of the form.
    /// </summary>
    public async Task SetHeaderFormContext()
    {
        var formContext = await HeaderFormContextBuilder.CreateHeaderForm(this);
        // A delegate is used instead of a fixed value so the form always reads the current Entity,
        // even if the entity is replaced later.
        formContext.DynamicEntity = () => Entity;
        HeaderFormContext = formContext;
    }

    /// <summary>
    /// Saves the entity and performs all the required validations before saving if needed
    /// </summary>
    /// <returns>Whether the entity has been saved</returns>
    public async Task<bool> Save()
    {
        // When the header form is invalid or missing, the API calls are skipped entirely and the
        // method returns false.
        if (!HasValidationErrors)
        {
            AlreadyConfirmed = true;

            using (WaitCursor.CreateWaitCursor())
            using (new BusyIndicator(this))
            {
                // Passes the source's working copy id and its domain type name so the server can
                // link the new supplier to the source. The source must implement IDomainObject,
                // otherwise the cast gives null and this throws.
                await ExecuteFunction(ApiFunction.HasSupplierCopy, Entity,
                    new FunctionArgument()
                        .WithInt((_sourceEntity as IDomainObject).WorkingCopyId)
                        .WithString(NorrorelDomainType.GetByType(_sourceEntity.GetType()).Name));

                // HasSupplierCopy can add field errors to the entity, and when it does the save is
                // skipped.
                if (!Entity.FieldErrors.HasErrors())
                    await ApiClient.Save(Entity);
            }

            // Cleared after the wait cursor and busy indicator are disposed. If an exception is
            // thrown, the flag stays true.
            AlreadyConfirmed = false;
        }

        // This check runs whether or not the save was attempted, so errors raised by the copy
        // step, or errors that were already there, block closing.
        if (HasValidationErrors || Entity.FieldErrors.HasErrors())
        {
            DialogProvider.ShowMessageBox(
                this,
                NorrorelTranslateToken.MsgBox_SaveFailedNoValidState,
                NorrorelTranslateToken.MsgBox_SaveFailedTitle,
                MsgBoxButton.Ok,
                MsgBoxImage.Warning);
            return false;
        }

        return true;
    }

    /// <summary>
    /// [mae.yse.information.button.opslaan]
    /// </summary>
    public bool CanSave => true;

    /// <summary>
    /// Saves the entity and closes the Edit view
    /// </summary>
    public async Task SaveAndClose()
    {
        // The dialog closes only when Save reports success, so validation failures keep it open
        // for correction.
        var saved = await Save();
        if (saved)
            await TryCloseAsync();
    }

    protected override async Task OnCleanup()
    {
        await base.OnCleanup();
        _validator.Dispose();
    }
}
