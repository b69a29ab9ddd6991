/*
 * Runs the intermediate screen for a customer. It holds the customer entity, builds a header form
 * and, when the customer template asks for it, a grid of parameter values, and attaches a
 * validator to the entity. The constructor only records the entity, its origin and a working data
 * set. Initialize must run next, after navigation, and loads the template that both contexts and
 * the validator read. Edits made in the form or the grid go back through ExecuteFunction calls on
 * the entity.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Blobs.Common;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Business.Validators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.CustomerTemplate;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Parameters;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Enums.Customer;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Helpers.Customer;
using Bestmix.Frontend.ViewModels.Builders;
using Newtonsoft.Json;
using FormFieldKeys = Bestmix.Domain.NorrorelEnums.FormFieldKeys;

namespace Bestmix.Frontend.ViewModels.Main.Customers;

public class CustomerIntermediateViewModel : ViewModelBase, IHasEntity<Customer>, ICanHaveMultipleViews
{
    /// <summary>
    /// Captured once in the constructor and passed on when the header form is extended, so it can
    /// shape the form differently for each origin.
    /// </summary>
    private readonly CustomerFormOrigin _formOrigin;
    
    #region Properties

    private Customer _entity;
    
    public Customer Entity
    {
        get => _entity;
        set
        {
            if (Equals(_entity, value))
                return;
            _entity = value;
            // A replaced entity also raises a change under the name "DisplayedEntity", so views
            // bound to that name refresh along with those bound to Entity.
            OnPropertyChanged("DisplayedEntity");
            OnPropertyChanged(nameof(Entity));
        }
    }

    IDomainObject IHasEntity.Entity => Entity;

    private bool _isNewlyCreatedEntity;

    /// <summary>
    /// Set from entity.IsNew in the constructor. It decides which Folder binding path the header
    /// form uses.
    /// </summary>
    public bool IsNewlyCreatedEntity
    {
        get => _isNewlyCreatedEntity;
        set
        {
            if (_isNewlyCreatedEntity == value)
                return;
            _isNewlyCreatedEntity = value;
            OnPropertyChanged(nameof(IsNewlyCreatedEntity));
        }
    }
    
    /// <summary>
    /// Holds an enum member name as a string rather than the enum itself. It starts as "FormView"
    /// and Initialize switches it to "FormViewWithParameters" when the template flags any
    /// parameter.
    /// </summary>
    private string _currentView = CustomerIntermediateView.FormView.ToString();
    
    public string CurrentView
    {
        get => _currentView;
        set
        {
            if (string.Equals(_currentView, value))
                return;
            _currentView = value;
            OnPropertyChanged(nameof(CurrentView));
        }
    }

    IDictionary<object, object> ICanHaveMultipleViews.Views => Views;

    private CustomerValidator _validator;

    /// <summary>
    /// Null until Initialize assigns it, so anything that reaches through it before that point
    /// fails.
    /// </summary>
    private CustomerValidator Validator
    {
        get => _validator;
        set
        {
            if (Equals(_validator, value))
                return;
            _validator = value;
            OnPropertyChanged(nameof(Validator));
        }
    }

    private CustomerTemplate _customerTemplate;

    /// <summary>
    /// Loaded in Initialize from Entity.TemplateId. The form settings, the parameter filter, the
    /// required-value check in the decorator and the validator all read it.
    /// </summary>
    private CustomerTemplate CustomerTemplate
    {
        get => _customerTemplate;
        set
        {
            if (Equals(_customerTemplate, value))
                return;
            _customerTemplate = value;
            OnPropertyChanged(nameof(CustomerTemplate));
        }
    }
    
    private WorkingDataSet _wds;
    /// <summary>
    /// Created in the constructor from ClientContext. Its DataLanguageId picks which language a
    /// multi-language value must be filled in for.
    /// </summary>
    private WorkingDataSet Wds
    {
        get => _wds;
        set
        {
            if (Equals(_wds, value))
                return;
            _wds = value;
            OnPropertyChanged(nameof(Wds));
        }
    }

    private NorrorelFormContext<Customer> _formContext;

    /// <summary>
    /// Built by CreateFormContext and assigned only after all keys, handlers and template settings
    /// are in place, so bound views never see a half-built form.
    /// </summary>
    public NorrorelFormContext<Customer> FormContext
    {
        get => _formContext;
        set
        {
            if (Equals(_formContext, value))
                return;
            _formContext = value;
            OnPropertyChanged(nameof(FormContext));
        }
    }
    
    private NorrorelGridContext<ParameterValue> _parameterValuesContext;

    /// <summary>
    /// Stays null unless the template flags at least one parameter for this screen.
    /// </summary>
    public NorrorelGridContext<ParameterValue> ParameterValuesContext
    {
        get => _parameterValuesContext;
        set
        {
            if (Equals(_parameterValuesContext, value))
                return;
            _parameterValuesContext = value;
            OnPropertyChanged(nameof(ParameterValuesContext));
        }
    }
    
    private IControlUserSetting _layoutGridUserSetting;
    
    public IControlUserSetting LayoutGridUserSetting
    {
        get => _layoutGridUserSetting;
        set
        {
            if (Equals(_layoutGridUserSetting, value))
                return;
            _layoutGridUserSetting = value;
            OnPropertyChanged(nameof(LayoutGridUserSetting));
        }
    }

    public enum CustomerIntermediateView
    {
        FormView,
        FormViewWithParameters
    }
    #endregion Properties
    
    #region Constructors

    /// <summary>
    /// Order matters here: Entity is assigned before IsNewlyCreatedEntity reads entity.IsNew, and
    /// Wds is created here because the decorator and the validator need its data language later.
    /// </summary>
    public CustomerIntermediateViewModel(Customer entity, CustomerFormOrigin formOrigin)
    {
        _formOrigin = formOrigin;
        Entity = entity;
        IsNewlyCreatedEntity = entity.IsNew;
        Wds = new WorkingDataSet(ClientContext);
        
        LayoutGridUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Customer_Create_LayoutGrid);
    }

    #endregion Constructors
    
    /// <summary>
    /// Must only be called after Initialize, because Validator is still null before then.
    /// </summary>
    public Task Validate()
    {
        return Validator.Validate(Entity);
    }
    
    /// <summary>
    /// Call this method after the navigation has been done, otherwise ParentViewModel will be null.
    /// </summary>
    /// <returns></returns>
    public async Task Initialize()
    {
        // Templates
        CustomerTemplate = await ApiClient.Get<CustomerTemplate>(Entity.TemplateId);
        // The template has to be loaded before this call, because CreateFormContext reads
        // CustomerTemplate.TemplateSettings.
        await CreateFormContext();

        // Determine intermediate screen view
        if (CustomerTemplate.ParameterValuesCustomerExtended.Any(pv => pv.ShowOnNewIntermediateScreen))
        {
            CurrentView = CustomerIntermediateView.FormViewWithParameters.ToString();
            CreateParametersContext();
        }
        else
        {
            CurrentView = CustomerIntermediateView.FormView.ToString();
        }
        
        var validationData = await ApiClient.GetListObjects<ListParameter>();
        // The validator is built last, once the template and the parameter list data are
        // available.
        Validator = new CustomerValidator(this, validationData, CustomerTemplate, Wds.DataLanguageId);
        // Subscribes the entity that is current at this point. Assigning a new Entity later does
        // not subscribe it again here.
        Validator.Subscribe(Entity);
    }
    
    #region Methods

    private async Task CreateFormContext()
    {
        var ctx = await HeaderFormContextBuilder.CreateHeaderForm<Customer>(this);
        
        // Each field gets a key from CustomerFormFieldKey so that the template settings applied
        // below can find it by key.
        ctx.GetField(x => x.Code).Key = FormFieldKeys.CustomerFormFieldKey.Code;
        
        var descrField = (NorrorelFormField<MultiLanguageText>)ctx.GetField(x => x.Description);
        descrField.Key = FormFieldKeys.CustomerFormFieldKey.Descr;
        // Any user edit to the description sends UpdateWorkingCopy with the whole Entity, so the
        // working copy on the other side follows the form.
        descrField.OnFieldUserEdited = (x) => ExecuteFunction(NorrorelApiFunction.UpdateWorkingCopy, Entity); // refresh projection
        
        var extDescrField = (NorrorelFormField<MultiLanguageText>)ctx.GetField(x => x.ExtendedDescription);
        extDescrField.Key = FormFieldKeys.CustomerFormFieldKey.ExtDescr;
        extDescrField.OnFieldUserEdited = (x) => ExecuteFunction(NorrorelApiFunction.UpdateWorkingCopy, Entity); // refresh projection
        
        // A new customer binds the Folder object itself, while an existing one binds
        // Folder.DisplayValue; both paths carry the same Folder key.
        if (IsNewlyCreatedEntity)
        {
            ctx.GetField(x => x.Folder).Key = FormFieldKeys.CustomerFormFieldKey.Folder;
        }
        else
        {
            ctx.GetField(x => x.Folder.DisplayValue).Key = FormFieldKeys.CustomerFormFieldKey.Folder;
        }

        await CustomerViewModelContextBuilder.ExtendCustomerHeaderFormContext(this, this, ctx, _formOrigin);

        // Template settings are applied after the extension step, so they act on the context as
        // extended and not only on the fields keyed above.
        var templateSettings = TemplateSettingsHelper.GetFormTemplateSettingsForNew<FormFieldKeys.CustomerFormFieldKey>(CustomerTemplate.TemplateSettings.IntermediateScreenSettings, BestmixDomainType.Customer);
        ctx.ApplyTemplateSettings(templateSettings);

        FormContext = ctx;
    }
    
    private void CreateParametersContext()
    {
        var ctx = new NorrorelGridContext<ParameterValue>();

        // Columns are laid out in this order: parameter lookup, folder label, value, analysis
        // method.
        ctx.AddSubEntityLookupEditFields(x => x.Parameter);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Folder.DisplayValue, 0);

        var colUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ParameterListValueSelection_GridLayout);
        var colLookUpUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ParameterListValueSelection_Lookup);
        
        // The values are generically stored in the parameter value (find and replace functionality).
        // But they must also be accessible for clarity
        ctx.AddFieldVariableType(
                name: "paramvalue",
                headerToken: NorrorelTranslateToken.Field_Value,
                fieldBindingPath: x => x.VisualValue,
                typeBindingPath: x => x.DataType, 
                listValuesBindingPath: x => x.ListValues,
                numberOfDecimalsBindingPath: x => x.NumberOfDecimals,
                isEditable: true,
                onGridCellUserEdited: OnParameterValueEdited,
                settingForListValuesGrid: colUserSetting,
                settingForListValuesLookup: colLookUpUserSetting)
            .WithIsSortable(false)
            .WithDynamicIsReadonly<ParameterValue>(x => x.IsBlocked)
            .WithDecorator(ParameterValueDecorator);
        
        ctx.AddFieldLabel(BestmixToken.Field_AnalysisMethod, x => x.AnalysisMethodDescription);

        // Gives the grid an empty menu collection of its own.
        ctx.ContextMenuItems = new NorrorelMenuItemCollection();

        ctx.EnableCustomRowColoring = true;
        
        // The lambda reads Entity.ParameterValues each time it runs, so the grid follows a
        // replaced Entity without being rebuilt.
        ctx.DynamicItems = () => Entity.ParameterValues;
        
        // The fixed filter keeps only rows whose ParameterId is among the parameters the template
        // flags for this screen.
        var customerParameterIds = CustomerTemplate.ParameterValuesCustomerExtended.Where(x => x.ShowOnNewIntermediateScreen).Select(x => x.ParameterId).ToList();
        ctx.FixedFilter = new NorrorelFilter<ParameterValue>(x => x.ParameterId, customerParameterIds, false);
        
        ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Customer_Create_ParametersGrid);
        
        ParameterValuesContext = ctx;
    }

    /// <summary>
    /// Marks a cell as an error when a value the template requires is missing. A non-null value
    /// that is not multi-language text is never marked. Multi-language text counts as present only
    /// when it has non-empty text in Wds.DataLanguageId. For example, a required multi-language
    /// parameter filled in only in some other language gets the error colour, the Cancel image and
    /// the ParameterRequired message.
    /// </summary>
    private NorrorelGridCellDecoration ParameterValueDecorator(RowCellValue arg)
    {
        // Must be implemented on all parameterValue grids
        if (arg.CurrentRow is not ParameterValue parameterValue)
            return null;
        
        var isMultiLangText = parameterValue.DataTypeName == NorrorelDataType.MultiLanguageText.Name;
        if (arg.CellValue == null || isMultiLangText)
        {
            if (arg.CellValue is MultiLanguageText multiLangText &&
                !string.IsNullOrEmpty(multiLangText.FirstOrDefault(v => v.LanguageId == Wds.DataLanguageId)?.Text))
            {
                return null;
            }

            // The template entry is found by the row's DomainKey. A parameter missing from the
            // template is never marked, even when its value is empty.
            var templateValue = CustomerTemplate.ParameterValuesCustomerExtended.GetByDomainKey(parameterValue.DomainKey);
            if (templateValue != null && templateValue.Required)
            {
                return new NorrorelGridCellDecoration(BestmixColor.GridCellColorError, NorrorelImage.Cancel, BestmixToken.ErrMsg_ParameterRequired);
            }
        }
        
        return null;
    }

    /// <summary>
    /// The row is cast directly, so this handler assumes the grid only holds ParameterValue rows.
    /// The edited value is sent as JSON together with the parameter's id and data type name, as a
    /// Value-type set, through SetParameterValue on the Entity, and the task that call returns is
    /// passed back to the grid.
    /// </summary>
    private Task OnParameterValueEdited(RowCellValue arg)
    {
        var parameterValue = (ParameterValue)arg.CurrentRow;
        var value = arg.CellValue;
        var valueJson = value.ToJson();
        
        var pArg = new ParameterSetValueArg(parameterValue.ParameterId, valueJson, parameterValue.DataTypeName, ParameterType.Value);
        return ExecuteFunction(ApiFunction.SetParameterValue, Entity, pArg);
    }

    #endregion Methods
}
