/*
 * Drives the copy-wizard page for a production rule. After the base initialization, it builds the
 * shared header form with a read-only type field. It then attaches a generic Validator with the
 * default rules to the target entity.
 */
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Validation;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy.ProductionRules
{
    [UseViewFrom(typeof(ChangeEntityFieldsViewModel<>))]
    public class ChangeProductionRuleFieldsViewModel : CopyWizardFinisherPageViewModelBase<ProductionRule>
    {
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

        public override NorrorelTranslateToken DisplayToken => BestmixDomainType.ProductionRule.TranslateToken;

        public ChangeProductionRuleFieldsViewModel(CopyContext<ProductionRule> copyContext) : base(copyContext)
        {
            // Unlike the other copy pages here, the header always uses the new-entity label,
            // whatever the copy method.
            Header = BestmixToken.UILabel_NewEntity.WithParamsToLower(
                BestmixDomainType.ProductionRule.TranslateToken.TokenTranslatedValue);
        }

        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            FormContext = await CreateFormContext();

            // No production-rule-specific validator is used; AddDefaultRules supplies the checks,
            // and subscribing afterwards ties them to the target entity.
            Validator = new Validator<ProductionRule>(this).AddDefaultRules(true);

            Validator.Subscribe(CopyContext.TargetEntity, SubscriptionMode.ModifyValidationProfile);
        }

        public async Task<INorrorelFormContext> CreateFormContext()
        {
            var form = await new HeaderFormContextBuilder().CreateHeaderForm(CopyContext, this, this);

            // Shows the translated name of the sub type; read-only and one-way binding keep the
            // field from being edited.
            form.AddFieldText(NorrorelTranslateToken.Field_Type, x => x.DomainSubType.TranslateToken.TokenTranslatedValue, 
                displayWidth: DisplayWidth._300).WithIsReadOnly(true).WithIsOneWayBinding(true);

            // Evaluated on each call, so the form always binds to the entity currently held in
            // CopyContext.
            form.DynamicEntity = () => CopyContext.TargetEntity;

            return form;
        }
    }
}
