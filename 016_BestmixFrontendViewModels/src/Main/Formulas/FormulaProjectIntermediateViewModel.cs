/*
 * Drives the intermediate screen of a ration or recipe project, where the project's header fields,
 * its folder and customer data, price lists and batch weight are edited. The constructor only
 * records the entity and the customer flags. Initialize must run before anything else: it loads
 * the project's template, works out the allowed folders, builds the form context, creates the
 * parameter grid and subscribes a validator to the entity. The loaded template decides which form
 * fields are available and mandatory, and RefreshTemplate reapplies a reloaded template to the
 * existing form and grid. Several field edits are not written to the entity here but are sent as
 * API functions against it.
 */
using System;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Validation;
using AutoMapper;
using Bestmix.Business.Validators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Dialogs;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Jaldatia.Shared;
using Norrorel.Framework.ListObjects;
using Microsoft.IdentityModel.Tokens;
using PermissionVersions = Bestmix.Domain.NorrorelEnums.PermissionVersions;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

/// <summary>
/// The type parameter must be a FormulaProject with a parameterless constructor, but
/// CreateValidator only accepts RationProject and RecipeProject at run time.
/// </summary>
public class FormulaProjectIntermediateViewModel<TFormulaProject> : ViewModelBase, IHasEntity<TFormulaProject>, IHasEntityWithPermissionVersion
    where TFormulaProject : FormulaProject, new()
{
    private bool _isNewlyCreatedEntity;

    public TFormulaProject Entity { get; }

    IDomainObject IHasEntity.Entity => Entity;

    /// <summary>
    /// Set from Entity.IsNew in the constructor and raises PropertyChanged only when the value
    /// actually changes; CreateFormContext reads it to choose how the Folder field is bound.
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
    /// Fallback permission version for SetAllowedFolders, used only when the entity carries no
    /// PermissionVersionName of its own.
    /// </summary>
    private string PermissionVersionName =>
        _isCustomerSpecific ? PermissionVersions.HasCustomerPermissionVersion.Customer.Name
            : PermissionVersions.HasCustomerPermissionVersion.General.Name;

    /// <summary>
    /// The constructor always overwrites this initializer with its customerFilter argument, which
    /// defaults to null.
    /// </summary>
    private NorrorelFilter<ListCustomer> CustomerFilter { get; } = new();
    /// <summary>
    /// Built from ClientContext in the constructor; supplies DataLanguageId to the validators and
    /// the unit system for the batch weight postfix.
    /// </summary>
    private readonly WorkingDataSet _wds;
    private List<ListFolder> _allowedFolders;
    /// <summary>
    /// Created in Initialize, so Validate and OnCleanup depend on Initialize having run.
    /// </summary>
    private IValidator _validator;
    /// <summary>
    /// When true, the form gets customer, location and animal group fields, and
    /// ApplyTemplateToFormContext forces the customer field to be available and mandatory.
    /// </summary>
    private readonly bool _isCustomerSpecific;
    public List<ListFolder> AllowedFolders
    {
        get => _allowedFolders;
        set
        {
            if (Equals(_allowedFolders, value)) return;
            _allowedFolders = value;
            OnPropertyChanged(nameof(AllowedFolders));
        }
    }


    private FormulaProjectTemplate _formulaProjectTemplate;

    /// <summary>
    /// Assigned only by LoadTemplate; the form, the parameter grid and the validator all read it.
    /// </summary>
    public FormulaProjectTemplate FormulaProjectTemplate
    {
        get => _formulaProjectTemplate;
        private set
        {
            if (Equals(_formulaProjectTemplate, value)) return;
            _formulaProjectTemplate = value;
            OnPropertyChanged(nameof(FormulaProjectTemplate));
        }
    }

    private NorrorelFormContext<TFormulaProject> _formContext;

    public NorrorelFormContext<TFormulaProject> FormContext
    {
        get => _formContext;
        set
        {
            if (Equals(_formContext, value)) return;
            _formContext = value;
            OnPropertyChanged(nameof(FormContext));
        }
    }

    private NorrorelFilter<ListIngredientPricelist> _customerPricelistFilter;

    /// <summary>
    /// Rebuilt whenever the customer changes; the pricelist lookups read it through a lambda, so
    /// they see the current filter rather than the one present when the form was built.
    /// </summary>
    public NorrorelFilter<ListIngredientPricelist> CustomerPricelistFilter
    {
        get => _customerPricelistFilter;
        set
        {
            if (Equals(_customerPricelistFilter, value)) return;
            _customerPricelistFilter = value;
            OnPropertyChanged(nameof(CustomerPricelistFilter));
        }
    }
    /// <summary>
    /// Only has an effect when the project is customer specific.
    /// </summary>
    public bool CustomerIsReadOnly { get; }
    protected NorrorelDomainType DomainType => NorrorelDomainType.GetByType<TFormulaProject>();

    /// <summary>
    /// GetOrCreateUserTemplateKey dereferences this without a null check, so it needs a non-null
    /// Entity.
    /// </summary>
    protected NorrorelTypedId TemplateTypedId => Entity?.GetTemplateTypedId();

    protected NorrorelUserSettingCategory UserSettingCategory => DomainType.UserSettingCategory;

    private IntermediateParameterGridViewModel<TFormulaProject> _intermediateParameterGridViewModel;

    public IntermediateParameterGridViewModel<TFormulaProject> IntermediateParameterGridViewModel
    {
        get => _intermediateParameterGridViewModel;
        set
        {
            if (Equals(_intermediateParameterGridViewModel, value)) return;
            _intermediateParameterGridViewModel = value;
            OnPropertyChanged(nameof(IntermediateParameterGridViewModel));
        }
    }

    public FormulaProjectIntermediateViewModel(TFormulaProject entity, bool isCustomerSpecific,
        bool isCustomerReadonly, NorrorelFilter<ListCustomer> customerFilter = null)
    {
        Entity = entity;
        IsNewlyCreatedEntity = Entity.IsNew;
        CustomerFilter = customerFilter;
        _isCustomerSpecific = isCustomerSpecific; 
        CustomerIsReadOnly = isCustomerReadonly;
        // Relies on the base class's ClientContext already being set during construction.
        _wds = new WorkingDataSet(ClientContext);
    }

    /// <summary>
    /// The template is loaded first because ApplyTemplateToFormContext, the parameter grid and the
    /// validator all need FormulaProjectTemplate.
    /// </summary>
    public async Task Initialize()
    {
        await LoadTemplate();
        await SetAllowedFolders();
        FormContext = await CreateFormContext();
        // The grid's settings key includes the template's id and domain type, so each template
        // keeps its own grid layout.
        IntermediateParameterGridViewModel = new IntermediateParameterGridViewModel<TFormulaProject>(Entity,
            FormulaProjectTemplate, GetOrCreateUserTemplateKey(UserSettingKey.Project_Intermediate_InputParametersGrid),
            _isCustomerSpecific, BestmixToken.Button_FormulaProject_LoadCustomerParameterValues_Tooltip);
        _validator = CreateValidator();
        _validator.Subscribe(Entity);

    }

    /// <summary>
    /// Fetches all folders, keeps those of this project's domain type sorted by display value, and
    /// then keeps only those allowing Create on FolderId under the entity's permission version. If
    /// the entity's current folder is not in the result, its FolderId is cleared; for example
    /// FolderId 7 with allowed ids {3, 5} becomes null.
    /// </summary>
    public async Task SetAllowedFolders(bool isCopyToExisting = false)
    {
        var folders = await ApiClient.GetListObjects<ListFolder>();
        folders = folders.Where(x => x.DomainTypeName == DomainType.Name).OrderBy(x => x.DisplayValue).ToList();
        var permissionLevel = isCopyToExisting ? EntityPermission.Create : EntityPermission.Create;
        folders = Permissions.FilterForGivenDomainTypeSecurityProperty(folders, DomainType,
            nameof(FormulaProject.FolderId),
            permissionLevel, new HashSet<string>
            {
                ((FormulaProject)Entity).PermissionVersionName ?? PermissionVersionName
            }, true);
        AllowedFolders = folders.ToList();
        if (!new HashSet<int>(AllowedFolders.Select(f => f.Id)).Contains(Entity.FolderId))
        {
            // Goes through the application's ApiClient cast to ICanExecuteApiFunction and sends a
            // null int for the "FolderId" key.
            await ((ICanExecuteApiFunction)NorrorelApplication.CurrentApplication.ApiClient).ExecuteFunction(
                NorrorelApiFunction.SetForeignKey, Entity, new FunctionArgument().WithString("FolderId").WithInt(null));
        }
    }

    /// <summary>
    /// Chooses the validator by the entity's runtime type; any other FormulaProject subtype throws
    /// NotSupportedException, which makes Initialize fail.
    /// </summary>
    private IValidator CreateValidator()
    {
        return Entity switch
        {
            RationProject => new RationProjectValidator(this, FormulaProjectTemplate, _wds.DataLanguageId),
            RecipeProject => new RecipeProjectValidator(this, FormulaProjectTemplate, _wds.DataLanguageId),
            _ => throw new NotSupportedException(),
        };
    }

    /// <summary>
    /// Builds the key name as "&lt;setting name&gt;_&lt;template id&gt;_&lt;template domain type
    /// name&gt;" in the project's user-setting category, so one setting is stored per template.
    /// </summary>
    private NorrorelUserSettingKey GetOrCreateUserTemplateKey(NorrorelUserSettingKey userSettingKey)
    {
        return NorrorelUserSettingKey.GetOrCreateKey(UserSettingCategory,
            $"{userSettingKey.Name}_{TemplateTypedId.Id}_{TemplateTypedId.DomainTypeName}");
    }

    /// <summary>
    /// Reuses the existing form context and grid instead of rebuilding them; field errors are
    /// cleared before the reloaded template's settings are applied.
    /// </summary>
    public async Task RefreshTemplate()
    {
        await LoadTemplate();
        Entity.FieldErrors.Clear();
        ApplyTemplateToFormContext(FormContext);
        IntermediateParameterGridViewModel.ApplyTemplateToGridContext(FormulaProjectTemplate);
    }

    /// <summary>
    /// The entity's template typed id supplies both the domain object type and the id to fetch; the
    /// result is cast, so anything other than a FormulaProjectTemplate throws InvalidCastException.
    /// </summary>
    private async Task LoadTemplate()
    {
        var templateTypedId = Entity.GetTemplateTypedId();
        var template = await ApiClient.Get(templateTypedId.DomainType.DomainObjectType, templateTypedId.Id);
        FormulaProjectTemplate = (FormulaProjectTemplate)template;
    }

    public Task Validate()
    {
        return _validator.Validate(Entity);
    }

    /// <summary>
    /// Starts from the shared header form and gives every field a FormulaProjectFormFieldKey, the
    /// names that ApplyTemplateToFormContext uses to match template settings, for example the
    /// customer entry.
    /// </summary>
    private async Task<NorrorelFormContext<TFormulaProject>> CreateFormContext()
    {
        var formContext = await HeaderFormContextBuilder.CreateHeaderForm(this);
        formContext.GetField(x => x.Code).Key = FormulaProjectFormFieldKey.Code;
        var descriptionField = (NorrorelFormField<MultiLanguageText>)formContext.GetField(x => x.Description);
        descriptionField.Key = FormulaProjectFormFieldKey.Descr;
        // Editing the description, and likewise the extended description, runs UpdateWorkingCopy
        // on the entity.
        descriptionField.OnFieldUserEdited = x => ExecuteFunction(NorrorelApiFunction.UpdateWorkingCopy, Entity);
        var extendedDescriptionField = (NorrorelFormField<MultiLanguageText>)formContext.GetField(x => x.ExtendedDescription);
        extendedDescriptionField.Key = FormulaProjectFormFieldKey.ExtDescr;
        extendedDescriptionField.OnFieldUserEdited = x => ExecuteFunction(NorrorelApiFunction.UpdateWorkingCopy, Entity);
        // A new entity binds the Folder field to the folder object, an existing one only to the
        // folder's display text.
        if (IsNewlyCreatedEntity)
        {
            formContext.GetField(x => x.Folder).Key = FormulaProjectFormFieldKey.Folder;
        }
        else
        {
            formContext.GetField(x => x.Folder.DisplayValue).Key = FormulaProjectFormFieldKey.Folder;
        }
        // Fetched once and used both for the customer lookup and for the report customer lookup
        // further down.
        var customers = await ApiClient.GetListObjects<ListCustomer>();
        if (_isCustomerSpecific)
        {
            if (CustomerIsReadOnly)
            {
                // Read-only customer shown as one-way bound text.
                formContext.AddFieldText(BestmixToken.Field_Customer , x => x.Customer, displayWidth: DisplayWidth.Normal)
                    .WithIsReadOnly(true).WithIsOneWayBinding(true).WithKey(FormulaProjectFormFieldKey.Customer);
            }
            else
            {
                // Only customers allowing Create on CustomerId under the Customer permission
                // version can be selected.
                var customersSelectable = Permissions.FilterForGivenDomainTypeSecurityProperty(customers, DomainType, "CustomerId",
                    EntityPermission.Create, [PermissionVersions.HasCustomerPermissionVersion.Customer.Name],
                    true);
                // Selection runs ProjectSetCustomer, with CustomerChanged passed as the callback
                // that rebuilds the pricelist filter.
                formContext.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_Customer, x => x.Customer, 
                        customersSelectable, CustomerFilter, ApiFunction.ProjectSetCustomer, CustomerChanged,
                        synchronizeSingleSelectFromListWithLookupSelectedItem: true)
                    .WithKey(FormulaProjectFormFieldKey.Customer);
            }
           
            // The lambda reads Entity.Customer at the time it is evaluated, so the location list
            // follows the current customer; the animal group grid below works the same way.
            var customerLocationGridContext = CommonGridContexts.CreateGridContextForCodeDescriptionBlob(
                    () => Entity.Customer.Locations);
            customerLocationGridContext.UserSettings =
                UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey
                    .Project_Intermediate_LocationLookupGrid);
            customerLocationGridContext.UserSettingsForLookupEdit =
                UserSettingsService.Controls.GetOrCreateUserSettingForWindow(
                    UserSettingKey.Project_Intermediate_LocationLookup, 800, 600);
            
            // Choosing a location calls SetLocation rather than writing LocationCode directly.
            formContext.AddFieldLookupedit<string>(BestmixToken.Field_Location, x => x.LocationCode, customerLocationGridContext,
                DisplayWidth.Normal, SetLocation).WithKey(
                FormulaProjectFormFieldKey.Location);
            var customerAnimalGroupGridContext = CommonGridContexts.CreateGridContextForCodeDescriptionBlob(
                    () => Entity.Customer.AnimalGroups);
            customerAnimalGroupGridContext.UserSettings =
                UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey
                    .Project_Intermediate_AnimalGroupLookupGrid);
            customerAnimalGroupGridContext.UserSettingsForLookupEdit =
                UserSettingsService.Controls.GetOrCreateUserSettingForWindow(
                    UserSettingKey.Project_Intermediate_AnimalGroupLookup, 800, 600);
            formContext.AddFieldLookupedit<string>(BestmixToken.Field_AnimalGroup, 
                x => x.AnimalGroupCode, 
                customerAnimalGroupGridContext, DisplayWidth.Normal, SetAnimalGroup).WithKey(
                FormulaProjectFormFieldKey.AnimalGroup);
        }

       
        
        // Only ration projects have a composition type, changed through
        // RationProjectChangeCompositionType and marked required.
        if (Entity is RationProject)
        {
            var details = BestmixCompositionDisplayType.GetAll();
            formContext.AddFieldEnumLookup<TFormulaProject, BestmixCompositionDisplayType>(this,
                    BestmixToken.Navigation_Composition, x => (x as RationProject).CompositionTypeName, details,
                    ApiFunction.RationProjectChangeCompositionType)
                .WithKey(FormulaProjectFormFieldKey.Composition).WithIsRequired(true);
        }

        formContext.AddFieldText(NorrorelTranslateToken.Field_Type, x => x.DomainSubType.TranslateToken.TokenTranslatedValue, DisplayWidth.Normal)
            .WithIsReadOnly(true).WithKey(FormulaProjectFormFieldKey.Type);
        formContext.AddFieldText(BestmixToken.Field_Template, x => x.FormulaProjectTemplate, displayWidth: DisplayWidth.Normal)
            .WithIsOneWayBinding(true).WithIsReadOnly(true).WithKey(FormulaProjectFormFieldKey.Template);

        var animalTypes = await ApiClient.GetListObjects<ListAnimalType>();
        // Animal type changes go through SetForeignKey; the report customer lookup is given no API
        // function.
        formContext.AddFieldForeignKeyLookup(this, this, BestmixToken.UILabel_UseNutrientSelectionOfAnimalType, x => x.AnimalType, animalTypes, null, NorrorelApiFunction.SetForeignKey).WithKey(FormulaProjectFormFieldKey.AnimalType);
        formContext.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_ReportCustomer, x => x.ReportCustomer, customers, null, null).WithKey(FormulaProjectFormFieldKey.ReportCustomer);

        // Memo fills the content width with a fixed height of 200 pixels.
        formContext.AddFieldText(BestmixToken.Field_Memo, x => x.Memo, displayWidth: DisplayWidth.FillContent).WithKey(FormulaProjectFormFieldKey.Memo).DisplayHeightInPixels = 200;
        var allIngredientPricelists = await ApiClient.GetListObjects<ListIngredientPricelist>();
        // Built before the pricelist lookups so their filter lambdas have a value from the start.
        CustomerPricelistFilter = CommonFilters.CreateBaseAndSpecificCustomerFilter<ListIngredientPricelist>(Entity, true);
        formContext.AddFieldForeignKeyLookup(this, this,
                BestmixToken.Field_Pricelist, x => x.IngredientPricelist,
                () => allIngredientPricelists, () => CustomerPricelistFilter)
            .WithDisplayWidth(DisplayWidth.FillContent)
            .WithKey(FormulaProjectFormFieldKey.Pricelist);

        if (Entity is RationProject)
        {
            // The form context is cast to the ration form type so the concentrate pricelist
            // property can be bound; it shares the price list and filter of the main pricelist
            // field.
            BestmixFormContextBuilderExtensions.AddFieldForeignKeyLookup(formContext as NorrorelFormContext<RationProject>, this, this,
                    BestmixToken.Field_ConcentrateIngredientPricelist, 
                    x => x.ConcentrateIngredientPricelist,
                    () => allIngredientPricelists,  () => CustomerPricelistFilter)
                .WithDisplayWidth(DisplayWidth.FillContent)
                .WithKey(FormulaProjectFormFieldKey.ConcPricelist);
        }

        // Null when the working data set has no unit system; the postfix is then created from null
        // text.
        var unit = _wds.UnitSystem?.CompositionUnit.DescriptionOrNoDescription;
        var batchWeightField = formContext.AddFieldNumeric(BestmixToken.Field_BatchWeight,
                x => x.VisualBatchWeight, displayWidth: DisplayWidth.Narrow,
                onFieldUserEdited: SetBatchWeight)
            .WithKey(FormulaProjectFormFieldKey.BatchWeight);
        batchWeightField.PostfixToken = NorrorelTranslateToken.FromText(unit);        
        batchWeightField.NumberOfDecimals = 2;

        // Template settings are applied last, once every keyed field exists.
        return ApplyTemplateToFormContext(formContext);
    }
    /// <summary>
    /// Ignores its argument and rebuilds the filter from the entity, which already holds the new
    /// customer.
    /// </summary>
    private Task CustomerChanged(ListCustomer customer)
    {
        
        CustomerPricelistFilter = CommonFilters.CreateBaseAndSpecificCustomerFilter<ListIngredientPricelist>(Entity, true);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Does nothing when there is no entity or the code is unchanged; for example LocationCode "A"
    /// with arg "A" returns at once. A null arg is compared and sent as a null string.
    /// </summary>
    public async Task SetLocation(object arg)
    {
        if (Entity == null || Entity.LocationCode == arg?.ToString())
        {
            return;
        }

        await ExecuteFunction(ApiFunction.SetLocation, Entity, new FunctionArgument().WithString(arg?.ToString()));
    }
    
    
    /// <summary>
    /// Same guard as SetLocation, applied to AnimalGroupCode.
    /// </summary>
    public async Task SetAnimalGroup(object arg)
    {
        if (Entity == null || Entity.AnimalGroupCode == arg?.ToString())
        {
            return;
        }


        await ExecuteFunction(ApiFunction.SetAnimalGroup, Entity, new FunctionArgument().WithString(arg?.ToString()));
    }

    /// <summary>
    /// Sends the value without checks, including null when the field is emptied.
    /// </summary>
    public Task SetBatchWeight(double? arg)
    {
        return ExecuteFunction(ApiFunction.ProjectSetBatchWeight, Entity, new FunctionArgument().WithDouble(arg));
    }

    /// <summary>
    /// Reads the template's intermediate screen settings for its domain type and subtype. In
    /// customer-specific mode the customer entry is forced available and mandatory; First throws if
    /// the settings contain no customer entry.
    /// </summary>
    private NorrorelFormContext<TFormulaProject> ApplyTemplateToFormContext(NorrorelFormContext<TFormulaProject> formContext)
    {
        var templateSettings = TemplateSettingsHelper.GetFormTemplateSettingsForNew<FormulaProjectFormFieldKey>(FormulaProjectTemplate.TemplateSettings.IntermediateScreenSettings,
            FormulaProjectTemplate.ForDomainType, FormulaProjectTemplate.DomainSubType);
        if (_isCustomerSpecific)
        {
            templateSettings.First(x => x.FieldKeyName == FormulaProjectFormFieldKey.Customer.Name).IsAvailable = true;
            templateSettings.First(x => x.FieldKeyName == FormulaProjectFormFieldKey.Customer.Name).IsMandatory = true;
        }
        formContext.ApplyTemplateSettings(templateSettings);
        return formContext;
    }

    /// <summary>
    /// Base cleanup runs first, then the validator created in Initialize is disposed.
    /// </summary>
    protected override async Task OnCleanup()
    {
        await base.OnCleanup();
        _validator.Dispose();
    }
}
