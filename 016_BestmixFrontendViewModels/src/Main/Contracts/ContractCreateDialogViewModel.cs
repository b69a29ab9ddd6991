/*
 * Drives a dialog that creates a new contract. CreateNew asks the API to create a contract with
 * its folder and template foreign keys set, copies template data into it, loads that template,
 * builds the form, restores window settings, creates the buttons and subscribes a validator to the
 * entity. Save validates, initializes contract analysis and then runs the API Save function.
 * SaveAndClose closes the dialog only when Save returns true. CanClose closes the entity through
 * the API unless a save got past validation. CreateNew must run first, since the entity, template
 * and validator stay null until it does.
 */
using System.Linq.Expressions;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.UserSettings.Controls;
using Norrorel.Framework.Validation;
using Bestmix.Business.Helpers.Contracts;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Business.Validators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using FormFieldKeys = Bestmix.Domain.NorrorelEnums.FormFieldKeys;

namespace Bestmix.Frontend.ViewModels.Main.Contracts;

public sealed class ContractCreateDialogViewModel
    : ViewModelBase, IEntityCreateDialogViewModel<Contract>, IHasEntity, IHasEntity<Contract>, ICanSaveAndClose
{
    #region CTOR & READONLY PRIVATE PROPERTIES

    private readonly ApplicationSettings _applicationSettings;
    private readonly WorkingDataSet _workingDataSet;
    private readonly BestmixSharedBusinessServices _sharedBusinessServices;
    /// <summary>
    /// Created in CreateNew. Save and OnCleanup dereference it, so both require CreateNew to have
    /// run.
    /// </summary>
    private ContractValidator _validator;
    /// <summary>
    /// Set by Save once validation passes. While true, CanClose skips ApiClient.Close so the entity
    /// is left open.
    /// </summary>
    private bool _keepEntityOpenAfterClose;

    /// <summary>
    /// Only builds the settings helpers from ClientContext and wraps SharedBusinessServices. The
    /// entity and form are loaded later by CreateNew.
    /// </summary>
    public ContractCreateDialogViewModel()
    {
        _applicationSettings = new ApplicationSettings(ClientContext);
        _workingDataSet = new WorkingDataSet(ClientContext);
        _sharedBusinessServices = new BestmixSharedBusinessServices(SharedBusinessServices);
    }

    #endregion

    #region IEntityCreateDialogViewModel IMPLEMENTATION

    private Contract _entity;

    IDomainObject IHasEntity.Entity => Entity;
    public Contract Entity
    {
        get => _entity;
        // FieldErrors and HasValidationErrors are both read from the entity, so their change
        // notifications are raised here too.
        private set
        {
            if (Equals(_entity, value))
            {
                return;
            }

            _entity = value;
            OnPropertyChanged(nameof(Entity));
            OnPropertyChanged(nameof(FieldErrors));
            OnPropertyChanged(nameof(HasValidationErrors));
            OnPropertyChanged(nameof(Entity));
        }
    }
    /// <summary>
    /// Starts as true through the field initializer further down.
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
            OnPropertyChanged(nameof(IsNewlyCreatedEntity));
        }
    }
    /// <summary>
    /// Reads Entity without a null check, so it is only usable after CreateNew has assigned the
    /// entity.
    /// </summary>
    public NorrorelFieldErrors FieldErrors => Entity.FieldErrors;

    public async Task CreateNew(
        NorrorelDomainSubType subtype,
        int? templateId,
        int? currentFolderId,
        bool isCustomerSpecific,
        bool isCustomerReadonly)
    {
        // A folder id of -1 is mapped to null, so the SetForeignKey argument then carries no
        // folder id.
        if (currentFolderId == -1)
        {
            currentFolderId = null;
        }

        ApiFunctionWithArgument setFolderFunction = new(
            NorrorelApiFunction.SetForeignKey,
            new FunctionArgument { String = "FolderId", Int = currentFolderId });

        ApiFunctionWithArgument setTemplateFunction = new(
            NorrorelApiFunction.SetForeignKey,
            new FunctionArgument { String = "TemplateId", Int = templateId });

        // Both foreign key functions are composed into one chained argument, so the single Create
        // call applies them together.
        ApiFunctionWithArgumentCollection f = new(setFolderFunction, setTemplateFunction);

        Entity = await ApiClient.Create<Contract>(f.ComposeChainedFunctionArgument());
        // Runs after Create because it needs the created entity.
        await ContractCopyTemplateDataHelper.CopyTemplateDataInNewContract(SharedBusinessServices, Entity);

        // The template is fetched by the entity's TemplateId, so it matches what Create stored
        // rather than the templateId argument.
        ContractTemplate = await ApiClient.Get<ContractTemplate>(Entity.TemplateId);
        // CreateFormContext reads ContractTemplate, so it has to come after the template is
        // loaded.
        FormContext = await CreateFormContext();
        // The key includes the entity's TemplateId, so each template keeps its own window setting.
        // The two numbers are passed to the settings service along with the key.
        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(
            GetOrCreateUserTemplateKey(UserSettingKey.Contract_Create_Dialog), 900, 500);
        Buttons = CreateButtons();
        
        // The validator needs the loaded template. Subscribing ties it to this entity until
        // OnCleanup disposes it.
        _validator = new ContractValidator(this, ContractTemplate);
        _validator.Subscribe(Entity);
    }

    /// <summary>
    /// Builds the generic header form first, assigns contract field keys to its fields, and wires
    /// description edits back to the API. It then adds the contract-specific fields chosen by the
    /// template's intermediate screen settings.
    /// </summary>
    private async Task<NorrorelFormContext2<ContractCreateDialogViewModel>> CreateFormContext()
    {
        NorrorelFormContext2<ContractCreateDialogViewModel> ctx = await HeaderFormContextBuilder
                .CreateHeaderForm<ContractCreateDialogViewModel, Contract>(this);

        ctx.GetField(x => x.Entity.Code).Key = FormFieldKeys.ContractFormFieldKey.Code;

        // The cast is needed to reach the typed OnFieldUserEdited. It throws if the field is not a
        // MultiLanguageText field.
        NorrorelFormField<MultiLanguageText> descr = (NorrorelFormField<MultiLanguageText>)ctx.GetField(x => x.Entity.Description);
        descr.Key = FormFieldKeys.ContractFormFieldKey.Descr;
        // Each user edit sends the whole entity through UpdateWorkingCopy. The lambda discards the
        // edited value and the returned task.
        descr.OnFieldUserEdited = _ => ExecuteFunction(NorrorelApiFunction.UpdateWorkingCopy, Entity);

        NorrorelFormField<MultiLanguageText> extDescr = (NorrorelFormField<MultiLanguageText>)ctx.GetField(x => x.Entity.ExtendedDescription);
        extDescr.Key = FormFieldKeys.ContractFormFieldKey.ExtDescr;
        extDescr.OnFieldUserEdited = _ => ExecuteFunction(NorrorelApiFunction.UpdateWorkingCopy, Entity);

        ctx.GetField(x => x.Entity.Folder).Key = FormFieldKeys.ContractFormFieldKey.Folder;

        // Keeps only the template settings that apply to a new contract of the template's domain
        // type.
        List<NorrorelFormTemplateSetting> filteredTemplates = TemplateSettingsHelper.GetFormTemplateSettingsForNew<FormFieldKeys.ContractFormFieldKey>(
            ContractTemplate.TemplateSettings.IntermediateScreenSettings, 
            ContractTemplate.ForDomainType);
        
        await ContractFormContextBuilder.AddContractFields(
            ctx, _applicationSettings, _workingDataSet, filteredTemplates);

        return ctx;
    }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_CreateNew.WithParams(
        BestmixDomainType.Contract.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization());
    public override NorrorelImage Image => BestmixImage.Contract;

    private bool _isNewlyCreatedEntity = true;

    #endregion

    #region BUTTONS

    private NorrorelMenuItemCollection _buttons;

    public NorrorelMenuItemCollection Buttons
    {
        get => _buttons;
        private set
        {
            if (Equals(_buttons, value))
            {
                return;
            }

            _buttons = value;
            OnPropertyChanged(nameof(Buttons));
        }
    }

    public string ButtonBarAutomationID => AutomationIdHelper.GetAutomationIdForToolBar(
        NorrorelTranslateToken.Navigation_Details);

    /// <summary>
    /// For a setting key named N and a TemplateId of 7, this returns the key "N_7" in the Contract
    /// category.
    /// </summary>
    private NorrorelUserSettingKey GetOrCreateUserTemplateKey(NorrorelUserSettingKey userSettingKey)
    {
        return NorrorelUserSettingKey.GetOrCreateKey(
            BestmixUserSettingCategory.Contract, $"{userSettingKey.Name}_{Entity.TemplateId}");
    }

    private NorrorelMenuItemCollection CreateButtons()
    {
        NorrorelMenuItemCollection buttons = new();

        // Both buttons are always enabled, because their predicates return true.
        buttons.Add(ButtonBuilder.CreateSaveOpenButton(this, () => true, 10));
        buttons.Add(ButtonBuilder.CreateCloseButton(this, () => true, 50));

        return buttons;
    }

    #endregion

    #region CONVENIENCE

    public bool CanSave => true;

    /// <summary>
    /// Always allows closing. It only decides whether the entity is closed through the API first.
    /// </summary>
    public override async Task<bool> CanClose()
    {
        if (_keepEntityOpenAfterClose is false)
        {
            await ApiClient.Close(Entity);
        }

        return true;
    }

    /// <summary>
    /// Returns false without saving when validation fails. Otherwise it returns the Save function's
    /// Success flag, or false when an exception is caught and shown.
    /// </summary>
    public async Task<bool> Save()
    {
        await _validator.Validate(Entity);

        // Reflects Entity.IsValid, which the awaited Validate call has just updated.
        if (HasValidationErrors)
        {
            ShowSaveFailedMessage(Entity);
            return false;
        }

        // Set before the Save call, so it stays true even if the save then fails.
        _keepEntityOpenAfterClose = true;
        // Contract analysis is initialized before the entity is sent to the Save function.
        await ContractAnalysisHelper.InitializeContractAnalysis(_sharedBusinessServices, Entity);

        try
        {
            // Security exceptions are shown as an information message with their own token. Any
            // other exception is shown with its raw message under the save-failed title.
            FunctionResponse response = await ExecuteFunction(NorrorelApiFunction.Save, Entity);
            return response.Success;
        }
        catch (NorrorelException norrorelException) when (norrorelException.Code == NorrorelExceptionCode.Security)
        {
            DialogProvider.ShowMessageBox(
                this,
                norrorelException.MessageToken.ToTranslateToken(),
                NorrorelExceptionCode.Security.TranslateToken,
                MsgBoxButton.OK,
                MsgBoxImage.Information);

            return false;
        }
        catch (Exception ex)
        {
            DialogProvider.ShowMessageBox(this, ex.Message.AsToken(), NorrorelTranslateToken.MsgBox_SaveFailedTitle);
            return false;
        }
    }

    public async Task SaveAndClose()
    {
        // The dialog is closed only when Save returned true. A failed save keeps the dialog open.
        if ((await Save()) is true)
        {
            await TryCloseAsync(true);
        }
    }

    #endregion
    
    #region CONTRACT TEMPLATE
    
    private ContractTemplate _contractTemplate;

    public ContractTemplate ContractTemplate
    {
        get => _contractTemplate;
        set
        {
            if (Equals(_contractTemplate, value))
            {
                return;
            }

            _contractTemplate = value;
            OnPropertyChanged(nameof(ContractTemplate));
        }
    }
    
    #endregion

    #region FORM

    private NorrorelFormContext2<ContractCreateDialogViewModel> _formContext;

    public NorrorelFormContext2<ContractCreateDialogViewModel> FormContext
    {
        get => _formContext;
        private set
        {
            if (Equals(_formContext, value))
            {
                return;
            }

            _formContext = value;
            OnPropertyChanged(nameof(FormContext));
        }
    }

    /// <summary>
    /// Validation changes only trigger a full refresh of the view model.
    /// </summary>
    public override void NotifyValidation()
    {
        Refresh();
    }

    /// <summary>
    /// A null entity counts as invalid, so before CreateNew this reports errors.
    /// </summary>
    public override bool HasValidationErrors => Entity?.IsValid != true;

    #endregion

    #region WINDOW

    private WindowUserSetting _windowUserSetting;

    public WindowUserSetting WindowUserSetting
    {
        get => _windowUserSetting;
        private set
        {
            if (Equals(_windowUserSetting, value))
            {
                return;
            }

            _windowUserSetting = value;
            OnPropertyChanged(nameof(WindowUserSetting));
        }
    }

    #endregion
    
    #region CLEANUP

    /// <summary>
    /// Disposes the validator subscription before the base cleanup. This requires CreateNew to have
    /// created the validator.
    /// </summary>
    protected override Task OnCleanup()
    {
        _validator.Dispose();        
        return base.OnCleanup();
    }

    #endregion
}
