/*
 * Wizard page for editing the fields of an existing ingredient in two forms, a header form and a
 * general form, and for checking them before the wizard moves on. OnInitialized loads the
 * ingredient's template and turns its intermediate screen settings into edit-mode field settings.
 * It then builds both form contexts and only then creates the validator and subscribes it to the
 * entity. EvaluatePage depends on that order, because it runs the validator only once the page is
 * initialized. Cleanup disposes the validator that OnInitialized created.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business.Helpers;
using Bestmix.Business.Validators;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Wizard.Generic;

public class ChangeExistingIngredientFieldsViewModel : WizardPageViewModelBase, IHasEntity<Ingredient>
{
    #region Fields

    /// <summary>
    /// Working data set built from the client context; only its data language id is used here, when
    /// the validator is created.
    /// </summary>
    private readonly WorkingDataSet _wds;
    private IngredientTemplate _ingredientTemplate;
    private IngredientValidator _validator;

    #endregion
    #region Properties

    public override NorrorelTranslateToken DisplayToken { get; }
    public NorrorelFormContext<Ingredient> HeaderFormContext { get; private set => SetProperty(ref field, value); }
    public NorrorelFormContext<Ingredient> GeneralFormContext { get; private set => SetProperty(ref field, value); }

    IDomainObject IHasEntity.Entity => Entity;
    public Ingredient Entity { get; }

    public bool IsNewlyCreatedEntity { get; set => SetProperty(ref field, value); }

    #endregion
    #region Constructor

    /// <summary>
    /// DisplayToken comes from the domain type registered for Ingredient, so the page title is that
    /// type's token rather than anything on the given ingredient.
    /// </summary>
    public ChangeExistingIngredientFieldsViewModel(Ingredient ingredient)
    {
        Entity = ingredient;
        _wds = new WorkingDataSet(ClientContext);
        DisplayToken = NorrorelDomainType.GetByType<Ingredient>().TranslateToken;
    }

    #endregion
    #region Methods

    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        // The template feeds both the field settings below and the validator, so it has to be
        // loaded first.
        _ingredientTemplate = await IngredientHelper.GetIngredientTemplate(this, Entity);

        var templateSettings = TemplateSettingsHelper.GetFormTemplateSettingsForEdit<IngredientFormFieldKey>(
            _ingredientTemplate.TemplateSettings.IntermediateScreenSettings,
            _ingredientTemplate.ForDomainType);

        // The unicity helper is initialised before it is handed to the validator.
        var nameSystemHelper = new NameSystemUnicityHelper(SharedBusinessServices);
        await nameSystemHelper.Init();

        HeaderFormContext = await CreateHeaderFormContext(templateSettings);
        GeneralFormContext = await CreateGeneralFormContext(templateSettings);

        _validator = new IngredientValidator(this, _ingredientTemplate, nameSystemHelper, _wds.DataLanguageId);
        // Subscribe ties the validator to this entity; the matching Dispose is in Cleanup.
        _validator.Subscribe(Entity);
    }

    private async Task<NorrorelFormContext<Ingredient>> CreateHeaderFormContext(List<NorrorelFormTemplateSetting> templateSettings)
    {
        var ctx = await HeaderFormContextBuilder.CreateHeaderForm(this);
        ctx.Entity = Entity;

        await IngredientHelper.AssignFormFieldKeysToHeaderFormContext(ctx, false);

        // Template settings are applied after the field keys are assigned, so they act on the
        // fields just added.
        ctx.ApplyTemplateSettings(templateSettings);
        return ctx;
    }

    private async Task<NorrorelFormContext<Ingredient>> CreateGeneralFormContext(List<NorrorelFormTemplateSetting> templateSettings)
    {
        // The general form comes from the shared ingredient helper with the SaveAsExisting origin,
        // so it is built for saving an existing ingredient.
        return await IngredientHelper.CreateOrExtendGeneralFormContext(this,
            templateSettings,
            IngredientFormOrigin.SaveAsExisting);
    }

    public override async Task<bool> EvaluatePage()
    {
        // An uninitialized page returns false without touching the validator, which is only
        // created in OnInitialized.
        var isValid = IsInitialized;

        if (IsInitialized)
        {
            Errors.Clear();

            await _validator.Validate(Entity);

            // Errors on ParameterValues are dropped after validation and never block this page. If
            // validation leaves only a ParameterValues error, FieldErrors ends up empty and the
            // page passes.
            Entity.FieldErrors.RemoveError(nameof(Bestmix.Domain.DomainObjects.Ingredient.ParameterValues));

            isValid = !Entity.FieldErrors.Any();

            if (!isValid)
            {
                // One generic label is added instead of one message per field.
                Errors.Add(BestmixToken.UILabel_FillInRequiredFields);
            }
        }

        return isValid;
    }

    public override Task Cleanup()
    {
        _validator.Dispose();
        return base.Cleanup();
    }

    #endregion
}
