/*
 * Drives one wizard step that creates an ingredient for a single product: the user picks an
 * ingredient template from a permission-filtered lookup, which creates or reuses the product's
 * ingredient in the shared wizard state and sets the template on the server. The step then builds
 * the header form, the parameter grid and the validator for that ingredient. The constructor takes
 * any ingredient already stored for the product key, and Initialize builds the template lookup and
 * the settings child view model once. OnTemplateSelected rebuilds the dependent contexts on each
 * selection. Validate copies the validator's outcome into HasEntityErrors.
 */
using System.Linq.Expressions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using System.Threading.Tasks;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Validation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Validators;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.SampleProcessing;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Ingredients;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using PermissionVersions = Bestmix.Domain.NorrorelEnums.PermissionVersions;

namespace Bestmix.Frontend.ViewModels.Wizard.CreateProducts.ProductIngredients;

public class ProductIngredientsCreateViewModel : ViewModelBase, IHasEntity<Ingredient>
{
    /// <summary>
    /// Wizard state shared with this step; ProductsWithIngredients maps product domain keys to
    /// their ingredients, and Entity is cast to Formula for the customer check in
    /// CreateFormContext.
    /// </summary>
    private ICommonCreateProductIngredients _sharedState;
    /// <summary>
    /// Key of the product this step works on, used to look up and create its ingredient in the
    /// shared state.
    /// </summary>
    string _productDomainKey;
    /// <summary>
    /// Switches between customer-specific and general mode in the settings process mode, the
    /// template permission filter, the parameter grid, the form context and the read-only customer
    /// field.
    /// </summary>
    bool _isCustomerSpecific;
    private readonly WorkingDataSet _wds;
    /// <summary>
    /// Null until the first form build, and replaced on each rebuild.
    /// </summary>
    private IValidator? _validator;
    /// <summary>
    /// Set only once Initialize runs to its end, so a failed Initialize can be called again.
    /// </summary>
    private bool _isInitialized;

    private Ingredient ingredientToCreate;

    public Ingredient IngredientToCreate
    {
        get => ingredientToCreate;
        set
        {
            if (Equals(ingredientToCreate, value)) return;
            ingredientToCreate = value;
            // Entity returns this property, so bindings to Entity are notified as well.
            OnPropertyChanged(nameof(Entity));
            OnPropertyChanged(nameof(HasSelectedIngredientTemplate));
            OnPropertyChanged(nameof(IngredientToCreate));
        }
    }

    private ProductIngredientsSettingsViewModel productIngredientsSettingsViewModel;

    public ProductIngredientsSettingsViewModel ProductIngredientsSettingsViewModel
    {
        get => productIngredientsSettingsViewModel;
        set
        {
            if (Equals(productIngredientsSettingsViewModel, value)) return;
            productIngredientsSettingsViewModel = value;
            OnPropertyChanged();
        }
    }

    private IngredientTemplate ingredientTemplate;

    public IngredientTemplate IngredientTemplate
    {
        get => ingredientTemplate;
        private set
        {
            if (Equals(ingredientTemplate, value)) return;
            ingredientTemplate = value;
            OnPropertyChanged(nameof(HasSelectedIngredientTemplate));
            OnPropertyChanged(nameof(IngredientTemplate));
        }
    }

    /// <summary>
    /// True once CreateFormContext has loaded a template, and false again after the template
    /// selection is cleared.
    /// </summary>
    public bool HasSelectedIngredientTemplate => IngredientTemplate != null;


    private bool showFormContext;

    public bool ShowFormContext
    {
        get => showFormContext;
        set
        {
            if (showFormContext == value) return;
            showFormContext = value;
            OnPropertyChanged();
        }
    }

    private NorrorelFormContext<ProductIngredientsCreateViewModel> ingredientTemplateContext;

    public NorrorelFormContext<ProductIngredientsCreateViewModel> IngredientTemplateContext
    {
        get => ingredientTemplateContext;
        set
        {
            if (Equals(ingredientTemplateContext, value)) return;
            ingredientTemplateContext = value;
            OnPropertyChanged();
        }
    }

    private NorrorelFormContext<Ingredient> ingredientFormContext;

    public NorrorelFormContext<Ingredient> IngredientFormContext
    {
        get => ingredientFormContext;
        set
        {
            if (Equals(ingredientFormContext, value)) return;
            ingredientFormContext = value;
            OnPropertyChanged();
        }
    }

    private IntermediateParameterGridViewModel<Ingredient> intermediateParameterGridViewModel;

    public IntermediateParameterGridViewModel<Ingredient> IntermediateParameterGridViewModel
    {
        get => intermediateParameterGridViewModel;
        set
        {
            if (Equals(intermediateParameterGridViewModel, value)) return;
            intermediateParameterGridViewModel = value;
            OnPropertyChanged();
        }
    }

    private bool isParametersVisible;


    public bool IsParametersVisible
    {
        get => isParametersVisible;
        set
        {
            if (isParametersVisible == value) return;
            isParametersVisible = value;
            OnPropertyChanged();
        }
    }

    private bool hasEntityErrors;

    public bool HasEntityErrors
    {
        get => hasEntityErrors;
        set
        {
            if (hasEntityErrors == value) return;
            hasEntityErrors = value;
            OnPropertyChanged();
        }
    }

    IDomainObject? IHasEntity.Entity => Entity;
    public Ingredient? Entity => IngredientToCreate;

    private bool isNewlyCreatedEntity;

    /// <summary>
    /// Decides which Folder field receives the folder key in CreateFormContext; the constructor
    /// sets it to true.
    /// </summary>
    public bool IsNewlyCreatedEntity
    {
        get => isNewlyCreatedEntity;
        set
        {
            if (isNewlyCreatedEntity == value) return;
            isNewlyCreatedEntity = value;
            OnPropertyChanged();
        }
    }

    public override object GetView(object context = null)
    {
        return null;
    }

    public ProductIngredientsCreateViewModel(string productDomainKey, ICommonCreateProductIngredients sharedState,
        WorkingDataSet wds, bool customerSpecific)
    {
        _productDomainKey = productDomainKey;
        _sharedState = sharedState;
        _isCustomerSpecific = customerSpecific;
        _wds = wds;
        // Picks up an ingredient already stored for this product, so that Initialize can build its
        // form without a new template selection.
        IngredientToCreate = _sharedState.ProductsWithIngredients.GetValueForKey(productDomainKey);
        IsNewlyCreatedEntity = true;
        var processToIngredient =
            _isCustomerSpecific ? EProcessToIngredient.CustomerSpecific : EProcessToIngredient.New;

        // The settings view model gets the same shared state and key, plus the process mode
        // derived from the customer-specific flag.
        ProductIngredientsSettingsViewModel = new(sharedState, productDomainKey, processToIngredient);
    }

    public async Task Initialize()
    {
        if (_isInitialized)
        {
            return;
        }

        IngredientTemplateContext = await CreateIngredientTemplateContext();
        await ProductIngredientsSettingsViewModel.Initialize();

        // Both lists come from the same source, so analysis and price offer the same save-as
        // choices.
        ProductIngredientsSettingsViewModel.AnalysisModes = BestmixIngredientSaveAs.GetAll();
        ProductIngredientsSettingsViewModel.PriceModes = BestmixIngredientSaveAs.GetAll();
        // Builds the form only for an ingredient that already carries a template and has no form
        // yet; otherwise the form waits for OnTemplateSelected.
        if (IngredientToCreate?.IngredientTemplate != null && IngredientFormContext == null)
        {
            await CreateFormAndParameterContext();
        }

        _isInitialized = true;
    }

    private async Task CreateFormAndParameterContext()
    {
        // The grid stays hidden while rebuilding; its visibility is taken from the new grid below.
        IsParametersVisible = false;
        IngredientFormContext = await CreateFormContext();

        // Built after CreateFormContext, which loads IngredientTemplate; built earlier, the grid
        // would receive the previous selection's template or null.
        IntermediateParameterGridViewModel = new IntermediateParameterGridViewModel<Ingredient>(Entity,
            IngredientTemplate,
            UserSettingKey.Ingredient_Intermediate_InputParametersGrid, _isCustomerSpecific);
        IsParametersVisible = IntermediateParameterGridViewModel.ParameterGridVisible;
        ShowFormContext = true;
    }


    public async Task<NorrorelFormContext<ProductIngredientsCreateViewModel>> CreateIngredientTemplateContext()
    {
        var context = new NorrorelFormContext<ProductIngredientsCreateViewModel>();

        var ingredientTemplates = await ApiClient.GetListObjects<ListIngredientTemplate>();
        var customerOrGeneralTemplate = _isCustomerSpecific
            ? PermissionVersions.HasCustomerPermissionVersion.Customer.Name
            : PermissionVersions.HasCustomerPermissionVersion.General.Name;
        // Keeps only templates whose TemplateId allows Create on ingredients under the Customer or
        // General permission version, depending on the mode.
        var templatesFiltered =
            Permissions.FilterForGivenDomainTypeSecurityProperty(ingredientTemplates,
                    Bestmix.Domain.DomainTypes.BestmixDomainType.Ingredient, "TemplateId", EntityPermission.Create,
                    new HashSet<string>() { customerOrGeneralTemplate }, _isCustomerSpecific);

        // The required lookup binds to IngredientToCreate.IngredientTemplate and forwards each
        // selection change to OnTemplateSelected, which also handles a null selection.
        context
            .AddFieldForeignKeyLookup<ProductIngredientsCreateViewModel, ListIngredientTemplate>(
                this, this, BestmixToken.Field_Template, x => x.IngredientToCreate.IngredientTemplate,
                templatesFiltered,
                additionalOnSelectItemChanged: async tp =>
                {
                    await OnTemplateSelected(tp);
                }
            ).WithIsRequired(true);
        // Field expressions of this context are evaluated against this view model, not against the
        // ingredient.
        context.DynamicEntity = () => this;
        return context;
    }

    public async Task OnTemplateSelected(ListIngredientTemplate template)
    {
        // The using block disposes the busy indicator on every exit, including the early return
        // and exceptions.
        using (new BusyIndicator(this))
        {
            if (template != null)
            {
                // An ingredient already stored for the product is reused, so reselecting a
                // template does not create a second one.
                var maybeIngredientAlreadyExistsWithTemplate = _sharedState.ProductsWithIngredients[_productDomainKey];
                if (maybeIngredientAlreadyExistsWithTemplate == null)
                {
                    // Creates the ingredient through the shared state with the chosen template id,
                    // the mode and the working data set's customer id.
                    IngredientToCreate = await _sharedState.CreateIngredient(_productDomainKey, template.Id,
                        _isCustomerSpecific,
                        _wds.CustomerId);
                    await ProductIngredientsSettingsViewModel.SetIngredient(IngredientToCreate);
                }
                else
                {
                    // Only the settings view model receives the stored ingredient here;
                    // IngredientToCreate keeps its current value, and the calls below act on it.
                    await ProductIngredientsSettingsViewModel.SetIngredient(maybeIngredientAlreadyExistsWithTemplate);
                }
                // Sets the chosen template on the server for IngredientToCreate.
                await ApiClient.ExecuteFunction(ApiFunction.IngredientSetTemplate, IngredientToCreate,
                    new IngredientSetTemplateArg(template.Id, false));

                await CreateFormAndParameterContext();
                // Passing an empty error set clears earlier errors on the template field, such as
                // its required-field error.
                IngredientTemplateContext.ProcessFieldErrors(new NorrorelFieldErrors(), null);
                return;
            }
            else
            {
                // Clearing the selection sets template id 0 on the server, removes the settings
                // ingredient and hides the form and grid, while IngredientToCreate itself is kept.
                IsParametersVisible = false;
                await ProductIngredientsSettingsViewModel.SetIngredient(null);
                await ApiClient.ExecuteFunction(ApiFunction.IngredientSetTemplate, IngredientToCreate,
                    new IngredientSetTemplateArg(0, false));
                ShowFormContext = false;
                IngredientTemplate = null;
            }
        }
    }

    /// <summary>
    /// Creates the Formcontext for Header (Name, Code, ..) and for Nameing (Naming System)
    /// Takes the config from Template.
    /// </summary>
    public async Task<NorrorelFormContext<Ingredient>> CreateFormContext()
    {
        // Starts from the shared header form, then assigns ingredient field keys so template
        // settings can address each field.
        NorrorelFormContext<Ingredient> context = await HeaderFormContextBuilder.CreateHeaderForm(this);
        context.GetField(x => x.Code).Key = IngredientFormFieldKey.Code;
       
        var shortDescr = context.GetField(x => x.Description) as NorrorelFormField<Norrorel.Framework.Blobs.MultiLanguageText>
            ;
        shortDescr.Key = IngredientFormFieldKey.Descr;
        // Each user edit of a description sends the entity's working copy to the server through
        // UpdateWorkingCopy.
        shortDescr.OnFieldUserEdited = x => ExecuteFunction(NorrorelApiFunction.UpdateWorkingCopy, Entity);

        var longDescr =
            context.GetField(x => x.ExtendedDescription) as NorrorelFormField<Norrorel.Framework.Blobs.MultiLanguageText>;
        longDescr.Key = IngredientFormFieldKey.ExtDescr;
        longDescr.OnFieldUserEdited = x => ExecuteFunction(NorrorelApiFunction.UpdateWorkingCopy, Entity);
        
        // A new ingredient puts the folder key on the Folder field itself; otherwise the key goes
        // on the field for Folder.DisplayValue.
        if (IsNewlyCreatedEntity)
        {
            context.GetField(x => x.Folder).Key = IngredientFormFieldKey.Folder;
        }
        else
        {
            context.GetField(x => x.Folder.DisplayValue).Key =
                IngredientFormFieldKey.Folder;
        }

        // Loads the entity's template; the template settings and the validator below depend on it.
        IngredientTemplate = await IngredientHelper.GetIngredientTemplate(this, Entity);
        // Uses the template's intermediate screen settings for the new-entity layout, with no
        // domain subtype.
        var templateSettings =
            TemplateSettingsHelper.GetFormTemplateSettingsForNew<IngredientFormFieldKey>(IngredientTemplate.TemplateSettings
                .IntermediateScreenSettings, IngredientTemplate.ForDomainType, domainSubType: null);
        var nameSystemHelper = new NameSystemUnicityHelper(SharedBusinessServices);
        // Initialized before it reaches the validator.
        await nameSystemHelper.Init();
        // Extends the given header context in SaveAsNew mode instead of building a new one; the
        // optional inputs that do not apply are passed as null.
        await IngredientHelper.CreateOrExtendGeneralFormContext(this, templateSettings,
            IngredientFormOrigin.SaveAsNew, null, null, null, null, null, null, null, null, null, context,
            _isCustomerSpecific);
        if(_isCustomerSpecific && ((Formula)_sharedState.Entity).CustomerId != -1)
        {
            // A specific customer has been selected to create the new ingredient.
            context.GetField(x => x.Customer).IsReadOnly = true;
        }

        // The previous build's validator is disposed first, since this method runs again on each
        // template selection.
        _validator?.Dispose();
        _validator = new IngredientValidator(this, IngredientTemplate, nameSystemHelper, _wds.DataLanguageId);
        // Subscribes the validator to Entity in dynamic mode.
        _validator.Subscribe(Entity, SubscriptionMode.Dynamic);
        return context;
    }

    public async Task Validate()
    {
        if (_validator != null)
        {
            // Awaited so that Entity.FieldErrors holds this run's results before HasEntityErrors
            // is read.
            await _validator.Validate(Entity);
        }

        // Reads the entity's field errors even when no validator exists yet; without an entity
        // there are none.
        HasEntityErrors = Entity?.FieldErrors.Any() ?? false;
    }
}
