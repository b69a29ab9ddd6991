/*
 * Drives the wizard page where the user picks the template of a packaging material. OnInitialized
 * builds a foreign-key lookup over the templates the user is permitted to see, initializes the
 * name unicity helper and subscribes a validator to the material in Specific mode. Choosing a
 * template sets it on the material through an API function and then triggers pending changes on
 * the wizard. EvaluatePage validates the TemplateId field while the page is active and requires a
 * template that is present, not blocked by security and readable. Cleanup disposes the validator.
 */
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Validation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Validators;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects.Packaging;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects.Packaging;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy.Packagings;

public class SelectPackagingMaterialTemplateViewModel : WizardPageViewModelBase, IHasEntity<PackagingMaterial>, IHasEntity
{
    /// <summary>
    /// Stays null until OnInitialized runs, which is why Cleanup uses ?. to dispose it.
    /// </summary>
    private IValidator _validator;
    /// <summary>
    /// Passed in by the caller; every form field, validation and API call on this page acts on this
    /// one instance.
    /// </summary>
    private readonly PackagingMaterial _packagingMaterial;

    private INorrorelFormContext _formContext;

    public INorrorelFormContext FormContext
    {
        get => _formContext;
        private set
        {
            if (Equals(_formContext, value)) return;
            _formContext = value;
            OnPropertyChanged();
        }
    }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Field_Template;

    /// <summary>
    /// Starts as true; nothing on this page changes it.
    /// </summary>
    private bool _isNewlyCreatedEntity = true;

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

    /// <summary>
    /// Both IHasEntity views return the same material, so code that only knows the non-generic
    /// interface reaches the same object.
    /// </summary>
    IDomainObject IHasEntity.Entity => _packagingMaterial;

    PackagingMaterial IHasEntity<PackagingMaterial>.Entity => _packagingMaterial;
    
    public SelectPackagingMaterialTemplateViewModel(PackagingMaterial packagingMaterial)
    {
        _packagingMaterial = packagingMaterial;
        Header = BestmixToken.SelectTemplate;
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        FormContext = await CreateFormContext();

        await new NameSystemUnicityHelper(SharedBusinessServices).Init();

        _validator = new PackagingMaterialValidator(this);
        _validator.Subscribe(_packagingMaterial, SubscriptionMode.Specific);
    }

    public async Task<INorrorelFormContext> CreateFormContext()
    {
        var templates = await ApiClient.GetListObjects<ListPackagingMaterialTemplate>();
        // The list is reduced to the templates allowed by the security property tied to
        // PackagingMaterial.TemplateId.
        templates = Permissions.FilterForGivenDomainTypeSecurityProperty(templates, BestmixDomainType.PackagingMaterial, nameof(PackagingMaterial.TemplateId));

        var templateIds = templates.Select(t => t.Id).ToHashSet();

        // When the entity's current TemplateId is not among the permitted ids, for example because
        // permissions filtered its template out, the SetForeignKey function is run for the
        // TemplateId field before the lookup is built.
        if (!templateIds.Contains(_packagingMaterial.TemplateId))
            await ExecuteFunction(NorrorelApiFunction.SetForeignKey, _packagingMaterial, new FunctionArgument {String = nameof(PackagingMaterial.TemplateId)});

        var formContext = new NorrorelFormContext<PackagingMaterial>();

        // The lookup binds PackagingMaterialTemplate and offers only the filtered list.
        // OnTemplateEdited runs in addition to the lookup's own handling when the selection
        // changes.
        formContext.AddFieldForeignKeyLookup(
            this,
            this,
            BestmixToken.Field_Template,
            x => x.PackagingMaterialTemplate,
            templates,
            additionalOnSelectItemChanged: OnTemplateEdited);

        formContext.DynamicEntity = () => _packagingMaterial;

        return formContext;
    }

    /// <summary>
    /// A null arg means the selection was cleared. In that case the errors are kept, so a "template
    /// required" message stays visible.
    /// </summary>
    private async Task OnTemplateEdited(ListPackagingMaterialTemplate arg)
    {
        // Only if set
        if (arg != null)
        {
            Errors.Clear();
        }

        // Always set, even if template deleted
        await ApiClient.ExecuteFunction(ApiFunction.PackagingMaterialSetTemplate, _packagingMaterial, arg != null ? new FunctionArgument().WithInt(arg.Id) : new FunctionArgument());

        // Runs only after the API call has completed, so the wizard is notified once the template
        // has been applied.
        await Wizard.TriggerPendingChanges();
    }

    public override async Task<bool> EvaluatePage()
    {
        Errors.Clear();

        // The field validator runs only while the page is active, but the template check below
        // runs in every case.
        if (IsActive)
        {
            await _validator.Validate(_packagingMaterial, nameof(PackagingMaterial.TemplateId));
        }

        // Example: a template that is loaded but has BlockedBySecurity set, or has
        // HasReadPermission false, still adds the required-template error and fails the page.
        if (_packagingMaterial.PackagingMaterialTemplate == null ||
            _packagingMaterial.PackagingMaterialTemplate.BlockedBySecurity ||
            !_packagingMaterial.PackagingMaterialTemplate.HasReadPermission)
        {
            Errors.Add(BestmixToken.UILabel_TemplateIsRequired);
        }

        return !Errors.Any();
    }

    public override Task Cleanup()
    {
        // Cleanup can run before OnInitialized has created the validator.
        _validator?.Dispose();

        return base.Cleanup();
    }
    
}
