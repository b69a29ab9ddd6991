/*
 * An abstract wizard page that lets the user pick a list object from a lookup and then loads an
 * Ingredient from that pick, with the forms that edit it. OnInitialized builds the lookup form,
 * and each change of the lookup goes through SaveSelectedEntity. That method first closes any
 * Ingredient already loaded and clears its forms. It then lets the subclass's LoadEntity set
 * Entity, and LoadContexts builds the validator, the header and general forms and, if enabled, the
 * parameter grid. EvaluatePage decides whether the wizard may move on: it validates the loaded
 * Ingredient, or reports that nothing was selected.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Security;
using Norrorel.Framework.Validation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Validators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.Ingredients;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using PermissionVersions = Bestmix.Domain.NorrorelEnums.PermissionVersions;

namespace Bestmix.Frontend.ViewModels.Wizard.SaveAsIngredient;

/// <summary>
/// Subclasses choose the list type shown in the lookup, and supply LoadEntity,
/// GetIngredientTemplate and IsCustomerSpecific.
/// </summary>
public abstract class SaveConcentrateSelectEntityPageViewModel<TList>
    : WizardPageViewModelBase, IHasEntity<Ingredient>, IHasEntityWithPermissionVersion
    where TList : class, IListObject
{
    private readonly NorrorelTranslateToken _selectEntityLabelToken;
    private readonly NorrorelTranslateToken _selectEntityErrorToken;
    /// <summary>
    /// Handed to IngredientHelper when the general form is built.
    /// </summary>
    private readonly IngredientFormOrigin _saveConcentrateFormOrigin;
    /// <summary>
    /// Created once from ClientContext; LoadContexts passes its DataLanguageId to the validator.
    /// </summary>
    private readonly WorkingDataSet _wds;
    /// <summary>
    /// When true, LoadContexts creates the parameter grid and ClearContexts removes it again.
    /// </summary>
    private readonly bool _shouldParameterGridContextBeAvailable;

    /// <summary>
    /// A new validator is made for each loaded Ingredient; ClearContexts and Cleanup dispose it.
    /// </summary>
    private IValidator? _validator;

    protected SaveConcentrateSelectEntityPageViewModel(
        NorrorelTranslateToken selectEntityLabelToken,
        NorrorelTranslateToken selectEntityErrorToken,
        IngredientFormOrigin saveConcentrateFormOrigin,
        bool isNewlyCreatedEntity = false,
        bool shouldParameterGridContextBeAvailable = false)
    {
        _selectEntityLabelToken = selectEntityLabelToken;
        _selectEntityErrorToken = selectEntityErrorToken;
        _saveConcentrateFormOrigin = saveConcentrateFormOrigin;
        IsNewlyCreatedEntity = isNewlyCreatedEntity;
        _wds = new WorkingDataSet(ClientContext);
        _shouldParameterGridContextBeAvailable = shouldParameterGridContextBeAvailable;
    }

    #region Bindable members

    private Ingredient? _entity;

    public Ingredient? Entity
    {
        get => _entity;
        // HasSelectedEntity is derived from Entity, so its change is raised here as well.
        protected set
        {
            if (Equals(_entity, value))
                return;

            _entity = value;
            OnPropertyChanged(nameof(Entity));
            OnPropertyChanged(nameof(HasSelectedEntity));
            OnPropertyChanged(nameof(Entity));
        }
    }

    IDomainObject? IHasEntity.Entity => Entity;

    private bool _isNewlyCreatedEntity;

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
    /// Picks the customer or general permission version when folders are filtered, and is passed to
    /// the general form and the parameter grid.
    /// </summary>
    protected abstract bool IsCustomerSpecific { get; }

    /// <summary>
    /// Filled by SetAllowedFolders before the header form is built.
    /// </summary>
    private List<ListFolder>? _allowedFolders;
    public List<ListFolder>? AllowedFolders
    {
        get => _allowedFolders;
        set
        {
            if (Equals(_allowedFolders, value))
                return;

            _allowedFolders = value;

            OnPropertyChanged(nameof(AllowedFolders));
        }
    }


    /// <summary>
    /// The list row bound to the lookup; Entity is the Ingredient loaded from it, and the two can
    /// differ, for example while loading or after a failed load.
    /// </summary>
    private TList? _selectedEntity;

    public TList? SelectedEntity
    {
        get => _selectedEntity;
        protected set
        {
            if (Equals(_selectedEntity, value))
                return;

            _selectedEntity = value;

            OnPropertyChanged(nameof(SelectedEntity));
        }
    }

    /// <summary>
    /// True only once an Ingredient is loaded, not merely when a list row is picked.
    /// </summary>
    public bool HasSelectedEntity => Entity != null;



    private INorrorelFormContext? _selectEntityFormContext;
    public INorrorelFormContext? SelectEntityFormContext
    {
        get => _selectEntityFormContext;
        private set
        {
            if (Equals(_selectEntityFormContext, value))
                return;

            _selectEntityFormContext = value;

            OnPropertyChanged(nameof(SelectEntityFormContext));
        }
    }

    private INorrorelFormContext? _headerFormContext;
    
    public INorrorelFormContext? HeaderFormContext
    {
        get => _headerFormContext;
        private set
        {
            if (Equals(_headerFormContext, value))
                return;

            _headerFormContext = value;

            OnPropertyChanged(nameof(HeaderFormContext));
        }
    }

    private INorrorelFormContext? _generalFormContext;

    public INorrorelFormContext? GeneralFormContext
    {
        get => _generalFormContext;
        private set
        {
            if (Equals(_generalFormContext, value))
                return;

            _generalFormContext = value;

            OnPropertyChanged(nameof(GeneralFormContext));
        }
    }

    private IntermediateParameterGridViewModel<Ingredient>? _parameterGridViewModel;

    public IntermediateParameterGridViewModel<Ingredient>? ParameterGridViewModel
    {
        get => _parameterGridViewModel;
        private set
        {
            if (Equals(_parameterGridViewModel, value))
                return;

            _parameterGridViewModel = value;

            OnPropertyChanged(nameof(ParameterGridViewModel));
        }
    }

    /// <summary>
    /// When false, the header form is made read-only and no general form is built.
    /// </summary>
    protected virtual bool AllowEdit => true;

    /// <summary>
    /// Holds the required-value error for SelectedEntity that EvaluatePage adds when nothing is
    /// picked.
    /// </summary>
    public NorrorelFieldErrors FieldErrors { get; } = [];

    private bool _isParametersVisible;

    public bool IsParametersVisible
    {
        get => _isParametersVisible;
        private set
        {
            if (_isParametersVisible == value)
                return;

            _isParametersVisible = value;

            OnPropertyChanged(nameof(IsParametersVisible));
        }
    }

    /// <summary>
    /// Passed to the general form builder as the customer-selected-in-filter flag.
    /// </summary>
    protected virtual bool IsCustomerReadonly => false;

    /// <summary>
    /// Passed to the general form builder; null here, subclasses may narrow the customer choice.
    /// </summary>
    protected virtual NorrorelFilter<ListCustomer>? CustomerFilter => null;

    public override NorrorelTranslateToken DisplayToken => BestmixDomainType.Ingredient.TranslateToken;

    #endregion Bindable members

    #region Base members

    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        SelectEntityFormContext = await BuildSelectEntityFormContext();
    }

    /// <summary>
    /// The form's Entity is the page itself, so the lookup's x =&gt; x.SelectedEntity binds to this
    /// view model. Every selection change is routed to SaveSelectedEntity. Building the form
    /// fetches the list objects first, so subclasses can filter them by overriding
    /// GetAvailableListObjectsForEntitySelection.
    /// </summary>
    protected virtual async Task<INorrorelFormContext> BuildSelectEntityFormContext()
    {
        IList<TList> listObjects = await GetAvailableListObjectsForEntitySelection();
        
        var inputForm = new NorrorelFormContext<SaveConcentrateSelectEntityPageViewModel<TList>>();
        NorrorelFilter<TList>? filter = CreateWorkingDataSetFilter();
        
        inputForm
            .AddFieldForeignKeyLookup<SaveConcentrateSelectEntityPageViewModel<TList>, TList>(
                null,
                this,
                _selectEntityLabelToken,
                x => x.SelectedEntity,
                listObjects,
                filter,
                null,
                entity => SaveSelectedEntity(entity),
                synchronizeSingleSelectFromListWithLookupSelectedItem: false,
                disableSelectFromList: false
            )
            .WithIsRequired(true)
            .WithDisplayWidth(DisplayWidth.Big);
        
        inputForm.Entity = this;
        return inputForm;
    }

    
    /// <summary>
    /// Adds a working-data-set site filter only when TList implements IHasSite, and a customer
    /// filter only when it implements IHasCustomer. The filters are ANDed together, so a type with
    /// neither interface gets a filter with no conditions.
    /// </summary>
    protected NorrorelFilter<TList> CreateWorkingDataSetFilter()
    {
        var filters = new List<INorrorelFilter>();
      
         if (typeof(TList).Is<IHasSite>(false))
            FilterHelper.AddWorkingDataSetSiteFilter(new WorkingDataSet(ClientContext), filters);
        
        if (typeof(TList).Is<IHasCustomer>(false))
            FilterHelper.AddWorkingDataSetCustomerFilter(new WorkingDataSet(ClientContext), filters);
        
        
        return new NorrorelFilter<TList>(NorrorelBooleanOperator.And, filters);
    }

    
    
    
    /// <summary>
    /// Allowed folders are loaded before the header form is created. The template settings are
    /// applied after the field keys are assigned, so they act on the final field set.
    /// </summary>
    private async Task<INorrorelFormContext> BuildHeaderFormContext(List<NorrorelFormTemplateSetting> templateSettings)
    {
        NorrorelFormContext<Ingredient> ctx;

        await SetAllowedFolders(false);

       ctx = await HeaderFormContextBuilder.CreateHeaderForm(this);

        //Overrule default Order
        await IngredientHelper.AssignFormFieldKeysToHeaderFormContext(ctx, IsNewlyCreatedEntity);

        // For an existing Ingredient, edits to the header fields push the working copy to the
        // server through UpdateWorkingCopy.
        if (!IsNewlyCreatedEntity)
        {
            IngredientHelper.AssignFormFieldKeysEditedToHeaderFormContext(ctx, 
                () => ApiClient.ExecuteFunction(NorrorelApiFunction.UpdateWorkingCopy, Entity));
        }
        ctx.ApplyTemplateSettings(templateSettings);
        ctx.Entity = Entity;
        // Functional request: Alles in read-only tonen als editrechten niet aanwezig zijn
        if (!AllowEdit)
        {
            // Without edit rights, every header field is locked and a notice label is inserted at
            // position 0.
            ctx.FormFields.ForEach(x => x.IsReadOnly = true);
            ctx.AddFieldLabel(BestmixToken.UILabel_ReadPermissionsOnlyEditOverlayValues, 0);
        }
            

        return ctx;
    }

    /// <summary>
    /// Fetches all folders and keeps those on which the user may create an Ingredient through its
    /// FolderId property. Only the customer or the general permission version is checked, depending
    /// on IsCustomerSpecific. The result is sorted by display value.
    /// </summary>
    public async Task SetAllowedFolders(bool isCopyToExisting = false)
    {
        var permissions = Permissions;

        var allFolders = await ApiClient.GetListObjects<ListFolder>();
        var userAccessibleFolders = permissions.FilterForGivenDomainTypeSecurityProperty(allFolders,
            BestmixDomainType.Ingredient, "FolderId", EntityPermission.Create,
            [ (IsCustomerSpecific ? PermissionVersions.HasCustomerPermissionVersion.Customer : PermissionVersions.HasCustomerPermissionVersion.General).Name ]);

        AllowedFolders = userAccessibleFolders.OrderBy(x => x.DisplayValue).ToList();
    }

    private async Task<INorrorelFormContext> BuildGeneralFormContext(List<NorrorelFormTemplateSetting> templateSettings)
    {
        return await IngredientHelper.CreateOrExtendGeneralFormContext(
            viewmodel: this,
            templateSettings: templateSettings,
            formOrigin: _saveConcentrateFormOrigin,
            customerFilter: CustomerFilter,
            isCustomerSpecific: IsCustomerSpecific,
            isCustomerSelectedInFilter: IsCustomerReadonly);
    }

    /// <summary>
    /// The previous Ingredient is closed and its forms and validator are dropped before the new
    /// pick is loaded, so no two are open at once. Choosing nothing leaves the page with no
    /// Ingredient and no forms.
    /// </summary>
    protected virtual async Task SaveSelectedEntity(TList? selectedEntity)
    {
        // We must always save, because when we change selection to None, validation still must happen
        SelectedEntity = selectedEntity;
        if (Entity != null)
        {
            await UnloadEntity();
            
            ClearContexts();
        }


        if (SelectedEntity != null)
            // this will set Entity
            using (WaitCursor.CreateWaitCursor())
            {
                // Errors from the earlier pick are cleared before the new Ingredient loads.
                FieldErrors.Clear();
                Errors.Clear();
                
                await LoadEntity();
                await LoadContexts();
            }
    }

    protected abstract Task LoadEntity();

    /// <summary>
    /// Requires LoadEntity to have set Entity, since the validator and the grid use Entity!.
    /// IsNewlyCreatedEntity picks between the new and the edit template settings.
    /// </summary>
    protected async Task LoadContexts()
    {
        IngredientTemplate template = await GetIngredientTemplate();

        var templateSettings = IsNewlyCreatedEntity
            ? TemplateSettingsHelper.GetFormTemplateSettingsForNew<IngredientFormFieldKey>(template.TemplateSettings.IntermediateScreenSettings, template.ForDomainType, null)
            : TemplateSettingsHelper.GetFormTemplateSettingsForEdit<IngredientFormFieldKey>(template.TemplateSettings.IntermediateScreenSettings, template.ForDomainType, null);

        var nameSystemHelper = new NameSystemUnicityHelper(SharedBusinessServices);
        // The name-uniqueness helper must finish Init before the validator uses it.
        await nameSystemHelper.Init();
        _validator = new IngredientValidator(this, template, nameSystemHelper, _wds.DataLanguageId);
        _validator.Subscribe(Entity!);

        HeaderFormContext = await BuildHeaderFormContext(templateSettings);

        // Reset first so that, when editing is not allowed, no general form is left over from an
        // earlier pick.
        GeneralFormContext = null;
        if (AllowEdit)
            GeneralFormContext = await BuildGeneralFormContext(templateSettings);

        if (_shouldParameterGridContextBeAvailable)
        {
            ParameterGridViewModel = new IntermediateParameterGridViewModel<Ingredient>(Entity!, template, UserSettingKey.Ingredient_Intermediate_InputParametersGrid, isCustomerSpecific: IsCustomerSpecific); 
            // Copies the grid's visibility once, when it is created; it is not kept in step
            // afterwards.
            IsParametersVisible = ParameterGridViewModel.ParameterGridVisible;
        }
    }

    protected abstract Task<IngredientTemplate> GetIngredientTemplate();

    /// <summary>
    /// Leaves SelectedEntity untouched; only the forms, the validator and, if enabled, the grid are
    /// dropped.
    /// </summary>
    private void ClearContexts()
    {
        HeaderFormContext = null;
        GeneralFormContext = null;
        _validator?.Dispose();

        if (_shouldParameterGridContextBeAvailable)
        {
            ParameterGridViewModel = null;
            IsParametersVisible    = false;
        }
    }

    /// <summary>
    /// Requires a loaded Entity; the server copy is closed before the reference is cleared.
    /// </summary>
    protected async Task UnloadEntity()
    {
        await ApiClient.Close(Entity!);
        Entity = null;
    }

    /// <summary>
    /// Fails at once if the base check fails or the page is not initialized. With a loaded
    /// Ingredient, it validates it and blocks on any field error. With no pick at all, it marks the
    /// lookup as required. A pick whose Ingredient did not load returns false with no message.
    /// </summary>
    public override async Task<bool> EvaluatePage()
    {
        var evaluatePage = await base.EvaluatePage();

        if (!evaluatePage || !IsInitialized)
            return false;

        FieldErrors.Clear();
        Errors.Clear();

        if (HasSelectedEntity)
        {
            await _validator!.Validate(Entity!);
            if (Entity!.FieldErrors.Any())
            {
                Errors.Add(BestmixToken.UILabel_FillInRequiredFields);
                return false;
            }
            return true;
        }

        if (SelectedEntity == null)
        {
            FieldErrors.AddError(this, nameof(SelectedEntity), NorrorelTranslateToken.RequiredValue);
            Errors.Add(_selectEntityErrorToken);
        }

        return false;
    }

    /// <summary>
    /// The validator is disposed before base cleanup runs.
    /// </summary>
    public override async Task Cleanup()
    {
        _validator?.Dispose();
        await base.Cleanup();
    }
    
    /// <summary>
    /// Returns every list object of TList; overrides may filter it.
    /// </summary>
    protected virtual Task<IList<TList>> GetAvailableListObjectsForEntitySelection()
        => ApiClient.GetListObjects<TList>();

    #endregion Base members
}
