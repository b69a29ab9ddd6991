/*
 * Sets up the intermediate screen used to create or copy an ingredient. Initialize must run after
 * construction and before Validate. In order, it loads the ingredient template, narrows the
 * folders the user may pick, builds the header form, creates the parameter grid and wires a
 * validator to the entity. The template is shared by the form, the grid and the validator, so it
 * is loaded first. The customer-specific flag changes three things: the permission version used
 * for folders, whether the Customer field is mandatory, and how the general form is extended.
 */
using System.ComponentModel;
using AutoMapper;
using Bestmix.Business.Helpers;
using Bestmix.Business.Validators;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using FormFieldKeys = Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using PermissionVersions = Bestmix.Domain.NorrorelEnums.PermissionVersions;

namespace Bestmix.Frontend.ViewModels.Main.Ingredients;

public class IngredientIntermediateViewModel : ViewModelBase, IHasEntity<Ingredient>, IHasEntityWithPermissionVersion
{
    private readonly WorkingDataSet _wds;
    private readonly NorrorelFilter<ListCustomer> _customerFilter;
    private IngredientValidator _validator;
    private readonly bool _isCustomerSpecific;
    private readonly bool _isCustomerSelectedInFilter;

    private bool _isCopyToExisting;

    /// <summary>
    /// Fallback permission version name, used only when the entity has none of its own.
    /// </summary>
    private string PermissionVersionName => _isCustomerSpecific
        ? PermissionVersions.HasCustomerPermissionVersion.Customer.Name
        : PermissionVersions.HasCustomerPermissionVersion.General.Name;

    public Ingredient Entity { get; }

    IDomainObject IHasEntity.Entity => Entity;

    private bool _isNewlyCreatedEntity;

    public bool IsNewlyCreatedEntity
    {
        get => _isNewlyCreatedEntity;
        set
        {
            if (_isNewlyCreatedEntity == value) return;
            _isNewlyCreatedEntity = value;
            OnPropertyChanged();
        }
    }

    private List<ListFolder> _allowedFolders;

    public List<ListFolder> AllowedFolders
    {
        get => _allowedFolders;
        set
        {
            if (Equals(_allowedFolders, value)) return;
            _allowedFolders = value;
            OnPropertyChanged();
        }
    }

    private IngredientTemplate _ingredientTemplate;

    public IngredientTemplate IngredientTemplate
    {
        get => _ingredientTemplate;
        private set
        {
            if (Equals(_ingredientTemplate, value)) return;
            _ingredientTemplate = value;
            OnPropertyChanged();
        }
    }


    private NorrorelFormContext<Ingredient> _formContext;

    public NorrorelFormContext<Ingredient> FormContext
    {
        get => _formContext;
        set
        {
            if (Equals(_formContext, value)) return;
            _formContext = value;
            OnPropertyChanged();
        }
    }

    private IngredientFormOrigin _formOrigin;

    public IngredientFormOrigin FormOrigin
    {
        get => _formOrigin;
        set
        {
            if (_formOrigin == value) return;
            _formOrigin = value;
            OnPropertyChanged();
        }
    }

    private IntermediateParameterGridViewModel<Ingredient> _intermediateParameterGridViewModel;

    public IntermediateParameterGridViewModel<Ingredient> IntermediateParameterGridViewModel
    {
        get => _intermediateParameterGridViewModel;
        set
        {
            if (Equals(_intermediateParameterGridViewModel, value)) return;
            _intermediateParameterGridViewModel = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Only stores its arguments and creates a WorkingDataSet from the client context. Nothing is
    /// loaded until Initialize is awaited.
    /// </summary>
    public IngredientIntermediateViewModel(Ingredient entity, NorrorelFilter<ListCustomer> customerFilter, IngredientFormOrigin formOrigin, bool isCustomerSpecific = false, bool isCustomerSelectedInFilter = false)
    {
        Entity = entity;
        IsNewlyCreatedEntity = Entity.IsNew;
        _customerFilter = customerFilter;
        _wds = new WorkingDataSet(ClientContext);
        FormOrigin = formOrigin;
        _isCustomerSpecific = isCustomerSpecific;
        _isCustomerSelectedInFilter = isCustomerSelectedInFilter;
    }
    /// <summary>
    /// The order matters because the template must exist before CreateFormContext, the parameter
    /// grid and the validator read it. Field errors are cleared before the form is built, so the
    /// new screen starts without errors left over from earlier edits.
    /// </summary>
    public async Task Initialize(bool isCopyToExisting = false)
    {
        _isCopyToExisting = isCopyToExisting;
        await LoadTemplate();
        await SetAllowedFolders(isCopyToExisting);
        Entity.FieldErrors.Clear();
        FormContext = await CreateFormContext();
        IntermediateParameterGridViewModel = new IntermediateParameterGridViewModel<Ingredient>(Entity, IngredientTemplate, UserSettingKey.Ingredient_Intermediate_InputParametersGrid, _isCustomerSpecific);

        // The name helper is initialised before the validator is created, because the validator
        // receives it already loaded.
        var nameSystemHelper = new NameSystemUnicityHelper(SharedBusinessServices);
        await nameSystemHelper.Init();
        _validator = new IngredientValidator(this, IngredientTemplate, nameSystemHelper, _wds.DataLanguageId);
        _validator.Subscribe(Entity);
    }

    /// <summary>
    /// Loads every ListFolder and keeps only ingredient folders that pass the permission filter.
    /// Copying to an existing ingredient needs only Read rights on the folder, while any other use
    /// needs Create. The entity's own permission version takes priority over the customer/general
    /// fallback. The result is sorted by display value.
    /// </summary>
    public async Task SetAllowedFolders(bool isCopyToExisting = false)
    {
        IList<ListFolder> folders = (await ApiClient.GetListObjects<ListFolder>())
            .Where(x => x.DomainTypeName == BestmixDomainType.Ingredient.Name).ToList();

        var permissionType = isCopyToExisting
            ? EntityPermission.Read
            : EntityPermission.Create;

        folders = Permissions.FilterForGivenDomainTypeSecurityProperty(folders, BestmixDomainType.Ingredient, "FolderId", permissionType,
            [Entity.PermissionVersionName ?? PermissionVersionName]);

        AllowedFolders = folders.OrderBy(x => x.DisplayValue).ToList();

        var candidateFolderIds = new HashSet<int>(
            AllowedFolders.Select(f => f.Id));

        // if the list doesn't contain the folder id, clear it
        if (!candidateFolderIds.Contains(Entity.FolderId))
        {
            await NorrorelApplication.CurrentApplication.ApiClient.ExecuteFunction(NorrorelApiFunction.SetForeignKey,
                Entity, new FunctionArgument().WithString("FolderId").WithInt(null));
        }
    }

    private async Task LoadTemplate()
    {
        IngredientTemplate = await IngredientHelper.GetIngredientTemplate(this, Entity);
    }

    /// <summary>
    /// Assumes Initialize has completed, since _validator is only assigned there.
    /// </summary>
    public Task Validate()
    {
        return _validator.Validate(Entity);
    }

    /// <summary>
    /// Builds the header form and gives the code, description, extended description and folder
    /// fields their form keys. After that, template settings and the general ingredient fields are
    /// merged into the same context.
    /// </summary>
    private async Task<NorrorelFormContext<Ingredient>> CreateFormContext()
    {
        var context = await HeaderFormContextBuilder.CreateHeaderForm(this);

        context.GetField(x => x.Code).Key = FormFieldKeys.IngredientFormFieldKey.Code;

        var descr = context
                .GetField(x => x.Description) as NorrorelFormField<MultiLanguageText>;
        descr.Key = FormFieldKeys.IngredientFormFieldKey.Descr;
        // Each user edit of a multi-language description is pushed to the working copy straight
        // away.
        descr.OnFieldUserEdited = _ => ExecuteFunction(NorrorelApiFunction.UpdateWorkingCopy, Entity);

        var extendedDescr = context
            .GetField(x => x.ExtendedDescription) as NorrorelFormField<MultiLanguageText>;
        extendedDescr.Key = FormFieldKeys.IngredientFormFieldKey.ExtDescr;
        extendedDescr.OnFieldUserEdited = _ => ExecuteFunction(NorrorelApiFunction.UpdateWorkingCopy, Entity);


      // A new entity binds the Folder field itself. An existing one binds only the folder's
      // display value.
      if (IsNewlyCreatedEntity)
      {
          context.GetField(x => x.Folder).Key = FormFieldKeys.IngredientFormFieldKey.Folder;
      }
      else
      {
          context.GetField(x => x.Folder.DisplayValue).Key = FormFieldKeys.IngredientFormFieldKey.Folder;
      }

      var templateSettings = TemplateSettingsHelper.GetFormTemplateSettingsForNew<FormFieldKeys.IngredientFormFieldKey>(
          IngredientTemplate.TemplateSettings.IntermediateScreenSettings,
          IngredientTemplate.ForDomainType,
          null);

      // Customer-specific ingredients make the Customer field available and required before the
      // general form context is extended.
      if (_isCustomerSpecific)
      {
          MakeCustomerAvailable(templateSettings);
      }

      await IngredientHelper.CreateOrExtendGeneralFormContext(this, templateSettings, FormOrigin,
          null, null, null, null, null, null, null, null, _customerFilter, context, _isCustomerSpecific,
          _isCustomerSelectedInFilter);

      // The form skips its own validation step. Entity validation runs through Validate and the
      // subscribed validator instead.
      context.NoValidationRequired = true;

      return context;
    }

    /// <summary>
    /// First throws if the template settings have no Customer entry, so that setting must be
    /// present.
    /// </summary>
    private void MakeCustomerAvailable(List<NorrorelFormTemplateSetting> templateSettings)
    {
        templateSettings.First(x => x.FieldKeyName == FormFieldKeys.IngredientFormFieldKey.Customer.Name)
            .IsAvailable = true;
        templateSettings.First(x => x.FieldKeyName == FormFieldKeys.IngredientFormFieldKey.Customer.Name)
            .IsMandatory = true;
    }  
}
