/*
 * Provides a copy-wizard finishing page where the user edits the header fields of a Serving being
 * copied. After the base initialization, OnInitialized builds the form and then attaches a
 * ServingValidator to the copy's target entity. CreateFormContext takes the generated header form,
 * drops the description fields and binds the form to the target entity.
 */
using System.Linq.Expressions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Frontend;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Validation;
using Bestmix.Business.Validators;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy.Formulas;

[UseViewFrom(typeof(ChangeEntityFieldsViewModel<>))]
public class ChangeServingFieldsViewModel : CopyWizardFinisherPageViewModelBase<Serving>
{
    INorrorelFormContext formContext;
    public INorrorelFormContext FormContext
    {
        get { return formContext;}
        private set
        {
            // Returning early on an equal value avoids raising a change notification when nothing
            // changed.
            if (Equals(formContext, value)) return;
            formContext = value;
            OnPropertyChanged();
        }
    }

    public override NorrorelTranslateToken DisplayToken => BestmixDomainType.Serving.TranslateToken;

    public ChangeServingFieldsViewModel(CopyContext<Serving> copyContext)
        :base(copyContext)
    {
        this.Header = BestmixToken.UILabel_NewEntity.WithParamsToLower(BestmixDomainType.Serving.TranslateToken.TokenTranslatedValue);
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        // Assigning through the property raises OnPropertyChanged, so a bound view picks up the
        // new form.
        FormContext = await CreateFormContext();
        this.Validator = new ServingValidator(this);
        this.Validator.Subscribe(this.CopyContext.TargetEntity, SubscriptionMode.Self);
    }

    public async Task<INorrorelFormContext> CreateFormContext()
    {
        var formContext = await new HeaderFormContextBuilder().CreateHeaderForm<Serving>(this.CopyContext, this, this);
        // The generated header form is trimmed so Description and ExtendedDescription are not
        // editable on this page.
        formContext.FormFields.Remove(formContext.GetField(x => x.Description));
        formContext.FormFields.Remove(formContext.GetField(x => x.ExtendedDescription));
        // The lambda reads TargetEntity each time it runs, so the form follows whatever entity the
        // copy context holds at that moment.
        formContext.DynamicEntity = () => this.CopyContext.TargetEntity;
        return formContext;
    }
}
