/*
 * Edit part for a lot's parameters that builds its form once per opened entity. OnInitialized and
 * OnAfterEntityOpen both build the form through InitializeFormContext, and the _isInitialized flag
 * makes sure only the first of them does so. OnBeforeEntityClose disposes the form and clears the
 * flag, so the next open builds a fresh one. The form's fields are shaped by the parent lot edit
 * screen's template.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Procision.Lots;

public sealed class LotParameterViewModel : EditViewModelPartBase<Domain.DomainObjects.Procision.Lot>, IHasFieldErrors
{
    private NorrorelFormContext2<LotParameterViewModel> _settingsFormContext;
    /// <summary>
    /// Set when the form is built and cleared on close. When it is already set, OnInitialized and
    /// OnAfterEntityOpen skip their base calls as well as the rebuild.
    /// </summary>
    private bool _isInitialized;

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Field_Parameters;

    public NorrorelFormContext2<LotParameterViewModel> SettingsFormContext
    {
        get => _settingsFormContext;
        set
        {
            if (Equals(_settingsFormContext, value))
                return;

            _settingsFormContext = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Requires the parent to be a LotEditViewModel: for any other parent the as cast yields null
    /// and reading LotTemplate throws a NullReferenceException, and CreateSettingsFormContext reads
    /// this.
    /// </summary>
    public Domain.DomainObjects.LotTemplate LotTemplate => (this.ParentViewModel as LotEditViewModel)!.LotTemplate;

    public NorrorelFieldErrors FieldErrors => Entity.FieldErrors;

    public override async Task OnInitialized()
    {
        if (_isInitialized) return;
        await base.OnInitialized();
        this.InitializeFormContext();
    }

    protected override async Task OnBeforeEntityClose()
    {
        await base.OnBeforeEntityClose();
        this.SettingsFormContext?.Dispose();
        _isInitialized = false;
    }

    protected override async Task OnAfterEntityOpen()
    {
        if (_isInitialized) return;
        await base.OnAfterEntityOpen();
        this.InitializeFormContext();
    }

    private void InitializeFormContext()
    {
        _isInitialized = true;
        this.SettingsFormContext = CreateSettingsFormContext();
    }

    private NorrorelFormContext2<LotParameterViewModel> CreateSettingsFormContext()
    {
        var context = new NorrorelFormContext2<LotParameterViewModel>(this);

        // Template settings are applied only after the parameter fields have been added to the
        // context.
        LotFormContextBuilder.CreateParameterFields(context);

        var templateSettings = TemplateSettingsHelper.GetFormTemplateSettingsForEdit<LotFormFieldKey>(
            this.LotTemplate.TemplateSettings.IntermediateScreenSettings,
            BestmixDomainType.Lot);

        context.ApplyTemplateSettings(templateSettings);

        return context;
    }

    /// <summary>
    /// Starts from the fields bound in the settings form, then always adds intake date,
    /// availability and shelf-life date, so these three are validated even when the template leaves
    /// them off the form.
    /// </summary>
    public override List<string> GetFieldsForValidation()
    {
        var validationFields = this.GetBoundFields(this.SettingsFormContext);
        validationFields.Add(nameof(this.Entity.IntakeDate));
        validationFields.Add(nameof(this.Entity.Available));
        validationFields.Add(nameof(this.Entity.ShelflifeDate));

        return validationFields;
    }
}
