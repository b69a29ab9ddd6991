/*
 * Runs the wizard page where the user picks the recipe template for a new sub-recipe. The choice
 * is written both to the shared settings object, which the other wizard pages also receive, and to
 * the Recipe entity bound to the form. OnInitialized must run first: it preselects the template
 * when there is exactly one candidate, builds the lookup form and creates the validator.
 * EvaluatePage later requires that validator, and Cleanup disposes it.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Validation;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using static Bestmix.Domain.TranslateTokens.BestmixToken;
using Formula = Bestmix.Domain.DomainObjects.Formulas.Formula;
using System.Threading.Tasks;
using Bestmix.Frontend.ViewModels.Builders;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Business.Helpers.Formulas;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Core;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.ManageSubRecipes;

public class FormulaManageSubRecipesTemplateViewModel : WizardPageViewModelBase, IHasEntity<Recipe>
{
    private readonly FormulaManageSubRecipesSettings _sharedState;
    private IValidator _validator;

    public override NorrorelTranslateToken DisplayToken => Field_Template;
    private INorrorelFormContext _formContext;
    public INorrorelFormContext FormContext
    {
        get => _formContext;
        private set
        {
            if (Equals(_formContext, value)) return;
            _formContext = value;
            OnPropertyChanged(nameof(FormContext));
        }
    }
    private Recipe _entity = new();
    public Recipe Entity
    {
        get => _entity;
        set
        {
            if (Equals(_entity, value)) return;
            _entity = value;
            // A change notice for "Source" is raised besides Entity, so bindings on either name
            // refresh when the entity is replaced.
            OnPropertyChanged("Source");
            OnPropertyChanged(nameof(Entity));
        }
    }
    IDomainObject IHasEntity.Entity => this.Entity;

    private bool _isNewlyCreatedEntity = true;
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

    public FormulaManageSubRecipesTemplateViewModel(FormulaManageSubRecipesSettings sharedState)
    {
        // The shared settings object is required because every later step reads or writes it.
        this._sharedState = sharedState ?? throw new ArgumentNullException();
        Header = SelectTemplate;
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        // Auto-selection happens only when nothing is chosen yet; for example, candidates [7] with
        // no TemplateId set TemplateId to 7, while [7, 9] leave it empty.
        if (!_sharedState.TemplateId.HasValue && _sharedState.PossibleRecipeTemplates.Count == 1)
            _sharedState.TemplateId = _sharedState.PossibleRecipeTemplates.First();

        if (_sharedState.TemplateId.HasValue)
        {
            ((Formula)Entity).TemplateId = _sharedState.TemplateId.Value;
        }
        FormContext = await CreateFormContext();

        // The validator is created after the form context and subscribed to the entity that is
        // current at this moment.
        _validator = new Validator<Recipe>(this).AddDefaultRules();
        _validator.Subscribe(Entity);
    }

    public async Task<INorrorelFormContext> CreateFormContext()
    {
        var ctx = new NorrorelFormContext<Recipe>();

        // A set gives constant-time membership checks in the filter below.
        var templateIdsHash = new HashSet<int>(_sharedState.PossibleRecipeTemplates);
        // An empty candidate list means no restriction; for example, candidates [3, 5] keep only
        // the templates whose Id is 3 or 5.
        var possibleResult = _sharedState.PossibleRecipeTemplates.IsNullOrEmpty()
                             ? await ApiClient.GetListObjects<ListRecipeTemplate>()
                             : (await ApiClient.GetListObjects<ListRecipeTemplate>())
                                                .Where(x => templateIdsHash.Contains(x.Id));
        // Templates the user may not set on Recipe.TemplateId are removed.
        var recipeTemplateResult = Permissions.FilterForGivenDomainTypeSecurityProperty(possibleResult.ToList(), Domain.DomainTypes.BestmixDomainType.Recipe, nameof(Recipe.TemplateId));
        // The lookup edits RecipeTemplate and calls OnTemplateUpdated for each selection.
        ctx.AddFieldForeignKeyLookup(this,
                                     this,
                                     Field_Template,
                                     x => x.RecipeTemplate,
                                     recipeTemplateResult,
                                     null,
                                     NorrorelApiFunction.Nothing,
                                     OnTemplateUpdated);
        // A lambda is used so the form always reads the current Entity, even after it is replaced.
        ctx.DynamicEntity = () => Entity;
        return ctx;
    }
    private Task OnTemplateUpdated(ListRecipeTemplate recipeTemplate)
    {
        // Errors are cleared only when a template is chosen; clearing the selection keeps any
        // shown errors.
        if (recipeTemplate != null) Errors.Clear();

        _sharedState.TemplateId = recipeTemplate?.Id;
        // With no selection, the shared TemplateId becomes null and the entity gets 0.
        Entity.TemplateId = _sharedState.TemplateId.GetValueOrDefault();
        // Without a template, the animal group falls back to the parent formula's value.
        Entity.ModelAnimalGroupName = recipeTemplate?.ModelAnimalGroupName ?? _sharedState.ParentFormula.ModelAnimalGroupName;
        return Task.CompletedTask;
    }

    public override async Task<bool> EvaluatePage()
    {
        Errors.Clear();
        // The validator runs only while the page is active, but the checks below run either way.
        if (IsActive)
        {
            await _validator.Validate(Entity, nameof(Entity.TemplateId));
        }
        // A null and a 0 template id both count as missing; a 0 id also reaches the product master
        // check below.
        if (_sharedState.TemplateId.GetValueOrDefault() == 0)
            Errors.Add(UILabel_TemplateIsRequired);
        if (_sharedState.TemplateId.HasValue)
        {
            var applicationSettings = new ApplicationSettings(ApplicationServices.ClientContext);
            if (!RecipeProductMasterValidationHelper.ValidateProductMasterCreation(_sharedState.TemplateId.Value, Permissions, applicationSettings))
                Errors.Add(new TokenWithParameters(ErrMsg_MissingFieldsForRecipeTemplate)
                           .WithParameter(_sharedState.Template.Code)
                           .WithParameter(_sharedState.Template.DescriptionOrNoDescription));
        }
        // The page passes only when no rule or check added an error.
        return !Errors.Any();
    }

    public override Task Cleanup()
    {
        // The null check covers a page cleaned up before OnInitialized created the validator.
        _validator?.Dispose();
        return base.Cleanup();
    }
}
