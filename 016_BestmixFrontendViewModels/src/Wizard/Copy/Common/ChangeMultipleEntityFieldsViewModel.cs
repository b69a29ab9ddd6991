/*
 * Runs a dialog that copies several domain objects at once. It wraps each key/value pair of the
 * copy context's target entities in a grid row and gives each row its own validator. It also
 * offers an optional customer lookup and a switch that swaps row codes between generated and
 * initial values. The rows must exist before the validators and the grid are built, so
 * OnInitialized fixes that order. Save then waits for pending customer or status work,
 * revalidates, can fill generated codes and sets each code's origin. Next it calls the SaveCopy
 * API function once per target entity and reports success in a message box. CanCloseDialog stays
 * false while Save runs, which blocks closing the dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces;
using Norrorel.Framework.Frontend.Interfaces.ButtonBar;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.Dtos.Copy;
using Norrorel.Framework.DynamicQueries;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Wizard.Copy;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Validation;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy.Common;

/// <summary>
/// Dialog view model for the multiple-copy dialog, generic over domain objects that have a code,
/// multi-language descriptions and a folder and can be created with new().
/// </summary>
public class ChangeMultipleEntityFieldsViewModel<TDomain> : DialogViewModelBase, ICanSaveAndClose, IHasButtonBar, IHasButtonBarAutomationID
    where TDomain : DomainObject, IHasCode, IHasMultiLanguageDescriptions, IHasFolder, new()

{
    /// <summary>
    /// Holds one validator per copied row, in row order; it is filled in OnInitialized and disposed
    /// in Cleanup.
    /// </summary>
    List<IValidator<TDomain>> _validators;

    /// <summary>
    /// Gate for OnAutoGenerationSwitched, which returns at once while this is false. Only
    /// CreateRows sets it to true, and only when the switch was already on.
    /// </summary>
    private bool _canCreateContext;

    public CopyMultipleHelper CopyMultipleHelper
    {
        get => _CopyMultipleHelper;
        set
        {
            if (Equals(_CopyMultipleHelper, value)) return;
            _CopyMultipleHelper = value;
            OnPropertyChanged(nameof(CopyMultipleHelper));
        }
    }

    public NorrorelGridContext<CopyMultipleRow<TDomain>> GridContext
    {
        get => _GridContext;
        set
        {
            if (Equals(_GridContext, value)) return;
            _GridContext = value;
            OnPropertyChanged(nameof(GridContext));
        }
    }

    public NorrorelFormContext<ChangeMultipleEntityFieldsViewModel<TDomain>> FormContext
    {
        get => _FormContext;
        set
        {
            if (Equals(_FormContext, value)) return;
            _FormContext = value;
            OnPropertyChanged(nameof(FormContext));
        }
    }

    public CopyMultipleContext<TDomain> CopyMultipleContext { get; }

    /// <summary>
    /// Always true, so saving is never disabled by this property.
    /// </summary>
    public bool CanSave => true;

    /// <summary>
    /// Save polls this flag and the status flag every 250 ms and only goes on once both are false.
    /// </summary>
    protected bool IsSetCustomerExecuting
    {
        get => _IsSetCustomerExecuting;
        set
        {
            if (_IsSetCustomerExecuting == value) return;
            _IsSetCustomerExecuting = value;
            OnPropertyChanged(nameof(IsSetCustomerExecuting));
        }
    }

    protected bool IsSetStatusExecuting
    {
        get => _IsSetStatusExecuting;
        set
        {
            if (_IsSetStatusExecuting == value) return;
            _IsSetStatusExecuting = value;
            OnPropertyChanged(nameof(IsSetStatusExecuting));
        }
    }


    /// <summary>
    /// Resolved from TDomain on each read and used for permission filtering, code generation
    /// lookups and message text.
    /// </summary>
    public NorrorelDomainType DomainType => NorrorelDomainType.GetByType<TDomain>();
    public NorrorelMenuItemCollection Buttons
    {
        get => _Buttons;
        set
        {
            if (Equals(_Buttons, value)) return;
            _Buttons = value;
            OnPropertyChanged(nameof(Buttons));
        }
    }
    public string ButtonBarAutomationID => AutomationIdHelper.GetAutomationIdForToolBar(NorrorelTranslateToken.Navigation_Details);

    public List<CopyMultipleRow<TDomain>> CopiedEntities
    {
        get => _CopiedEntities;
        set
        {
            if (Equals(_CopiedEntities, value)) return;
            _CopiedEntities = value;
            OnPropertyChanged(nameof(CopiedEntities));
        }
    }

    public NorrorelButtonBarStyle ButtonBarStyle
    {
        get => _ButtonBarStyle;
        set
        {
            if (Equals(_ButtonBarStyle, value)) return;
            _ButtonBarStyle = value;
            OnPropertyChanged(nameof(ButtonBarStyle));
        }
    }

    /// <summary>
    /// Keeps the copy context and loads or creates the stored window setting under the CopyMultiple
    /// dialog key.
    /// </summary>
    public ChangeMultipleEntityFieldsViewModel(CopyMultipleContext<TDomain> copyMultipleContext) : base()
    {
        UseModernStyle = false;
        ReserveSpaceForBottomButtons = false;

        CopyMultipleContext = copyMultipleContext;

        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.CopyMultiple_Dialog, 1100, 600);
    }

    /// <summary>
    /// Builds the rows before the validators and the grid, because both read CopiedEntities.
    /// </summary>
    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        CopyMultipleHelper = new CopyMultipleHelper(this);

        await CreateRows();

        Buttons = CreateButtons();
        
        // Validators are created only after CreateRows, so there is exactly one per row.
        _validators = CreateValidators(CopiedEntities);

        // Runs an initial validation of every row, so each row's validity is set before the grid
        // first shows it.
        foreach (IValidator<TDomain> v in _validators)
        {
            await v.Validate(v.SubscriptionEntity);
        }

        GridContext = await CreateGridContext();
        
        // The customer lookup form exists only for customer-specific copies. For other copy
        // methods FormContext stays null.
        if (CopyMultipleContext.CopyMethod == CopyMethod.CopyToNewCustomerSpecific)
        {
            FormContext = await CreateCustomerFormContextAsync();
        }
    }

    /// <summary>
    /// Builds the grid over CopiedEntities through a getter, so the grid reads the current list.
    /// Subclasses may override this to change columns.
    /// </summary>
    public virtual async Task<NorrorelGridContext<CopyMultipleRow<TDomain>>> CreateGridContext()
    {
        return await CopyMultipleHelper.CreateBaseGridContext<TDomain>(() => CopiedEntities, CopyMultipleContext.CopyMethod, false);
    }

    /// <summary>
    /// Builds a one-field form that edits ListSelectedCustomer on this view model, which acts as
    /// the form's entity.
    /// </summary>
    public async Task<NorrorelFormContext<ChangeMultipleEntityFieldsViewModel<TDomain>>> CreateCustomerFormContextAsync()
    {
        var customers = await ApiClient.GetListObjects<ListCustomer>();
        // Keeps only the customers the user may read through the CustomerId security property of
        // this domain type.
        var validCustomers = Permissions.FilterForGivenDomainTypeSecurityProperty(
            customers,
            DomainType,
            nameof(IHasCustomer.CustomerId),
            EntityPermission.Read);

        var formContext = new NorrorelFormContext<ChangeMultipleEntityFieldsViewModel<TDomain>>();

        // Excludes the list entry whose Id is -1 from the lookup.
        var filter = new NorrorelFilter<ListCustomer>(x => x.Id, NorrorelFilterOperator.IsNotEqual, -1);

        // Preselects the customer of the first copied row's entity, which is cast to IHasCustomer.
        ListSelectedCustomer = ((IHasCustomer)CopiedEntities[0]?.Entity).Customer;

        formContext
            .AddFieldForeignKeyLookup(null, this, NorrorelTranslateToken.UILabel_Customer, x => x.ListSelectedCustomer, validCustomers, filter,
                additionalOnSelectItemChanged: OnListSelectedCustomerSelected);

        formContext.Entity = this;

        return formContext;
    }

    /// <summary>
    /// Called by the lookup when the selection changes. It stores the chosen customer and finishes
    /// synchronously.
    /// </summary>
    public virtual Task OnListSelectedCustomerSelected(ListCustomer arg)
    {
        ListSelectedCustomer = arg;

        return Task.CompletedTask;
    }

    public ListCustomer ListSelectedCustomer
    {
        get => _ListSelectedCustomer;
        set
        {
            if (Equals(_ListSelectedCustomer, value)) return;
            _ListSelectedCustomer = value;
            OnPropertyChanged(nameof(ListSelectedCustomer));
        }
    }

    /// <summary>
    /// Replaces CopiedEntities with a fresh list that holds one row per target entity, giving each
    /// row the permissions, the entity and its key.
    /// </summary>
    private async Task CreateRows()
    {
        CopiedEntities = new List<CopyMultipleRow<TDomain>>();

        foreach (var entity in CopyMultipleContext.TargetEntities)
        {
            var row = new CopyMultipleRow<TDomain>(Permissions, entity.Value, entity.Key);

            CopiedEntities.Add(row);
        }

        // Applies the code switch to the new rows only if it was turned on before initialization.
        // Setting _canCreateContext first lets OnAutoGenerationSwitched get past its gate.
        if (_isCodeAutoGenerationSelected)
        {
            _canCreateContext = true;
            await OnAutoGenerationSwitched(true);
        }
    }

    /// <summary>
    /// Returns one validator per row, each with the default rules and subscribed to that row's
    /// entity.
    /// </summary>
    protected List<IValidator<TDomain>> CreateValidators(IList<CopyMultipleRow<TDomain>> rows)
    {
        var validators = new List<IValidator<TDomain>>();

        foreach (var row in rows)
        {
            var validator = new Validator<TDomain>(this).AddDefaultRules();
            validators.Add(validator);

            validator.Subscribe(row.Entity, SubscriptionMode.Enabled);

            // Each handler captures its own row, so a validation result refreshes only the
            // validity of the row it belongs to.
            validator.EntityValidated += (o,
                entity,
                path) =>
            {
                row.UpdateValidity();
            };
        }

        return validators;
    }

    private bool _isCodeAutoGenerationSwitchEnabled = true;
    public bool IsCodeAutoGenerationSwitchEnabled
    {
        get => _isCodeAutoGenerationSwitchEnabled;
        set
        {
            if (_isCodeAutoGenerationSwitchEnabled == value) return;
            _isCodeAutoGenerationSwitchEnabled = value;
            OnPropertyChanged(nameof(IsCodeAutoGenerationSwitchEnabled));
        }
    }

    private bool _canCloseDialog = true;
    public bool CanCloseDialog
    {
        get => _canCloseDialog;
        set
        {
            if (_canCloseDialog == value) return;
            _canCloseDialog = value;
            OnPropertyChanged(nameof(CanCloseDialog));
        }
    }

    /// <summary>
    /// Returns false on any validation or copy failure and puts CanCloseDialog back to true first.
    /// Returns true after every SaveCopy call succeeded and the success message was shown.
    /// </summary>
    public async Task<bool> Save()
    {
        // Blocks the Close button and CanClose for the whole save.
        CanCloseDialog = false;

        // Yields once before checking the flags, so pending work started just before Save gets a
        // chance to set them.
        await Task.Delay(10);

        while (IsSetCustomerExecuting || IsSetStatusExecuting)
        {
            await Task.Delay(250);
        }

        if (typeof(ISupportsAutogeneratedCode).IsAssignableFrom(typeof(TDomain)) && _isCodeAutoGenerationSelected)
        {
            // Only entities that have no generated code yet take part in code generation.
            var entitiesToProcess = CopiedEntities.Select(x => x.Entity).OfType<ISupportsAutogeneratedCode>().Where(x => x.GeneratedCode.IsNullOrEmpty()).ToList(); 
            IsCodeAutoGenerationSwitchEnabled = false;
            // Fills temporary codes in before the first check. If that check fails, the code field
            // placeholder is put back.
            CodeGenerationHelper.FillTemporaryCodes(entitiesToProcess);

            if (!await CheckForErrors())
            {
                CodeGenerationHelper.ApplyCodeGenerationPlaceholder(entitiesToProcess);
                IsCodeAutoGenerationSwitchEnabled = true;
                CanCloseDialog = true;

                return false;
            }

            // After the first check passes, real codes are requested for this client and domain
            // type name.
            await CodeGenerationHelper.FillCodeGeneratedResults(entitiesToProcess, ClientContext, DomainType.Name);

            if (!await CheckForErrors())
            {
                IsCodeAutoGenerationSwitchEnabled = true;

                CopiedEntities.ForEach(x => x.AutoGeneratedCode = x.Entity.Code);

                CanCloseDialog = true;

                return false;
            }
        }
        else
        {
            if (!await CheckForErrors())
            {
                IsCodeAutoGenerationSwitchEnabled = true;
                CanCloseDialog = true;

                return false;
            }
        }
        
        // Code origins are set only after validation has passed, right before the copy runs.
        SetCodeOrigin();

        // On success the switch stays disabled; only the failure paths turn it back on.
        if (!await ExecuteCopy())
        {
            IsCodeAutoGenerationSwitchEnabled = true;
            CanCloseDialog = true;
            return false;
        }

        DialogProvider.ShowHideableDialog(this, DomainType.TranslateTokenPlural, BestmixToken.MsBox_SuccesfullyCopied.WithParams(DomainType.TranslateTokenPlural),
            BestmixToken.MsBox_CopyMultipleItems.WithParamsToLower(DomainType.TranslateToken), MsgBoxButton.OK, MsgBoxImage.Success);

        CanCloseDialog = true;
        return true;
    }

    private void SetCodeOrigin()
    {
        var codeOrigin = IsCodeAutoGenerationSelected 
            ? CodeGenerationHelper.GetCreationTypeForDomainType(ClientContext, DomainType.Name).AsEnum() 
            : CodeOrigin.UserEditable;

        foreach (var entity in CopiedEntities)
        {
            if (entity.Entity is ISupportsAutogeneratedCode autoGenerated)
            {
                autoGenerated.EntityCodeOrigin = codeOrigin;
            }
        }
    }

    /// <summary>
    /// Revalidates every row, runs the duplicate-key check and then reads each row's IsValid. If
    /// any row is invalid, it shows one error box and returns false.
    /// </summary>
    protected virtual async Task<bool> CheckForErrors()
    {
        foreach (IValidator<TDomain> validator in _validators)
        {
            await validator.Validate(validator.SubscriptionEntity);
        }

        // Runs after the validators and before IsValid is read, so any row state it sets is
        // already in place for the check.
        CopiedEntities.FindDomainKeyDuplicates();

        if (CopiedEntities.Any(x => x.IsValid == false))
        {
            DialogProvider.ShowMessageBox(this,
                BestmixToken.ErrMsg_CopyMultiple_SomeItemsYouHaveSelectedCannotBeCreated.WithParamsToLower(DomainType.TranslateToken),
                BestmixToken.Field_CopyMultiple.WithParamsToLower(DomainType.TranslateTokenPlural),
                MsgBoxButton.OK,
                MsgBoxImage.Error,
                false,
                false);

            return false;
        }

        return true;
    }

    /// <summary>
    /// Copies target entities in order and stops at the first failed SaveCopy call. Copies that
    /// succeeded before it are not undone here. With no targets, it returns true.
    /// </summary>
    public virtual async Task<bool> ExecuteCopy()
    {
        foreach (var source in CopyMultipleContext.TargetEntities)
        {
            // Sends the entity together with its key as an int argument.
            if (!(await ExecuteFunction(NorrorelApiFunction.SaveCopy, source.Value, new FunctionArgument().WithInt(source.Key))).Success)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Closes the dialog only when Save returned true. After a failure the dialog stays open for
    /// corrections.
    /// </summary>
    public virtual async Task SaveAndClose()
    {
        if (await Save())
            await CloseDialog(true);
    }
    /// <summary>
    /// Reports CanCloseDialog, so the dialog refuses to close while Save is running.
    /// </summary>
    public override async Task<bool> CanClose()
    {
        return await Task.FromResult(CanCloseDialog);
    }
    /// <summary>
    /// Save &amp; Close has priority 10 and can always run. Close can run only while CanCloseDialog
    /// is true.
    /// </summary>
    private NorrorelMenuItemCollection CreateButtons()
    {
        var menu = new NorrorelMenuItemCollection();

        menu.Add(ButtonBuilder.CreateSaveCloseButton(this, () => true, priority:10));
        menu.Add(new NorrorelMenuButton(NorrorelTranslateToken.Button_Close, NorrorelImage.Close, CommandBuilder.Create(() => CloseDialog(true), () => CanCloseDialog),
            () => true));

        return menu;
    }

    /// <summary>
    /// Disposes every validator, which ends their subscriptions, before the base cleanup.
    /// </summary>
    public override Task Cleanup()
    {
        _validators.ForEach(x => x.Dispose());
        return base.Cleanup();
    }

    private NorrorelButtonBarStyle _ButtonBarStyle;
    
    /// <summary>
    /// Rebuilds the grid and then rewrites each row's code. With the switch on, a row shows its
    /// generated code or, if that is null, the translated placeholder. With the switch off, it
    /// shows the row's initial code.
    /// </summary>
    private async Task OnAutoGenerationSwitched(bool isCodeAutoGenerationSelected)
    {
        if (!_canCreateContext)
        {
            return;
        }
        
        GridContext = await CreateGridContext();

        foreach (CopyMultipleRow<TDomain> row in CopiedEntities ?? [])
        {
            if (row.Entity is not ISupportsAutogeneratedCode copyByEntity)
            {
                continue;
            }

            copyByEntity.IsAutoGenerationSelected = isCodeAutoGenerationSelected;
            copyByEntity.Code = isCodeAutoGenerationSelected 
                ? copyByEntity.GeneratedCode ?? CodeGenerationHelper.CodeFieldPlaceholder.TokenTranslatedValue 
                : row.InitialCode;
        }
    }

    private bool              _isCodeAutoGenerationSelected;
    private CopyMultipleHelper _CopyMultipleHelper;
    private NorrorelGridContext<CopyMultipleRow<TDomain>> _GridContext;
    private NorrorelFormContext<ChangeMultipleEntityFieldsViewModel<TDomain>> _FormContext;
    private bool _IsSetCustomerExecuting;
    private bool _IsSetStatusExecuting;
    private NorrorelMenuItemCollection _Buttons;
    private List<CopyMultipleRow<TDomain>> _CopiedEntities;
    private ListCustomer _ListSelectedCustomer;

    /// <summary>
    /// CopyToNew uses its own button token. Every other copy method, including the
    /// customer-specific one, uses the customer-specific label.
    /// </summary>
    public override NorrorelTranslateToken DisplayToken => CopyMultipleContext.CopyMethod switch
    {
        CopyMethod.CopyToNew => NorrorelTranslateToken.Button_CopyToNew,
        _ => BestmixToken.UiLabel_CopyToCustomerSpecific,
    };

    public NorrorelTranslateToken GroupBoxToken => BestmixToken.Field_CopyMultiple.WithParamsToLower(DomainType.TranslateTokenPlural);

    /// <summary>
    /// Takes the image from the domain type that the first source entity maps to. This needs at
    /// least one source entity that implements IMapsToDomainType.
    /// </summary>
    public override NorrorelImage Image => ((IMapsToDomainType)CopyMultipleContext.SourceEntities.First()).GetMappedDomainType().Image;

    public NorrorelTranslateToken CodeAutoGenerationSwitchToken => BestmixToken.UiLabel_AutoGenerateCodeTitle;
    
    /// <summary>
    /// Setting a new value raises the change notification first and then starts the row update
    /// without awaiting it.
    /// </summary>
    public bool IsCodeAutoGenerationSelected
    {
        get => _isCodeAutoGenerationSelected;
        set
        {
            if (_isCodeAutoGenerationSelected == value) 
            {
                return;
            }

            _isCodeAutoGenerationSelected = value;
            
            OnPropertyChanged(nameof(IsCodeAutoGenerationSelected));
        
            // The task is discarded, so the setter returns before the grid and the codes are
            // updated.
            _ = OnAutoGenerationSwitched(value);
        }
    }

    public bool CodeGenerationSwitchVisible
    {
        get => _codeGenerationSwitchVisible;
        set
        {
            if (_codeGenerationSwitchVisible == value) return;
            _codeGenerationSwitchVisible = value;
            OnPropertyChanged(nameof(CodeGenerationSwitchVisible));
        }
    }

    private bool _codeGenerationSwitchVisible;
}
