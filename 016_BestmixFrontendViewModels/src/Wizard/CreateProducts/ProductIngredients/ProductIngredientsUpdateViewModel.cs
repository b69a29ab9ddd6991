/*
 * View model for one product in a create-products wizard: the user picks an existing ingredient
 * for the product and edits it. The constructor reads the product's current ingredient from the
 * shared wizard state, keyed by the product domain key. Initialize runs once: it caches the
 * ingredients the user may pick, builds the lookup form and preselects the current ingredient.
 * Picking an ingredient in the lookup makes the shared state swap the product's ingredient. The
 * settings child view model, the header and general forms and the validator are then rebuilt, and
 * Validate runs that validator.
 */
using System.Linq.Expressions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Validation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Validators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.SampleProcessing;

namespace Bestmix.Frontend.ViewModels.Wizard.CreateProducts.ProductIngredients;

public class ProductIngredientsUpdateViewModel : ViewModelBase, IHasEntity<Ingredient>
{
    /// <summary>
    /// Shared wizard state. It maps product domain keys to ingredients and performs the ingredient
    /// swap.
    /// </summary>
    private ICommonCreateProductIngredients _sharedState;
    private string _productDomainKey;
    private readonly WorkingDataSet _wds;
    /// <summary>
    /// Null until CreateAndSetFormContext first runs; each rebuild disposes it and replaces it.
    /// </summary>
    private IValidator? _validator;
    /// <summary>
    /// Makes Initialize a one-time operation.
    /// </summary>
    private bool _isInitialized;
    private Ingredient _ingredientToUpdate;
    private ProductIngredientsSettingsViewModel _productIngredientsSettingsViewModel;
    private ListIngredient _selectedIngredient;
    private NorrorelFormContext<ProductIngredientsUpdateViewModel> _ingredientContext;
    private bool _showFormContexts;
    private INorrorelFormContext _ingredientHeaderFormContext;
    private INorrorelFormContext _ingredientGeneralFormContext;
    private IEnumerable<ListIngredient> _cachedListIngredients;
    private bool _isNewlyCreatedEntity;

    public Ingredient IngredientToUpdate
    {
        get => _ingredientToUpdate;
        // Entity and HasEntityErrors are both derived from this field, so their change
        // notifications are raised here as well.
        set
        {
            if(Equals(_ingredientToUpdate, value)) 
                return;
            _ingredientToUpdate = value;
            OnPropertyChanged(nameof(Entity));
            OnPropertyChanged(nameof(Entity));
            OnPropertyChanged(nameof(HasEntityErrors));
            OnPropertyChanged(nameof(IngredientToUpdate));
        }
    }

    public ProductIngredientsSettingsViewModel ProductIngredientsSettingsViewModel
    {
        get => _productIngredientsSettingsViewModel;
        set
        {
            if(Equals(_productIngredientsSettingsViewModel, value)) 
                return;
            _productIngredientsSettingsViewModel = value;
            OnPropertyChanged(nameof(ProductIngredientsSettingsViewModel));
        }
    }
    
    
    
    public ListIngredient SelectedIngredient
    {
        get => _selectedIngredient;
        // AllowEdit and HasSelectedIngredient are derived from this value, so they are notified
        // together with it.
        set
        {
            if(Equals(_selectedIngredient, value)) 
                return;
            _selectedIngredient = value;
            OnPropertyChanged(nameof(AllowEdit));
            OnPropertyChanged(nameof(HasSelectedIngredient));
            OnPropertyChanged(nameof(SelectedIngredient));
        }
    }
    
    /// <summary>
    /// Reads SelectedIngredient without a null check. In this class it is read only on paths where
    /// an ingredient has already been selected.
    /// </summary>
    private bool AllowEdit => SelectedIngredient.HasUpdatePermission;

    public NorrorelFormContext<ProductIngredientsUpdateViewModel> IngredientContext
    {
        get => _ingredientContext;
        set
        {
            if(Equals(_ingredientContext, value)) 
                return;
            _ingredientContext = value;
            OnPropertyChanged(nameof(IngredientContext));
        }
    }

    public bool HasSelectedIngredient => SelectedIngredient != null;
    
    /// <summary>
    /// Set to true once the forms for a selected ingredient are built, and to false when the
    /// selection is cleared.
    /// </summary>
    public bool ShowFormContexts
    {
        get => _showFormContexts;
        set
        {
            if(_showFormContexts == value)
                return;
            _showFormContexts = value;
            OnPropertyChanged(nameof(ShowFormContexts));
        }
    }

    public INorrorelFormContext IngredientHeaderFormContext
    {
        get => _ingredientHeaderFormContext;
        set
        {
            if(Equals(_ingredientHeaderFormContext, value)) 
                return;
            _ingredientHeaderFormContext = value;
            OnPropertyChanged(nameof(IngredientHeaderFormContext));
        }
    }

    public INorrorelFormContext IngredientGeneralFormContext
    {
        get => _ingredientGeneralFormContext;
        set
        {
            if(Equals(_ingredientGeneralFormContext, value))
                return;
            _ingredientGeneralFormContext = value;
            OnPropertyChanged(nameof(IngredientGeneralFormContext));
        }
    }

    /// <summary>
    /// Options for the ingredient lookup, filled once in Initialize before the lookup form is
    /// created.
    /// </summary>
    public IEnumerable<ListIngredient> CachedListIngredients
    {
        get => _cachedListIngredients;
        set
        {
            if(Equals(_cachedListIngredients, value))
                return;
            _cachedListIngredients = value;
            OnPropertyChanged(nameof(CachedListIngredients));
        }
    }

    IDomainObject IHasEntity.Entity => Entity;

    public Ingredient Entity => IngredientToUpdate;

    public bool IsNewlyCreatedEntity
    {
        get => _isNewlyCreatedEntity;
        set
        {
            if(_isNewlyCreatedEntity == value)
                return;
            _isNewlyCreatedEntity = value;
            OnPropertyChanged(nameof(IsNewlyCreatedEntity));
        }
    }

    public override object GetView(object context = null)
    {
        return null;
    }
    /// <summary>
    /// The settings child is created for the Existing process mode, so it works on an ingredient
    /// that already exists rather than a new one.
    /// </summary>
    public ProductIngredientsUpdateViewModel(string productDomainKey, ICommonCreateProductIngredients sharedState, WorkingDataSet wds)
    {
        _productDomainKey = productDomainKey;
        _sharedState = sharedState;
        _wds = wds;
        
        IngredientToUpdate = sharedState.ProductsWithIngredients.GetValueForKey(productDomainKey);
        ProductIngredientsSettingsViewModel = new ProductIngredientsSettingsViewModel(sharedState, productDomainKey, EProcessToIngredient.Existing);

    }
    
    /// <summary>
    /// The order matters here. The cache must be filled before CreateIngredientContext because the
    /// lookup lists CachedListIngredients. The settings child must be initialized before
    /// SetIngredient is called on it. If the product's current ingredient id is not in the filtered
    /// cache, SelectedIngredient stays null and the forms stay hidden.
    /// </summary>
    public async Task Initialize()
    {
        if(_isInitialized)
            return;
        
        
        CachedListIngredients = await CacheAvailableListIngredients();
        
        IngredientContext = CreateIngredientContext();
        
        // The id of the product's current ingredient, or null when that entry is null.
        var defaultIngredientId = _sharedState.ProductsWithIngredients[_productDomainKey]?.Id ?? null;
        // SingleOrDefault returns null when no cached item matches the id and throws when more
        // than one does.
        SelectedIngredient = CachedListIngredients.SingleOrDefault(x => x.Id == defaultIngredientId);


        await ProductIngredientsSettingsViewModel.Initialize();
        // Both dropdowns receive the same full set of save-as options.
        ProductIngredientsSettingsViewModel.AnalysisModes = BestmixIngredientSaveAs.GetAll();
        ProductIngredientsSettingsViewModel.PriceModes = BestmixIngredientSaveAs.GetAll();
        
        if (SelectedIngredient != null)
        {
            // Passes the Ingredient loaded in the constructor, not the list object.
            await ProductIngredientsSettingsViewModel.SetIngredient(IngredientToUpdate);
            await IngredientChanged();
        }
        
        _isInitialized = true;
    }
    
    
    /// <summary>
    /// The server query returns only readable ingredients. Locally, an ingredient is kept only if
    /// its template is readable and it is either updatable or has CustomerId -1. When the wizard
    /// entity's customer is not -1, only that customer and -1 remain. For example, with customer 7,
    /// ingredients of customers 7 and -1 are kept and those of customer 8 are dropped. With
    /// customer -1, there is no customer restriction.
    /// </summary>
    public async Task<IList<ListIngredient>> CacheAvailableListIngredients()
    {
        var filter = ApiFilter.ForField(nameof(ListObject.HasReadPermission), true);
        var ingredients = (await ApiClient.GetListObjects<ListIngredient>(filter))
            .Where(x => x.IngredientTemplate.HasReadPermission && (x.HasUpdatePermission || x.CustomerId == -1)).ToList();

        if (_sharedState.Entity.CustomerId != -1)
        {
            var customerIds = new List<int>() { _sharedState.Entity.CustomerId, -1 };
            ingredients = ingredients.Where(x => customerIds.Contains(x.CustomerId)).ToList();
        }
        
        return ingredients;
    }
    
    public NorrorelFormContext<ProductIngredientsUpdateViewModel> CreateIngredientContext()
    {
        var ingredientContext = new NorrorelFormContext<ProductIngredientsUpdateViewModel>();
        
        GridContextBuilder.CreateLookupEditContext<ListIngredient>(CachedListIngredients);

        // The lookup is bound to SelectedIngredient and filtered by ingredient site. A selection
        // is routed to OnIngredientSelected, a site change clears the selection, and the field is
        // marked required.
        ingredientContext.AddFieldForeignKeyLookup(
                null,
                this,
                BestmixToken.Field_Ingredient, x => x.SelectedIngredient, CachedListIngredients,
                FilterHelper.GetIngredientSiteFilters<ListIngredient>(),
                NorrorelApiFunction.Nothing,
                async ingr => await OnIngredientSelected(ingr))
            .WithCustomHandler(new SiteChangedHelper(EventAggregator, () => SelectedIngredient = null, () => SelectedIngredient))
            .WithIsRequired();

        // Form fields resolve against this view model, which makes properties such as
        // SelectedIngredient bindable.
        ingredientContext.DynamicEntity = () => this;

        return ingredientContext;
    }

    public async Task OnIngredientSelected(ListIngredient ingredient)
    {
        // The using block disposes the busy indicator on every exit, including the early return
        // and any exception.
        using (new BusyIndicator(this))
        {
            SelectedIngredient = ingredient;
            if (ingredient != null)
            {
                // The shared state replaces the product's ingredient and returns the Ingredient
                // that is then edited here.
                var ingr = await _sharedState.UpdateIngredient(_productDomainKey, ingredient?.Id);
                IngredientToUpdate = ingr;
                await ProductIngredientsSettingsViewModel.SetIngredient(IngredientToUpdate);
                await IngredientChanged();
                // Passing an empty error collection clears errors left on the lookup from an
                // earlier empty selection.
                IngredientContext.ProcessFieldErrors(new NorrorelFieldErrors());
                return;
            } 
            // The null branch clears the settings child and hides the forms.
            await ProductIngredientsSettingsViewModel.SetIngredient(null);
            ShowFormContexts = false;
            SelectedIngredient = null;
        }
    }

    /// <summary>
    /// The forms are rebuilt first. The analysis and price mode dropdowns are enabled only for
    /// ingredients with CustomerId -1. SetAnalysisAndPriceModes receives true when the user lacks
    /// update permission.
    /// </summary>
    private async Task IngredientChanged()
    {
        await CreateAndSetFormContext();
        ShowFormContexts = true;

        if (SelectedIngredient?.CustomerId != -1)
        {
            ProductIngredientsSettingsViewModel.SaveAsIngredientHelper.DisableAnalysisAndPriceModeDropdown();
        }
        else
        {
            ProductIngredientsSettingsViewModel.SaveAsIngredientHelper.EnableAnalysisAndPriceModeDropdown();
        }
        
        ProductIngredientsSettingsViewModel.SetAnalysisAndPriceModes(!AllowEdit);
    }

    public async Task CreateAndSetFormContext()
    {
        // Loads the template for the current Entity. Its intermediate-screen settings shape both
        // forms.
        var ingredientTemplate = await IngredientHelper.GetIngredientTemplate(this, Entity);

        var templateSettings = TemplateSettingsHelper.GetFormTemplateSettingsForEdit<IngredientFormFieldKey>(ingredientTemplate.TemplateSettings.IntermediateScreenSettings, ingredientTemplate.ForDomainType);

        var nameSystemHelper = new NameSystemUnicityHelper(SharedBusinessServices);
        // The name helper must be initialized before it is handed to the validator.
        await nameSystemHelper.Init();
        
        // The previous validator is disposed before the new one subscribes to the current Entity.
        _validator?.Dispose();
        _validator = new IngredientValidator(this, ingredientTemplate, nameSystemHelper, _wds.DataLanguageId);
        _validator.Subscribe(Entity);
        
        IngredientHeaderFormContext = await BuildHeaderFormContext(templateSettings);

        // Reset first so that, for a read-only ingredient, no general form from a previously
        // selected ingredient stays visible.
        IngredientGeneralFormContext = null;
        if (AllowEdit)
        {
            // When the ingredient has a customer, the customer choice is restricted to that
            // customer's id.
            var customerFilter = SelectedIngredient.HasCustomer
                ? new NorrorelFilter<ListCustomer>(x => x.Id, NorrorelFilterOperator.Eq, SelectedIngredient.CustomerId)
                : null;
            
            IngredientGeneralFormContext = await IngredientHelper.CreateOrExtendGeneralFormContext(this, templateSettings, IngredientFormOrigin.SaveAsExisting,
                null, null, null, null, null, null, null, null, customerFilter, null, SelectedIngredient.HasCustomer, true, true);
        }
    }
    
    /// <summary>
    /// The field keys assigned depend on IsNewlyCreatedEntity. They are assigned before the
    /// template settings are applied and before the entity is bound. Without update permission,
    /// every field becomes read-only and an explanatory label is added.
    /// </summary>
    private async Task<INorrorelFormContext> BuildHeaderFormContext(List<NorrorelFormTemplateSetting> templateSettings)
    {
        var ctx = await HeaderFormContextBuilder.CreateHeaderForm<Ingredient>(this);
        
        await IngredientHelper.AssignFormFieldKeysToHeaderFormContext(ctx, IsNewlyCreatedEntity);

        ctx.ApplyTemplateSettings(templateSettings);
        
        ctx.Entity = Entity;

        if (!AllowEdit)
        {
            ctx.FormFields.ForEach(x => x.IsReadOnly = true);
            ctx.AddFieldLabel(BestmixToken.UILabel_ReadPermissionsOnlyEditOverlayValues);
        }

        return ctx;
    }

    /// <summary>
    /// Does nothing before the first form build, because no validator exists yet.
    /// </summary>
    public async Task Validate()
    {
        if (_validator != null)
            await _validator.Validate(Entity);
    }

    /// <summary>
    /// Casts Entity to DomainObject to read its field errors. The value is re-notified whenever
    /// IngredientToUpdate changes.
    /// </summary>
    public bool HasEntityErrors => ((DomainObject)Entity).FieldErrors.Any();
}
