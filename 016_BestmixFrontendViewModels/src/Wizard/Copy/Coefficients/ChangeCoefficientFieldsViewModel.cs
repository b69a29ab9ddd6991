/*
 * Builds the coefficient copy wizard's field-editing page. The base header form gets an extra
 * equation-code text field, form-level validation is switched off, and the form is bound lazily to
 * the copy's target entity. After the form exists, a CoefficientValidator subscribes to the target
 * entity in validate-only mode. Unlike the article page, the header always uses the new-entity
 * label, whatever the copy method is.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Form;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Business.Validators;
using Caliburn.Micro;
using System.Threading.Tasks;
using Norrorel.Framework.Validation;
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy.Coefficients
{
    [UseViewFrom(typeof(ChangeEntityFieldsViewModel<>))]
    public class ChangeCoefficientFieldsViewModel : CopyWizardFinisherPageViewModelBase<Coefficient>
    {
        private INorrorelFormContext _formContext;

        public INorrorelFormContext FormContext
        {
            get => _formContext;
            private set 
            {
                // Assigning the same context again raises no notification.
                if (Equals(_formContext, value))
                {
                    return;
                }
                _formContext = value;
                NotifyOfPropertyChange(() => FormContext);
            }
        }

        public override NorrorelTranslateToken DisplayToken => BestmixDomainType.Coefficient.TranslateToken;

        public ChangeCoefficientFieldsViewModel(CopyContext<Coefficient> copyContext) : base(copyContext)
        {
            // The header is fixed to the new-entity label. It is passed the coefficient type's
            // already translated text rather than the token itself.
            Header = BestmixToken.UILabel_NewEntity.WithParamsToLower(BestmixDomainType.Coefficient.TranslateToken.TokenTranslatedValue);
        }

        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            FormContext = await CreateFormContext();
            
            // This page's checks come from the coefficient-specific validator, which is attached
            // to the target entity once the form context is set.
            Validator = new CoefficientValidator(this);
            Validator.Subscribe(CopyContext.TargetEntity, SubscriptionMode.ValidateOnly);
        }
        public async Task<INorrorelFormContext> CreateFormContext()
        {
            var formContext = await new HeaderFormContextBuilder().CreateHeaderForm<Coefficient>(CopyContext, this, this);

            formContext.AddFieldText(
                NorrorelTranslateToken.Field_EquationDisplayName,
                x => x.EquationCode,
                Norrorel.Framework.Enums.DisplayWidth.W300
            );

            // The form does no validation of its own; checking is left to the validator subscribed
            // in OnInitialized.
            formContext.NoValidationRequired = true;

            // The lambda resolves CopyContext.TargetEntity when it is read, so a later replaced
            // target is still picked up.
            formContext.DynamicEntity = () => CopyContext.TargetEntity;

            return formContext;
        }
    }
}
