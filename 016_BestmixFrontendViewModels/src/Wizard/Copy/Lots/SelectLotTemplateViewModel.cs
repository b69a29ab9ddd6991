/*
 * Wizard page where the user picks the template for a lot through a foreign-key lookup. One
 * constructor takes a bare lot. The other takes shared wizard state, limits the choice to
 * product-lot templates, creates a validator at once and writes the lot back to the shared state
 * on leaving. OnInitialized builds the form context and, when the lot already has a template,
 * loads it so the validator can check against it. Each template change replaces the validator, and
 * EvaluatePage requires a non-zero TemplateId.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Validation;
using Bestmix.Business.Validators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Wizard.SaveAsLot;
using System.Threading.Tasks;
using Bestmix.Domain.DomainTypes;
using Norrorel.Framework.Enums;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy.Lots;

public class SelectLotTemplateViewModel : WizardPageViewModelBase, IHasEntity<Lot>
{
    #region (Properties)
    /// <summary>
    /// Null after the bare-lot constructor until a template is loaded, which is why later calls
    /// guard it.
    /// </summary>
    private IValidator? _validator;
    /// <summary>
    /// Set only by the shared-state constructor, so OnLeave may use it only when
    /// OnlyProductTemplates is true.
    /// </summary>
    private readonly ISharedLot SharedState;
    private readonly Lot _lot;

    private INorrorelFormContext _formContext;
    public INorrorelFormContext FormContext
    {
        get
        {
            return _formContext;
        }
        private set
        {
            // Skips the change notification when the same context is assigned again.
            if (object.Equals((object)_formContext, (object)value))
            {
                return;
            }
            _formContext = value;
            OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("FormContext"));
        }
    }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Field_Template;

    private bool _onlyProductTemplates;
    public bool OnlyProductTemplates
    {
        get
        {
            return _onlyProductTemplates;
        }
        set
        {
            if (_onlyProductTemplates != value)
            {
                _onlyProductTemplates = value;
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("OnlyProductTemplates"));
            }
        }
    }
    #endregion

    public SelectLotTemplateViewModel(Lot lot)
    {
        _lot = lot;
        Header = BestmixToken.SelectTemplate;
        OnlyProductTemplates = false;
    }

    public SelectLotTemplateViewModel(ISharedLot sharedState)
    {
        _lot = sharedState.Lot!;
        SharedState = sharedState;
        Header = BestmixToken.SelectTemplate;
        OnlyProductTemplates = true;
        _validator = new LotValidator(this);
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        FormContext = await CreateFormContext();
        if (_lot.LotTemplate != null)
        {
            // need to load template to ensure validation happens properly
            var template = await ApiClient.Get<LotTemplate>(_lot.TemplateId);
            _validator = new LotValidator(this, template);
            _validator.Subscribe(_lot, SubscriptionMode.UpdateValidation);
        }
    }

    public async Task<INorrorelFormContext> CreateFormContext()
    {
        var ctx = new NorrorelFormContext<Lot>();

        IEnumerable<ListLotTemplate> getListObjecs;
        // A lot without a template, or one whose template has no subtype, is offered every
        // template; otherwise only templates of the same subtype are offered.
        if (_lot.LotTemplate == null || _lot.LotTemplate.DomainSubType == null)
        {
            getListObjecs = await ApiClient.GetListObjects<ListLotTemplate>();
        }
        else
        {
            getListObjecs = (await ApiClient.GetListObjects<ListLotTemplate>()).Where(x => x.DomainSubType == _lot.LotTemplate.DomainSubType).ToList();
        }
        // Product-only mode narrows the list further to ProductLot templates.
        if (OnlyProductTemplates)
        {
            getListObjecs = getListObjecs.Where(x => x.DomainSubType == BestmixLotSubType.ProductLot);
        }

        // Keeps only templates the user may set as a lot's TemplateId with Update permission.
        getListObjecs = Permissions.FilterForGivenDomainTypeSecurityProperty(getListObjecs.ToList(), BestmixDomainType.Lot, nameof(Lot.TemplateId), EntityPermission.Update, new HashSet<string>(), true);
        // this will add a control where you can select an existing template
        ctx.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_Template, x => x.LotTemplate, getListObjecs, null, null, OnTemplateEdited);

        // Binds the form to this page's lot, so the lookup writes the chosen template into it.
        ctx.DynamicEntity = () => _lot;
        return ctx;
    }

    private async Task OnTemplateEdited(ListLotTemplate arg)
    {
        // Clearing the selection just signals pending changes and leaves the existing validator in
        // place.
        if (arg == null)
        {
            await Wizard.TriggerPendingChanges(null);
            return;
        }
        // The template is loaded by the lot's TemplateId, not by the argument. This relies on the
        // lookup having already written the choice into the lot.
        var template = await ApiClient.Get<LotTemplate>(_lot.TemplateId);
        // The old validator is disposed, and errors from the previous template are cleared, before
        // a new validator subscribes. This stops stale rules from firing against the new template.
        _validator?.Dispose();
        FormContext.FieldErrors.Clear();
        _validator = new LotValidator(this, template);
        _validator.Subscribe(_lot, SubscriptionMode.UpdateValidation);
        Errors.Clear();
        await Wizard.TriggerPendingChanges(null);
    }

    public override async Task<bool> EvaluatePage()
    {
        Errors.Clear();

        // Read before validation, so a missing template is reported even when no validator exists.
        var templateMissing = _lot.TemplateId == 0;

        // Validation runs only on the active page and only for TemplateId.
        if (IsActive && _validator != null)
            // trigger validation for field that needs to be validated
            await _validator.Validate(_lot, nameof(Lot.TemplateId));

        if (templateMissing)
            Errors.Add(BestmixToken.UILabel_TemplateIsRequired);

        // The page passes only when Errors is empty after these checks.
        return !Errors.Any();
    }

    public override Task Cleanup()
    {
        // Disposing the validator ends its subscription to the lot.
        _validator?.Dispose();
        return base.Cleanup();
    }

    public override Task<bool> OnLeave(WizardPageDirection direction)
    {
        if (OnlyProductTemplates)
        {
            // Hands the possibly re-templated lot back to the other pages sharing this state.
            SharedState.Lot = _lot;
        }
        return Task.FromResult(true);
    }

    #region Interface implementation
    /// <summary>
    /// Both interface views expose the same lot instance.
    /// </summary>
    Norrorel.Framework.DomainObjectInterfaces.IDomainObject IHasEntity.Entity => _lot;
    Lot IHasEntity<Lot>.Entity => _lot;
    #endregion
    #region (Properties)
    /// <summary>
    /// Starts true and raises a change notification only when the value actually changes.
    /// </summary>
    private bool _isNewlyCreatedEntity = true;
    public bool IsNewlyCreatedEntity
    {
        get
        {
            return _isNewlyCreatedEntity;
        }
        set
        {
            if (_isNewlyCreatedEntity != value)
            {
                _isNewlyCreatedEntity = value;
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("IsNewlyCreatedEntity"));
            }
        }
    }
    #endregion
}
